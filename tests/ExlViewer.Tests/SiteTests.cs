/*
 * Drives the served site over HTTP as a user would and checks each result in the site's database,
 * its report and template folders and the mail sink's folder. xUnit builds one Site for the class
 * and a new SiteTests instance for each test, so the constructor signs a fresh Browser in with the
 * web password before every test. All tests share that site and database, so they name their
 * reports, templates and files with Unique suffixes. Tests that change shared rows, such as
 * data-source activity or the mail port, put them back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xunit;

namespace ExlViewer.Tests
{
    // Each job as a user does it in the served site, from the sign-in.
    public class SiteTests : IClassFixture<Site>
    {
        /// <summary>
        /// The Location every refused request must carry. Browser does not follow redirects, so
        /// tests read this header directly and compare it as the site sends it, not as an absolute
        /// URL.
        /// </summary>
        private const string Login = "/waconfig/index#/login";
        /// <summary>
        /// The utility password is two 16-character halves, and the first half is SignIn's default
        /// web password. The tests expect each half to be checked in its own place, so the halves
        /// swapped must be refused.
        /// </summary>
        private const string Pwd32 = "0123456789ABCDEFFEDCBA9876543210";
        /// <summary>
        /// The new-report form's fields, ending in "rptName=" so callers append the name.
        /// tagsRightList appears twice, so Browser.Fields yields two pairs with one key and both
        /// tags are posted; the creation test expects two rRptTags rows. The recipient a@localhost
        /// is the one the mail test looks for.
        /// </summary>
        private const string NewReport = "dataSrc=0&selectDataSrc=&selectTemplate=Value.xlsx&speTimeFmt=4&tStart=00:00:00&tEnd=23:59:59&tStartHr=0&tEndHr=23"
            + "&interval=1&valueType=0&fileType=1&lastType=0&decimal=2&multiTimeOffset=1&attachFormat=1&emailto=a@localhost&ccto=&sendmailsetting=0"
            + "&alarmSymbol=0&alarmOrder=0&eventList=&tagsRightList=AI_01&tagsRightList=AI_02&cfgSubmit=Save&rptName=";
        /// <summary>
        /// The single site is shared by every test, while the browser and its cookies belong to
        /// this test alone.
        /// </summary>
        private readonly Site site;
        private readonly Browser browser;

        public SiteTests(Site site)
        {
            this.site = site;
            browser = new Browser(site);
            // A refused sign-in answers with a redirect rather than OK, because redirects are not
            // followed, so this assertion stops any test whose session could not be opened.
            Assert.Equal(HttpStatusCode.OK, browser.SignIn().StatusCode);
        }

        /// <summary>
        /// Appends the first 8 hex digits of a GUID, e.g. "Tpl" becomes "Tpl3f2a9c1b", so names do
        /// not collide in the shared database and folders.
        /// </summary>
        private static string Unique(string name)
        {
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Posts the form with the page's view state and expects the redirect to the list as the
        /// sign of success. The new id is then read back by name, which the Unique names keep to
        /// one row.
        /// </summary>
        private int CreateReport(string name)
        {
            var response = browser.Submit("Rptconfig.aspx?idbw=1", NewReport + name);
            Assert.Equal("/dispCfgList.aspx?idbw=1", response.Headers.Location.OriginalString);
            return Convert.ToInt32(site.Scalar("SELECT RptId FROM rRptCfg WHERE RptName = '" + name + "'"));
        }

        /// <summary>
        /// Creates the report folder if needed and copies the blank workbook into it, overwriting,
        /// so names like Daily.xlsx can be reused by several tests. An empty report name places the
        /// file directly in the node folder. The path is returned so callers can change its
        /// timestamp.
        /// </summary>
        private static string Output(string report, string file)
        {
            Directory.CreateDirectory(Site.ReportDir(report));
            string path = Path.Combine(Site.ReportDir(report), file);
            File.Copy(Path.Combine(Site.SiteDir, "templates", "blank.xlsx"), path, true);
            return path;
        }

        [Fact]
        public void WebSignInShowsTheListAndAWrongPasswordLeavesTheUserOut()
        {
            // The count must be a positive number with no leading zero, so the list is shown with
            // at least one report.
            Assert.Matches("<span id=\"recNum\">[1-9][0-9]*</span>", browser.Text("dispCfgList.aspx"));
            // A second Browser has its own cookie container, so the refused sign-in leaves the
            // fixture's session alone.
            var stranger = new Browser(site);
            var refused = stranger.SignIn("wrong");
            Assert.Equal(Login, refused.Headers.Location.OriginalString);
            Assert.Equal(Login, stranger.Get("templateList.aspx").Headers.Location.OriginalString);
        }

        [Fact]
        public void NeitherTheNodeCookiesNorTheUtilitysFlagsSignAClientIn()
        {
            int id = CreateReport(Unique("Kept"));
            Output("Daily", "Daily.xlsx");
            var stranger = new Browser(site);
            // Sets by hand the cookies a real sign-in leaves, with no session behind them.
            foreach (var cookie in new[] { "ssProjName=Proj1", "ssNodeName=Node1", "ssWaPath=" + site.HostDir }) stranger.Cookies.SetCookies(new Uri(Site.Url), cookie);
            foreach (var page in new[] { "templateList.aspx?idbw=1", "Rptconfig.aspx?idbw=1", "UpdateCfg.aspx?uti=1&idbw=1&rptid=" + id, "utiDispRptList.aspx?idbw=1", "rmCfg.aspx?uti=1&idbw=1&rptid=" + id })
            {
                // The ?. makes a response with no Location compare as null and fail the assertion
                // rather than throw.
                Assert.Equal(Login, stranger.Get(page).Headers.Location?.OriginalString);
            }
            // The rmCfg request above must not have removed the report.
            Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM rRptCfg WHERE RptId = " + id));
            // The mail action answers an unsigned client with an empty body rather than a result.
            Assert.Equal("", stranger.Post("AjaxAction.aspx", Browser.Fields("actionName=sendMail&idbw=1&rptName=Daily&rptDir=WaExlViewer/report/Proj1_Node1/Daily/&file=Daily.xlsx")).Content.ReadAsStringAsync().Result);
            // Flags in the query alone, with no cookies at all, still lead to the sign-in.
            Assert.Equal(Login, new Browser(site).Get("utiDispRptList.aspx?newreport=true&update=true&delete=true&bypass=true").Headers.Location?.OriginalString);
        }

        [Fact]
        public void FormsPostedWithoutASignInWriteNothingAndLeadToTheSignIn()
        {
            var stranger = new Browser(site);
            // The upload source is a copy in the host folder, so the check below can tell whether
            // the site wrote anything into templates.
            string dir = Path.Combine(Site.SiteDir, "templates"), name = Unique("Tpl"), work = Path.Combine(site.HostDir, name + ".xlsx");
            File.Copy(Path.Combine(dir, "blank.xlsx"), work);
            Assert.Equal(Login, stranger.Upload("addTemplate.aspx?idbw=1", "templateDescription=x&templateType=0&submitTemplate=Add", "uploadTemplate", work).Headers.Location?.OriginalString);
            Assert.Equal(Login, stranger.Upload("updateTemplate.aspx?idbw=1&template=" + Unique("Old") + ".xlsx", "templateDescription=x&templateType=0&updateSubmit=Save", "updateTemplateFile", work).Headers.Location?.OriginalString);
            // Neither the add nor the replace may have written the uploaded file into the
            // templates folder.
            Assert.False(File.Exists(Path.Combine(dir, name + ".xlsx")));
            Assert.Equal(Login, stranger.Submit("Rptconfig.aspx?idbw=1", NewReport + name).Headers.Location?.OriginalString);
            Assert.Equal(Login, stranger.Submit("UpdateCfg.aspx?idbw=1&rptid=1", NewReport + name).Headers.Location?.OriginalString);
        }

        [Theory]
        [InlineData("utiDispRptList.aspx")]
        [InlineData("Default.aspx?uti=1")]
        public void UtilitySignInReadsTheServersUsersAndRefusesAShortPassword(string page)
        {
            // The host folder that the form names is not where the users are read from.
            var user = new Browser(site);
            // Posts the utility sign-in by hand so the form's waPath names a folder that does not
            // exist. An OK answer means the users were read from the install folder that Site
            // registered, not from the form.
            var response = user.Post(page + (page.Contains("?") ? "&" : "?") + "proj=Proj1&node=Node1&user=admin&password=" + Pwd32, Browser.Fields("projName=Proj1&nodeName=Node1&codePage=65001&waPath=/opt/elsewhere"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The web password alone (16 characters) is no utility password.
            Assert.Equal(Login, new Browser(site).UtilitySignIn(page, "0123456789ABCDEF").Headers.Location?.OriginalString);
        }

        [Fact]
        public void ATemplateAddedAfterTheUtilitySignInIsRecorded()
        {
            var user = new Browser(site);
            // The response is not checked here; the row count below shows whether the session was
            // opened.
            user.UtilitySignIn("utiDispRptList.aspx", Pwd32);
            string dir = Path.Combine(Site.SiteDir, "templates"), name = Unique("UtiTpl"), work = Path.Combine(site.HostDir, name + ".xlsx");
            File.Copy(Path.Combine(dir, "blank.xlsx"), work);
            user.Upload("addTemplate.aspx?idbw=1", "templateDescription=mine&templateType=0&submitTemplate=Add", "uploadTemplate", work);
            Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM rRptTemplate WHERE TemplateName = '" + name + ".xlsx'"));
            // The templates folder lies in the site folder, which Site.Dispose does not delete, so
            // the test removes its file itself.
            File.Delete(Path.Combine(dir, name + ".xlsx"));
        }

        [Fact]
        public void TheViewerStartsTheAgentOfTheServersInstallFolder()
        {
            string name = Unique("Gen");
            CreateReport(name);
            // The form again names a folder that does not exist. The page must still show a
            // generated workbook named after the report, an underscore and 14 digits.
            string page = browser.Post("Default.aspx?mode=1&rptName=" + name, Browser.Fields("projName=Proj1&nodeName=Node1&waPath=/opt/elsewhere")).Content.ReadAsStringAsync().Result;
            Assert.Matches("<span id=\"fileName\">" + name + @"_\d{14}\.xlsx</span>", page);
        }

        [Fact]
        public void TheNewReportFormLoadsWithNoActiveDataSource()
        {
            // Scalar also runs statements that return no rows; ExecuteScalar then yields null,
            // which becomes an empty string and is ignored here.
            site.Scalar("UPDATE pODBCSrcEnc SET Active = 0");
            try
            {
                Assert.Contains("id=\"activeOdbc\"></span>", browser.Text("Rptconfig.aspx?idbw=1"));
            }
            finally
            {
                // Turns back on only source 1, the one the other tests rely on.
                site.Scalar("UPDATE pODBCSrcEnc SET Active = 1 WHERE DataSourceId = 1");
            }
        }

        [Theory]
        [InlineData("utiDispRptList.aspx")]
        [InlineData("Default.aspx?uti=1")]
        public void UtilitySignInSplitsThePasswordIntoPasswordAndPassword2(string page)
        {
            var user = new Browser(site);
            Assert.Equal(HttpStatusCode.OK, user.UtilitySignIn(page, Pwd32).StatusCode);
            // A successful utility sign-in leaves the project cookie, which the site sets as a web
            // sign-in does.
            Assert.Equal("Proj1", user.Cookies.GetCookies(new Uri(Site.Url))["ssProjName"].Value);
            // The halves swapped: each is a stored password, but not in its place.
            var swapped = new Browser(site).UtilitySignIn(page, Pwd32.Substring(16) + Pwd32.Substring(0, 16));
            Assert.Equal(Login, swapped.Headers.Location.OriginalString);
        }

        [Fact]
        public void TheListsShowTheReportsWithTheirOutputFiles()
        {
            // The name starts with "Daily_", and the test expects it to appear in both lists.
            string file = Unique("Daily_") + ".xlsx";
            Output("Daily", file);
            Assert.Contains(file, browser.Text("dispCfgList.aspx"));
            var user = new Browser(site);
            user.UtilitySignIn("utiDispRptList.aspx", Pwd32);
            Assert.Contains(file, user.Text("utiDispRptList.aspx"));
            // Report folders live under the site folder and outlive the host folder, so the file
            // is removed here.
            File.Delete(Path.Combine(Site.ReportDir("Daily"), file));
        }

        [Fact]
        public void TheNewReportFormLoadsAndItsPageMethodsAnswer()
        {
            string page = browser.Text("Rptconfig.aspx?idbw=1");
            Assert.Contains("<option value=\"AI_01\">AI_01</option>", page);
            Assert.Contains("Value.xlsx", page);
            Assert.Contains("bwpdata_Access", page);
            Assert.Contains("Send email when manually generating report", page);
            // Each page method answers as ASP.NET JSON with the result under "d". The expected
            // node, event and tag lists are those of the sample database.
            Assert.Equal("{\"d\":\"Node1$Node2$\"}", PageMethod("getNodeList"));
            Assert.Equal("{\"d\":\"PumpStart$\"}", PageMethod("getEventList"));
            Assert.Equal("{\"d\":[\"AI_01\",\"AI_02\",\"TX_01\"]}", PageMethod("getODBCNormalTagList"));
            Assert.Equal("{\"d\":\"1\"}", PageMethod("checkSecondRadio"));
        }

        private string PageMethod(string name)
        {
            // An empty JSON object is sent because these methods take no arguments, and the JSON
            // content type is what makes ASP.NET route the POST to the page method.
            var content = new StringContent("{}");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // A separate client shares the browser's cookie container, so the session goes along,
            // and it posts to the page-method URL form "Rptconfig.aspx/<method>".
            return new HttpClient(new HttpClientHandler { CookieContainer = browser.Cookies }).PostAsync(Site.Url + "Rptconfig.aspx/" + name, content).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void CreatingAReportWritesItsRowsAndAnExistingNameIsRefused()
        {
            string name = Unique("New");
            int id = CreateReport(name);
            // Two tag rows for AI_01 and AI_02, and one time row, are written with the report.
            Assert.Equal("2", site.Scalar("SELECT COUNT(*) FROM rRptTags WHERE RptId = " + id));
            Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM rRptTime WHERE RptId = " + id));
            var again = browser.Submit("Rptconfig.aspx?idbw=1", NewReport + name);
            // The same name again is refused with an alert naming the report and a message code,
            // and no second row is written.
            Assert.Contains("alert('" + name + ": Msg3210')", again.Content.ReadAsStringAsync().Result);
            Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM rRptCfg WHERE RptName = '" + name + "'"));
        }

        [Fact]
        public void EditingAReportChangesItsRowsAndArchivesItsOutputs()
        {
            string name = Unique("Edit"), renamed = Unique("Edited");
            int id = CreateReport(name);
            Output(name, name + "_DLY.xlsx");
            // The edit drops AI_02, switches the template from Value.xlsx to Alarm.xlsx and
            // renames the report, all in one post.
            var response = browser.Submit("UpdateCfg.aspx?idbw=1&rptid=" + id, NewReport.Replace("tagsRightList=AI_02&", "").Replace("Value.xlsx", "Alarm.xlsx") + renamed);
            Assert.Equal("/dispCfgList.aspx?idbw=1", response.Headers.Location.OriginalString);
            // Alarm.xlsx has TemplateId 2 in the sample data. Matching on both the new name and
            // the old id shows the row was renamed in place.
            Assert.Equal("2", site.Scalar("SELECT TemplateId FROM rRptCfg WHERE RptName = '" + renamed + "' AND RptId = " + id));
            Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM rRptTags WHERE RptId = " + id));
            // Single throws unless exactly one file was archived under _AbandonedRpts in a folder
            // of the old name. Its name carries "_update_" and 14 digits.
            string archived = Directory.GetFiles(Path.Combine(Site.ReportDir("_AbandonedRpts"), name)).Single();
            Assert.Matches(name + @"_DLY_update_\d{14}\.xlsx$", archived);
            // The old report folder still exists but is empty.
            Assert.Empty(Directory.GetFiles(Site.ReportDir(name)));
        }

        [Fact]
        public void DeletingAReportRemovesItsRowsAndMovesItsFolder()
        {
            string name = Unique("Gone");
            int id = CreateReport(name);
            Output(name, name + ".xlsx");
            Assert.Equal("/dispCfgList.aspx?idbw=1", browser.Get("rmCfg.aspx?idbw=1&rptid=" + id).Headers.Location.OriginalString);
            // Adds the three counts so that one query shows the rows are gone from all three
            // tables.
            Assert.Equal("0", site.Scalar("SELECT (SELECT COUNT(*) FROM rRptCfg WHERE RptId = " + id + ") + (SELECT COUNT(*) FROM rRptTags WHERE RptId = " + id + ") + (SELECT COUNT(*) FROM rRptTime WHERE RptId = " + id + ")"));
            Assert.False(Directory.Exists(Site.ReportDir(name)));
            // The output moves to _AbandonedRpts with "_delete_" and 14 digits in its name, and
            // the report folder itself is removed.
            Assert.Matches(name + @"_delete_\d{14}\.xlsx$", Directory.GetFiles(Path.Combine(Site.ReportDir("_AbandonedRpts"), name)).Single());
        }

        [Fact]
        public void TemplatesAreListedAddedReplacedAndDeleted()
        {
            Assert.Contains("Alarm.xlsx", browser.Text("templateList.aspx?idbw=1"));
            string dir = Path.Combine(Site.SiteDir, "templates"), name = Unique("Tpl"), work = Path.Combine(site.HostDir, name + ".xlsx");
            File.Copy(Path.Combine(dir, "blank.xlsx"), work);
            // Only the extensions matter to the site, so these files hold plain text.
            File.WriteAllText(Path.Combine(site.HostDir, name + ".png"), "png");
            File.WriteAllText(Path.Combine(site.HostDir, name + ".txt"), "txt");
            const string add = "addTemplate.aspx?idbw=1", fields = "templateDescription=mine&templateType=0&submitTemplate=Add";
            // Upload takes field name and path pairs, so this posts the workbook as uploadTemplate
            // and the image as uploadPreview.
            Assert.Equal("/templateList.aspx?idbw=1", browser.Upload(add, fields, "uploadTemplate", work, "uploadPreview", Path.Combine(site.HostDir, name + ".png")).Headers.Location.OriginalString);
            Assert.True(File.Exists(Path.Combine(dir, name + ".xlsx")) && File.Exists(Path.Combine(dir, name + ".png")));
            Assert.Equal(name + ".png", site.Scalar("SELECT ImageName FROM rRptTemplate WHERE TemplateName = '" + name + ".xlsx'"));
            // An existing name, a name with one of & # + -, then a wrong extension: refused, nothing written.
            Assert.Contains("alert('" + name + ".xlsx: Msg3210')", browser.Upload(add, fields, "uploadTemplate", work).Content.ReadAsStringAsync().Result);
            string dashed = Path.Combine(site.HostDir, name + "-Notes.xlsx");
            File.Copy(work, dashed);
            // The refusal alert names the file and lists the characters it does not allow.
            Assert.Contains("alert('" + name + "-Notes.xlsx: Msg1335 & # + - .')", browser.Upload(add, fields, "uploadTemplate", dashed).Content.ReadAsStringAsync().Result);
            Assert.False(File.Exists(Path.Combine(dir, name + "-Notes.xlsx")));
            // The .txt upload's answer is not checked; the next lines check that nothing was
            // written.
            browser.Upload(add, fields, "uploadTemplate", Path.Combine(site.HostDir, name + ".txt"));
            Assert.False(File.Exists(Path.Combine(dir, name + ".txt")));
            // Exactly one row starts with the name, so none of the three refused uploads added a
            // row.
            Assert.Equal("1", site.Scalar("SELECT COUNT(*) FROM rRptTemplate WHERE TemplateName LIKE '" + name + "%'"));

            // Replaced by a file of another name: the old one archived, the row renamed.
            string second = Path.Combine(site.HostDir, name + "v2.xlsx");
            File.Copy(work, second);
            browser.Upload("updateTemplate.aspx?idbw=1&template=" + name + ".xlsx", "templateDescription=v2&templateType=0&updateSubmit=Save", "updateTemplateFile", second);
            // The old file is archived as <old>_replacedBy_<new>_ followed by 14 digits. The
            // filter picks it out from other tests' archived templates.
            Assert.Matches(name + "_replacedBy_" + name + @"v2_\d{14}\.xlsx$", Directory.GetFiles(Path.Combine(dir, "_AbandonedTemplates"), name + "_*").Single());
            Assert.Equal("v2", site.Scalar("SELECT Description FROM rRptTemplate WHERE TemplateName = '" + name + "v2.xlsx'"));

            // Deleted with a replacement: its reports move to it, the row goes, the file is archived.
            string report = Unique("OnTpl");
            int id = CreateReport(report);
            // The report is pointed at the v2 template directly, since the form only offers listed
            // templates.
            site.Scalar("UPDATE rRptCfg SET TemplateId = (SELECT TemplateId FROM rRptTemplate WHERE TemplateName = '" + name + "v2.xlsx') WHERE RptId = " + id);
            // Deletes v2, naming Value.xlsx as the template its reports move to.
            browser.Get("rmTemplate.aspx?idbw=1&type=0&replace=Value.xlsx&template=" + name + "v2.xlsx");
            // Value.xlsx has TemplateId 1, as a later test also asserts.
            Assert.Equal("1", site.Scalar("SELECT TemplateId FROM rRptCfg WHERE RptId = " + id));
            Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM rRptTemplate WHERE TemplateName LIKE '" + name + "%'"));
            Assert.Matches(name + @"v2_\d{14}\.xlsx$", Directory.GetFiles(Path.Combine(dir, "_AbandonedTemplates"), name + "v2_*").Single());
            // The preview image is not archived with the template, so the test removes it.
            File.Delete(Path.Combine(dir, name + ".png"));
        }

        // The name of the file that the viewer shows.
        private string Shown(string url)
        {
            // A page without the span yields an empty string, because a failed match's group value
            // is empty.
            return System.Text.RegularExpressions.Regex.Match(browser.Text(url), "<span id=\"fileName\">([^<]*)</span>").Groups[1].Value;
        }

        [Fact]
        public void ViewingAReportShowsItsExWorkbookMadeByTheAgent()
        {
            string daily = Unique("V") + "_DLY.xlsx", monthly = Unique("V") + "_MLY.xlsx", plain = Unique("V") + ".xlsx";
            foreach (var f in new[] { daily, monthly, plain }) Output("Daily", f);
            string view = "Default.aspx?rptName=Daily&sheet=Sheet1&disp=1&report=";
            // A daily file is shown as an "_ex" workbook named with yesterday's month and day,
            // e.g. "V…_DLY.xlsx" becomes "V…_DLY_MMdd_ex.xlsx". A monthly file gets last month's
            // year and month instead, and any other file gets "_ex" alone.
            string dailyEx = daily.Replace(".xlsx", DateTime.Now.AddDays(-1).ToString("_MMdd") + "_ex.xlsx");
            Assert.Equal(dailyEx, Shown(view + daily));
            Assert.Equal(monthly.Replace(".xlsx", DateTime.Now.AddMonths(-1).ToString("_yyyyMM") + "_ex.xlsx"), Shown(view + monthly));
            Assert.Equal(plain.Replace(".xlsx", "_ex.xlsx"), Shown(view + plain));
            // The agent writes the ex workbook beside its source in the report folder.
            Assert.True(File.Exists(Path.Combine(Site.ReportDir("Daily"), dailyEx)));
            // With disp=2 the source file itself is shown, not an ex workbook.
            Assert.Equal(daily, Shown(view.Replace("disp=1", "disp=2") + daily));
        }

        [Fact]
        public void GeneratingAReportShowsTheNewestWorkbookOfItsFolder()
        {
            string name = Unique("Gen");
            CreateReport(name);
            // The stale output is dated an hour back, so the workbook generated now is the newest
            // in the folder.
            File.SetLastWriteTime(Output(name, name + "_old.xlsx"), DateTime.Now.AddHours(-1));
            string shown = Shown("Default.aspx?mode=1&rptName=" + name);
            Assert.Matches("^" + name + @"_\d{14}\.xlsx$", shown);
            // The shown name must match a file the agent actually wrote in the report's folder.
            Assert.True(File.Exists(Path.Combine(Site.ReportDir(name), shown)));
        }

        [Fact]
        public void ViewingByFileNameFindsItUnderReportOrShowsTheBlankWorkbook()
        {
            string name = Unique("ByName") + ".xlsx";
            Output("Daily", name);
            Assert.Equal(name, Shown("Default.aspx?mode=1&utiDisp=1&report=" + name));
            // A name found nowhere under report/ shows the templates' blank workbook.
            Assert.Equal("blank.xlsx", Shown("Default.aspx?mode=1&utiDisp=1&report=" + Unique("None") + ".xlsx"));
        }

        private string Mail(string report, string dir, string file)
        {
            // rptDir is relative to the web root and ends in a slash. The answer is the body as
            // sent, a JSON string on success.
            return browser.Post("AjaxAction.aspx", Browser.Fields("actionName=sendMail&idbw=1&rptName=" + report + "&rptDir=" + dir + "&file=" + file)).Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void MailingAReportSendsItsFileOrPdfToTheRecipients()
        {
            // A name with spaces: the agent is given the path as one argument.
            string name = Unique("Tank Levels ");
            int id = CreateReport(name);
            Output(name, name + ".xlsx");
            string dir = "WaExlViewer/report/Proj1_Node1/" + name + "/";
            Assert.Equal("\"SUCCESS\"", Mail(name, dir, name + ".xlsx"));
            // After the send, the server process must not hold the workbook open; OpenFiles lists
            // its /proc file-descriptor links.
            Assert.DoesNotContain(name + ".xlsx", Site.OpenFiles());
            // AttachmentType 2 makes the second mail carry a PDF instead of the workbook.
            site.Scalar("UPDATE rRptCfg SET AttachmentType = 2 WHERE RptId = " + id);
            Assert.Equal("\"SUCCESS\"", Mail(name, dir, name + ".xlsx"));
            // Mails are matched by subject so that other tests' mails in the shared sink folder
            // are not counted.
            var mails = Directory.GetFiles(site.MailDir).Select(File.ReadAllText).Where(m => m.Contains("Subject: " + name)).ToList();
            Assert.Equal(2, mails.Count);
            // The operator and the report's own recipient both receive the mail.
            Assert.Contains("X-Sink-To: <operator@localhost>, <a@localhost>", mails[0]);
            Assert.Single(mails, m => m.Contains("filename=\"" + name + ".xlsx\""));
            Assert.Single(mails, m => m.Contains("filename=\"" + name + ".pdf\""));
        }

        [Fact]
        public void MailRefusesAFileOutsideTheReportFolderAndTellsWhenTheServerIsDown()
        {
            // A folder that climbs out of the web root is refused with its own message code.
            Assert.Equal("\"Msg974\"", Mail("Daily", "WaExlViewer/../../../../../../etc/", "passwd"));
            Output("Daily", "Daily.xlsx");
            // No sink listens on 8049, so the send must fail with some other answer than success
            // or the folder refusal.
            site.Scalar("UPDATE pSystem SET \"Value\" = '8049' WHERE \"Key\" = 'EMAIL_PORT'");
            try
            {
                string answer = Mail("Daily", "WaExlViewer/report/Proj1_Node1/Daily/", "Daily.xlsx");
                Assert.NotEqual("\"SUCCESS\"", answer);
                Assert.NotEqual("\"Msg974\"", answer);
            }
            finally
            {
                // Restores the port that Site set when it built the database.
                site.Scalar("UPDATE pSystem SET \"Value\" = '8046' WHERE \"Key\" = 'EMAIL_PORT'");
            }
        }

        [Fact]
        public void ViewingByFileNameFindsAFileDirectlyInTheNodeFolder()
        {
            string name = Unique("Direct") + ".xlsx";
            // An empty report name places the file in Proj1_Node1 itself rather than in a report
            // folder.
            Output("", name);
            Assert.Equal(name, Shown("Default.aspx?mode=1&utiDisp=1&report=" + name));
            File.Delete(Path.Combine(Site.ReportDir(""), name));
        }

        [Fact]
        public void TheNewReportFormListsTheDataSourcesAfterOneWithoutAType()
        {
            // Source 8 has a NULL type, and source 9, inserted after it, has one. The form must
            // still list source 9.
            site.Scalar("INSERT INTO pODBCSrcEnc VALUES (1, 8, 'untyped_src', '', 0, NULL, 0)");
            site.Scalar("INSERT INTO pODBCSrcEnc VALUES (1, 9, 'later_src', '', 0, 'Access', 0)");
            try
            {
                Assert.Contains("later_src", browser.Text("Rptconfig.aspx?idbw=1"));
            }
            finally
            {
                site.Scalar("DELETE FROM pODBCSrcEnc WHERE DataSourceId IN (8, 9)");
            }
        }

        [Fact]
        public void ReplacingATemplateWithAnUnsupportedImageKeepsItsRowOnAnExistingFile()
        {
            string dir = Path.Combine(Site.SiteDir, "templates"), name = Unique("ImgTpl"), work = Path.Combine(site.HostDir, name + "v2.xlsx");
            File.Copy(Path.Combine(dir, "blank.xlsx"), Path.Combine(dir, name + ".xlsx"));
            File.Copy(Path.Combine(dir, "blank.xlsx"), work);
            File.WriteAllText(Path.Combine(site.HostDir, name + ".txt"), "txt");
            // The template is placed by hand, with a file and a row, so it exists before the
            // replace below.
            site.Scalar("INSERT INTO rRptTemplate (TemplateName, Description, TagsLimit, ImageName, Type) VALUES ('" + name + ".xlsx', '', 50, '', 0)");
            browser.Upload("updateTemplate.aspx?idbw=1&template=" + name + ".xlsx", "templateDescription=v2&templateType=0&updateSubmit=Save", "updateTemplateFile", work, "uploadImage", Path.Combine(site.HostDir, name + ".txt"));
            string row = site.Scalar("SELECT TemplateName FROM rRptTemplate WHERE TemplateName LIKE '" + name + "%'");
            // Whatever name the row holds after the replace with a .txt image, a file of that name
            // must exist.
            Assert.True(File.Exists(Path.Combine(dir, row)));
            // Removes every file of this template from the templates folder, archived ones aside.
            foreach (var f in Directory.GetFiles(dir, name + "*")) File.Delete(f);
        }

        [Fact]
        public void ReplacingATemplateNoLongerListedChangesNoOtherRow()
        {
            string name = Unique("Stale"), work = Path.Combine(site.HostDir, name + ".xlsx");
            File.Copy(Path.Combine(Site.SiteDir, "templates", "blank.xlsx"), work);
            // The template named in the URL has no row, so the replace must leave the existing
            // rows as they were.
            browser.Upload("updateTemplate.aspx?idbw=1&template=" + Unique("Replaced") + ".xlsx", "templateDescription=v2&templateType=0&updateSubmit=Save", "updateTemplateFile", work);
            Assert.Equal("Value.xlsx", site.Scalar("SELECT TemplateName FROM rRptTemplate WHERE TemplateId = 1"));
            // Removes the uploaded file if the site wrote it into the templates folder.
            File.Delete(Path.Combine(Site.SiteDir, "templates", name + ".xlsx"));
        }
    }
}
