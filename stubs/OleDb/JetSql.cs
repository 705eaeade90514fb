// Part of the Jet OLE DB stand-in (see OleDbConnection.cs): turns the Jet-only syntax that the
// project's SQL uses into SQLite's. Literals and [names] are set aside first, so the rules
// only see SQL text.
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class JetSql
    {
        private static readonly Regex Quoted = new Regex(@"'(?:[^']|'')*'|""(?:[^""]|"""")*""|\[[^\]]*\]");
        private static readonly Regex Saved = new Regex("\u0001(\\d+)\u0002");

        /// <summary>
        /// The command, where given, answers what a rule needs from the data (a crosstab's
        /// column values).
        /// </summary>
        public static string ToSqlite(string sql, OdbcCommand command = null)
        {
            if (sql == null) return null;
            var saved = new List<string>();
            var text = Quoted.Replace(sql, m =>
            {
                // Jet's "text" is a string literal; SQLite reads it as a name.
                saved.Add(m.Value[0] != '"' ? m.Value
                    : "'" + m.Value.Substring(1, m.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'");
                return "\u0001" + (saved.Count - 1) + "\u0002";
            });
            text = Regex.Replace(text, @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
            // Named parameters bind by position, as Jet binds them.
            text = Regex.Replace(text, @"(?<!@)@\w+", "?");
            text = Regex.Replace(text, @"\bdelete\s+\*\s+from\b", "DELETE FROM", RegexOptions.IgnoreCase);
            text = MoveTop(text);
            // DDL: counter columns, Yes/No columns (BIT, which the driver reads as booleans), a
            // primary index, ALTER COLUMN (SQLite keeps each value's own type, so only the
            // column's presence is checked).
            text = Regex.Replace(text, @"([(,]\s*\w+)\s+(?:AUTOINCREMENT|COUNTER)\b(\s*\(\s*\d+\s*,\s*\d+\s*\))?", "$1 INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\b(?:YESNO|LOGICAL)\b", "BIT", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bcreate\s+(?:unique\s+)?index\b(.*?)\s+with\s+primary\b", "CREATE UNIQUE INDEX$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"\balter\s+table\s+(\S+)\s+alter\s+column\s+(\S+)[^;]*", "SELECT $2 FROM $1 LIMIT 0", RegexOptions.IgnoreCase);
            // Jet takes an ORDER BY in each part of a UNION; SQLite only at its end.
            text = Regex.Replace(text, @"\s+order\s+by\s+[\w.]+(?:\s+(?:asc|desc))?(?:\s*,\s*[\w.]+(?:\s+(?:asc|desc))?)*(?=\s+union\b)", "", RegexOptions.IgnoreCase);
            // LIKE patterns: Jet's [c] matches the character c itself.
            text = Regex.Replace(text, "\\blike\\s+\u0001(\\d+)\u0002", m =>
            {
                int i = int.Parse(m.Groups[1].Value);
                if (saved[i].IndexOf('[') < 0) return m.Value;
                saved[i] = Regex.Replace(saved[i].Replace("\\", "\\\\"), @"\[(.)\]", @"\$1");
                return m.Value + " ESCAPE '\\'";
            }, RegexOptions.IgnoreCase);
            if (command != null) text = Crosstab(text, saved, command);
            return Saved.Replace(text, m => saved[int.Parse(m.Groups[1].Value)]);
        }

        private static readonly Regex Transform = new Regex(@"^\s*transform\s+(?<agg>\w+)\s*\((?<value>.*?)\)\s*(?<select>select\s.*?)\s+(?<from>from\s.*?)\s+(?<group>group\s+by\s.*?)\s+pivot\s*(?<pivot>.+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // TRANSFORM agg(value) SELECT ... FROM ... GROUP BY ... PIVOT p becomes the SELECT with one
        // column agg(CASE WHEN p = x THEN value END) AS x for each value x of p in the rows, in
        // order (FIRST is the extension's first non-NULL value of access_ext.c).
        private static string Crosstab(string text, List<string> saved, OdbcCommand command)
        {
            var m = Transform.Match(text);
            if (!m.Success) return text;
            var columns = new StringBuilder();
            var values = "SELECT DISTINCT " + m.Groups["pivot"].Value + " " + m.Groups["from"].Value + " ORDER BY 1";
            using (var query = new OdbcCommand(Saved.Replace(values, v => saved[int.Parse(v.Groups[1].Value)]), command.Connection, command.Transaction))
            using (var reader = query.ExecuteReader())
                while (reader.Read())
                {
                    if (reader.IsDBNull(0)) continue;
                    var value = Convert.ToString(reader.GetValue(0));
                    saved.Add("'" + value.Replace("'", "''") + "'");
                    saved.Add("\"" + value.Replace("\"", "\"\"") + "\"");
                    columns.AppendFormat(", {0}(CASE WHEN {1} = \u0001{2}\u0002 THEN {3} END) AS \u0001{4}\u0002",
                        m.Groups["agg"].Value, m.Groups["pivot"].Value, saved.Count - 2, m.Groups["value"].Value, saved.Count - 1);
                }
            return m.Groups["select"].Value + columns + " " + m.Groups["from"].Value + " " + m.Groups["group"].Value;
        }

        private static readonly Regex Top = new Regex(@"\bselect\s+(distinct\s+)?top\s+(\d+)\s+", RegexOptions.IgnoreCase);

        // SELECT TOP n ... becomes SELECT ... LIMIT n at the end of that select: the end of the
        // text, or the parenthesis that closes the subquery.
        private static string MoveTop(string text)
        {
            for (var m = Top.Match(text); m.Success; m = Top.Match(text))
            {
                int end = m.Index + m.Length, depth = 0;
                for (; end < text.Length; end++)
                {
                    if (text[end] == '(') depth++;
                    else if (text[end] == ')' && depth-- == 0) break;
                    else if (text[end] == ';' && depth == 0) break;
                }
                text = text.Substring(0, m.Index) + "SELECT " + m.Groups[1].Value
                    + text.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
                    + " LIMIT " + m.Groups[2].Value + text.Substring(end);
            }
            return text;
        }
    }
}
