using System;
using System.Diagnostics;
using PegBoard.Tests;

namespace PegBoard.Rhino.Tests
{
    /// <summary>
    /// A Rhino workspace, and the stand-in Rhino host run over it with typed input.
    /// </summary>
    public sealed class RhinoWorkspace : Workspace
    {
        public RhinoWorkspace()
            : base("rhino")
        {
        }

        /// <summary>
        /// Starts the host with the plug-in, types the lines and returns what it printed.
        /// </summary>
        public string Type(params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", "Rhino.dll PegBoard.Rhino.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using var host = Process.Start(start);
            foreach (var line in lines)
            {
                host.StandardInput.WriteLine(line);
            }
            host.StandardInput.Close();
            var printed = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return printed;
        }
    }
}
