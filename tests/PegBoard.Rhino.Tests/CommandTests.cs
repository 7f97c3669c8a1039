/*
 * Drives the Rhino host process through RhinoWorkspace.Type, which types command names and prompt
 * answers, and checks the printed lines. The host loads tools on startup, so PegBoardExecute
 * offers them as options right away. The tests cover cancelling with no answer, toggling the
 * panel, reloading with a count or the last error, and running a chosen tool, including one listed
 * after a name the command line rejects as an option.
 */
using System.IO;
using Xunit;

namespace PegBoard.Rhino.Tests
{
    [Collection("PegBoard state")]
    public class CommandTests
    {
        [Fact]
        public void OnLoadLoadsToolsSoExecuteOffersThemAndNoAnswerCancels()
        {
            using var workspace = new RhinoWorkspace();
            workspace.AddTool("hello", "pass\n", name: "Hello Tool");

            // The empty answer cancels the prompt, and the option list shows the name "Hello Tool"
            // with its space replaced by an underscore.
            var printed = workspace.Type("PegBoardExecute", "");

            Assert.Contains("Select a tool to execute ( Hello_Tool ):", printed);
            Assert.Contains("[Rhino] PegBoardExecute: Cancel", printed);
        }

        [Fact]
        public void PegBoardOpensHiddenPanelAndClosesShownOne()
        {
            using var workspace = new RhinoWorkspace();

            // Typing PegBoard twice opens the panel and then closes it, and both runs succeed.
            var printed = workspace.Type("PegBoard", "PegBoard");

            Assert.Contains("[Rhino] Panel PegBoard opened\n[Rhino] PegBoard: Success\n[Rhino] Panel PegBoard closed\n[Rhino] PegBoard: Success", printed);
        }

        [Fact]
        public void ReloadPrintsCountOrFailureWithLastError()
        {
            using var workspace = new RhinoWorkspace();
            workspace.AddTool("one", "pass\n");
            workspace.AddTool("two", "pass\n");

            Assert.Contains("Successfully loaded 2 tools\n[Rhino] PegBoardReload: Success", workspace.Type("PegBoardReload"));

            // Replacing the workspaces folder with a plain file makes creating the tools directory
            // fail on the next reload.
            Directory.Delete(Path.Combine(workspace.DataDir, "workspaces"), true);
            File.WriteAllText(Path.Combine(workspace.DataDir, "workspaces"), "not a folder");

            var printed = workspace.Type("PegBoardReload");
            Assert.Contains("Failed to load tools: Failed to create tools directory:", printed);
            Assert.Contains("[Rhino] PegBoardReload: Failure", printed);
        }

        [Fact]
        public void ExecuteRunsTheChosenToolAndFailsWithIt()
        {
            using var workspace = new RhinoWorkspace();
            workspace.AddTool("first", "pass\n", name: "First");
            workspace.AddTool("writer", @"from System.IO import File, Path
if __name__ == '__main__':
    File.WriteAllText(Path.Combine(Path.GetDirectoryName(__file__), 'out.txt'), str(doc.RuntimeSerialNumber))
", name: "Write File");
            workspace.AddTool("broken", "raise ValueError('boom')\n", name: "Broken");

            // The lower-case answer "write_file" still selects "Write File"; the second run picks
            // the failing tool.
            var printed = workspace.Type("PegBoardExecute", "write_file", "PegBoardExecute", "Broken");

            Assert.Contains("Executing: Write File\n[Rhino] PegBoardExecute: Success", printed);
            // The tool writes doc.RuntimeSerialNumber, which is 1 for the host's document.
            Assert.Equal("1", File.ReadAllText(Path.Combine(workspace.ToolDir("writer"), "out.txt")));
            // The script's exception message is printed and the command ends in Failure.
            Assert.Contains("Error executing Broken: boom\n[Rhino] PegBoardExecute: Failure", printed);
        }

        [Fact]
        public void ExecuteRunsTheChosenToolWhenAnEarlierNameIsNoOption()
        {
            using var workspace = new RhinoWorkspace();
            workspace.AddTool("x", "pass\n");
            workspace.AddTool("y", "pass\n");
            // The host lists tool folders in the file system's order; the first listed gets a name
            // that the command line rejects as an option.
            var listed = Directory.GetDirectories(Path.GetDirectoryName(workspace.ToolDir("x")));
            workspace.AddTool(Path.GetFileName(listed[0]), "pass\n", name: "2D-Grid");
            workspace.AddTool(Path.GetFileName(listed[1]), "pass\n", name: "Second");

            var printed = workspace.Type("PegBoardExecute", "Second");

            // Only "Second" is offered, and choosing it still runs that tool.
            Assert.Contains("Select a tool to execute ( Second ):\nExecuting: Second\n", printed);
        }

        [Fact]
        public void ExecuteCancelsWithoutTools()
        {
            using var workspace = new RhinoWorkspace();

            // With no tools, the command cancels without prompting.
            Assert.Contains("No tools available\n[Rhino] PegBoardExecute: Cancel", workspace.Type("PegBoardExecute"));
        }
    }
}
