/*
 * Classifies the imports of a Python script against fixed tables for an IronPython host, and
 * writes the findings into a tool's metadata.json. AnalyzeDependencies reads the script line by
 * line and matches import, from-import and clr.AddReference forms with regular expressions. It
 * hands each top-level module name to CreateImportInfo, which sorts the name against three static
 * tables in a fixed order. The resulting DependencyAnalysis feeds GenerateDependencyMetadata,
 * whose ToolDependencies object UpdateMetadataWithDependencies stores under the "dependencies"
 * key, and it also feeds GetDependencyErrorMessage. No method changes the tables, and nothing is
 * kept between calls.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PegBoard
{
    /// <summary>
    /// Manages Python dependencies and validates imports for tools
    /// </summary>
    public static class DependencyManager
    {
        /// <summary>
        /// Known IronPython standard library modules
        /// </summary>
        private static readonly HashSet<string> StandardLibraryModules = new HashSet<string>
        {
            "__builtin__", "__main__", "sys", "os", "time", "datetime", "math",
            "random", "re", "json", "csv", "collections", "itertools", "functools",
            "operator", "copy", "pprint", "string", "textwrap", "unicodedata",
            "struct", "codecs", "encodings", "io", "types", "warnings", "weakref",
            "abc", "array", "binascii", "calendar", "cmath", "decimal", "fractions",
            "hashlib", "heapq", "hmac", "imp", "inspect", "keyword", "locale",
            "numbers", "pickle", "platform", "pstats", "queue", "repr", "select",
            "shutil", "signal", "socket", "stat", "subprocess", "tempfile", "thread",
            "threading", "timeit", "traceback", "uuid", "zipfile", "zlib",
            // Additional stdlib modules that IronPython supports
            "glob", "fnmatch", "linecache", "fileinput", "filecmp", "dircache",
            "xml", "xml.etree", "xml.etree.ElementTree", "xml.dom", "xml.sax",
            "urllib", "urllib2", "urlparse", "httplib", "BaseHTTPServer",
            "email", "mailbox", "mimetypes", "argparse", "getopt", "optparse",
            "unittest", "doctest",
            // IronPython-specific modules
            "clr", "System", "wpf"
        };

        /// <summary>
        /// Known .NET/CLR assemblies commonly used in Revit
        /// </summary>
        private static readonly HashSet<string> ClrAssemblies = new HashSet<string>
        {
            "RevitAPI", "RevitAPIUI", "RevitNodes", "RevitServices",
            "Autodesk", "Autodesk.Revit", "Autodesk.Revit.DB", "Autodesk.Revit.UI",
            "Autodesk.Revit.ApplicationServices", "Autodesk.Revit.Attributes",
            "Autodesk.Revit.Creation", "Autodesk.Revit.Exceptions",
            "System", "System.Windows", "System.Windows.Forms", "System.Drawing",
            "System.Collections", "System.Collections.Generic", "System.Linq",
            "System.IO", "System.Text", "System.Threading", "System.Diagnostics",
            "System.Reflection", "System.Runtime", "System.ComponentModel",
            "System.Data", "System.Xml", "System.Net", "System.Web",
            "PresentationCore", "PresentationFramework", "WindowsBase",
            "System.Windows.Controls", "System.Windows.Media", "System.Windows.Input",
            "System.Windows.Forms", "System.Drawing", "Microsoft", "Newtonsoft",
            "Newtonsoft.Json"
        };

        /// <summary>
        /// Known unsupported packages in IronPython with suggested alternatives
        /// </summary>
        private static readonly Dictionary<string, string> UnavailableModules = new Dictionary<string, string>
        {
            { "numpy", "NumPy is not available in IronPython. Consider using .NET's System.Numerics or Math libraries." },
            { "pandas", "Pandas is not available in IronPython. Consider using .NET's System.Data.DataTable." },
            { "matplotlib", "Matplotlib is not available in IronPython. Consider using .NET's System.Drawing for basic graphics." },
            { "scipy", "SciPy is not available in IronPython. Use .NET math libraries instead." },
            { "sklearn", "Scikit-learn is not available in IronPython." },
            { "tensorflow", "TensorFlow is not available in IronPython." },
            { "torch", "PyTorch is not available in IronPython." },
            { "cv2", "OpenCV is not available in IronPython. Consider using .NET imaging libraries." },
            { "PIL", "Pillow/PIL is not available in IronPython. Use System.Drawing instead." },
            { "Pillow", "Pillow is not available in IronPython. Use System.Drawing instead." },
            { "requests", "Requests is not available in IronPython. Use System.Net.WebClient or HttpWebRequest." },
            { "beautifulsoup4", "BeautifulSoup is not available in IronPython. Use System.Xml for XML/HTML parsing." },
            { "bs4", "BeautifulSoup is not available in IronPython. Use System.Xml for XML/HTML parsing." },
            { "flask", "Flask is not available in IronPython." },
            { "django", "Django is not available in IronPython." },
            { "sqlalchemy", "SQLAlchemy is not available in IronPython. Use System.Data for database access." },
            { "openpyxl", "Openpyxl is not available in IronPython. Use Microsoft.Office.Interop.Excel via CLR." },
            { "xlrd", "xlrd is not available in IronPython. Use Microsoft.Office.Interop.Excel via CLR." },
            { "xlwt", "xlwt is not available in IronPython. Use Microsoft.Office.Interop.Excel via CLR." }
        };

        /// <summary>
        /// Dependency analysis result
        /// </summary>
        public class DependencyAnalysis
        {
            /// <summary>
            /// Starts true and is set false only for a missing file, a read or parse exception, or
            /// a non-empty UnavailableModules or MissingModules list.
            /// </summary>
            public bool IsValid { get; set; }
            public string ValidationMessage { get; set; }
            /// <summary>
            /// One entry per module per statement, in file order, with no deduplication: a module
            /// imported on three lines gives three entries.
            /// </summary>
            public List<ImportInfo> Imports { get; set; } = new List<ImportInfo>();
            /// <summary>
            /// Top-level names found in none of the three tables (ImportType.Unknown), distinct
            /// after analysis.
            /// </summary>
            public List<string> MissingModules { get; set; } = new List<string>();
            /// <summary>
            /// Names that are keys of the static UnavailableModules dictionary, distinct after
            /// analysis. Inside the class, the bare name UnavailableModules means that dictionary,
            /// not this list.
            /// </summary>
            public List<string> UnavailableModules { get; set; } = new List<string>();
            /// <summary>
            /// Assembly names taken from clr.AddReference calls. They are not classified, only
            /// collected and deduplicated.
            /// </summary>
            public List<string> ClrReferences { get; set; } = new List<string>();
        }

        /// <summary>
        /// Classification of one module named by one import statement. ModuleName is the
        /// top-level name, not the full dotted path, except for a relative import (".helpers").
        /// </summary>
        public class ImportInfo
        {
            public string ModuleName { get; set; }
            /// <summary>
            /// The whole trimmed source line. Every module of a comma-separated import shares the
            /// same text.
            /// </summary>
            public string FullImportStatement { get; set; }
            /// <summary>
            /// 1-based, counted after the content is split on CRLF, CR or LF.
            /// </summary>
            public int LineNumber { get; set; }
            public ImportType Type { get; set; }
            /// <summary>
            /// False for both Unavailable and Unknown. Type tells the two apart.
            /// </summary>
            public bool IsAvailable { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Unavailable means the name is a key in the table of packages with a stated alternative.
        /// Unknown means the name matched no table at all.
        /// </summary>
        public enum ImportType
        {
            StandardLibrary,
            ClrAssembly,
            Unknown,
            Unavailable
        }

        /// <summary>
        /// Analyzes a Python script for import dependencies
        /// </summary>
        /// <param name="scriptPath">Path to the Python script</param>
        /// <returns>Analysis results including validation status and found imports</returns>
        public static DependencyAnalysis AnalyzeDependencies(string scriptPath)
        {
            // Every later path that fails sets IsValid to false, so true here is the result only
            // when no check fails.
            var analysis = new DependencyAnalysis { IsValid = true };

            // A missing file returns at once with empty lists, so callers still get non-null
            // collections.
            if (!File.Exists(scriptPath))
            {
                analysis.IsValid = false;
                analysis.ValidationMessage = "Script file not found";
                return analysis;
            }

            try
            {
                // The whole file is read into memory before splitting. An IO error here lands in
                // the catch below.
                var scriptContent = File.ReadAllText(scriptPath);
                // "\r\n" comes first in the separator list, so a Windows line ending is cut once
                // rather than as "\r" then "\n". Cutting it twice would add an empty line and
                // shift every later line number by one.
                var lines = scriptContent.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                // Regex patterns for different import types
                // The names stop at a "#", so a trailing comment is not read as part of them.
                var importPattern = new Regex(@"^\s*import\s+([^#]+)", RegexOptions.Multiline);
                // Needs "from X import Y" on a single line. For example, "from Autodesk.Revit.DB
                // import *" captures "Autodesk.Revit.DB", whose root "Autodesk" then classifies as
                // a CLR assembly.
                var fromImportPattern = new Regex(@"^\s*from\s+([^\s]+)\s+import\s+(.+)$", RegexOptions.Multiline);
                // The backreference \1 makes the closing quote match the opening one. The pattern
                // is not anchored, so the call is found anywhere in the line, and only the first
                // call on a line is taken.
                var clrReferencePattern = new Regex(@"clr\.AddReference\(([""'])([^""']+)\1\)", RegexOptions.Multiline);

                for (int i = 0; i < lines.Length; i++)
                {
                    // The line is trimmed before matching, so indented imports inside functions or
                    // blocks are analysed the same as top-level ones.
                    var line = lines[i].Trim();
                    var lineNumber = i + 1;

                    // Skip comments and empty lines
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    // Check for simple imports: import module1, module2
                    var importMatch = importPattern.Match(line);
                    // The three patterns are tested on every line independently, so one line can
                    // both add an import and record a CLR reference.
                    if (importMatch.Success)
                    {
                        // For example, "import os, numpy as np" splits into "os" and " numpy as
                        // np". The " as " split then reduces the second part to "numpy", which is
                        // classified as Unavailable.
                        var imports = importMatch.Groups[1].Value.Split(',');
                        foreach (var imp in imports)
                        {
                            var moduleName = imp.Trim().Split(new[] { " as " }, StringSplitOptions.None)[0].Trim();
                            // Only the first dotted segment is classified. "os.path" is looked up
                            // as "os", and "xml.etree.ElementTree" as "xml".
                            var rootModule = moduleName.Split('.')[0];

                            var importInfo = CreateImportInfo(rootModule, line, lineNumber);
                            analysis.Imports.Add(importInfo);

                            if (!importInfo.IsAvailable)
                            {
                                // Unknown names go to MissingModules. Names with a stated
                                // alternative go to UnavailableModules, which weighs more in the
                                // validation message.
                                if (importInfo.Type == ImportType.Unavailable)
                                    analysis.UnavailableModules.Add(rootModule);
                                else
                                    analysis.MissingModules.Add(rootModule);
                            }
                        }
                    }

                    // Check for from imports: from module import function
                    var fromImportMatch = fromImportPattern.Match(line);
                    if (fromImportMatch.Success)
                    {
                        // Group 1 is a run of non-whitespace characters, so "from . import x"
                        // captures ".".
                        var moduleName = fromImportMatch.Groups[1].Value.Trim();
                        // A relative import has no top-level name, so its whole path is kept.
                        var rootModule = moduleName.StartsWith(".") ? moduleName : moduleName.Split('.')[0];

                        // A relative path such as ".helpers" matches no table entry, so it is
                        // classified as Unknown and listed as missing.
                        var importInfo = CreateImportInfo(rootModule, line, lineNumber);
                        analysis.Imports.Add(importInfo);

                        // Same split as for plain imports: the Unavailable type picks the list.
                        if (!importInfo.IsAvailable)
                        {
                            if (importInfo.Type == ImportType.Unavailable)
                                analysis.UnavailableModules.Add(rootModule);
                            else
                                analysis.MissingModules.Add(rootModule);
                        }
                    }

                    // Check for CLR references
                    var clrMatch = clrReferencePattern.Match(line);
                    // Revit and .NET names such as "RevitAPI" are kept exactly as written in the
                    // string literal.
                    if (clrMatch.Success)
                    {
                        var assembly = clrMatch.Groups[2].Value;
                        analysis.ClrReferences.Add(assembly);
                    }
                }

                // Remove duplicates
                analysis.MissingModules = analysis.MissingModules.Distinct().ToList();
                // Distinct keeps the first occurrence of each name, so the order of names in
                // messages follows their first appearance in the script.
                analysis.UnavailableModules = analysis.UnavailableModules.Distinct().ToList();
                analysis.ClrReferences = analysis.ClrReferences.Distinct().ToList();

                // Set validation message
                if (analysis.UnavailableModules.Any())
                {
                    analysis.IsValid = false;
                    // Unavailable modules decide the message even when unknown ones also exist.
                    // Only the unavailable names are listed then.
                    analysis.ValidationMessage = $"Unavailable modules for IronPython: {string.Join(", ", analysis.UnavailableModules)}";
                }
                else if (analysis.MissingModules.Any())
                {
                    analysis.IsValid = false;
                    // Reached only when no unavailable module exists, so this message lists
                    // unknown names alone.
                    analysis.ValidationMessage = $"Unknown modules (may not be available): {string.Join(", ", analysis.MissingModules)}";
                }
                else
                {
                    analysis.ValidationMessage = "All dependencies are available";
                }

                return analysis;
            }
            catch (Exception ex)
            {
                // Imports gathered before the exception stay in the result. Only the validity flag
                // and the message report the failure.
                analysis.IsValid = false;
                analysis.ValidationMessage = $"Error analyzing dependencies: {ex.Message}";
                return analysis;
            }
        }

        /// <summary>
        /// Creates import info for a specific module
        /// </summary>
        private static ImportInfo CreateImportInfo(string moduleName, string fullStatement, int lineNumber)
        {
            // IsAvailable starts true, and only the Unavailable and Unknown branches below clear
            // it.
            var importInfo = new ImportInfo
            {
                ModuleName = moduleName,
                FullImportStatement = fullStatement,
                LineNumber = lineNumber,
                IsAvailable = true
            };

            // The lookups are case-sensitive and checked in order. "System" appears in both the
            // standard library and CLR tables, so it is classified as StandardLibrary. "Numpy"
            // matches no key and falls through to Unknown.
            if (StandardLibraryModules.Contains(moduleName))
            {
                importInfo.Type = ImportType.StandardLibrary;
                importInfo.Message = "Standard library module";
            }
            else if (ClrAssemblies.Contains(moduleName))
            {
                importInfo.Type = ImportType.ClrAssembly;
                importInfo.Message = "CLR/.NET assembly";
            }
            else if (UnavailableModules.ContainsKey(moduleName))
            {
                importInfo.Type = ImportType.Unavailable;
                importInfo.IsAvailable = false;
                // The suggested alternative becomes the per-import message and is reused by
                // GetDependencyErrorMessage.
                importInfo.Message = UnavailableModules[moduleName];
            }
            else
            {
                importInfo.Type = ImportType.Unknown;
                importInfo.IsAvailable = false;
                importInfo.Message = "Module not recognized - may not be available in IronPython";
            }

            return importInfo;
        }

        /// <summary>
        /// Validates CLR references by attempting to load assemblies
        /// </summary>
        /// <param name="references">List of assembly names to validate</param>
        /// <param name="errorMessage">Output parameter for any errors</param>
        /// <returns>True if all references can be loaded</returns>
        public static bool ValidateClrReferences(List<string> references, out string errorMessage)
        {
            // Null is returned whenever the method returns true.
            errorMessage = null;
            var failedReferences = new List<string>();

            // Every reference is tried, so the message lists all failures rather than only the
            // first.
            foreach (var reference in references)
            {
                try
                {
                    // Try to load the assembly
                    System.Reflection.Assembly.Load(reference);
                }
                catch
                {
                    // Check if it's a known assembly that should be available
                    if (!ClrAssemblies.Contains(reference))
                    {
                        // A name that fails to load is ignored when it is in the CLR table. For
                        // example, a failed "RevitAPI" is not reported, while a failed "MyLib" is.
                        failedReferences.Add(reference);
                    }
                }
            }

            // An empty references list passes with a null errorMessage.
            if (failedReferences.Any())
            {
                errorMessage = $"Unable to load CLR references: {string.Join(", ", failedReferences)}";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Generates a dependency summary for the tool metadata
        /// </summary>
        /// <param name="analysis">The dependency analysis results</param>
        /// <returns>Dependency information suitable for JSON serialization</returns>
        public static ToolDependencies GenerateDependencyMetadata(DependencyAnalysis analysis)
        {
            // ClrReferences is assigned the same list object as the analysis, so changing one list
            // changes the other. Standard library names are deduplicated here because Imports
            // keeps repeats.
            var dependencies = new ToolDependencies
            {
                ClrReferences = analysis.ClrReferences,
                StandardLibrary = analysis.Imports
                    .Where(i => i.Type == ImportType.StandardLibrary)
                    .Select(i => i.ModuleName)
                    .Distinct()
                    .ToList(),
                PythonPackages = new List<string>() // All imports are expected to be built-in for IronPython
            };

            // Add notes about unavailable modules
            if (analysis.UnavailableModules.Any())
            {
                // The same precedence as AnalyzeDependencies applies: unavailable modules win over
                // unknown ones in the note.
                dependencies.Notes = $"Warning: Attempted to use unavailable modules ({string.Join(", ", analysis.UnavailableModules)}). These are not supported in IronPython.";
            }
            else if (analysis.MissingModules.Any())
            {
                dependencies.Notes = $"Uses unrecognized modules: {string.Join(", ", analysis.MissingModules)}";
            }
            else
            {
                dependencies.Notes = "All dependencies available in IronPython environment";
            }

            return dependencies;
        }

        /// <summary>
        /// Tool-specific dependency information
        /// </summary>
        public class ToolDependencies
        {
            /// <summary>
            /// The default is never changed by GenerateDependencyMetadata, so this value is what
            /// gets serialized.
            /// </summary>
            [JsonProperty("python_version")]
            public string PythonVersion { get; set; } = "2.7";

            [JsonProperty("clr_references")]
            public List<string> ClrReferences { get; set; } = new List<string>();

            [JsonProperty("python_packages")]
            public List<string> PythonPackages { get; set; } = new List<string>();

            [JsonProperty("standard_library")]
            public List<string> StandardLibrary { get; set; } = new List<string>();

            [JsonProperty("notes")]
            public string Notes { get; set; }
        }

        /// <summary>
        /// Updates a tool's metadata.json with dependency information
        /// </summary>
        /// <param name="toolDir">Tool directory path</param>
        /// <param name="dependencies">Dependency information to add</param>
        /// <returns>True if successful</returns>
        public static bool UpdateMetadataWithDependencies(string toolDir, ToolDependencies dependencies)
        {
            try
            {
                // Only an existing metadata.json is updated. A missing file returns false without
                // creating one.
                var metadataPath = Path.Combine(toolDir, "metadata.json");
                if (!File.Exists(metadataPath))
                    return false;

                var metadataJson = File.ReadAllText(metadataPath);
                // Untyped keys survive the round trip: Newtonsoft keeps nested JSON objects and
                // arrays as JToken values and writes them back as they were.
                var metadata = JsonConvert.DeserializeObject<Dictionary<string, object>>(metadataJson);

                // Replaces any existing "dependencies" entry whole, with no merge of old values.
                metadata["dependencies"] = dependencies;

                var updatedJson = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                File.WriteAllText(metadataPath, updatedJson);

                return true;
            }
            catch
            {
                // Bad JSON, a JSON null document that leaves metadata null, or any IO failure all
                // return false without telling the caller which one happened.
                return false;
            }
        }

        /// <summary>
        /// Checks if a module is available in the current IronPython environment
        /// </summary>
        public static bool IsModuleAvailable(string moduleName)
        {
            // Only the first segment is checked, so "Autodesk.Revit.DB" counts through "Autodesk".
            // Names in neither table, including unavailable ones, return false.
            var topLevel = moduleName.Split('.')[0];
            return StandardLibraryModules.Contains(topLevel) || ClrAssemblies.Contains(topLevel);
        }

        /// <summary>
        /// Gets a formatted error message for dependency validation failures
        /// </summary>
        public static string GetDependencyErrorMessage(DependencyAnalysis analysis)
        {
            // When both lists are empty the result is an empty string.
            var messages = new List<string>();

            // The bare name UnavailableModules below means the static dictionary.
            // analysis.UnavailableModules is the list of names found.
            if (analysis.UnavailableModules.Any())
            {
                messages.Add("The following Python packages are not available in IronPython:");
                foreach (var module in analysis.UnavailableModules)
                {
                    // For analyses produced by AnalyzeDependencies each name came from the
                    // dictionary, so the lookup succeeds. The else branch covers lists filled some
                    // other way.
                    if (UnavailableModules.TryGetValue(module, out var alternative))
                    {
                        messages.Add($"  • {module}: {alternative}");
                    }
                    else
                    {
                        messages.Add($"  • {module}: Not supported in IronPython");
                    }
                }
            }

            if (analysis.MissingModules.Any())
            {
                // The leading "\n", joined by "\n", leaves a blank line between the two sections.
                messages.Add($"\nThe following modules could not be found:");
                foreach (var module in analysis.MissingModules)
                {
                    messages.Add($"  • {module}");
                }
                messages.Add("\nThese modules may not be available in the IronPython environment.");
            }

            return string.Join("\n", messages);
        }
    }
}
