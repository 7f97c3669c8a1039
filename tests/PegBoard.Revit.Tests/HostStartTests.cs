/*
 * Starts the host process with Revit.dll and the PegBoard.addin manifest, types quit, and checks
 * the printed startup lines.
 */
using PegBoard.Tests;
using Xunit;

namespace PegBoard.Revit.Tests
{
    public class HostStartTests
    {
        [Fact]
        public void HostStartsTheApplicationThatTheManifestNames()
        {
            var printed = Workspace.RunHost("Revit.dll PegBoard.addin", "quit");

            Assert.Contains("[Revit] Starting PegBoard.PegBoardApplication from PegBoard.Revit.dll", printed);
            // On Linux OnStartup stops at WPF, which only Windows has.
            Assert.Contains("[Revit] OnStartup threw FileNotFoundException: Could not load file or assembly 'PresentationCore", printed);
        }
    }
}
