using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using IronPython.Hosting;
using Microsoft.Scripting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;

namespace PegBoard
{
    /// <summary>
    /// The Rhino plug-in's registry of loaded tools. It does what the Revit add-in's ToolManager
    /// does, with Rhino in place of Revit: tools come from workspaces/rhino and run without
    /// Revit's dependency check, transaction and script preamble.
    /// </summary>
    public static class ToolManager
    {
        /// <summary>
        /// Keyed by tool folder name and rebuilt from scratch on each load.
        /// </summary>
        private static readonly Dictionary<string, Tool> Tools = new Dictionary<string, Tool>();

        private static string lastError;

        /// <summary>
        /// Same data folder as the Revit add-in's.
        /// </summary>
        private static string GetPegBoardDataPath()
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(userProfile, "AppData", "Roaming", "com.pegboard");
        }

        private static string GetStorePath()
        {
            return Path.Combine(GetPegBoardDataPath(), ".pegboard-store.json");
        }

        /// <summary>
        /// Get Rhino tools directory path, beside the Revit one
        /// </summary>
        public static string GetRhinoToolsDir()
        {
            return Path.Combine(GetPegBoardDataPath(), "workspaces", "rhino");
        }

        /// <summary>
        /// Check if PegBoard app store exists (indicator that app is installed)
        /// </summary>
        public static bool IsPegBoardAppInstalled()
        {
            return File.Exists(GetStorePath());
        }

        /// <summary>
        /// Get tool states from .pegboard-store.json; anything unreadable gives an empty dictionary
        /// </summary>
        private static Dictionary<string, JObject> GetToolStates()
        {
            try
            {
                if (IsPegBoardAppInstalled())
                {
                    var toolStates = JObject.Parse(File.ReadAllText(GetStorePath(), System.Text.Encoding.UTF8))["toolStates"];
                    if (toolStates != null)
                    {
                        return toolStates.ToObject<Dictionary<string, JObject>>();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[PegBoard] Error reading .pegboard-store.json: {ex.Message}");
            }

            return new Dictionary<string, JObject>();
        }

        public static bool LoadToolsFromFilesystem()
        {
            Tools.Clear();
            lastError = null;

            string toolsDir = GetRhinoToolsDir();

            if (!Directory.Exists(toolsDir))
            {
                try
                {
                    Directory.CreateDirectory(toolsDir);
                }
                catch (Exception ex)
                {
                    lastError = $"Failed to create tools directory: {ex.Message}";
                    return false;
                }
                lastError = "No Rhino tools directory found - created new directory";
                return true; // Not an error, just no tools yet
            }

            try
            {
                var toolStates = GetToolStates();

                foreach (var toolDir in Directory.GetDirectories(toolsDir))
                {
                    var metadataFile = Path.Combine(toolDir, "metadata.json");
                    if (!File.Exists(metadataFile))
                    {
                        continue;
                    }

                    try
                    {
                        string toolId = Path.GetFileName(toolDir);
                        var metadata = JsonConvert.DeserializeObject<ToolMetadata>(File.ReadAllText(metadataFile, System.Text.Encoding.UTF8));

                        // The software_type match is exact, as in the Revit add-in.
                        if (metadata == null || metadata.SoftwareType != "rhino")
                        {
                            continue;
                        }

                        if (toolStates.TryGetValue(toolId, out var toolState) && toolState["isEnabled"] != null && !toolState.Value<bool>("isEnabled"))
                        {
                            System.Diagnostics.Debug.WriteLine($"[PegBoard] Skipping disabled tool: {metadata.Name} ({toolId})");
                            continue;
                        }

                        DateTime lastModified = DateTime.Now;
                        if (DateTime.TryParse(metadata.UpdatedAt, out DateTime parsedDate))
                        {
                            lastModified = parsedDate.ToLocalTime();
                        }

                        var tool = new Tool(toolId, metadata.Name ?? "Untitled Tool", metadata.Description ?? "", lastModified, toolDir);
                        if (tool.Exists())
                        {
                            Tools[toolId] = tool;
                        }
                    }
                    catch (Exception ex)
                    {
                        // One bad tool folder must not stop the others from loading.
                        System.Diagnostics.Debug.WriteLine($"Error loading tool from {toolDir}: {ex.Message}");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                RhinoApp.WriteLine($"Error loading tools: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// A null or empty filter returns every tool; otherwise a case-insensitive substring match
        /// on name or description.
        /// </summary>
        public static List<Tool> GetTools(string filter = null)
        {
            List<Tool> allTools = Tools.Values.ToList();

            if (string.IsNullOrEmpty(filter))
                return allTools;

            filter = filter.ToLower();
            return allTools.Where(t =>
                t.Name.ToLower().Contains(filter) ||
                t.Description.ToLower().Contains(filter)
            ).ToList();
        }

        public static int ToolCount => Tools.Count;

        public static string LastError => lastError;

        /// <summary>
        /// Runs the tool's script in a new IronPython engine and scope, with doc bound to the
        /// active document. Failures are written to the command line and return false.
        /// </summary>
        public static bool ExecuteTool(string toolId)
        {
            if (!Tools.TryGetValue(toolId, out var tool))
            {
                RhinoApp.WriteLine($"Tool not found: {toolId}");
                return false;
            }

            if (!tool.Exists())
            {
                RhinoApp.WriteLine($"Tool file not found: {tool.FilePath}");
                return false;
            }

            try
            {
                string script = File.ReadAllText(tool.FilePath);

                var engine = Python.CreateEngine();
                var scope = engine.CreateScope();
                IronPythonStdLib.InitializeStandardLibrary(engine, scope);

                scope.SetVariable("__file__", tool.FilePath);
                scope.SetVariable("__name__", "__main__");
                scope.SetVariable("doc", RhinoDoc.ActiveDoc);

                // Run as statements: engine.Execute would reset __file__ and __name__ to '<module>'.
                engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements).Execute(scope);
                return true;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error executing {tool.Name}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Open PegBoard app
        /// </summary>
        public static void OpenPegBoardApp()
        {
            try
            {
                var processInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "pegboard://",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Could not open PegBoard app: {ex.Message}");
            }
        }
    }
}
