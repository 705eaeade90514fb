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

namespace ExlViewer.Tests
{
    /// <summary>
    /// The site served by run-site.sh on port 8041 over a host folder of its own: the sample
    /// database from stubs/schema.sql, bwserver.ini, bwclient.ini, the report agent, the web root
    /// whose broadweb/WaExlViewer is the site folder, the install-folder key in a registry store
    /// of its own (MONO_REGISTRY_PATH); the SMTP sink on 8046, where pSystem points the mail.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string Url = "http://127.0.0.1:8041/";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string SiteDir = Path.Combine(Root, "ExlViewer");
        public readonly string HostDir = Path.Combine(Path.GetTempPath(), "exl-" + Guid.NewGuid().ToString("N"));
        public string MailDir { get { return Path.Combine(HostDir, "mail"); } }
        public string Db { get { return Path.Combine(HostDir, "config", "bwCfg.mdb"); } }
        private readonly Process sink;

        public Site()
        {
            Directory.CreateDirectory(Path.Combine(HostDir, "config"));
            Directory.CreateDirectory(Path.Combine(HostDir, "WaRptAgent"));
            Directory.CreateDirectory(Path.Combine(HostDir, "www", "broadweb"));
            File.WriteAllText(Path.Combine(HostDir, "bwserver.ini"), File.ReadAllText(Path.Combine(Root, "stubs", "bwserver.ini")).Replace("/opt/bwhost", HostDir));
            File.Copy(Path.Combine(Root, "stubs", "bwclient.ini"), Path.Combine(HostDir, "bwclient.ini"));
            File.Copy("/opt/bwhost/WaRptAgent/WaRptAgent.exe", Path.Combine(HostDir, "WaRptAgent", "WaRptAgent.exe"));
            Run("ln", "-s " + SiteDir + " " + Path.Combine(HostDir, "www", "broadweb", "WaExlViewer"), null);
            Run("sqlite3", Db, File.ReadAllText(Path.Combine(Root, "stubs", "schema.sql")) + "UPDATE pSystem SET \"Value\" = '8046' WHERE \"Key\" = 'EMAIL_PORT';");
            var key = Path.Combine(HostDir, "registry", "LocalMachine", "software", "webaccess");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"svDir\" type=\"string\">" + HostDir + "</value></values>");
            sink = Process.Start(new ProcessStartInfo("python3", "stubs/smtp_sink.py 8046 " + MailDir) { WorkingDirectory = Root, UseShellExecute = false });
            Run("bash", "run-site.sh ExlViewer 8041", null);
        }

        public string Scalar(string sql)
        {
            using (var connection = new OdbcConnection("Driver=SQLite3Access;Database=" + Db))
            {
                connection.Open();
                return Convert.ToString(new OdbcCommand(sql, connection).ExecuteScalar());
            }
        }

        // A report folder of the sample node under the site's report/.
        public static string ReportDir(string report)
        {
            return Path.Combine(SiteDir, "report", "Proj1_Node1", report);
        }

        // The files that the site's server process holds open: its /proc/<pid>/fd links.
        public static string OpenFiles()
        {
            var ls = Process.Start(new ProcessStartInfo("ls", "-l /proc/" + File.ReadAllText("/tmp/site-8041/fastcgi.pid").Trim() + "/fd") { UseShellExecute = false, RedirectStandardOutput = true });
            return ls.StandardOutput.ReadToEnd();
        }

        private void Run(string file, string arguments, string input)
        {
            var start = new ProcessStartInfo(file, arguments) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardInput = input != null };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(HostDir, "registry");
            start.EnvironmentVariables["BW_HOST_DIR"] = HostDir;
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
            Run("bash", "run-site.sh stop 8041", null);
            sink.Kill();
            Directory.Delete(HostDir, true);
        }

        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "run-site.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    /// <summary>A user's browser: its cookies, the pages' forms posted back with their view state.</summary>
    public sealed class Browser
    {
        private readonly HttpClient client;
        public readonly CookieContainer Cookies = new CookieContainer();

        private readonly string hostDir;

        public Browser(Site site)
        {
            hostDir = site.HostDir;
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.Url) };
        }

        // Signs in as the host's sign-in page does: the node in the query, the user in the form.
        public HttpResponseMessage SignIn(string password = "0123456789ABCDEF")
        {
            return Post("dispCfgList.aspx?proj=Proj1&node=Node1", Fields("projName=Proj1&nodeName=Node1&codePage=65001&UserName=admin&waPath=" + hostDir + "&Password=" + password));
        }

        // Signs in as the desktop utility does: user and 32-character password in the query.
        public HttpResponseMessage UtilitySignIn(string page, string password)
        {
            return Post(page + (page.Contains("?") ? "&" : "?") + "proj=Proj1&node=Node1&user=admin&password=" + password, Fields("projName=Proj1&nodeName=Node1&codePage=65001&waPath=" + hostDir));
        }

        public HttpResponseMessage Get(string url)
        {
            return client.GetAsync(url).Result;
        }

        public string Text(string url)
        {
            return Get(url).Content.ReadAsStringAsync().Result;
        }

        public HttpResponseMessage Post(string url, IEnumerable<KeyValuePair<string, string>> fields)
        {
            return client.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
        }

        // Posts the page's form back: its view state and the given fields.
        public HttpResponseMessage Submit(string url, string fields)
        {
            return Post(url, State(url).Concat(Fields(fields)));
        }

        // Posts the page's form back as a user's file upload does.
        public HttpResponseMessage Upload(string url, string fields, params string[] files)
        {
            var content = new MultipartFormDataContent();
            foreach (var f in State(url).Concat(Fields(fields))) content.Add(new StringContent(f.Value), f.Key);
            for (int i = 0; i < files.Length; i += 2) content.Add(new ByteArrayContent(File.ReadAllBytes(files[i + 1])), files[i], Path.GetFileName(files[i + 1]));
            return client.PostAsync(url, content).Result;
        }

        private IEnumerable<KeyValuePair<string, string>> State(string url)
        {
            string page = Text(url);
            return new[] { "__VIEWSTATE", "__VIEWSTATEGENERATOR" }.Select(n => new KeyValuePair<string, string>(n, Regex.Match(page, "id=\"" + n + "\" value=\"([^\"]*)\"").Groups[1].Value));
        }

        public static IEnumerable<KeyValuePair<string, string>> Fields(string query)
        {
            return query.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Select(p => new KeyValuePair<string, string>(p[0], Uri.UnescapeDataString(p[1])));
        }
    }
}
