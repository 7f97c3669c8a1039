using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Scripting.Hosting;

namespace PegBoard
{
    /// <summary>
    /// Python source served in place of the csv module. The reader treats each physical line as one
    /// row, so a quoted field spanning lines is not rejoined. The writer quotes only fields that
    /// contain the delimiter, the quote character or a line break, whatever quoting value is given.
    /// For example, say "hi" is written as "say ""hi""". DictReader fills missing trailing fields
    /// with None, so header "a,b" with row "1" gives {'a': '1', 'b': None}. The readers iterate
    /// through __next__, with next() kept as the same method.
    /// </summary>
    public static class IronPythonStdLib
    {
        /// <summary>
        /// Python source code for essential stdlib modules that are removed in newer IronPython versions
        /// </summary>
        public static readonly string CsvModule = @"
'''Minimal CSV module implementation for IronPython in Revit'''
import sys

class reader:
    '''CSV reader object that iterates over lines in the given CSV file'''
    def __init__(self, csvfile, delimiter=',', quotechar='""', skipinitialspace=False):
        self.csvfile = csvfile
        self.delimiter = delimiter
        self.quotechar = quotechar
        self.skipinitialspace = skipinitialspace

    def __iter__(self):
        return self

    def next(self):
        line = self.csvfile.readline()
        if not line:
            raise StopIteration

        # Remove line endings
        line = line.rstrip('\r\n')

        # Parse CSV line
        row = []
        current = []
        in_quotes = False
        i = 0

        while i < len(line):
            c = line[i]

            if c == self.quotechar and not in_quotes:
                in_quotes = True
                i += 1
            elif c == self.quotechar and in_quotes:
                # Check if it's an escaped quote
                if i + 1 < len(line) and line[i + 1] == self.quotechar:
                    current.append(self.quotechar)
                    i += 2
                else:
                    in_quotes = False
                    i += 1
            elif c == self.delimiter and not in_quotes:
                field = ''.join(current)
                if self.skipinitialspace:
                    field = field.lstrip()
                row.append(field)
                current = []
                i += 1
            else:
                current.append(c)
                i += 1

        # Add the last field
        field = ''.join(current)
        if self.skipinitialspace:
            field = field.lstrip()
        row.append(field)

        return row

    __next__ = next

class writer:
    '''CSV writer object that writes rows to the given file'''
    def __init__(self, csvfile, delimiter=',', quotechar='""', quoting=0):
        self.csvfile = csvfile
        self.delimiter = delimiter
        self.quotechar = quotechar
        self.quoting = quoting

    def writerow(self, row):
        '''Write a single row to the CSV file'''
        formatted = []
        for field in row:
            field_str = str(field) if field is not None else ''

            # Quote field if it contains delimiter, quotes, or newlines
            needs_quoting = (
                self.delimiter in field_str or
                self.quotechar in field_str or
                '\n' in field_str or
                '\r' in field_str
            )

            if needs_quoting:
                # Escape quotes in the field
                field_str = field_str.replace(self.quotechar, self.quotechar + self.quotechar)
                field_str = self.quotechar + field_str + self.quotechar

            formatted.append(field_str)

        line = self.delimiter.join(formatted) + '\n'
        self.csvfile.write(line)

    def writerows(self, rows):
        '''Write multiple rows to the CSV file'''
        for row in rows:
            self.writerow(row)

class DictReader:
    '''CSV DictReader that returns each row as a dictionary'''
    def __init__(self, csvfile, fieldnames=None, delimiter=',', quotechar='""'):
        self.reader = reader(csvfile, delimiter=delimiter, quotechar=quotechar)
        self.fieldnames = fieldnames
        self.line_num = 0

        # Read header if fieldnames not provided
        if self.fieldnames is None:
            try:
                self.fieldnames = self.reader.next()
                self.line_num += 1
            except StopIteration:
                self.fieldnames = []

    def __iter__(self):
        return self

    def next(self):
        row = self.reader.next()
        self.line_num += 1

        # Create dictionary from row
        d = {}
        for i, key in enumerate(self.fieldnames):
            if i < len(row):
                d[key] = row[i]
            else:
                d[key] = None

        return d

    __next__ = next

class DictWriter:
    '''CSV DictWriter that writes dictionaries as CSV rows'''
    def __init__(self, csvfile, fieldnames, delimiter=',', quotechar='""'):
        self.writer = writer(csvfile, delimiter=delimiter, quotechar=quotechar)
        self.fieldnames = fieldnames

    def writeheader(self):
        '''Write the header row'''
        self.writer.writerow(self.fieldnames)

    def writerow(self, rowdict):
        '''Write a single dictionary as a CSV row'''
        row = []
        for key in self.fieldnames:
            row.append(rowdict.get(key, ''))
        self.writer.writerow(row)

    def writerows(self, rowdicts):
        '''Write multiple dictionaries as CSV rows'''
        for rowdict in rowdicts:
            self.writerow(rowdict)

# Constants
QUOTE_MINIMAL = 0
QUOTE_ALL = 1
QUOTE_NONNUMERIC = 2
QUOTE_NONE = 3

# For .NET compatibility
excel = None
excel_tab = None
";

        /// <summary>
        /// Initializes the standard library modules in the provided IronPython scope
        /// </summary>
        public static void InitializeStandardLibrary(ScriptEngine engine, ScriptScope scope)
        {
            // First registers the module under sys.modules so that a later "import csv" returns
            // it. If that fails, the source is run straight into the scope. If that also fails,
            // the scope is left without csv and no error is raised.
            try
            {
                // First compile and register the csv module
                var csvModuleCode = @"
import sys

# Create csv module
class CsvModule:
    pass

csv = CsvModule()

# Add csv module content
exec('''
" + CsvModule.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"") + @"
''', csv.__dict__)

# Register in sys.modules
sys.modules['csv'] = csv
";

                // The source is placed inside exec('''...'''). Backslashes are doubled first so
                // that the backslashes added for quotes are not doubled again, and single quotes
                // are escaped so they cannot close the ''' literal. exec fills csv.__dict__, so
                // csv.reader and the other names become attributes of the instance.
                engine.Execute(csvModuleCode, scope);
            }
            catch
            {
                // If that fails, try direct injection
                try
                {
                    // This defines reader, writer and the others as names in the scope itself, not
                    // under sys.modules.
                    engine.Execute(CsvModule, scope);
                }
                catch
                {
                    // If still fails, modules are not available
                }
            }
        }

        /// <summary>
        /// Gets a list of all embedded Python modules
        /// </summary>
        public static Dictionary<string, string> GetEmbeddedModules()
        {
            // A new dictionary is built on each call, keyed by module name.
            return new Dictionary<string, string>
            {
                { "csv", CsvModule }
            };
        }
    }
}
