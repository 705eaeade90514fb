/*
 * Web page that authenticates a request and then lists the report configurations of one project
 * node together with the Excel files found on disk for each. Page_Load reads the feature flags
 * from the query string, calls checkValidate, which signs the user in and fixes the project, node
 * and WA path, and only then queries DAO for the node id and its report configs.
 * getRealRptFileName then pairs each config with its files. Both lists are turned into JSON
 * strings in public fields. When validation fails, nothing is loaded and isAuth is set to false.
 */
using System;
using System.Collections.Generic;    // using List<>
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.IO;
using System.Web.SessionState;

namespace ExlViewer
{
    public partial class utiDispRptList : System.Web.UI.Page
    {
        /// <summary>
        /// Becomes false when checkValidate rejects the request; the data fields below are then
        /// left unset.
        /// </summary>
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;
        public List<DAO.RptCfg> lstRptCfg;
        public string CrossDayReportStr = "Cross-day report";
        /// <summary>
        /// Node id used for the config query; it is -1 until Page_Load assigns it from the idbw
        /// query value or from a DAO lookup by project and node name.
        /// </summary>
        public int pubicIdbw = -1;
        /// <summary>
        /// Flag strings hold the text "true" or "false"; they keep "false" unless the query string
        /// carries newreport, update and delete together.
        /// </summary>
        public string newRpt = "false";
        public string updateRpt = "false";
        public string deleteRpt = "false";
        public string bypass = "false";

        /// <summary>
        /// One entry per report config: its name, the file names found in its folder, and whether a
        /// &lt;name&gt;_ex file is among them.
        /// </summary>
        public struct RptFile
        {
            public string RptName;
            public List<String> RptFiles;
            public Boolean isFinalVersion;
        }
        private List<string> realRptFileName;
        /// <summary>
        /// JSON of lstRptCfg and existRptFiles, written by JavaScriptSerializer in Page_Load; both
        /// keep the same order as the configs.
        /// </summary>
        public string jsRptCfgObj;
        public string jsExistRptFiles;
        public MuiMsg msgOBj;
        List<RptFile> existRptFiles;
        public int nRecNum;
        public string szProjName;
        public string szNodeName;
        public string szWaPath;

        protected void Page_Load(object sender, EventArgs e)
        {
         
            Utility thisUti = new Utility();
            // All three flags must be present. If any one is missing, every flag is reset to
            // "false" and bypass keeps its default.
            if (!string.IsNullOrEmpty(Request.QueryString["newreport"]) && !string.IsNullOrEmpty(Request.QueryString["update"]) && !string.IsNullOrEmpty(Request.QueryString["delete"]))
            {
                thisUti.writeLog("exist");
                this.newRpt = Request.QueryString["newreport"];
                this.updateRpt = Request.QueryString["update"];
                this.deleteRpt = Request.QueryString["delete"];
                if (!string.IsNullOrEmpty(Request.QueryString["bypass"]))
                {
                    this.bypass = Request.QueryString["bypass"];
                }
                Session.Add("true", this.newRpt);
                Session.Add("true", this.updateRpt);
                Session.Add("true", this.deleteRpt);
            }
            else
            {
                thisUti.writeLog("else");
                this.newRpt = "false";
                this.updateRpt = "false";
                this.deleteRpt = "false";
            }



            // checkValidate must run before the DAO calls, because it sets szProjName and
            // szNodeName, which the idbw lookup and the file scan rely on.
            if (checkValidate() == true)
            {
                this.msgOBj = new MuiMsg();
                this.CrossDayReportStr = thisUti.GetStringFromResource(this.msgOBj, "CrossDayReport");
                // The database path is built from the WA path, which a first DAO reads through the
                // config log, joined with RptConstant.configBwCfgMdb.
                DAO dao = new DAO(Path.Combine(new DAO(RptConstant.webCfgLog).getWaPath(), RptConstant.configBwCfgMdb), Server.MapPath(RptConstant.webCfgLog));

                szWaPath = dao.getWaPath();
                thisUti.writeLog("szWaPath: " + szWaPath);
                thisUti.writeLog("RptConstant.configBwCfgMdb: " + RptConstant.configBwCfgMdb);

                 thisUti.writeLog("end");
                if (string.IsNullOrEmpty(Request.QueryString["idbw"]))
                {
                    pubicIdbw = dao.getIdbwFromProjNodeName(szProjName, szNodeName);
                }
                else
                {
                    // An explicit idbw in the query string takes priority over the project/node
                    // lookup; a value that is not a number makes Convert.ToInt32 throw.
                    pubicIdbw = Convert.ToInt32(Request.QueryString["idbw"]);
                }
                lstRptCfg = dao.getAllCfgRecs(pubicIdbw);
                getRealRptFileName(lstRptCfg);
                this.nRecNum = lstRptCfg.Count;
                JavaScriptSerializer js = new JavaScriptSerializer();
                this.jsRptCfgObj = js.Serialize(lstRptCfg);
                this.jsExistRptFiles = js.Serialize(existRptFiles);
            }
            else
            {
                this.isAuth = false;
            }
        }

