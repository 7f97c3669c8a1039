/*
 * Checks that ShowPanelCommand toggles the PegBoard dockable pane. The pane is registered under
 * PegBoardApplication.PaneId before the command data and the pane are looked up. The first run
 * shows the pane and the second hides it, and both return Succeeded.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PegBoard.Commands;
using Xunit;

namespace PegBoard.Revit.Tests
{
    public class ShowPanelCommandTests
    {
        [Fact]
        public void ShowsHiddenPaneAndHidesShownOne()
        {
            var controlled = new UIControlledApplication();
            controlled.RegisterDockablePane(PegBoardApplication.PaneId, "PegBoard", new PegBoardPaneProvider());
            var commandData = new ExternalCommandData(new UIApplication(controlled));
            var pane = commandData.Application.GetDockablePane(PegBoardApplication.PaneId);
            var message = "";

            Assert.Equal(Result.Succeeded, new ShowPanelCommand().Execute(commandData, ref message, new ElementSet()));
            Assert.True(pane.IsShown());

            Assert.Equal(Result.Succeeded, new ShowPanelCommand().Execute(commandData, ref message, new ElementSet()));
            Assert.False(pane.IsShown());
        }
    }
}
