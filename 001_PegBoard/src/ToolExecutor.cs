using System.IO;
using Autodesk.Revit.UI;

namespace PegBoard
{
    /// <summary>
    /// External event handler for executing tools
    /// </summary>
    public class ToolExecutor : IExternalEventHandler
    {
        /// <summary>
        /// Holds a single pending id. A second ExecuteTool call before Revit runs the event
        /// overwrites it, so only the latest request runs.
        /// </summary>
        private string _toolId;
        private static ExternalEvent _externalEvent;
        private static ToolExecutor _instance;

        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        public static ToolExecutor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ToolExecutor();
                }
                return _instance;
            }
        }

        private ToolExecutor()
        {
        }

        /// <summary>
        /// Initializes the external event handler
        /// </summary>
        public static void Initialize()
        {
            // ExternalEvent.Create needs a valid API context, which is why this is called from
            // OnStartup. Repeated calls keep the first event.
            if (_instance == null)
            {
                _instance = new ToolExecutor();
            }

            if (_externalEvent == null)
            {
                _externalEvent = ExternalEvent.Create(_instance);
            }
        }

        /// <summary>
        /// Execute a tool in the Revit context
        /// </summary>
        public void Execute(UIApplication app)
        {
            // Execute can run with no id set, and it is then a no-op. The id is cleared after the
            // run so a stray Raise does not repeat the tool.
            if (!string.IsNullOrEmpty(_toolId))
            {
                // Initialize ToolManager with current UIApplication
                ToolManager.Initialize(app);

                // Execute the tool
                ToolManager.ExecuteTool(_toolId);

                _toolId = null;
            }
        }

        /// <summary>
        /// Get the name of this handler
        /// </summary>
        public string GetName()
        {
            return "PegBoard Tool Executor";
        }

        /// <summary>
        /// Request execution of a tool
        /// </summary>
        public void ExecuteTool(string toolId)
        {
            // Getting Instance alone does not create the event, so without Initialize every
            // request stops here.
            if (_externalEvent == null)
            {
                TaskDialog.Show("PegBoard", "Tool executor not initialized. Please restart Revit.");
                return;
            }

            _toolId = toolId;
            // Raise only queues the request. Revit later calls Execute on its API thread, where
            // the tool runs.
            _externalEvent.Raise();
        }
    }
}
