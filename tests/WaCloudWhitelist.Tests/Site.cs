using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WaCloudWhitelist.Tests
{
    /// <summary>
    /// The site served by run-site.sh on port 8061 over a host folder of its own: the sample
    /// database from stubs/schema.sql with the rows below, bwserver.ini, and the App Paths key in
    /// a registry store of its own (MONO_REGISTRY_PATH).
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string Url = "http://127.0.0.1:8061/";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public readonly string HostDir = Path.Combine(Path.GetTempPath(), "wcw-" + Guid.NewGuid().ToString("N"));

        // A tag whose name matches "I_0" only when '_' is taken as any character, and 505 tags
        // N_000 to N_504 for the paging.
        private const string Rows = @"
INSERT INTO pTag VALUES (1, 1, 'AIX01', '6', 1, 1);
INSERT INTO tAnalog (ProjNodeIdbw, TagName, DeviceIdbw) VALUES (1, 'AIX01', 1);
WITH RECURSIVE n(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM n WHERE i < 504)
INSERT INTO pTag SELECT 1, 1, printf('N_%03d', i), '6', 3, 2 FROM n;
INSERT INTO tAnalog (ProjNodeIdbw, TagName, DeviceIdbw) SELECT 1, TagName, 3 FROM pTag WHERE TagName LIKE 'N\_%' ESCAPE '\';
";

        public Site()
        {
            Directory.CreateDirectory(Path.Combine(HostDir, "config"));
            File.Copy(Path.Combine(Root, "stubs", "bwserver.ini"), Path.Combine(HostDir, "bwserver.ini"));
            Run("sqlite3", Db, File.ReadAllText(Path.Combine(Root, "stubs", "schema.sql")) + Rows);
            var key = Path.Combine(HostDir, "registry", "LocalMachine", "software", "microsoft", "windows", "currentversion", "app paths", "broadwinexe");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Path\" type=\"string\">" + HostDir + "</value></values>");
            Run("bash", "run-site.sh WaCloudWhitelist 8061", null);
            // The site's first sign-in is on the pWS* tables (tb=1); the pCloud* tables come after.
            new Browser().SignIn(1);
        }

        public string Db { get { return Path.Combine(HostDir, "config", "bwCfg.mdb"); } }

        public int Scalar(string sql)
        {
            using (var connection = new OdbcConnection("Driver=SQLite3Access;Database=" + Db))
            {
                connection.Open();
                return Convert.ToInt32(new OdbcCommand(sql, connection).ExecuteScalar());
            }
        }

        private void Run(string file, string arguments, string input)
        {
            var start = new ProcessStartInfo(file, arguments) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardInput = input != null };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(HostDir, "registry");
            using (var process = Process.Start(start))
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                    process.StandardInput.Close();
                }
                process.WaitForExit();
                if (process.ExitCode != 0) throw new Exception(file + " " + arguments + " failed");
            }
        }

        public void Dispose()
        {
            Run("bash", "run-site.sh stop 8061", null);
            Directory.Delete(HostDir, true);
        }

        private static string FindRoot(string dir)
        {
            return File.Exists(Path.Combine(dir, "Enterprise.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }
    }

    /// <summary>A user's browser: cookies kept, redirects shown, not followed.</summary>
    public sealed class Browser
    {
        private readonly HttpClient _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.Url) };

        public HttpResponseMessage Last;

        public string Get(string path)
        {
            return Read(_http.GetAsync(path).Result);
        }

        /// <summary>Posts the form fields given as name, value, name, value ...</summary>
        public string Post(string path, params string[] fields)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2)
                pairs.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return Read(_http.PostAsync(path, new FormUrlEncodedContent(pairs)).Result);
        }

        public string PostJson(string path, string json)
        {
            return Read(_http.PostAsync(path, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result);
        }

        /// <summary>Posts a server form back: its hidden fields as the page gave them, and these.</summary>
        public string PostBack(string path, params string[] fields)
        {
            var hidden = Regex.Matches(Get(path), "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().SelectMany(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) });
            return Post(path, hidden.Concat(fields).ToArray());
        }

        public string SignIn(int tb, string password = "0123456789ABCDEF", int nid = 1)
        {
            return Post("index.aspx?pname=Proj1&pid=1&nid=" + nid + "&tb=" + tb, "username", "admin", "password", password);
        }

        /// <summary>The tag names that TagInfo lists for a tag type.</summary>
        public string[] Tags(int tb, string tagType, string query = "", params string[] fields)
        {
            var html = Post("TagInfo.aspx?pid=1&nid=1&devicename=&tbtype=" + tb + (query.Contains("page=") ? query : query + "&page=1"), new[] { "tagType", tagType }.Concat(fields).ToArray());
            return Regex.Matches(html, "<tr data-name=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Saves rows as index.aspx's script does: each row is name, table, type, device, port,
        /// device name, port number, scan type; sent ones are added, the others disabled.
        /// </summary>
        public string SaveWhitelist(int tb, string[][] sent, string[][] notSent)
        {
            var fields = new List<string> { "tagType", "AccureType" };
            var keys = new[] { "Tags", "TagTables", "TagTypes", "deviceIdbw", "comportIdbw", "DevName", "ComportNbr", "Scantype", "Deadband", "cloudLog", "arrSize" };
            foreach (var side in new[] { "add", "dis" })
            {
                var rows = side == "add" ? sent : notSent;
                for (int k = 0; k < keys.Length; k++)
                {
                    var name = side + keys[k];
                    if (name == "disTagTables") name = "disTables";
                    var values = rows.Select(r => k < 8 ? r[k] : k == 8 ? "0.5" : k == 9 ? "false" : "0");
                    fields.Add(name);
                    fields.Add(Uri.EscapeDataString(string.Join(",", values)));
                }
            }
            return Post("ActionWhitelist.aspx?pid=1&nid=1&dataType=whiteList&tbtype=" + tb, fields.ToArray());
        }

        private string Read(HttpResponseMessage response)
        {
            Last = response;
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
