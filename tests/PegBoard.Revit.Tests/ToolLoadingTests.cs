/*
 * Tests ToolManager loading and name filtering in a Revit workspace. The tests share the "PegBoard
 * state" collection, which runs serially because each workspace replaces the process's HOME and
 * ToolManager holds the loaded tools between calls.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PegBoard.Revit.Tests
{
    [Collection("PegBoard state")]
    public class ToolLoadingTests
    {
        [Fact]
        public void LoadKeepsEnabledRevitToolsWithScriptAndMetadata()
        {
            using var workspace = new RevitWorkspace();
            workspace.AddTool("kept", "pass\n");
            workspace.AddTool("rhino", "pass\n", softwareType: "rhino");
            // A software type of "Revit" with a capital letter is dropped, so only the exact
            // "revit" matches.
            workspace.AddTool("capital", "pass\n", softwareType: "Revit");
            workspace.AddTool("disabled", "pass\n");
            // Metadata without a tool.py is skipped.
            workspace.AddTool("noscript", null);
            // A folder with a script but no metadata.json is skipped as well.
            Directory.CreateDirectory(workspace.ToolDir("nometadata"));
            File.WriteAllText(Path.Combine(workspace.ToolDir("nometadata"), "tool.py"), "pass\n");
            // The store disables "disabled" and explicitly enables "kept".
            File.WriteAllText(Path.Combine(workspace.DataDir, ".pegboard-store.json"),
                "{\"toolStates\": {\"disabled\": {\"isEnabled\": false}, \"kept\": {\"isEnabled\": true}}}");

            Assert.True(ToolManager.LoadToolsFromFilesystem());

            Assert.Equal(new[] { "kept" }, ToolManager.GetTools().Select(t => t.Id));
        }

        [Fact]
        public void FilterMatchesNameOrDescriptionIgnoringCase()
        {
            using var workspace = new RevitWorkspace();
            workspace.AddTool("tagger", "pass\n", name: "Wall Tagger", description: "Tags walls");
            workspace.AddTool("counter", "pass\n", name: "Door Counter", description: "Counts DOORS");
            ToolManager.LoadToolsFromFilesystem();

            Assert.Equal(new[] { "tagger" }, ToolManager.GetTools("WALL").Select(t => t.Id));
            Assert.Equal(new[] { "counter" }, ToolManager.GetTools("doors").Select(t => t.Id));
            Assert.Empty(ToolManager.GetTools("window"));
            // An empty filter returns both loaded tools.
            Assert.Equal(2, ToolManager.GetTools("").Count);
        }
    }
}
