// Part of the ADODB stand-in (stubs/ADODB/ADODB.cs), compiled only where a project names it (it
// needs the package DocumentFormat.OpenXml): the two file targets that a connection can open.
// - The text driver, "Driver={Microsoft Text Driver (*.txt; *.csv)};DefaultDir=<folder>": a
//   SELECT reads the CSV file named as its table, as a table without a header row (columns F1,
//   F2, ..., as many as the widest line; an empty field is Null).
// - The ACE Excel target, "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<x>.xlsx;Extended
//   Properties="Excel ...;HDR=No"": CREATE TABLE adds a sheet of that name, a recordset opened on
//   the table takes rows through AddNew/Update, and Update and Close write the workbook (cells
//   as text) through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ADODB
{
    public partial class Connection
    {
        private string _textDir;
        private string _workbook;
        private readonly List<Table> _tables = new List<Table>();

        private static string Setting(string connectionString, string key)
        {
            var m = Regex.Match(connectionString, @"(?:^|;)\s*" + key + @"\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim().Replace('\\', '/') : null;
        }

        partial void OpenFiles(string connectionString, ref bool done)
        {
            if (connectionString.IndexOf("Text Driver", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                _textDir = Setting(connectionString, "DefaultDir") ?? "";
                if (!Directory.Exists(_textDir))
                    throw new DirectoryNotFoundException("[Text Driver] not a valid path: " + _textDir);
                done = true;
            }
            else if (Regex.IsMatch(connectionString, @"Extended Properties\s*=\s*""?Excel", RegexOptions.IgnoreCase))
            {
                _workbook = Setting(connectionString, "Data Source");
                done = true;
            }
        }

        partial void CloseFiles()
        {
            if (_workbook != null && _tables.Count > 0) SaveWorkbook();
        }

        partial void QueryFiles(string source, int options, List<string> names, List<object[]> rows, ref Recordset.Target target)
        {
            var create = Regex.Match(source, @"^\s*create\s+table\s+\[?([^\s\[\]\(]+)\]?\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var select = Regex.Match(source, @"\bfrom\s+(\[[^\]]+\]|\S+)", RegexOptions.IgnoreCase);
            string name = (create.Success ? create.Groups[1].Value : select.Success ? select.Groups[1].Value : source).Trim().Trim('[', ']');
            if (_textDir != null)
            {
                // Any statement on a text connection, CREATE TABLE included, only reads the CSV
                // file named as its table, and nothing is ever written to the folder, whereas the
                // text driver creates a file for CREATE TABLE.
                ReadCsv(Path.Combine(_textDir, name), names, rows);
                return;
            }
            if (create.Success)
            {
                if (_tables.Any(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException("Table '" + name + "' already exists.");
                _tables.Add(new Table(this, name, create.Groups[2].Value.Split(',').Select(c => c.Trim().Split(' ')[0]).ToList()));
                return;
            }
            var table = _tables.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (table == null)
                throw new InvalidOperationException("The Microsoft Access database engine could not find the object '" + name + "'.");
            names.AddRange(table.Columns);
            rows.AddRange(table.Rows);
            target = table;
        }

        private static void ReadCsv(string file, List<string> names, List<object[]> rows)
        {
            var lines = File.ReadAllLines(file).Where(l => l.Length > 0).Select(SplitCsv).ToList();
            int width = lines.Count == 0 ? 1 : lines.Max(l => l.Count);
            for (int i = 1; i <= width; i++) names.Add("F" + i);
            foreach (var fields in lines)
            {
                var row = new object[width];
                for (int i = 0; i < width; i++)
                    row[i] = i < fields.Count && fields[i].Length > 0 ? (object)fields[i] : DBNull.Value;
                rows.Add(row);
            }
        }

        private static List<string> SplitCsv(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields;
        }

        private void SaveWorkbook()
        {
            // The file is made anew from the tables created on this connection alone, so sheets
            // already in an existing workbook are lost, whereas the ACE provider adds to the
            // workbook it opens.
            using (var doc = SpreadsheetDocument.Create(_workbook, SpreadsheetDocumentType.Workbook))
            {
                var book = doc.AddWorkbookPart();
                book.Workbook = new Workbook();
                var sheets = book.Workbook.AppendChild(new Sheets());
                uint id = 1;
                foreach (var table in _tables)
                {
                    var part = book.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    uint r = 1;
                    foreach (var values in table.Rows)
                    {
                        var row = new Row { RowIndex = r };
                        for (int c = 0; c < values.Length; c++)
                        {
                            if (values[c] == null || values[c] is DBNull) continue;
                            row.Append(new Cell
                            {
                                CellReference = ColumnName(c) + r,
                                DataType = CellValues.InlineString,
                                InlineString = new InlineString(new Text(Convert.ToString(values[c])) { Space = SpaceProcessingModeValues.Preserve })
                            });
                        }
                        data.Append(row);
                        r++;
                    }
                    part.Worksheet = new Worksheet(data);
                    sheets.Append(new Sheet { Id = book.GetIdOfPart(part), SheetId = id++, Name = table.Name });
                }
            }
        }

        private static string ColumnName(int index)
        {
            string name = "";
            for (index++; index > 0; index = (index - 1) / 26)
                name = (char)('A' + (index - 1) % 26) + name;
            return name;
        }

        private sealed class Table : Recordset.Target
        {
            private readonly Connection _owner;
            public readonly string Name;
            public readonly List<string> Columns;
            public readonly List<object[]> Rows = new List<object[]>();

            public Table(Connection owner, string name, List<string> columns)
            {
                _owner = owner;
                Name = name;
                Columns = columns;
            }

            public void Append(object[] row)
            {
                Rows.Add(row);
            }

            public void Save()
            {
                _owner.SaveWorkbook();
            }
        }
    }
}
