using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PegBoard.Tests
{
    [CollectionDefinition("PegBoard state", DisableParallelization = true)]
    public class PegBoardStateCollection
    {
    }

    /// <summary>
    /// A temporary HOME, for this process and the hosts that it starts, holding a PegBoard
    /// workspace for one host's tools.
    /// </summary>
    public class Workspace : IDisposable
    {
        private readonly string previousHome = Environment.GetEnvironmentVariable("HOME");
        private readonly string softwareType;

        public Workspace(string softwareType)
        {
            this.softwareType = softwareType;
            Home = Directory.CreateTempSubdirectory($"pegboard-{softwareType}-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        public string Home { get; }

        public string DataDir => Path.Combine(Home, "AppData", "Roaming", "com.pegboard");

        public string ToolDir(string id) => Path.Combine(DataDir, "workspaces", softwareType, id);

        public string HomeFile(string name) => Path.Combine(Home, name);

        /// <summary>
        /// Writes the tool's metadata.json, and its tool.py unless the script is null.
        /// </summary>
        public void AddTool(string id, string script, string softwareType = null, string name = null, string description = "")
        {
            Directory.CreateDirectory(ToolDir(id));
            File.WriteAllText(Path.Combine(ToolDir(id), "metadata.json"),
                $"{{\"name\": \"{name ?? id}\", \"description\": \"{description}\", \"software_type\": \"{softwareType ?? this.softwareType}\"}}");
            if (script != null)
            {
                File.WriteAllText(Path.Combine(ToolDir(id), "tool.py"), script);
            }
        }

        /// <summary>
        /// Starts a stand-in host from the test's folder with the arguments, types the lines,
        /// ends its input and returns what it printed.
        /// </summary>
        public static string RunHost(string arguments, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", arguments)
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
