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
            // Named parameters bind by position, as Jet binds them.
            text = Regex.Replace(text, @"(?<!@)@\w+", "?");
            return Saved.Replace(text, m => saved[int.Parse(m.Groups[1].Value)]);
        }
    }
}
