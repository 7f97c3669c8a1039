/*
 * Runs Revit tools end to end through RevitWorkspace.RunTool, which opens model.rvt, loads tools,
 * presses Run and lets raised events execute while capturing standard output. The tests check that
 * each run is wrapped in a transaction named "PegBoard: " plus the tool name, which is committed
 * on success and rolled back on error. They also check that dependency analysis blocks numpy
 * before any line runs, that analysed dependencies are saved into metadata.json, and that the
 * backend helper needs a stored, unexpired token.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PegBoard.Revit.Tests
{
    [Collection("PegBoard state")]
    public class ToolRunTests
    {
        [Fact]
        public void ToolRunsInTheOpenDocumentAndItsTransactionIsCommitted()
        {
            using var workspace = new RevitWorkspace();
            // The script only writes when __name__ is '__main__', and the file it writes is named
            // from doc.PathName, so the test also proves that the open document is bound as doc
            // and that __file__ is the tool.py path.
            workspace.AddTool("writer", "from System.IO import File\nif __name__ == '__main__':\n    File.WriteAllText(doc.PathName + '.txt', __file__)\n", name: "Writer");

            var printed = workspace.RunTool("writer");

            Assert.Equal(Path.Combine(workspace.ToolDir("writer"), "tool.py"), File.ReadAllText(workspace.HomeFile("model.rvt.txt")));
            Assert.Contains("Transaction 'PegBoard: Writer' committed", printed);
        }

        [Fact]
        public void FailingScriptIsRolledBackAndReported()
        {
            using var workspace = new RevitWorkspace();
            workspace.AddTool("broken", "raise ValueError('boom')\n", name: "Broken");

            var printed = workspace.RunTool("broken");

            Assert.Contains("Transaction 'PegBoard: Broken' rolled back", printed);
            Assert.Contains("Error executing Broken:", printed);
            Assert.Contains("boom", printed);
        }

        [Fact]
        public void ToolImportingNumpyIsStoppedBeforeItRuns()
        {
            using var workspace = new RevitWorkspace();
            var marker = workspace.HomeFile("ran.txt");
            // The marker is written before the numpy import, so an absent marker shows that the
            // tool was rejected by analysis rather than failing at the import.
            workspace.AddTool("numeric", $"from System.IO import File\nFile.WriteAllText(r'{marker}', 'ran')\nimport numpy\n", name: "Numeric");

            var printed = workspace.RunTool("numeric");

            Assert.False(File.Exists(marker));
            Assert.Contains("Tool 'Numeric' has dependency issues", printed);
            Assert.Contains("numpy: NumPy is not available in IronPython", printed);
            // Since the tool never starts, no transaction is opened or reported.
            Assert.DoesNotContain("Transaction", printed);
        }

        [Fact]
        public void ToolReadsCsvInForLoops()
        {
            using var workspace = new RevitWorkspace();
            var input = workspace.HomeFile("in.csv");
            var output = workspace.HomeFile("out.txt");
            // The quoted second field contains a comma, which the csv module must keep inside one
            // field.
            File.WriteAllText(input, "a,b\n1,\"x, y\"\n");
            // Text-mode open() needs the standard library's encodings package, which is not
            // served, so the tool reads through .NET.
            workspace.AddTool("reader", $@"import csv
from System.IO import File, StreamReader
class Lines:
    def __init__(self, path):
        self.reader = StreamReader(path)
    def readline(self):
        line = self.reader.ReadLine()
        return '' if line is None else line + '\n'
rows = []
for row in csv.reader(Lines(r'{input}')):
    rows.append('|'.join(row))
for record in csv.DictReader(Lines(r'{input}')):
    rows.append(record['b'])
File.WriteAllText(r'{output}', ';'.join(rows))
");

            workspace.RunTool("reader");

            // csv.reader gives the header "a|b" and the row "1|x, y", then DictReader adds the
            // single data row's "b" value, "x, y".
            Assert.Equal("a|b;1|x, y;x, y", File.ReadAllText(output));
        }

        [Fact]
        public void RunWritesAnalysedDependenciesIntoMetadata()
        {
            using var workspace = new RevitWorkspace();
            // Running the tool also rewrites its metadata.json with the analysis.
            workspace.AddTool("deps", "import csv\nimport clr\nclr.AddReference('RevitAPI')\n");

            workspace.RunTool("deps");

            var dependencies = JObject.Parse(File.ReadAllText(Path.Combine(workspace.ToolDir("deps"), "metadata.json")))["dependencies"];
            // The standard library modules are listed in the order they are imported.
            Assert.Equal(new[] { "csv", "clr" }, dependencies["standard_library"].ToObject<string[]>());
            Assert.Equal(new[] { "RevitAPI" }, dependencies["clr_references"].ToObject<string[]>());
            Assert.Equal("All dependencies available in IronPython environment", (string)dependencies["notes"]);
        }

        [Fact]
        public void BackendHelperStopsWithoutStoreAndOnExpiredToken()
        {
            using var workspace = new RevitWorkspace();
            // No store file exists yet, so the helper reports that PegBoard is not configured.
            workspace.AddTool("render", "call_backend_service('rendering', {'prompt': 'x'})\n");

            Assert.Contains("PegBoard not configured. Please open PegBoard app and log in.", workspace.RunTool("render"));

            // The auth store sits under HOME/.config, not under the workspace's data folder.
            var store = Path.Combine(workspace.Home, ".config", "com.pegboard", ".pegboard-store.json");
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            // An expires_at of 1000 counts as past, so the second run stops with the expired-token
            // message.
            File.WriteAllText(store, "{\"settings\": {\"authToken\": {\"access_token\": \"t\", \"expires_at\": 1000}, \"apiEndpoint\": \"http://127.0.0.1:9\"}}");

            Assert.Contains("Token expired. Please open PegBoard app to refresh.", workspace.RunTool("render"));
        }
    }
}
