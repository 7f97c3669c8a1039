/*
 * Tests DependencyManager.AnalyzeDependencies on small scripts written to temporary files. They
 * check how imports are sorted into unavailable modules, unknown modules and CLR references, and
 * that the validation message names unavailable modules in preference to unknown ones. They also
 * check that comments are skipped, that CRLF text is numbered one line per break, and that aliased
 * and dotted imports are grouped by their first name segment.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PegBoard.Revit.Tests
{
    public class DependencyManagerTests
    {
        /// <summary>
        /// AnalyzeDependencies takes a path, so the script goes through a temp file, and the
        /// finally block deletes it even when the analysis throws.
        /// </summary>
        private static DependencyManager.DependencyAnalysis Analyze(string script)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, script);
                return DependencyManager.AnalyzeDependencies(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnavailableModulesOutrankUnknownOnes()
        {
            // numpy is imported twice but is listed once.
            var both = Analyze("import numpy\nimport foo\nimport numpy\n");
            Assert.False(both.IsValid);
            Assert.Equal(new[] { "numpy" }, both.UnavailableModules);
            Assert.Equal(new[] { "foo" }, both.MissingModules);
            Assert.Equal("Unavailable modules for IronPython: numpy", both.ValidationMessage);

            // "Numpy" with a capital N is reported as unknown, not unavailable, so the module name
            // match is case-sensitive.
            var unknown = Analyze("import foo\nimport Numpy\n");
            Assert.False(unknown.IsValid);
            Assert.Equal("Unknown modules (may not be available): foo, Numpy", unknown.ValidationMessage);

            // A commented-out import and a trailing comment leave the analysis valid.
            Assert.True(Analyze("import os, sys\n# import numpy\n").IsValid);
            Assert.True(Analyze("import os, sys  # paths\n").IsValid);
        }

        [Fact]
        public void CrlfLinesAreNumberedOnce()
        {
            var analysis = Analyze("import os\r\n\r\nimport sys\r\n");

            Assert.Equal(new[] { 1, 3 }, analysis.Imports.Select(i => i.LineNumber));
        }

        [Fact]
        public void AliasesAndFromImportsAreClassifiedByTheirRoot()
        {
            var analysis = Analyze("import os.path as p, sys\nfrom Autodesk.Revit.DB import *\nfrom pandas.core import frame\nclr.AddReference('RevitAPI')\n");

            // "os.path as p" yields "os", and clr.AddReference adds no import; it only fills
            // ClrReferences.
            Assert.Equal(new[] { "os", "sys", "Autodesk", "pandas" }, analysis.Imports.Select(i => i.ModuleName));
            Assert.Equal(DependencyManager.ImportType.ClrAssembly, analysis.Imports[2].Type);
            Assert.Equal(new[] { "pandas" }, analysis.UnavailableModules);
            Assert.Equal(new[] { "RevitAPI" }, analysis.ClrReferences);
        }
    }
}
