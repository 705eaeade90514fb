/*
 * Deletes one report configuration. It resolves project, node and workspace either from the
 * session (uti=1) or from the Authority cookie check, then reads the record named by idbw and
 * rptid and moves that report's files to an _AbandonedRpts folder. It then deletes the record's
 * rows from three tables, logs the deletion, and redirects back to the list page that made the
 * request. moveRptFolderToRemoveDir reads the three fields set during authentication, so it must
 * run after that check. Unlike dispCfgList, the project and node names are used here without URL
 * decoding.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WEBDOBJLib;
using System.IO;
using System.Diagnostics;   //debug
using System.Web.Script.Serialization; //asp object to js

namespace ExlViewer
{
    public partial class rmCfg : System.Web.UI.Page
    {
        private string szProjName;
        private string szNodeName;
        private string szWaPath;
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;

        public bool isFromUti = false;


        protected void Page_Load(object sender, EventArgs e)
        {
            Authority mAuth = new Authority();   
            // Convert.ToInt32 of a missing parameter gives 0, so without uti=1 the cookie check is
            // used.
            isFromUti = Convert.ToInt32(Request.QueryString["uti"]) == 1;
            if (isFromUti)                          //如果是从帮助工具界面进行请求的删除，则用Session获得相关配置信息。
            {
                // These session keys are written by dispCfgList.checkValidate.
                if (Request != null && Session["ssProjName"] != null && Session["ssNodeName"] != null && Session["ssWaPath"] != null)
                {
                    szProjName = Convert.ToString(Session["ssProjName"]);
                    szNodeName = Convert.ToString(Session["ssNodeName"]);
                    szWaPath = Convert.ToString(Session["ssWaPath"]);
                }
                else
                {
                    isAuth = false;
                    return;
                }
            }
            else
            {
                if (!mAuth.isSessionExistAndGetInfo(Request.Cookies,out szProjName, out szNodeName, out szWaPath))
                {
                    isAuth = false;
                    return;
                }
            }

            #region deleteFunction
            string idbw = Request.QueryString["idbw"];
            string AbsPath = System.IO.Path.Combine(Convert.ToString(szWaPath), RptConstant.configBwCfgMdb);
            string rptid = Request.QueryString["rptid"];
            DAO dao0 = new DAO(AbsPath,Server.MapPath(RptConstant.webCfgLog));
            // A missing idbw or rptid converts to 0; a non-numeric value throws.
            DAO.RptCfg oRptCfg = dao0.getSingleCfgRec(Convert.ToInt32(idbw), Convert.ToInt32(rptid));
            
            // Files are moved before the rows are deleted, because the folder name comes from the
            // record being removed.
            moveRptFolderToRemoveDir(oRptCfg.szRptName);

            // All three tables are cleared with the same idbw and rptid pair.
            dao0.deleteFromTable("rRptCfg", Convert.ToInt32(idbw), Convert.ToInt32(rptid));
            dao0.deleteFromTable("rRptTags", Convert.ToInt32(idbw), Convert.ToInt32(rptid));
            dao0.deleteFromTable("rRptTime", Convert.ToInt32(idbw), Convert.ToInt32(rptid));

            Utility util = new Utility();
            util.writeLog("DELETE - "+oRptCfg.szRptName);   //日志记录
            #endregion

            string newreport = Request.QueryString["newreport"];
            string update = Request.QueryString["update"];
            string del = Request.QueryString["delete"];
            if(isFromUti)
            {
                // The newreport, update and delete flags are passed through unchanged to the
                // utility list page.
                Response.Redirect("utiDispRptList.aspx?idbw=" + idbw+ "&newreport=" + newreport+ "&update=" + update + "&delete=" + del);
            }else
            {
                Response.Redirect("dispCfgList.aspx?idbw=" + idbw);
            }
        }

        //------------Function------------------------------------------
        private void moveRptFolderToRemoveDir(string rptName)  
        {
            // Moves each top-level file of the report folder into _AbandonedRpts/<name>/ with a
            // timestamp suffix, then removes the emptied folder.
            string projName = Convert.ToString(szProjName);
            string nodeName = Convert.ToString(szNodeName);
            string urlDirPath = "~/report/" + projName + "_" + nodeName + "/" + rptName + "/";
            string rptDirPath = HttpContext.Current.Server.MapPath(urlDirPath);
            // Nothing is moved unless the mapped directory lies under the ~/report/ root, as
            // judged by Utility.isUnderFolder.
            if (!Utility.isUnderFolder(rptDirPath, HttpContext.Current.Server.MapPath("~/report/")))
            {
                return;
            }

            if (!Directory.Exists(rptDirPath))
            {
                return;
            }
            string[] rptFilepath = Directory.GetFiles(rptDirPath);
            // An existing but empty report folder is left in place.
            if (rptFilepath.Length > 0)
            {
                urlDirPath = "~/report/" + projName + "_" + nodeName + "/_AbandonedRpts/" + rptName + "/";
                string delRptDirPath = HttpContext.Current.Server.MapPath(urlDirPath);
                try
                {
                    // Taken once, so every file moved in this call gets the same timestamp.
                    DateTime dt = DateTime.Now;

                    if (!Directory.Exists(delRptDirPath))
                    {
                        Directory.CreateDirectory(delRptDirPath);
                    }
                    foreach (string item in rptFilepath)
                    {
                        string filePath = item.Substring(rptDirPath.Length);
                        string extraName = "_delete_" + dt.ToString("yyyyMMddHHmmss");
                        // "Daily.xlsx" becomes "Daily_delete_<yyyyMMddHHmmss>.xlsx". A name
                        // without a dot makes Insert receive -1 and throw, which the catch below
                        // logs.
                        string newFileName = filePath.Insert(filePath.LastIndexOf("."), extraName);
                        string newfile = delRptDirPath + newFileName;
                        // If the target already exists, "0" is inserted before the extension; k
                        // starts at 0 for each file.
                        int k = 0;
                        if (File.Exists(newfile))
                        {
                            newfile = newfile.Insert(newfile.LastIndexOf("."), k.ToString()); k++;
                        }
                        File.Move(item, newfile);
                    }

                    // Non-recursive delete, so any subdirectory makes it throw an IOException,
                    // which is logged.
                    Directory.Delete(rptDirPath);
                }
                catch (Exception ex)
                {
                    Utility util = new Utility();
                    util.writeLog(ex.ToString());
                }
            }
        }
    }
}
