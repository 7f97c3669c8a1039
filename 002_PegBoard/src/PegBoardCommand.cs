using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Drawing;
using System.Reflection;

namespace PegBoard
{
    /// <summary>
    /// Toggles the PegBoard panel. The constructor also registers the panel, so the panel exists
    /// only once this command has been constructed.
    /// </summary>
    public class PegBoardCommand : Command
    {
        public PegBoardCommand()
        {
            // Register the dockable panel using standard Rhino approach
            Icon icon = null;
            // A missing or unreadable icon must not stop panel registration; any failure falls
            // back to a null icon.
            try
            {
                // Try to load icon from embedded resources
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PegBoard.EmbeddedResources.icon.ico"))
                {
                    if (stream != null)
                    {
                        icon = new Icon(stream);
                    }
                }
            }
            catch
            {
                icon = null;
            }

            // Registration uses UIPanel's type, and the panel id used to open or close it is that
            // type's Guid attribute, so the two must stay the same type.
            Rhino.UI.Panels.RegisterPanel(PegBoardPlugin.Instance, typeof(UIPanel), "PegBoard", icon);
            Instance = this;
        }

        public static PegBoardCommand Instance { get; private set; }

        public override string EnglishName => "PegBoard";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                var panelId = UIPanel.PanelId;

                // Each run flips visibility: a hidden panel is opened, a visible one is closed.
                if (!Rhino.UI.Panels.IsPanelVisible(panelId))
                {
                    Rhino.UI.Panels.OpenPanel(panelId);
                }
                else
                {
                    Rhino.UI.Panels.ClosePanel(panelId);
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error toggling PegBoard panel: {ex.Message}");
                return Result.Failure;
            }
        }
    }

    /// <summary>
    /// Re-reads tools from disk and reports the count or ToolManager's last error.
    /// </summary>
    public class PegBoardReloadCommand : Command
    {
        public PegBoardReloadCommand()
        {
            Instance = this;
        }

        public static PegBoardReloadCommand Instance { get; private set; }

        public override string EnglishName => "PegBoardReload";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Reloading PegBoard tools...");

            if (ToolManager.LoadToolsFromFilesystem())
            {
                RhinoApp.WriteLine($"Successfully loaded {ToolManager.ToolCount} tools");
                return Result.Success;
            }
            else
            {
                RhinoApp.WriteLine($"Failed to load tools: {ToolManager.LastError}");
                return Result.Failure;
            }
        }
    }

    /// <summary>
    /// Lets the user pick a tool by command-line option, for use without the panel.
    /// </summary>
    public class PegBoardExecuteCommand : Command
    {
        public PegBoardExecuteCommand()
        {
            Instance = this;
        }

        public static PegBoardExecuteCommand Instance { get; private set; }

        public override string EnglishName => "PegBoardExecute";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var tools = ToolManager.GetTools();
            // With no tools there are no options to offer, so the command cancels before
            // prompting.
            if (tools.Count == 0)
            {
                RhinoApp.WriteLine("No tools available");
                return Result.Cancel;
            }

            // Create a simple menu to select a tool
            var getOption = new GetOption();
            getOption.SetCommandPrompt("Select a tool to execute");

            // The tools that got an option, in the options' order.
            var optionTools = new System.Collections.Generic.List<Tool>();
            foreach (var tool in tools)
            {
                // Option names cannot hold spaces, so "My Tool" becomes "My_Tool". Two names that
                // differ only by space versus underscore give the same option text.
                string optionName = tool.Name.Replace(" ", "_"); // Avoid spaces in option names
                // A name that is no valid option (a hyphen, bracket or leading digit) is not added
                // and gives 0, so its tool is not offered.
                if (getOption.AddOption(optionName) > 0)
                {
                    optionTools.Add(tool);
                }
            }

            var result = getOption.Get();
            if (result != GetResult.Option)
            {
                return Result.Cancel;
            }

            // Option indexes start at 1 in the order added, so the first option gives index 1,
            // which maps to position 0 of the tools that got an option.
            int selectedIndex = getOption.Option().Index - 1; // Options are 1-based
            // An index outside the list falls through to Cancel instead of throwing.
            if (selectedIndex >= 0 && selectedIndex < optionTools.Count)
            {
                var selectedTool = optionTools[selectedIndex];
                RhinoApp.WriteLine($"Executing: {selectedTool.Name}");

                if (ToolManager.ExecuteTool(selectedTool.Id))
                {
                    return Result.Success;
                }
                else
                {
                    return Result.Failure;
                }
            }

            return Result.Cancel;
        }
    }
}
