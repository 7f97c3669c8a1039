/*
 * Calls ToolManager directly in a Rhino workspace. Loading keeps only tools whose software type is
 * exactly "rhino", that have a tool.py, and that the store does not disable. Filtering matches
 * name or description in any case. ExecuteTool reports false both when the script raises and when
 * no tool has the given id. The "PegBoard state" collection runs these tests serially because each
 * test replaces HOME and the loaded tools are shared.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PegBoard.Rhino.Tests
{
    [Collection("PegBoard state")]
    public class ToolManagerTests
    {
        [Fact]
        public void LoadKeepsEnabledRhinoToolsWithScript()
        {
            using var workspace = new RhinoWorkspace();
            workspace.AddTool("kept", "pass\n");
            workspace.AddTool("revit", "pass\n", softwareType: "revit");
            // "Rhino" with a capital letter does not match and is dropped.
            workspace.AddTool("capital", "pass\n", softwareType: "Rhino");
            workspace.AddTool("disabled", "pass\n");
            // A null script writes metadata only, so the tool has no tool.py and is skipped.
            workspace.AddTool("noscript", null);
            File.WriteAllText(Path.Combine(workspace.DataDir, ".pegboard-store.json"),
                "{\"toolStates\": {\"disabled\": {\"isEnabled\": false}, \"kept\": {\"isEnabled\": true}}}");

            Assert.True(ToolManager.LoadToolsFromFilesystem());

            Assert.Equal(new[] { "kept" }, ToolManager.GetTools().Select(t => t.Id));
        }

        [Fact]
        public void FilterMatchesNameOrDescriptionIgnoringCase()
        {
            using var workspace = new RhinoWorkspace();
            workspace.AddTool("mesher", "pass\n", name: "Mesh Cleaner", description: "Fixes meshes");
            workspace.AddTool("curves", "pass\n", name: "Curve Joiner", description: "Joins CURVES");
            ToolManager.LoadToolsFromFilesystem();

            Assert.Equal(new[] { "mesher" }, ToolManager.GetTools("MESH").Select(t => t.Id));
            Assert.Equal(new[] { "curves" }, ToolManager.GetTools("curves").Select(t => t.Id));
            // No name or description contains "surface", so the result is empty.
            Assert.Empty(ToolManager.GetTools("surface"));
        }

        [Fact]
        public void ExecuteReturnsFalseForFailingScriptOrUnknownTool()
        {
            using var workspace = new RhinoWorkspace();
            // The undefined name raises at run time, not during loading.
            workspace.AddTool("broken", "undefined_name\n");
            ToolManager.LoadToolsFromFilesystem();

            Assert.False(ToolManager.ExecuteTool("broken"));
            // "missing" was never loaded, so it fails without running anything.
            Assert.False(ToolManager.ExecuteTool("missing"));
        }
    }
}
