using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

// Each run of the program writes the log beside it and the tests share the report-value
// service on port 8010, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ElviRio.Tests
{
    /// <summary>
    /// A copy of the sample database with the tests' own rows, the data sources bwdb_Access and
    /// bwpdata_Access on it (ODBCINI), and the report-value stand-in serving it on 127.0.0.1:8010,
    /// the address in ElviRio.exe.config.
    /// </summary>
    public sealed class ElviRioHost : IDisposable
    {
        public readonly string Root, ExeDir, Dir, Db, OdbcIni;
        private readonly Process _service;

        public ElviRioHost()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "Enterprise.sln")))
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            ExeDir = Path.Combine(Root, "ElviRio", "bin", "Debug", "net48");
            Dir = Path.Combine(Path.GetTempPath(), "elvirio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Db = Path.Combine(Dir, "bwCfg.mdb");
            File.Copy(Path.Combine(Environment.GetEnvironmentVariable("BW_HOST_DIR") ?? "/opt/bwhost", "config", "bwCfg.mdb"), Db);
            OdbcIni = Path.Combine(Dir, "odbc.ini");
            foreach (var dsn in new[] { "bwdb_Access", "bwpdata_Access" })
                File.AppendAllText(OdbcIni, "[" + dsn + "]\nDriver=SQLite3Access\nDatabase=" + Db + "\nLoadExt=/opt/bwhost/bin/access_ext.so\n");
            AddRows();

            _service = Process.Start(new ProcessStartInfo("python3",
                Path.Combine(Root, "stubs", "reportvalue_server.py") + " 8010 " + Db) { UseShellExecute = false, RedirectStandardError = true });
            _service.ErrorDataReceived += (s, e) => { };
            _service.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", 8010)) break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Thread.Sleep(300);
            if (_service.HasExited)
                throw new InvalidOperationException("the report-value stand-in did not start: is port 8010 taken?");
        }

        public string ConnectionString { get { return "Driver=SQLite3Access;Database=" + Db; } }

        // Report 901: no tags. Report 902 (daily): tags GAPA and GAPB on 2024-06-01 from 08:00 on,
        // GAPB without its 10:00 row.
        private void AddRows()
        {
            using (var conn = new OdbcConnection(ConnectionString))
            {
                conn.Open();
                Exec(conn, "INSERT INTO pSchReport VALUES (?, 1, ?, 1, 0, 3932640, ?, 'Test', '', '', 1)", 901, "NoTags", 31);
                Exec(conn, "INSERT INTO pSchReport VALUES (?, 1, ?, 1, 0, 3932640, ?, 'Test', '', '', 1)", 902, "Gap", 31 * 256);
                Exec(conn, "INSERT INTO pSchReportTag VALUES (902, 2, 1, ?, 1, 1, '1', '', '', '', '')", "GAPA");
                Exec(conn, "INSERT INTO pSchReportTag VALUES (902, 2, 2, ?, 1, 1, '1', '', '', '', '')", "GAPB");
                for (int h = 8; h < 24; h++)
                {
                    string time = h.ToString("00") + ":00";
                    Exec(conn, "INSERT INTO BwAnalogTable VALUES (1, 'GAPA', '06/01/2024', ?, ?, ?, ?, ?)", time, h, h, h, h);
                    if (h != 10)
                        Exec(conn, "INSERT INTO BwAnalogTable VALUES (1, 'GAPB', '06/01/2024', ?, ?, ?, ?, ?)", time, 100 + h, 100 + h, 100 + h, 100 + h);
                }
            }
        }

        private static void Exec(OdbcConnection conn, string sql, params object[] values)
        {
            using (var cmd = new OdbcCommand(sql, conn))
            {
                foreach (var v in values) cmd.Parameters.AddWithValue("?", v);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the program as the scheduler does (argument null: none), from the path program and
        /// under the locale lang when given, and gives what it added to its log.
        /// </summary>
        public string Run(string arg, string program = "ElviRio.exe", string lang = null)
        {
            string log = Path.Combine(ExeDir, "ElviRio.Log");
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            var info = new ProcessStartInfo("xvfb-run", "-a mono \"" + program + "\"" + (arg == null ? "" : " \"" + arg + "\""))
            {
                WorkingDirectory = ExeDir,
                UseShellExecute = false
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ODBCINI"] = OdbcIni;
            if (lang != null) info.EnvironmentVariables["LC_ALL"] = lang;
            using (var p = Process.Start(info))
            {
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    throw new TimeoutException("ElviRio.exe did not end");
                }
            }
            if (!File.Exists(log)) return "";
            using (var fs = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(before, SeekOrigin.Begin);
                return new StreamReader(fs).ReadToEnd();
            }
        }

        public void Dispose()
        {
            try { _service.Kill(); } catch (InvalidOperationException) { }
            _service.WaitForExit(5000);
            Directory.Delete(Dir, true);
        }
    }
}
