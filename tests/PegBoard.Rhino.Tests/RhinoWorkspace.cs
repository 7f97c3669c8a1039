using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PegBoard.Rhino.Tests
{
    [CollectionDefinition("PegBoard state", DisableParallelization = true)]
    public class PegBoardStateCollection
    {
    }

    /// <summary>
    /// A temporary HOME, for this process and the stand-in Rhino host, holding a PegBoard
    /// workspace; the host is run over it with typed input.
    /// </summary>
    public sealed class RhinoWorkspace : IDisposable
    {
        private readonly string previousHome = Environment.GetEnvironmentVariable("HOME");

        public RhinoWorkspace()
        {
            Home = Directory.CreateTempSubdirectory("pegboard-rhino-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        public string Home { get; }

        public string DataDir => Path.Combine(Home, "AppData", "Roaming", "com.pegboard");

        public string ToolDir(string id) => Path.Combine(DataDir, "workspaces", "rhino", id);

        public void AddTool(string id, string script, string softwareType = "rhino", string name = null, string description = "")
        {
            Directory.CreateDirectory(ToolDir(id));
            File.WriteAllText(Path.Combine(ToolDir(id), "metadata.json"),
                $"{{\"name\": \"{name ?? id}\", \"description\": \"{description}\", \"software_type\": \"{softwareType}\"}}");
            if (script != null)
            {
                File.WriteAllText(Path.Combine(ToolDir(id), "tool.py"), script);
            }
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

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", previousHome);
            Directory.Delete(Home, true);
        }
    }
}
