using Autodesk.Revit.UI;

namespace PegBoard
{
    /// <summary>
    /// Provider for PegBoard's dockable pane
    /// </summary>
    public class PegBoardPaneProvider : IDockablePaneProvider
    {
        /// <summary>
        /// Revit calls this to build the pane, and each call creates a new panel instance.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // Create the panel
            data.FrameworkElement = new UI.PegBoardPanel();

            // Configure the pane
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Right
            };
        }
    }
}
