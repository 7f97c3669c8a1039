using System;
using System.IO;
using Autodesk.Revit.UI;
using PegBoard.Tests;

namespace PegBoard.Revit.Tests
{
    /// <summary>
    /// A Revit workspace, and the steps that Revit and the add-in take to run a tool: the event
    /// created at startup, the tools loaded when a document opens, the pane's Run button and the
    /// host running raised events when idle.
    /// </summary>
    public sealed class RevitWorkspace : Workspace
    {
        public RevitWorkspace()
            : base("revit")
        {
        }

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
    }
}
