/*
 * Runs ExecuteAccessSQL.exe under mono from the test output folder, with ODBCINI pointing at an
 * odbc.ini that maps bwdb_Access to a database in a fresh temporary folder. It then checks the
 * program's trimmed standard output and, when the run succeeds, the rows the program left behind.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // 003 run as the README starts it, with the bwdb_Access data source pointed (ODBCINI) at a
    // database that the test makes.
    public class ExecuteAccessSqlTests
    {
        private static string Run(string odbcIni)
        {
            var info = new ProcessStartInfo("mono", "ExecuteAccessSQL.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.EnvironmentVariables["ODBCINI"] = odbcIni;
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before waiting, so a full pipe buffer can't
                // keep the program from exiting.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        private static string WriteIni(string dir, string database)
        {
            var ini = Path.Combine(dir, "odbc.ini");
            File.WriteAllText(ini, "[bwdb_Access]\nDriver=SQLite3Access\nDatabase=" + database
                + "\nLoadExt=/opt/bwhost/bin/access_ext.so\n");
            return ini;
        }

        [Fact]
        public void RemovesOneTrailingSlashAndLeavesOtherRows()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var database = Path.Combine(dir, "bwCfg.mdb");
            var connectionString = "Driver=SQLite3Access;Database=" + database;
            using (var con = new OdbcConnection(connectionString))
            {
                con.Open();
                new OdbcCommand("create table pDevice (DeviceIdbw integer, DeviceText1 text)", con).ExecuteNonQuery();
                // The rows cover one trailing slash, none, two, a lone slash, non-ASCII text and
                // null.
                new OdbcCommand("insert into pDevice values (1, 'COM1/'), (2, 'COM2'), (3, 'ÄÖ//'), (4, '/'), (5, null)", con).ExecuteNonQuery();
            }

            Assert.Equal("Success", Run(WriteIni(dir, database)));

            var texts = new List<object>();
            using (var con = new OdbcConnection(connectionString))
            {
                con.Open();
                using (var reader = new OdbcCommand("select DeviceText1 from pDevice order by DeviceIdbw", con).ExecuteReader())
                    while (reader.Read())
                        texts.Add(reader.GetValue(0));
            }
            // Only one slash comes off the end: "ÄÖ//" keeps one, "/" becomes empty, and null and
            // text without a slash stay as they were.
            Assert.Equal(new object[] { "COM1", "COM2", "ÄÖ/", "", DBNull.Value }, texts);
        }

        [Fact]
        public void PrintsTheExceptionWhenTheDataSourceCannotBeOpened()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

            // The database sits in a folder that doesn't exist, so opening the data source fails;
            // the program prints the exception, type name first, with a stack trace naming
            // DBHelper.Execute.
            var output = Run(WriteIni(dir, Path.Combine(dir, "missing", "bwCfg.mdb")));

            Assert.StartsWith("System.Data.Odbc.OdbcException", output);
            Assert.Contains("ExecuteAccessSQL.DBHelper.Execute", output);
        }
    }
}
