using System.Runtime.CompilerServices;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.UI;

namespace PegBoard
{
    public class PegBoardPlugin : Rhino.PlugIns.PlugIn
    {
        /// <summary>
        /// Exposes the single plug-in object through Instance for panel registration.
        /// </summary>
        public PegBoardPlugin()
        {
            Instance = this;
        }

        public static PegBoardPlugin Instance { get; private set; }

        // Override OnLoad to perform any actions after the plugin is loaded.
        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Initialize tool manager and load initial tools
            ToolManager.LoadToolsFromFilesystem();

            return Rhino.PlugIns.LoadReturnCode.Success;
        }


    }
}
