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
            return RunHost("Rhino.dll PegBoard.Rhino.dll", lines);
        }
    }
}
