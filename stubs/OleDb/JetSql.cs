// Part of the Jet OLE DB stand-in (see OleDbConnection.cs): turns the Jet-only syntax that the
// project's SQL uses into SQLite's. Literals and [names] are set aside first, so the rules
// only see SQL text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class JetSql
    {
        private static readonly Regex Quoted = new Regex(@"'(?:[^']|'')*'|""(?:[^""]|"""")*""|\[[^\]]*\]");
        private static readonly Regex Saved = new Regex("\u0001(\\d+)\u0002");

        public static string ToSqlite(string sql)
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
            return Saved.Replace(text, m => saved[int.Parse(m.Groups[1].Value)]);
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