        /// <summary>
        /// Returns true when the session is signed in and a project/node context can be fixed,
        /// either from the posted form with the query string or from values saved earlier in the
        /// session. The session entry keyed "false" stores the signed-in state as "true" or
        /// "false".
        /// </summary>
        private bool checkValidate()
        {

            Utility uti = new Utility();
            bool isSucc = false;
            NameValueCollection NV = Request.Form;

            //bypass skips the sign-in only for a session that has signed in already
            if (this.bypass != "true" || Convert.ToString(Session["false"]) != "true")
            {
                if (Convert.ToString(Session["false"]) != "true")
                {
                    // When no user query value is given, the session stays unauthenticated and the
                    // check after this block returns false.
                    if (Request.QueryString["user"] != null)
                    {
                        String user = Request.QueryString["user"];
                        string password = Request.QueryString["password"];
                        // The password is padded to at least 32 ASCII characters. The first 16
                        // bytes form the password part and bytes 16–31 form the salt, and anything
                        // beyond 32 is ignored. For example, "abc" gives "abc" followed by 13
                        // spaces, and a salt of 16 spaces. Non-ASCII characters become '?'.
                        Byte[] StrToByteArry = System.Text.Encoding.ASCII.GetBytes((password ?? "").PadRight(32));
                        Byte[] fPassword = new Byte[16];
                        Byte[] Salt = new Byte[16];
                        int i = 0;
                        for (i = 0; i < 16; i++)
                        {
                            fPassword[i] = StrToByteArry[i];
                        }
                        for (int j = 0; i < 32; i++, j++)
                        {
                            Salt[j] = StrToByteArry[i];

                        }

                        DAO dao = new DAO(Path.Combine(new DAO(RptConstant.webCfgLog).getWaPath(), RptConstant.configBwCfgMdb), Server.MapPath(RptConstant.webCfgLog));
                        List<string> retUserPwd = dao.getUserPwd(user);

                        // Fails when the user is unknown or either half differs from the two
                        // stored strings; retUserPwd[0] and [1] are only read once Count is
                        // non-zero.
                        if (retUserPwd.Count == 0 || System.Text.Encoding.ASCII.GetString(fPassword) != retUserPwd[0] || System.Text.Encoding.ASCII.GetString(Salt) != retUserPwd[1])
                        {
                            uti.writeLog("password is false ");
                            Session.Add("false", "false");
                            isSucc = false;
                            return isSucc;
                        }

                        Session.Add("false", "true");
                        uti.writeLog("session add utiAuthentication is set to true ");
                    }
                }
                else
                {
                    Session.Add("false", "true");
                    uti.writeLog("session add utiAuthentication is true (ori)");
                }
            }
            else
            {
                Session.Add("false", "true");
            }

            // This check covers the branch where no user was supplied and the session was not
            // already signed in.
            if (Convert.ToString(Session["false"]) != "true")
            {
                return isSucc;
            }

            string codePage = NV["codePage"];
            // The form fields only decide whether this path applies. The project and node values
            // come from the raw query string, decoded with the code page posted in codePage. For
            // example, 950 decodes Big5-encoded names.
            if (!string.IsNullOrEmpty(NV["projName"]) && !string.IsNullOrEmpty(NV["nodeName"]) && !string.IsNullOrEmpty(NV["waPath"]))
            {

                // When the URL has no '?', IndexOf returns -1, so the +1 starts at 0 and the whole
                // raw URL is parsed.
                System.Collections.Specialized.NameValueCollection queryStringParams = System.Web.HttpUtility.ParseQueryString(
                 Request.RawUrl.Substring(Request.RawUrl.IndexOf('?') + 1), System.Text.Encoding.GetEncoding(Convert.ToInt32(codePage)));

                string strProjName = queryStringParams["proj"];
                string strNodeName = queryStringParams["node"];
                // A project or node name containing "union" clears the signed-in flag and rejects
                // the request.
                if (strProjName.Contains("union") || strNodeName.Contains("union"))
                {
                    Session.Add("false", "false");
                    isSucc = false;
                    return isSucc;
                }
                else
                {

                    szProjName = strProjName;
                    szNodeName = strNodeName;
                    szWaPath = new DAO(Server.MapPath(RptConstant.webCfgLog)).getWaPath();
                    // The chosen context is kept in cookies and in the session, so a later request
                    // without the form fields can take the branch below.
                    Response.Cookies["ssProjName"].Value = szProjName;
                    Response.Cookies["ssNodeName"].Value = szNodeName;
                    Response.Cookies["ssWaPath"].Value = szWaPath;
                    Session.Add("ssProjName", szProjName);
                    Session.Add("ssNodeName", szNodeName);
                    Session.Add("ssWaPath", szWaPath);
                    isSucc = true;
                }
              
            }
            else if (Request != null
              && Session["ssProjName"] != null
              && Session["ssNodeName"] != null
              && Session["ssWaPath"] != null
              )
            {

                szProjName = Convert.ToString(Session["ssProjName"]);
                szNodeName = Convert.ToString(Session["ssNodeName"]);
                szWaPath = Convert.ToString(Session["ssWaPath"]);


                isSucc = true;
            }
            else if (this.bypass != "true")
            {
                isSucc = false;
            }
            else
            {
                isSucc = true;
            }

            return isSucc;
        }

