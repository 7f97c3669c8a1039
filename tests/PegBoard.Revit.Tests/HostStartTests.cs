using System;
using System.Diagnostics;
using Xunit;

namespace PegBoard.Revit.Tests
{
    public class HostStartTests
    {
        [Fact]
        public void HostStartsTheApplicationThatTheManifestNames()
        {
            var start = new ProcessStartInfo("dotnet", "Revit.dll PegBoard.addin")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using var host = Process.Start(start);
            host.StandardInput.WriteLine("quit");
            var printed = host.StandardOutput.ReadToEnd();
            host.WaitForExit();

            Assert.Contains("[Revit] Starting PegBoard.PegBoardApplication from PegBoard.Revit.dll", printed);
            // On Linux OnStartup stops at WPF, which only Windows has.
            Assert.Contains("[Revit] OnStartup threw FileNotFoundException: Could not load file or assembly 'PresentationCore", printed);
        }
    }
}
