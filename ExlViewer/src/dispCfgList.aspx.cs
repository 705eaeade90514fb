/*
 * Checks the caller's login and works out which project, node and workspace the request is for. It
 * then loads that workspace's report configurations, finds each report's files on disk, and hands
 * both lists to the page script as JSON. Page_Load runs checkValidate first, and only on success
 * opens the configuration database, picks the idbw and runs getRealRptFileName. checkValidate
 * fills szProjName, szNodeName and szWaPath, which the later steps read, so it must run first.
 * Report names with leading or trailing whitespace are trimmed for the file lookup and written
 * back to the database in one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WEBDOBJLib;
using System.IO;

namespace ExlViewer
{
    public partial class dispCfgList : System.Web.UI.Page
    {
        /// <summary>
        /// Set by checkValidate only when a UserName is posted; otherwise it stays null.
        /// </summary>
        public string sUser;        //for list export
        public string sPwd;         //for list export
        /// <summary>
        /// Records read for pubicIdbw in Page_Load; null when checkValidate fails.
        /// </summary>
        public List<DAO.RptCfg> lstRptCfg;
        public string jsRptCfgObj;          //for web application
        public string jsExistRptFiles;      //for web application
        public int nRecNum;

        public string szProjName;   //for web application
        public string szNodeName;   //for web application
        public string szWaPath;   //for web application;

        /// <summary>
        /// Stays -1 unless Page_Load resolves it from the query string or from the project and node
        /// names.
        /// </summary>
        public int pubicIdbw = -1;
        public MuiMsg msgOBj;
        /// <summary>
        /// Set to false when checkValidate fails, in which case the list, JSON and count fields
        /// keep their defaults.
        /// </summary>
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;
        /// <summary>
        /// The default text is replaced from the resource file on every authorized load.
        /// </summary>
        public string CrossDayReportStr = "Cross-day report";

        /// <summary>
        /// One entry per configuration record, in the same order as lstRptCfg, built by
        /// getRealRptFileName.
        /// </summary>
        private List<RptFile> existRptFiles;
        private List<string> realRptFileName;

        /// <summary>
        /// RptFiles holds file names relative to the report directory; isFinalVersion is true when
        /// a file named &lt;RptName&gt;_ex.&lt;extension&gt; exists there.
        /// </summary>
        public struct RptFile{
            public string RptName;
            public List<string> RptFiles;
            public bool isFinalVersion;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Utility util = new Utility();
            #region validate
            if (checkValidate())
            {
                msgOBj = new MuiMsg();
                CrossDayReportStr = util.GetStringFromResource(msgOBj, "CrossDayReport");
                // szWaPath comes from checkValidate, which is why that call must come first.
                string sw_ConfigDbPath = Path.Combine(szWaPath, RptConstant.configBwCfgMdb); 
                DAO dao = new DAO(sw_ConfigDbPath, Server.MapPath(RptConstant.webCfgLog));
                string idbwsign = Request.QueryString["idbw"];
                // An idbw in the query string takes precedence; Convert.ToInt32 throws if it is
                // not numeric.
                if (string.IsNullOrEmpty(idbwsign))
                {
                    pubicIdbw = dao.getIdbwFromProjNodeName(szProjName, szNodeName);
                }
                else
                {
                    pubicIdbw = Convert.ToInt32(idbwsign);
                }
                lstRptCfg = dao.getAllCfgRecs(pubicIdbw);
                // Must run before existRptFiles is serialized, since it creates that list;
                // lstRptCfg keeps the names as read while existRptFiles carries the trimmed names.
                getRealRptFileName(lstRptCfg, dao);
                nRecNum = lstRptCfg.Count;
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                jsRptCfgObj = serializer.Serialize(lstRptCfg);
                jsExistRptFiles = serializer.Serialize(existRptFiles);
            }
            else
            {
                isAuth = false;
            }
            #endregion
        }

        #region validate
        /// <summary>
        /// Two stages: a credential check that is skipped once Session["false"] holds "true", then
        /// resolution of project, node and workspace from posted fields or the session. Returns
        /// false if either stage fails.
        /// </summary>
        private Boolean checkValidate()
        {
            Utility util = new Utility();
            Boolean bRet = false;
            NameValueCollection form = Request.Form;

            if (!Convert.ToString(Session["false"]).Equals("true"))
            {
                if (!string.IsNullOrEmpty(form["UserName"]))
                {
                    string szUserName = form["UserName"];
                    string szUserPwd = form["Password"];
                    sUser = szUserName;
                    sPwd = szUserPwd;
                    DAO dao0 = new DAO(Server.MapPath(RptConstant.webCfgLog));
                    szWaPath = dao0.getWaPath();
                    List<string> lstUserInfo = dao0.getUserPwd(szUserName);
                    //a.	根据传入的user参数获取对应的用户类型，并验证是否和原数据一致
                    WEBDOBJLib.webdraw clsObj = new WEBDOBJLib.webdraw();
                    // getUserPwd must return at least four entries; the fourth is parsed as an
                    // int.
                    dynamic userInfo = clsObj.ChkUserInfo(szUserName, lstUserInfo[0], lstUserInfo[1], lstUserInfo[2], int.Parse(lstUserInfo[3]));

                    // The first element of the returned user info is compared with the posted
                    // password; a mismatch records "false" in the session and fails.
                    if (userInfo[0] != szUserPwd)
                    {
                        bRet = false;
                        Session.Add("false", "false");
                        return bRet;
                    }
                    Session.Add("false", "true");
                }
                else
                {
                    Session.Add("false", "false");
                    bRet = false;
                    return bRet;
                }
            }

            // The posted fields only act as a presence check: proj and node are read from the
            // query string, and waPath from dao0.
            if (!string.IsNullOrEmpty(form["projName"]) && !string.IsNullOrEmpty(form["nodeName"]) && !string.IsNullOrEmpty(form["waPath"]))
            {
                bRet = true;
                string codePage = form["codePage"];
                // codePage must parse as an int naming an encoding, which is used to decode the
                // percent-escapes. If RawUrl has no '?', IndexOf gives -1 and the whole URL is
                // parsed.
                NameValueCollection query = HttpUtility.ParseQueryString(Request.RawUrl.Substring(Request.RawUrl.IndexOf('?') + 1), Encoding.GetEncoding(Convert.ToInt32(codePage)));
                szProjName = query["proj"];
                szNodeName = query["node"];
                DAO dao0 = new DAO(Server.MapPath(RptConstant.webCfgLog));
                szWaPath = dao0.getWaPath();
                // Stored so later requests without posted fields, including rmCfg with uti=1, can
                // reuse them.
                Session.Add("ssProjName", szProjName);
                Session.Add("ssNodeName", szNodeName);
                Session.Add("ssWaPath", szWaPath);
            }
            else if(Session["ssProjName"] != null && Session["ssNodeName"] != null && Session["ssWaPath"] != null)
            {
                szProjName = Convert.ToString(Session["ssProjName"]);
                szNodeName = Convert.ToString(Session["ssNodeName"]);
                szWaPath = Convert.ToString(Session["ssWaPath"]);
                bRet = true;
            }
            return bRet;
        }
        #endregion

        /// <summary>
        /// For each record, lists the top-level files matching "&lt;name&gt;*.xls*" in
        /// ~/report/&lt;proj&gt;_&lt;node&gt;/&lt;name&gt;/, which covers both .xls and .xlsx.
        /// </summary>
        private void getRealRptFileName(List<DAO.RptCfg> listRptCfg, DAO dao)
        {
            realRptFileName = new List<string>();
            existRptFiles = new List<RptFile>();
            Dictionary<int, string> dictRptRename = new Dictionary<int, string>();
            Utility util = new Utility();
            for (int i = 0; i < listRptCfg.Count; i++)
            {
                string tmpRptName = listRptCfg[i].szRptName;
                // Names with surrounding whitespace are trimmed and queued by nRptId;
                // Dictionary.Add throws if an nRptId appears twice.
                if (!CheckRptName(listRptCfg[i].szRptName))
                {
                    tmpRptName = listRptCfg[i].szRptName.TrimStart().TrimEnd();
                    dictRptRename.Add(listRptCfg[i].nRptId, tmpRptName);
                }

                // The project and node names are URL-decoded here because checkValidate took them
                // from the query string.
                string urlDirPath = "~/report/" + Server.UrlDecode(szProjName) + "_" + Server.UrlDecode(szNodeName) + "/" + tmpRptName + "/";
                string rptDirPath = HttpContext.Current.Server.MapPath(urlDirPath);
                RptFile iRptFile = new RptFile();
                iRptFile.RptFiles = new List<string>();
                iRptFile.isFinalVersion = false;
                string fileName = "";
                string exFileName = tmpRptName + "*.xls*";
                string[] rptFilepath = null;
                // A missing directory or other error is logged and leaves rptFilepath null, which
                // leads to the empty-name entry below.
                try
                {
                    rptFilepath = Directory.GetFiles(rptDirPath, exFileName, SearchOption.TopDirectoryOnly);
                }
                catch (Exception ex)
                {
                    util.writeLog("rptDirPath:" + rptDirPath + " exFileName:" + exFileName);
                    util.writeLog(ex.ToString());
                }
                iRptFile.RptName = tmpRptName;
                if (rptFilepath != null && rptFilepath.Length > 0)
                {
                    for (int j = 0; j < rptFilepath.Length; j++)
                    {
                        fileName = rptFilepath[j].Substring(rptDirPath.Length);
                        // Strips the extension: "Daily_ex.xlsx" becomes "Daily_ex", which matches
                        // "Daily" + "_ex" case-insensitively. The search pattern guarantees a dot
                        // is present.
                        string fileNameTrim = fileName.Substring(0, fileName.LastIndexOf("."));
                        if (string.Compare(tmpRptName + "_ex", fileNameTrim, true) == 0)
                        {
                            iRptFile.isFinalVersion = true;
                        }
                        iRptFile.RptFiles.Add(fileName);
                    }
                }
                else
                {
                    // When no file is found, a single empty string is added, so RptFiles is never
                    // empty.
                    iRptFile.RptFiles.Add(fileName);
                }

                existRptFiles.Add(iRptFile);
            }

            if (dictRptRename.Count > 0)
            {
                // Trimmed names are written back once, after the loop.
                dao.UpdateRptName(dictRptRename);
            }
        }

        /// <summary>
        /// Returns false when trimming changes the name, e.g. " Daily " gives false and "Daily"
        /// gives true.
        /// </summary>
        private bool CheckRptName(string RptName)
        {
            bool isTrimmed = true;
            if (RptName.TrimStart().TrimEnd() != RptName)
                isTrimmed = false;

            return isTrimmed;
        }
    }
}
