/*
 * Finds Revit tools stored as folders under the user's roaming profile and keeps them in a static
 * registry keyed by folder name. It runs a chosen tool's Python script in a fresh IronPython
 * engine against the active Revit session. LoadToolsFromFilesystem must fill the registry before
 * GetTools, GetTool or ExecuteTool can find anything, and it reads the store file through
 * GetToolStates to drop disabled tools. ExecuteTool checks the tool and its dependencies and
 * injects Revit objects and a helper prelude. It wraps the run in a transaction when a document is
 * open and reports failures by dialog or through a custom URL scheme.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PegBoard
{
    public static class ToolManager
    {
        /// <summary>
        /// Registry of loaded tools keyed by tool folder name. LoadToolsFromFilesystem clears and
        /// refills it, so a reload that fails midway leaves it empty or partly filled. GetTools,
        /// GetTool and ToolCount all see whatever the last load left.
        /// </summary>
        private static readonly Dictionary<string, Tool> Tools = 
            new Dictionary<string, Tool>();
        
        /// <summary>
        /// Message from the most recent load, reset to null at the start of each load. It can hold
        /// an informational note as well as an error, as when the tools folder had to be created.
        /// </summary>
        private static string lastError;
        /// <summary>
        /// Revit application used by ExecuteTool. It is null until Initialize runs, and while it is
        /// null ExecuteTool refuses to run any script.
        /// </summary>
        private static Autodesk.Revit.UI.UIApplication uiApp;

        /// <summary>
        /// Must be called before the one-argument ExecuteTool; a later call replaces the stored
        /// application.
        /// </summary>
        public static void Initialize(Autodesk.Revit.UI.UIApplication app)
        {
            uiApp = app;
        }

        /// <summary>
        /// Get PegBoard data directory path
        /// </summary>
        private static string GetPegBoardDataPath()
        {
            // Built from the user profile plus AppData\Roaming\com.pegboard rather than from the
            // application-data special folder. GetWorkspacesDir and GetRevitToolsDir nest under it
            // as workspaces and workspaces\revit.
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(userProfile, "AppData", "Roaming", "com.pegboard");
        }

        /// <summary>
        /// Get workspaces directory path
        /// </summary>
        private static string GetWorkspacesDir()
        {
            return Path.Combine(GetPegBoardDataPath(), "workspaces");
        }

        /// <summary>
        /// Get Revit tools directory path
        /// </summary>
        public static string GetRevitToolsDir()
        {
            return Path.Combine(GetWorkspacesDir(), "revit");
        }

        /// <summary>
        /// Check if PegBoard app store exists (indicator that app is installed)
        /// </summary>
        public static bool IsPegBoardAppInstalled()
        {
            // Only the presence of the store file is checked, not its content, so an empty or
            // corrupt file still counts as installed. This result decides whether errors are
            // offered to the app or shown in a plain dialog.
            string storePath = Path.Combine(GetPegBoardDataPath(), ".pegboard-store.json");
            return File.Exists(storePath);
        }

        /// <summary>
        /// Get tool states from .pegboard-store.json
        /// </summary>
        public static Dictionary<string, JObject> GetToolStates()
        {
            // Same store file as IsPegBoardAppInstalled. A missing file, a missing toolStates key
            // or any read or parse error yields an empty dictionary, which leaves every tool
            // enabled in LoadToolsFromFilesystem.
            string storePath = Path.Combine(GetPegBoardDataPath(), ".pegboard-store.json");
            
            if (!File.Exists(storePath))
                return new Dictionary<string, JObject>();

            try
            {
                string jsonContent = File.ReadAllText(storePath, System.Text.Encoding.UTF8);
                var storeData = JObject.Parse(jsonContent);

                if (storeData["toolStates"] != null)
                {
                    // Each key under toolStates is a tool id (a folder name). Its value is kept as
                    // a raw JObject, and callers read fields such as isEnabled themselves.
                    return JsonConvert.DeserializeObject<Dictionary<string, JObject>>(
                        storeData["toolStates"].ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors go only to debug output, so the caller gets the same empty result for a
                // broken file as for a missing one.
                System.Diagnostics.Debug.WriteLine($"[PegBoard] Error reading .pegboard-store.json: {ex.Message}");
            }

            return new Dictionary<string, JObject>();
        }

        /// <summary>
        /// Check if workspaces exist
        /// </summary>
        public static bool WorkspacesExist()
        {
            string workspacesDir = GetWorkspacesDir();
            return Directory.Exists(workspacesDir);
        }

        public static bool LoadToolsFromFilesystem()
        {
            // Clearing first means tools deleted from disk disappear on reload, and a reload that
            // throws midway keeps only the tools read so far.
            Tools.Clear();
            lastError = null;

            string toolsDir = GetRevitToolsDir();

            // A missing folder is created and treated as success with zero tools. lastError then
            // carries an informational note, so the return value, not lastError, is what signals
            // failure.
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
                lastError = "No Revit tools directory found - created new directory";
                return true; // Not an error, just no tools yet
            }

            try
            {
                // Get tool states from .pegboard-store.json to filter disabled tools
                var toolStates = GetToolStates();
                
                // Each immediate subfolder is one candidate tool, and nested folders are not
                // searched. Tool states are read once per load, so toggling a tool in the app
                // takes effect only on the next reload.
                foreach (var toolDir in Directory.GetDirectories(toolsDir))
                {
                    var metadataFile = Path.Combine(toolDir, "metadata.json");
                    
                    if (!File.Exists(metadataFile))
                    {
                        continue;
                    }

                    // Any failure inside this block skips just this folder through the inner
                    // catch. Examples are malformed JSON and an isEnabled value that cannot
                    // convert to bool.
                    try
                    {
                        // Load tool directly from its location (folder name is tool ID)
                        string toolId = Path.GetFileName(toolDir);
                        
                        string json = File.ReadAllText(metadataFile, System.Text.Encoding.UTF8);
                        
                        // Parse metadata to verify it's a Revit tool
                        var metadata = JsonConvert.DeserializeObject<ToolMetadata>(json);
                        
                        // The match is exact and case-sensitive. A software_type of "Revit", a
                        // missing field or a file whose JSON is the literal null all cause the
                        // folder to be skipped.
                        if (metadata == null || metadata.SoftwareType != "revit")
                        {
                            continue; // Skip non-Revit tools
                        }
                        
                        // Check if tool is enabled in .pegboard-store.json
                        bool isEnabled = true;
                        // A tool stays enabled unless its state entry has isEnabled present and
                        // false. Example: toolStates {"abc": {"isEnabled": false}} drops folder
                        // abc, while {"abc": {}} or no entry at all keeps it.
                        if (toolStates.ContainsKey(toolId))
                        {
                            var toolState = toolStates[toolId];
                            if (toolState["isEnabled"] != null)
                            {
                                isEnabled = toolState.Value<bool>("isEnabled");
                            }
                        }
                        
                        if (!isEnabled)
                        {
                            System.Diagnostics.Debug.WriteLine($"[PegBoard] Skipping disabled tool: {metadata.Name} ({toolId})");
                            continue; // Skip disabled tools
                        }
                        
                        // Create tool object with the parsed data
                        DateTime lastModified = DateTime.Now;
                        // A missing or unparseable updated_at falls back to the load time.
                        // TryParse already converts a UTC-suffixed string to local time, and
                        // ToLocalTime leaves that unchanged. A string without an offset comes back
                        // Unspecified, and ToLocalTime treats it as UTC.
                        if (DateTime.TryParse(metadata.UpdatedAt, out DateTime parsedDate))
                        {
                            lastModified = parsedDate.ToLocalTime();
                        }
                        
                        // Null name and description are replaced with defaults before they reach
                        // the Tool.
                        var tool = new Tool(
                            toolId,
                            metadata.Name ?? "Untitled Tool",
                            metadata.Description ?? "",
                            lastModified,
                            toolDir // Store the tool directory path
                        );
                        
                        // Verify this is actually a valid Revit tool before adding
                        if (tool.Exists() && !string.IsNullOrEmpty(toolId))
                        {
                            // The folder name keys the entry. Folder names in one directory are
                            // distinct, so within a single load no tool overwrites another.
                            Tools[toolId] = tool;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Skip tools that fail to load, don't crash the whole loading process
                        System.Diagnostics.Debug.WriteLine("Error loading tool from " + toolDir + ": " + ex.Message);
                        continue;
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // Reached only for errors outside the per-folder try, such as failing to list the
                // directory. The user sees a dialog and the caller gets false.
                lastError = ex.Message;
                TaskDialog.Show("PegBoard Error", 
                    $"Error loading tools: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns a new list on each call. Matching is a case-insensitive substring test on name
        /// or description: filter "wall" finds a tool named "Wall Tagger". A null or empty filter
        /// returns every tool.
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

        /// <summary>
        /// A null id throws from the dictionary lookup. An unknown id returns null, which
        /// ExecuteTool reports as tool not found.
        /// </summary>
        public static Tool GetTool(string id)
        {
            return Tools.TryGetValue(id, out var tool) ? tool : null;
        }

        public static int ToolCount => Tools.Count;
        
        public static string LastError => lastError;

        /// <summary>
        /// Execute a tool with the provided Revit application instance
        /// </summary>
        public static bool ExecuteTool(string toolId, Autodesk.Revit.UI.UIApplication app)
        {
            // Temporarily store the current UI app
            var previousUiApp = uiApp;
            // The previous application is restored in finally even when the inner call throws, so
            // a per-call application does not linger for later one-argument calls.
            uiApp = app;
            
            try
            {
                return ExecuteTool(toolId);
            }
            finally
            {
                // Restore previous UI app
                uiApp = previousUiApp;
            }
        }

        /// <summary>
        /// Execute a pyRevit tool and send error to PegBoard if it fails
        /// </summary>
        public static bool ExecuteTool(string toolId)
        {
            // Checks run in order: registry lookup, the tool's own Exists check, then the presence
            // of a Revit application.
            var tool = GetTool(toolId);
            
            // An unknown id shows a notice, then the send-or-cancel dialog from
            // SendErrorToPegBoard, with "Unknown Tool" as the name.
            if (tool == null)
            {
                string errorMsg = $"Tool not found: {toolId}";
                TaskDialog.Show("PegBoard", errorMsg);
                SendErrorToPegBoard(toolId, "Unknown Tool", errorMsg);
                return false;
            }

            if (!tool.Exists())
            {
                string errorMsg = $"Tool file not found: {tool.FilePath}";
                TaskDialog.Show("PegBoard", errorMsg);
                SendErrorToPegBoard(toolId, tool.Name, errorMsg);
                return false;
            }

            // Checked after the tool checks, so a missing tool is reported even when no
            // application is set. This branch shows a dialog only and sends nothing.
            if (uiApp == null)
            {
                TaskDialog.Show("PegBoard", "Revit application not initialized. Please use the Execute Tool command from the ribbon.");
                return false;
            }
            
            // Analyze dependencies before execution
            var dependencyAnalysis = DependencyManager.AnalyzeDependencies(tool.FilePath);
            
            // An invalid analysis stops the run before any engine or transaction exists, so the
            // model is untouched. The error is offered to the app only when the store file exists.
            if (!dependencyAnalysis.IsValid)
            {
                // Block execution and show dependency error
                string dependencyError = DependencyManager.GetDependencyErrorMessage(dependencyAnalysis);
                var dependencyDialog = new TaskDialog("Dependency Error");
                dependencyDialog.MainInstruction = $"Tool '{tool.Name}' has dependency issues";
                dependencyDialog.MainContent = dependencyError;
                dependencyDialog.ExpandedContent = $"Validation Result: {dependencyAnalysis.ValidationMessage}\n\n" +
                                                 "IronPython Limitation: This tool uses Python packages that are not compatible with IronPython. " +
                                                 "Please modify the tool to use only standard library modules or .NET/CLR assemblies.";
                dependencyDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                dependencyDialog.Show();
                
                // Send detailed dependency error to PegBoard if installed
                if (IsPegBoardAppInstalled())
                {
                    SendErrorToPegBoard(toolId, tool.Name, $"Dependency Error: {dependencyAnalysis.ValidationMessage}");
                }
                
                return false;
            }
            
            // Update tool metadata with analyzed dependencies using the dependency manager
            try
            {
                // Writing the analyzed dependencies into the tool's metadata is best effort. Any
                // exception is swallowed and the run continues.
                var metadataDependencies = DependencyManager.GenerateDependencyMetadata(dependencyAnalysis);
                DependencyManager.UpdateMetadataWithDependencies(
                    Path.GetDirectoryName(tool.FilePath), 
                    metadataDependencies);
            }
            catch (Exception)
            {
                // Continue execution even if metadata update fails
            }
            
            // doc and uidoc stay null when no document is open. The script still runs, but without
            // a transaction and without doc or uidoc set from C#.
            Document doc = null;
            UIDocument uiDoc = null;
            
            if (uiApp.ActiveUIDocument != null)
            {
                uiDoc = uiApp.ActiveUIDocument;
                doc = uiDoc.Document;
            }

            Transaction transaction = null;
            
            try
            {
                // Read the tool script
                string script = File.ReadAllText(tool.FilePath);

                // Create IronPython engine
                var engine = Python.CreateEngine();
                // A new engine and scope are created on every run, so variables and imported
                // modules from one run do not carry over to the next.
                var scope = engine.CreateScope();
                
                // Initialize IronPython standard library and search paths
                var searchPaths = engine.GetSearchPaths();
                
                // Add IronPython's bundled standard library from assembly location
                string ironPythonAssemblyPath = typeof(Python).Assembly.Location;
                // After the engine's default search paths come, in this order: a Lib folder beside
                // the IronPython assembly, the IronPython 2.7 install under Program Files (x86),
                // then a Lib folder beside this assembly. Each is added only if it exists, and
                // imports take the first match in list order.
                string ironPythonDir = Path.GetDirectoryName(ironPythonAssemblyPath);
                string ironPythonLibPath = Path.Combine(ironPythonDir, "Lib");
                
                if (Directory.Exists(ironPythonLibPath))
                {
                    searchPaths.Add(ironPythonLibPath);
                }
                
                // Add Program Files IronPython installation
                string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                string ironPython27Lib = Path.Combine(programFilesX86, "IronPython 2.7", "Lib");
                if (Directory.Exists(ironPython27Lib))
                {
                    searchPaths.Add(ironPython27Lib);
                }
                
                // Add the loader assembly's Python lib
                string pegboardLibPath = Path.Combine(
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    "Lib"
                );
                if (Directory.Exists(pegboardLibPath))
                {
                    searchPaths.Add(pegboardLibPath);
                }
                
                // The paths must be set before the stub setup, the prelude and the tool run,
                // because imports resolve against them at execution time.
                engine.SetSearchPaths(searchPaths);
                
                // Initialize IronPython standard library module stubs
                IronPythonStdLib.InitializeStandardLibrary(engine, scope);
                
                // Set up global variables that tools might expect
                var builtinScope = Python.GetBuiltinModule(engine);

                // Putting __revit__ in the builtin module makes it visible from any module the
                // tool imports, not only from the script's own globals.
                builtinScope.SetVariable("__revit__", uiApp);

                scope.SetVariable("__revit__", uiApp);
                scope.SetVariable("__file__", tool.FilePath ?? "<unknown>");
                scope.SetVariable("__name__", "__main__");
                // doc and uidoc are set only when a document is open. Otherwise the prelude binds
                // them to None, so tools can test them instead of hitting a NameError.
                if (doc != null) scope.SetVariable("doc", doc);
                if (uiDoc != null) scope.SetVariable("uidoc", uiDoc);
                scope.SetVariable("uiapp", uiApp);
                scope.SetVariable("app", uiApp.Application);

                // Import common Revit API namespaces and set up environment
                engine.CreateScriptSourceFromString(@"
import clr
clr.AddReference('RevitAPI')
clr.AddReference('RevitAPIUI')
from Autodesk.Revit.DB import *
from Autodesk.Revit.UI import *

# Initialize variables that may be None if not provided by C#
doc = globals().get('doc', None)
uidoc = globals().get('uidoc', None)
__commanddata__ = None
__elements__ = None

# Helper functions for backend services
def call_backend_service(service_type, params):
    '''
    Call PegBoard backend services (requires Plus subscription or higher)

    Args:
        service_type: Service type (e.g., 'rendering', 'floorplan', etc.)
        params: Service-specific parameters dict

    Returns:
        dict with service response (format varies by service)

    Example (rendering service):
        result = call_backend_service('rendering', {
            'prompt': 'photorealistic architectural render',
            'imageBase64': base64_image,
            'mimeType': 'image/jpeg'
        })
        rendered_image = result['imageBase64']

    Example (future services):
        result = call_backend_service('floorplan', {
            'imageBase64': floor_plan_image
        })
    '''
    import time
    try:
        import clr
        clr.AddReference('System')
        clr.AddReference('System.Net.Http')
        clr.AddReference('Newtonsoft.Json')
        import System
        from System import TimeSpan, Environment, PlatformID
        from System.Net.Http import HttpClient, StringContent
        from System.Text import Encoding
        from Newtonsoft.Json import JsonConvert
        from Newtonsoft.Json.Linq import JObject
        from System.IO import File, Path
    except:
        raise Exception('Failed to load required .NET libraries')

    # Get auth token from .pegboard-store.json
    # Detect platform and construct store path using .NET
    from System.IO import Directory
    user_profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
    platform_id = Environment.OSVersion.Platform

    if platform_id == PlatformID.MacOSX or (platform_id == PlatformID.Unix and Directory.Exists(Path.Combine(user_profile, 'Library'))):
        # macOS
        store_dir = Path.Combine(user_profile, 'Library', 'Application Support', 'com.pegboard')
    elif platform_id == PlatformID.Unix:
        # Linux
        store_dir = Path.Combine(user_profile, '.config', 'com.pegboard')
    else:
        # Windows (Revit is Windows-only, so this is the most common path)
        store_dir = Path.Combine(user_profile, 'AppData', 'Roaming', 'com.pegboard')

    store_file = Path.Combine(store_dir, '.pegboard-store.json')

    if not File.Exists(store_file):
        raise Exception('PegBoard not configured. Please open PegBoard app and log in.')

    # Read and parse JSON using Newtonsoft.Json
    store_text = File.ReadAllText(store_file)
    store_obj = JObject.Parse(store_text)

    auth_token = store_obj['settings']['authToken']
    access_token = str(auth_token['access_token'])
    # Use ToObject to properly convert large Int64 timestamp
    expires_at = auth_token['expires_at'].ToObject[System.Int64]()

    if not access_token:
        raise Exception('Not authenticated. Please log in to PegBoard app.')

    if time.time() * 1000 > expires_at:
        raise Exception('Token expired. Please open PegBoard app to refresh.')

    # Get API endpoint from store, fallback to production
    settings = store_obj['settings']
    api_base = 'https://api.scriptdock.example'
    try:
        api_endpoint_token = settings['apiEndpoint']
        if api_endpoint_token is not None:
            api_base = str(api_endpoint_token)
    except:
        pass

    url = api_base + '/services/' + service_type

    client = HttpClient()
    client.Timeout = TimeSpan.FromSeconds(120)
    client.DefaultRequestHeaders.Authorization = System.Net.Http.Headers.AuthenticationHeaderValue('Bearer', access_token)

    # Serialize params using Newtonsoft.Json
    json_content = JsonConvert.SerializeObject(params)
    content = StringContent(json_content, Encoding.UTF8, 'application/json')

    response = client.PostAsync(url, content).Result
    response_text = response.Content.ReadAsStringAsync().Result

    if response.StatusCode == System.Net.HttpStatusCode.Unauthorized:
        raise Exception('Authentication expired. Please open PegBoard app to refresh.')
    elif response.StatusCode == System.Net.HttpStatusCode.Forbidden:
        raise Exception('Service requires Plus subscription or higher. Please upgrade in PegBoard app.')
    elif not response.IsSuccessStatusCode:
        try:
            error_obj = JObject.Parse(response_text)
            error_msg = str(error_obj['error']) if error_obj['error'] else response_text
        except:
            error_msg = response_text
        raise Exception('Service error (' + str(System.Int32(response.StatusCode)) + '): ' + error_msg)

    # Return parsed JObject
    return JObject.Parse(response_text)
", Microsoft.Scripting.SourceCodeKind.Statements).Execute(scope);
                
                // The prelude just executed in this scope loaded the Revit API assemblies,
                // star-imported their DB and UI namespaces and set __commanddata__ and
                // __elements__ to None. It also defined call_backend_service, which reads an
                // access token and its millisecond expiry from the store file and raises if the
                // token is empty or expired. That helper posts params as JSON with a bearer header
                // to the configured base plus /services/ and the service type, so 'rendering' ends
                // in /services/rendering. It waits up to 120 seconds and raises distinct errors
                // for 401, 403 and other failures.
                if (doc != null)
                {
                    // One transaction named after the tool spans the whole script, so all its
                    // model changes commit or roll back together.
                    transaction = new Transaction(doc, $"PegBoard: {tool.Name}");
                    transaction.Start();
                }
                
                // Execute the tool
                engine.CreateScriptSourceFromString(script, Microsoft.Scripting.SourceCodeKind.Statements).Execute(scope);
                
                // Commit happens only while the transaction is still started; the object is
                // disposed in finally either way.
                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                {
                    transaction.Commit();
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // A failure in the prelude or the tool rolls back everything the script changed.
                // Example: a script that moves three walls and then raises leaves all three walls
                // unmoved.
                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                {
                    transaction.RollBack();
                }
                
                // With the app installed, the short message appears inside the send dialog.
                // Without it, the full text with exception type and stack trace goes to a plain
                // dialog instead.
                string errorMessage = $"Error executing {tool.Name}: {ex.Message}";
                string fullError = $"Error executing {tool.Name}:\n\nMessage: {ex.Message}\n\nType: {ex.GetType().Name}\n\nStack Trace:\n{ex.StackTrace}";
                
                // Send error to PegBoard if app is installed
                if (IsPegBoardAppInstalled())
                {
                    SendErrorToPegBoard(toolId, tool.Name, errorMessage);
                }
                else
                {
                    TaskDialog.Show("Tool Execution Error", fullError);
                }
                
                return false;
            }
            finally
            {
                // Disposal runs on every path, after commit, rollback or an early exception.
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Send error information to PegBoard app for analysis and help
        /// </summary>
        private static void SendErrorToPegBoard(string toolId, string toolName, string errorMessage)
        {
            // Any failure while showing the dialog or launching the URL is caught here and
            // reported in a plain dialog instead of reaching ExecuteTool.
            try
            {
                // Show error dialog first
                var dialog = ShowErrorDialog(toolName, errorMessage);
                
                // Cancel sends nothing. On OK the Revit version is appended to the message
                // ("Unknown" when no application is set). Both values are percent-encoded so
                // spaces and newlines survive in the query: toolId "my tool" becomes
                // tool=my%20tool.
                if (dialog == TaskDialogResult.Ok)
                {
                    // Get Revit version
                    string revitVersion = uiApp?.Application?.VersionNumber ?? "Unknown";
                    
                    // Build error context
                    string fullError = errorMessage + "\nRevit " + revitVersion;
                    
                    // Create pegboard:// URL with error details
                    var urlBuilder = new System.Text.StringBuilder();
                    urlBuilder.Append($"tool={System.Uri.EscapeDataString(toolId)}");
                    urlBuilder.Append($"&error={System.Uri.EscapeDataString(fullError)}");
                    
                    string pegboardUrl = $"pegboard://error?{urlBuilder.ToString()}";
                    
                    // Open pegboard:// URL to send error to app
                    var processInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = pegboardUrl,
                        UseShellExecute = true
                    };
                    
                    // UseShellExecute hands the custom-scheme URL to whatever handler Windows has
                    // registered for it. With none registered, Process.Start throws and the catch
                    // below shows the reason.
                    System.Diagnostics.Process.Start(processInfo);
                }
            }
            catch (Exception ex)
            {
                // Fallback to basic error dialog if URL scheme fails
                TaskDialog.Show("PegBoard", $"Could not send error to PegBoard app: {ex.Message}");
            }
        }

        /// <summary>
        /// Show error dialog with send option
        /// </summary>
        private static TaskDialogResult ShowErrorDialog(string toolName, string errorMessage)
        {
            // Ok is the default button, so pressing Enter chooses to send.
            var dialog = new TaskDialog("Tool Execution Error");
            dialog.MainInstruction = $"Tool: {toolName}";
            dialog.MainContent = $"Error Details:\n{errorMessage}\n\nClick 'OK' to send error details to PegBoard for help";
            dialog.CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel;
            dialog.DefaultButton = TaskDialogResult.Ok;
            
            return dialog.Show();
        }

        /// <summary>
        /// Open PegBoard app
        /// </summary>
        public static void OpenPegBoardApp()
        {
            // Launches the bare scheme through the shell so the registered app opens; a failure
            // shows a dialog instead of throwing.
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
                TaskDialog.Show("PegBoard", $"Could not open PegBoard app: {ex.Message}");
            }
        }

        /// <summary>
        /// Get tool script path for direct execution
        /// </summary>
        public static string GetToolPath(string toolId)
        {
            // The path is built, not checked: it names tool.py inside the tool's folder whether or
            // not that file or tool exists.
            string toolsDir = GetRevitToolsDir();
            return Path.Combine(toolsDir, toolId, "tool.py");
        }
    }
}
