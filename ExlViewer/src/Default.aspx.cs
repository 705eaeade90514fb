/*
 * Serves a spreadsheet report page. Page_Load first authenticates the caller and finds the
 * project, node and install path in checkValidate. Then initialAfterChkCookie builds the report
 * folder under ~/report/ from them, and one of three display routines picks the workbook to show.
 * The choice is left in the public g_sz* fields and downDir rather than returned. When a report
 * must be produced, an agent program under the install path is run and waited for inside the
 * request, so Page_Init raises the script timeout and Page_Unload puts it back.
 */
using ExlViewer.Models;
using System;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics;
using Newtonsoft.Json;

using System.IO;
using Microsoft.Win32;

using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;

using System.Data.OleDb;
using System.Data;


namespace ExlViewer
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// Compared with the numeric "mode" query value; only WebCfg (1) selects the
        /// configuration-tool paths, and any other number falls to normal mode.
        /// </summary>
        private enum Mode
        {
            Normal = 0,
            WebCfg = 1
        } ; 
        /// <summary>
        /// Permission flags kept as the strings "true"/"false". Outside uti mode Page_Load sets
        /// newRpt to "true"; in uti mode all three come from the query, but only when newreport,
        /// update and delete are all present.
        /// </summary>
        public string newRpt = "false";
        public string updateRpt = "false";
        public string deleteRpt = "false";

        /// <summary>
        /// Set to false when checkValidate rejects the request; Page_Load then stops before any
        /// path or report is worked out.
        /// </summary>
        public bool isAuth = true;

        public string redirectUrl = RptConstant.signinPage;

        /// <summary>
        /// Output of the display routines: the file name to show, its full disk path and the
        /// web-relative folder. They are null or point at the blank template when nothing is found.
        /// </summary>
        public string g_szFileNamePublic;
        public string g_szFileFullPathPublic;
        public string g_szRptDirShortPathPublic;

        /// <summary>
        /// Taken from the "idbw" query value; when absent, initialAfterChkCookie looks it up from
        /// the project and node names.
        /// </summary>
        public string pubicIdbw;
        /// <summary>
        /// Relative download folder, set only when a report name or a search match is known.
        /// </summary>
        public string downDir;

        public MuiMsg msgOBj;

        public string reportNamePublic;
        /// <summary>
        /// True only on the utiDisp path of configuration mode.
        /// </summary>
        public bool isDiableList = false;

        /// <summary>
        /// Physical report folder resolved in initialAfterChkCookie; every later lookup lists or
        /// combines paths under it.
        /// </summary>
        string rptDirPath;
        string mapPath;

        /// <summary>
        /// Filled by checkValidate from the POST, the session or the cookies; they stay null when
        /// validation fails.
        /// </summary>
        string projName;
        string nodeName;
        string waPath;
        string loggingPath;

        /// <summary>
        /// 1 when the query carries uti=1. It must be set before checkValidate, which picks its
        /// login rules from it.
        /// </summary>
        public int utiMode = 0;

        protected void Page_Init(object sender, EventArgs e)
        {
            // Keeps the old timeout so Page_Unload can restore it; 3600 seconds leaves room for
            // the agent run that blocks the request.
            this.timeOut = Server.ScriptTimeout;
            Server.ScriptTimeout = 3600;
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            Server.ScriptTimeout = this.timeOut;
        }

        /// <summary>
        /// Work happens only on the first GET; postbacks do nothing here. Order matters: utiMode is
        /// read first, then checkValidate fills projName, nodeName and waPath, and
        /// initialAfterChkCookie uses them to set rptDirPath before any display routine runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            

            Utility util = new Utility();

            if (!this.Page.IsPostBack)
                {


                    if (!String.IsNullOrEmpty(Request.QueryString["uti"]) && Request.QueryString["uti"] == "1")
                    {
                        utiMode = 1;
                    }

                    
                    isDiableList = false;

                    if (utiMode == 1)
                    {
                        if (!String.IsNullOrEmpty(Request.QueryString["newreport"])
                            && !String.IsNullOrEmpty(Request.QueryString["update"])
                            && !String.IsNullOrEmpty(Request.QueryString["delete"]))
                        {
                            newRpt = Request.QueryString["newreport"];
                            updateRpt = Request.QueryString["update"];
                            deleteRpt = Request.QueryString["delete"];
                        }
                    }
                    else//for debug
                    {
                        newRpt = "true";
                    }
                    
                    pubicIdbw = Request.QueryString["idbw"];


                    if (!checkValidate())
                    {
                        isAuth = false;
                        return;
                    }

                    msgOBj = new MuiMsg();
                   
                    initialAfterChkCookie();

                    string mode = Request.QueryString["mode"];

                    // Configuration mode. With utiDisp, the existing report named by "report" is
                    // only located; otherwise the agent builds the report named by "rptName" and
                    // the newest result is shown.
                    if (!String.IsNullOrEmpty(mode) && Convert.ToInt32(mode) == (int)Mode.WebCfg)
                    {
                        if (!String.IsNullOrEmpty(Request.QueryString["utiDisp"]))
                        {
                            string reportName = Request.QueryString["report"];
                            isDiableList = true;
                            justDispReport4Uti(reportName);
                        }
                        else
                        {
                            string reportName = Request.QueryString["rptName"];
                            fillRptAndDisp4WebCfgMode(reportName); //database config .exe call mode
                        }
                    
                    }
                    else
                    {
                        string disp = Request.QueryString["disp"];
                        // A missing disp value means fill-and-display; any value other than that
                        // constant's text shows the original workbook only.
                        if (String.IsNullOrEmpty(disp) || disp == RptConstant.fillAndDispReprt.ToString())
                        {
                            fillRptAndDisp4NormalMode(RptConstant.fillAndDispReprt);
                        }
                        else
                        {
                            fillRptAndDisp4NormalMode(RptConstant.onlyDispReport);
                        }
                    
                    }

                   
                
            }
            
        
        }

        /// <summary>
        /// Builds the report folder from the URL-decoded project and node names, plus the rptName
        /// folder when given. For example, project P1, node N1 and rptName Sales give
        /// ~/report/P1_N1/Sales/ and the short path WaExlViewer/report/P1_N1/Sales/.
        /// </summary>
        private void initialAfterChkCookie()
        {

            Utility util = new Utility();

            util.writeLog("initialAfterChkCookie: " + Server.UrlDecode(projName) + " " + Server.UrlDecode(nodeName));

            string reportName = Request.QueryString["rptName"];


            reportNamePublic = reportName;

            if (String.IsNullOrEmpty(reportName))
            {

                mapPath = "~/report/" + Server.UrlDecode(projName) + "_" + Server.UrlDecode(nodeName) + "/";

                g_szRptDirShortPathPublic = "WaExlViewer/report/" + Server.UrlDecode(projName) + "_" + Server.UrlDecode(nodeName) + "/";
            }
            else
            {

                mapPath = "~/report/" + Server.UrlDecode(projName) + "_" + Server.UrlDecode(nodeName) + "/" + Server.UrlDecode(reportName) + "/";

                g_szRptDirShortPathPublic = "WaExlViewer/report/" + Server.UrlDecode(projName) + "_" + Server.UrlDecode(nodeName) + "/" + Server.UrlDecode(reportName) + "/";
                
                downDir = "report/" + Server.UrlDecode(projName) + "_" + Server.UrlDecode(nodeName) + "/" + Server.UrlDecode(reportName) + "/";
            }
            rptDirPath = Server.UrlDecode(HttpContext.Current.Server.MapPath(mapPath));
            // A name containing .. could map outside ~/report/. Such requests get a 404, and
            // Response.End stops the page.
            if (!Utility.isUnderFolder(rptDirPath, Server.MapPath("~/report/")))
            {
                Response.StatusCode = 404;
                Response.End();
            }


            loggingPath = Server.MapPath(RptConstant.webCfgLog);

            // The id falls back to a lookup in the configuration database under waPath.
            if (String.IsNullOrEmpty(pubicIdbw))
            {
                DAO dao = new DAO(Path.Combine(waPath, RptConstant.configBwCfgMdb), loggingPath);

                pubicIdbw = dao.getIdbwFromProjNodeName(projName, nodeName).ToString();
            }

        }


        /// <summary>
        /// Searches rptDirPath and its subfolders for the file, keeps the first match and derives
        /// the subfolder between rptDirPath and the name. For example, rptDirPath D:\r\ and match
        /// D:\r\sub\a.xlsx give middleDir sub\a.xlsx (10 chars), places 10-6-1=3, middlePath sub. A
        /// match directly in D:\r\ gives places -1, clamped to 0, so middlePath is empty.
        /// </summary>
        private void justDispReport4Uti(string reportFileName)
        {
            string[] tempNames = null;
            try
            {
                tempNames = Directory.GetFiles(rptDirPath, reportFileName, SearchOption.AllDirectories);

                if (tempNames != null && tempNames.Length != 0 && Utility.isUnderFolder(tempNames[0], rptDirPath))
                {
                    string middleDir = tempNames[0].Substring(rptDirPath.Length);
                    int places = middleDir.Length - reportFileName.Length - 1;
                    string middlePath = middleDir.Substring(0, Math.Max(places, 0));

                    g_szRptDirShortPathPublic = g_szRptDirShortPathPublic + "/" + middlePath + "/";

                    g_szFileFullPathPublic = tempNames[0];
                    g_szFileNamePublic = reportFileName;

                    downDir = "report/" + projName + "_" + nodeName + "/" + middlePath + "/";
                }
                else
                {

                    // No match, or a match outside the folder, shows the blank template instead.
                    g_szRptDirShortPathPublic = "WaExlViewer/templates/";
                    g_szFileNamePublic = "blank.xlsx";
                    downDir = "report/" + projName + "_" + nodeName + "/";
                }
            }
            catch (Exception ex)
            {
                // Listing errors, such as a missing folder, also fall back to the blank template;
                // downDir is not set on this path.
                g_szRptDirShortPathPublic = "WaExlViewer/templates/";
                g_szFileNamePublic = "blank.xlsx";

                Utility util = new Utility();

                util.writeLog(ex.ToString());

            }
        }

        
        /// <summary>
        /// Runs the agent for the report, then shows the newest matching workbook. An error while
        /// listing rptName_ex.* is only logged and does not stop the agent run.
        /// </summary>
        private void fillRptAndDisp4WebCfgMode(string rptName)
        {

            Utility util = new Utility();

            util.writeLog(rptDirPath);

            string tempName = Server.UrlDecode(rptName) + "_ex.*";

            try
            {
                util.writeLog("*** " + rptDirPath + " " + tempName);

                string[] files = Directory.GetFiles(rptDirPath, tempName, SearchOption.TopDirectoryOnly);

            }
            catch(Exception ex)
            {
                util.writeLog("***error ");
                util.writeLog(ex.Message);
            }

            pushExlData4WebCfgMode(rptName);

            getFinishedReport(rptName);

        
        }

        /// <summary>
        /// Picks the most recently written .xlsx directly in rptDirPath whose name contains rptName
        /// as passed in. The extension test is case-sensitive and ties keep the file listed first.
        /// With no candidate the display fields are left unchanged, and a listing error here is not
        /// caught.
        /// </summary>
        private void getFinishedReport(string rptName)
        {
            Utility util = new Utility();

            List<string> files = new List<string>();

            string tempName = Server.UrlDecode(rptName);

            string[] allFiles = Directory.GetFiles(rptDirPath);

            if (allFiles != null && allFiles.Length != 0)
            {
                util.writeLog("HaveFile");
                foreach (string item in allFiles)
                {
                    FileInfo fileInfo = new FileInfo(item);
                    if (fileInfo.Name.Contains(rptName) && fileInfo.Extension == ".xlsx")
                    {
                        files.Add(item);
                    }
                
                }
                
            }

            if (files.Count > 0)
            {
                string newestFile = files[0];
                DateTime newest = File.GetLastWriteTime(newestFile);

                foreach (string file in files)
                {
                    if (File.GetLastWriteTime(file) > newest)
                    {
                        newestFile = file;
                        newest = File.GetLastWriteTime(file);
                    }
                
                }

                g_szFileFullPathPublic = newestFile;
                g_szFileNamePublic = newestFile.Substring(rptDirPath.Length);

                util.writeLog("g_szFileFullPathPublic: " + g_szFileFullPathPublic);
                util.writeLog("g_szFileNamePublic: " + g_szFileNamePublic);
            }
        
        }

        /// <summary>
        /// Chooses the workbook for normal mode. With report and sheet in fill mode, the expected
        /// agent output name is derived from the report name, and the agent runs only when that
        /// file is missing. With only a report, or in display-only mode, the original is shown;
        /// with no usable report both fields are null.
        /// </summary>
        private void fillRptAndDisp4NormalMode(int mode)
        {

            string reportWPNM = Request.QueryString["report"];
            string sheetWPNM = Request.QueryString["sheet"];

            if (this.Page.IsPostBack && Session["report"] != null)
            {
                reportWPNM = Session["report"].ToString();
                sheetWPNM = Session["sheet"].ToString();
            }
            // A report name that resolves outside rptDirPath is dropped and treated as missing.
            if (!String.IsNullOrEmpty(reportWPNM) && !Utility.isUnderFolder(Path.Combine(rptDirPath, reportWPNM), rptDirPath))
            {
                reportWPNM = null;
            }

            if (!String.IsNullOrEmpty(reportWPNM) && !String.IsNullOrEmpty(sheetWPNM))
            {//show report normally

                if (mode == RptConstant.fillAndDispReprt)
                {
                    string originFileSysPathWPNM = Path.Combine(rptDirPath, reportWPNM);
                    if (File.Exists(originFileSysPathWPNM))
                    {
                        string reportExScaleName;
                        string date = "";
                        string updateDateMode = "";

                        // Before _ex is inserted at the last dot, daily names gain yesterday's
                        // _MMdd, monthly names gain the previous month's _yyyyMM, and others gain
                        // nothing; for example, Plant.xlsx expects Plant_ex.xlsx.
                        if (isDlyRpt(reportWPNM))
                        {
                            DateTime yesterday = DateTime.Now;
                            yesterday = yesterday.AddDays(-1);
                            date = yesterday.ToString("_MMdd");
                            updateDateMode = date + "_ex";
                            reportExScaleName = reportWPNM.Insert(reportWPNM.LastIndexOf('.'), updateDateMode);
                        }
                        else
                        if (isMlyRpt(reportWPNM))
                        {
                            DateTime previousMonth = DateTime.Now;
                            previousMonth = previousMonth.AddMonths(-1);
                            date = previousMonth.ToString("_yyyyMM");
                            updateDateMode = date + "_ex";
                            reportExScaleName = reportWPNM.Insert(reportWPNM.LastIndexOf('.'), updateDateMode);
                        }
                        else
                        {
                            reportExScaleName = reportWPNM.Insert(reportWPNM.LastIndexOf('.'), "_ex");
                        }
                        string exScaleFileSysPathWPNM = Path.Combine(rptDirPath, reportExScaleName);
                        if (!File.Exists(exScaleFileSysPathWPNM))
                        {
                            pushExlData4NormalMode(reportWPNM, sheetWPNM);
                        }

                        // The full path stays on the original workbook while the name shown is the
                        // derived one.
                        g_szFileFullPathPublic = originFileSysPathWPNM;
                        if (File.Exists(exScaleFileSysPathWPNM))
                        {
                            g_szFileNamePublic = reportExScaleName;
                        }
                        else
                        {
                            // If the agent left no _ex file, the _md name with the same date part
                            // is shown instead; for example, Plant.xlsx gives Plant_md.xlsx.
                            updateDateMode = date + "_md";
                            g_szFileNamePublic = reportWPNM.Insert(reportWPNM.LastIndexOf('.'), updateDateMode);
                        }
                    }
                    else
                    {
                        // When the original is missing, nothing is shown.
                        g_szFileFullPathPublic = null;
                        g_szFileNamePublic = null;
                    }
                }
                else//show original from com server
                {
                    string originFileSysPathWPNM = Path.Combine(rptDirPath, reportWPNM);

                    // Display-only: if the original is missing, the fields are left as they were.
                    if (File.Exists(originFileSysPathWPNM))
                    {
                        g_szFileNamePublic = reportWPNM;
                        g_szFileFullPathPublic = originFileSysPathWPNM; ;
                    }
                }
            }
            else if (!String.IsNullOrEmpty(reportWPNM))
            {

                string originFileSysPathWPNM = Path.Combine(rptDirPath, reportWPNM);
                if (File.Exists(originFileSysPathWPNM))
                {
                    g_szFileNamePublic = reportWPNM;
                    g_szFileFullPathPublic = originFileSysPathWPNM; ;
                }
            }
            else
            {
                g_szFileFullPathPublic = null;
                g_szFileNamePublic = null;
            }
        }


        /// <summary>
        /// Starts the agent from waPath with the decoded project, node and report names as three
        /// quoted arguments, and blocks until it exits. The exit code is not read; the caller
        /// judges the outcome only by the files left behind.
        /// </summary>
        private void pushExlData4WebCfgMode(string reportName)
        {
            Utility util = new Utility();

            string prgPath = Path.Combine(waPath, RptConstant.rptAgentExe);

            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = prgPath;


            //WaRptAgent Mode2
            
            string args = quoteArg(Server.UrlDecode(projName)) + " " + quoteArg(Server.UrlDecode(nodeName)) + " " + quoteArg(Server.UrlDecode(reportName));

            util.writeLog(args);

            startInfo.Arguments = args;

            Process process = System.Diagnostics.Process.Start(startInfo);
            process.WaitForExit();
        }

        /// <summary>
        /// Agent call for normal mode with two quoted arguments, the report file name and the sheet
        /// name; it waits for the agent to exit.
        /// </summary>
        private void pushExlData4NormalMode(string filename, string sheetname)
        {
            Utility util = new Utility();

            util.writeLog("pushExlData4NormalMode");

            string prgPath = Path.Combine(waPath, RptConstant.rptAgentExe);

            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = prgPath;

            startInfo.Arguments = quoteArg(filename) + " " + quoteArg(sheetname);

            Process process = System.Diagnostics.Process.Start(startInfo);
            process.WaitForExit();

        }

        /// <summary>
        /// Quotes one argument for Windows command-line splitting. Backslashes before a quote are
        /// doubled and the quote is escaped, and trailing backslashes are doubled so they don't
        /// escape the closing quote. For example, a"b becomes "a\"b" and C:\d\ becomes "C:\d\\".
        /// Null and empty both return "" without quotes.
        /// </summary>
        private static string quoteArg(string arg)
        {
            if (String.IsNullOrEmpty(arg))
            {
                return arg ?? "";
            }
            string escaped = Regex.Replace(arg, "(\\\\*)\"", "$1$1\\\"");
            escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Reads the three characters after the last underscore, ignoring case, so Plant_DLY.xlsx
        /// matches. With no underscore the first three characters are tested, and fewer than three
        /// characters after the underscore throws.
        /// </summary>
        private bool isDlyRpt(string tempName)
        {
            if (String.Compare(tempName.Substring(tempName.LastIndexOf('_') + 1, 3), "DLY", true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as isDlyRpt, for the MLY tag.
        /// </summary>
        private bool isMlyRpt(string filename)
        {
            if (String.Compare(filename.Substring(filename.LastIndexOf('_') + 1, 3), "MLY", true) == 0)
            {
                return true;
            }
            return false;
        }



        private int timeOut;


        /// <summary>
        /// Returns true only when the session flag marks the user as logged in and the project,
        /// node and install path can be found. In uti mode a "user" query value triggers a password
        /// check first; the flag lives under the session key "false" with the value "true". The
        /// names then come from a complete POST, else the session, else the cookies.
        /// </summary>
        private bool checkValidate()
        {
            Utility util = new Utility();

            bool ret = false;

            System.Collections.Specialized.NameValueCollection postScr = Request.Form;

            if (utiMode == 1)
            {
                if (Request.QueryString["user"] != null)
                {
                    string userName = Request.QueryString["user"];

                    string userPwd = Request.QueryString["password"];

                    // The password is padded with spaces to 32 ASCII bytes. Bytes 0-15 must equal
                    // the first stored value and bytes 16-31 the second; characters beyond 32 are
                    // never compared.
                    Byte[] byPwd = System.Text.Encoding.ASCII.GetBytes((userPwd ?? "").PadRight(32));
                    Byte[] bySalt = new Byte[16];
                    Byte[] byPwdSalted = new Byte[16];

                    int j;
                    int k;

                    for (j = 0; j < 16; j++)
                    {
                        bySalt[j] = byPwd[j];
                    }
                    k = 0;
                    while (j < 32)
                    {
                        byPwdSalted[k] = byPwd[j];
                        j++;
                        k++;
                    }

                    // The install path, read through a DAO built on the log path, locates the
                    // configuration database that holds the user record.
                    DAO dao = new DAO(Path.Combine(new DAO(Server.MapPath(RptConstant.webCfgLog)).getWaPath(), RptConstant.configBwCfgMdb), Server.MapPath(RptConstant.webCfgLog));
                    List<string> lstUserInfo = dao.getUserPwd(userName);

                    // An unknown user or a mismatch records the flag as "false" and fails at once.
                    if (lstUserInfo.Count == 0 || System.Text.Encoding.ASCII.GetString(bySalt) != lstUserInfo[0] || System.Text.Encoding.ASCII.GetString(byPwdSalted) != lstUserInfo[1])
                    {
                        Session.Add("false", "false");
                        ret = false;
                        return ret;
                    }
                    else
                    {
                        Session.Add("false", "true");
                    }
                }
                // Without a user value, and in the non-uti branch below, a flag already in the
                // session must be "true".
                if (Convert.ToString(Session["false"]) != "true")
                {
                    util.writeLog("uti - openRpt - utiAuthentication - false");
                    return ret;
                }
            }
            else
            {
                if (Convert.ToString(Session["false"]) != "true")
                {
                    util.writeLog("openRpt - utiAuthentication - true");
                    return ret;
                }
            }

            // A POST needs all three of projName, nodeName and waPath, but the install path itself
            // comes from the DAO, not from the form.
            if (!String.IsNullOrEmpty(postScr["projName"]) && !String.IsNullOrEmpty(postScr["nodeName"]) && !String.IsNullOrEmpty(postScr["waPath"]))
            {

                util.writeLog("debug - 01");

                ret = true;
                waPath = new DAO(Server.MapPath(RptConstant.webCfgLog)).getWaPath();
                if (utiMode == 1)
                {
                    util.writeLog("utiMode");

                    string codePage = postScr["codePage"];
                    // In uti mode the project and node come from the raw query string, decoded
                    // with the posted codePage number. They are written to cookies as well as the
                    // session so later requests can fall back on them.
                    System.Collections.Specialized.NameValueCollection urlArgs = System.Web.HttpUtility.ParseQueryString(Request.RawUrl.Substring(Request.RawUrl.IndexOf('?') + 1), System.Text.Encoding.GetEncoding(Convert.ToInt32(codePage)));

                    string proj = urlArgs["proj"];
                    string node = urlArgs["node"];

                    projName = Server.UrlDecode(proj);
                    nodeName = Server.UrlDecode(node);

                    Response.Cookies["ssProjName"].Value = projName;
                    Response.Cookies["ssNodeName"].Value = nodeName;
                    Response.Cookies["ssWaPath"].Value = waPath;
                    Session.Add("ssProjName", projName);
                    Session.Add("ssNodeName", nodeName);
                    Session.Add("ssWaPath", waPath);
                }
                else
                {

                    projName = Server.UrlDecode(postScr["projName"]);

                    nodeName = Server.UrlDecode(postScr["nodeName"]);


                    //for save mem
                    Session.Add("ssProjName", projName);//Session
                    Session.Add("ssNodeName", nodeName);
                    Session.Add("ssWaPath", waPath);
                }

            }
            else if (Session["ssProjName"] != null && Session["ssNodeName"] != null && Session["ssWaPath"] != null)
            {
                // Later requests without that POST reuse the session values.
                util.writeLog("debug - 02");
                projName = Convert.ToString(Session["ssProjName"]);
                nodeName = Convert.ToString(Session["ssNodeName"]);
                waPath = Convert.ToString(Session["ssWaPath"]);


                ret = true;

            }
            else if (Request != null && Request.Cookies["ssProjName"] != null && Request.Cookies["ssNodeName"] != null && Request.Cookies["ssWaPath"] != null)
            {
                // Last fallback: the names come from cookies, and the install path is read again
                // from the DAO.
                projName = Convert.ToString(Request.Cookies["ssProjName"].Value);
                nodeName = Convert.ToString(Request.Cookies["ssNodeName"].Value);
                waPath = new DAO(Server.MapPath(RptConstant.webCfgLog)).getWaPath();

                ret = true;
            }



            return ret;
        }

    } //class
} //namespace