        /// <summary>
        /// Fills existRptFiles with one RptFile per config, in the same order. Each entry lists the
        /// files in ~/report/&lt;proj&gt;_&lt;node&gt;/&lt;rptName&gt;/ whose names start with the
        /// report name and have an .xls* extension.
        /// </summary>
        private void getRealRptFileName(List<DAO.RptCfg> listRptCfg)
        {
            this.realRptFileName = new List<string>();
            this.existRptFiles = new List<RptFile>(); ;
            for (int i = 0; i < listRptCfg.Count; i++)
            {
                String strFileNamePattern = listRptCfg[i].szRptName;
                strFileNamePattern += "*.xls*";
                String strMapFileName = "~/report/" + szProjName + "_" + szNodeName + "/" + listRptCfg[i].szRptName + "/";
                String strRealDir = System.Web.HttpContext.Current.Server.MapPath(strMapFileName);

                RptFile rptF;
                rptF.RptFiles = new List<String>();
                rptF.isFinalVersion = false;
                String strFullFileName = "";
                String[] strFiles = null;
                try
                {
                    // A missing or unreadable folder throws here; the empty catch leaves strFiles
                    // null, which is handled below.
                    strFiles = System.IO.Directory.GetFiles(@strRealDir,
                        strFileNamePattern, System.IO.SearchOption.TopDirectoryOnly);
                }
                catch (Exception)
                {

                }
                rptF.RptName = listRptCfg[i].szRptName;
                if (strFiles != null && strFiles.Length > 0)
                {
                    for (int j = 0; j < strFiles.Length; j++)
                    {
                        // Removes the mapped folder prefix so that only the file name is kept.
                        strFullFileName = strFiles[j].Substring(strRealDir.Length);


                        //檢查最終版本是否存在
                        String strFileName = strFullFileName.Substring(0, strFullFileName.LastIndexOf("."));
                        // The extension is stripped at the last dot, and the remaining name is
                        // compared case-insensitively. For report "Daily", the file
                        // "Daily_ex.xlsx" gives "Daily_ex" and marks the final version.
                        if (String.Compare(listRptCfg[i].szRptName + "_ex", strFileName, true) == 0)
                        {

                            rptF.isFinalVersion = true;
                        }
                        rptF.RptFiles.Add(strFullFileName);

                    }
                }
                else
                {
                    // With no files, a single empty string is added, so every RptFiles list has at
                    // least one entry.
                    rptF.RptFiles.Add(strFullFileName);
                }



                this.existRptFiles.Add(rptF);
            }
        }


    }
}
