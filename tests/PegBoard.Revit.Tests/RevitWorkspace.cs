using System;
using System.IO;
using Autodesk.Revit.UI;
using Xunit;

namespace PegBoard.Revit.Tests
{
    [CollectionDefinition("PegBoard state", DisableParallelization = true)]
    public class PegBoardStateCollection
    {
    }

    /// <summary>
    /// A temporary HOME holding a PegBoard workspace, and the steps that Revit and the add-in take
    /// to run a tool: the event created at startup, the tools loaded when a document opens, the
    /// pane's Run button and the host running raised events when idle.
    /// </summary>
    public sealed class RevitWorkspace : IDisposable
    {
        private readonly string previousHome = Environment.GetEnvironmentVariable("HOME");

        public RevitWorkspace()
        {
            Home = Directory.CreateTempSubdirectory("pegboard-revit-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        public string Home { get; }

        public string DataDir => Path.Combine(Home, "AppData", "Roaming", "com.pegboard");

        public string ToolDir(string id) => Path.Combine(DataDir, "workspaces", "revit", id);

        public void AddTool(string id, string script, string softwareType = "revit", string name = null, string description = "")
        {
            Directory.CreateDirectory(ToolDir(id));
            File.WriteAllText(Path.Combine(ToolDir(id), "metadata.json"),
                $"{{\"name\": \"{name ?? id}\", \"description\": \"{description}\", \"software_type\": \"{softwareType}\"}}");
            if (script != null)
            {
                File.WriteAllText(Path.Combine(ToolDir(id), "tool.py"), script);
            }
        }

        public string HomeFile(string name) => Path.Combine(Home, name);

        /// <summary>
        /// Opens a document, presses Run for the tool and lets the host go idle; returns what was
        /// written to standard output meanwhile.
        /// </summary>
        public string RunTool(string id)
        {
            var output = new StringWriter();
            var previousOut = Console.Out;
            Console.SetOut(output);
            try
            {
                ToolExecutor.Initialize();
                var uiApp = new UIApplication(new UIControlledApplication());
                uiApp.OpenAndActivateDocument(HomeFile("model.rvt"));
                ToolManager.LoadToolsFromFilesystem();
                ToolExecutor.Instance.ExecuteTool(id);
                ExternalEvent.ExecuteRaised(uiApp);
            }
            finally
            {
                Console.SetOut(previousOut);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", previousHome);
            Directory.Delete(Home, true);
        }
    }
}
