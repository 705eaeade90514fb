/*
 * Deletes a report template after its reports have been moved to a replacement. Page_Load needs
 * the cookie-based session. replaceRptTemplateBeforeRmTemplate then moves reports from the old
 * template id to the id of the template named in replace. Only when that succeeds are the database
 * row deleted and the file moved into the abandoned-templates folder with a timestamp. After a
 * failed replacement and after a completed deletion, the page redirects to the template list for
 * the same idbw.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;

namespace ExlViewer
{
    public partial class rmTemplate : System.Web.UI.Page
    {
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;

        protected void Page_Load(object sender, EventArgs e)
        {
            Authority aut = new Authority();
            //check session
            if (!aut.isSessionExistSimple(Request.Cookies))
            {
                this.isAuth = false;
                return;
            }

            string pIdBw = Request.QueryString["idbw"];
            string templateName = Request.QueryString["template"];
            int templateType = Convert.ToInt32(Request.QueryString["type"]);

            string newReplacedTemplate = Request.QueryString["replace"];
            // If replace is missing or the update fails, nothing is deleted.
            if (!replaceRptTemplateBeforeRmTemplate(templateName, templateType, newReplacedTemplate))
            {
                Response.Redirect("templateList.aspx?idbw=" + pIdBw);
                return;
            }


            Utility u = new Utility();
            u.writeLog(string.Format("Replace template from {0} to {1}.", templateName, newReplacedTemplate));
                
            // Both the row deletion and the file move use the configuration database found under
            // the session's install path.
            string szPbMdbPath = Path.Combine(Convert.ToString(Session[RptConstant.sessionWaPath]), RptConstant.configBwCfgMdb);
            DAO _dao = new DAO(szPbMdbPath, Server.MapPath(RptConstant.webCfgLog));

            // The row is deleted before the file is moved. A failed move is only logged, so the
            // row stays deleted.
            _dao.deleteTemplateByTemplateName(templateName);

            deleteTemplateFile(templateName);

            Response.Redirect("templateList.aspx?idbw=" + pIdBw);
        }

        private bool replaceRptTemplateBeforeRmTemplate(string templateName, 
                            int templateType, string newReplacedTempalte)
        {
            // An empty replacement name returns false without touching the database.
            if (string.IsNullOrEmpty(newReplacedTempalte))
            {
                return false;
            }

            string szPbMdbPath = Path.Combine(Convert.ToString(Session[RptConstant.sessionWaPath]), RptConstant.configBwCfgMdb);
            DAO _dao = new DAO(szPbMdbPath, Server.MapPath(RptConstant.webCfgLog));
 
            // Both names are turned into ids here. The result of this update decides whether
            // deletion goes ahead.
            return _dao.updateInuseTemplate(_dao.getTemplateIdByName(templateName), _dao.getTemplateIdByName(newReplacedTempalte));
        }

        private void deleteTemplateFile(string templateName)
        {
            string DirPath = "~/" + RptConstant.defaultTemplateDirName + "/";

            string DefaultFileName = templateName;//模板文件名
            string TempletFullpath = DirPath + DefaultFileName;//模板文件的全路径文件名

            string TempletPath = HttpContext.Current.Server.MapPath(TempletFullpath);//把路径转换成服务器虚拟目录下的绝对路径
            string TempletDir = HttpContext.Current.Server.MapPath(DirPath);
            // A name that resolves outside ~/templates/, for example one containing "..\", is left
            // in place.
            if (!isUnderFolder(TempletPath, TempletDir))
            {
                return;
            }
            if (!File.Exists(TempletPath))
            {
                return;
            }
            

            DirPath = "~/" + RptConstant.defaultTemplateDirName + "/" + RptConstant.abandonTemplateDirNane + "/";
            string AbandonedPath = HttpContext.Current.Server.MapPath(DirPath);//把路径转换成服务器虚拟目录下的绝对路径
            try
            {
                DateTime dt = DateTime.Now;

                #region["Move file to new TemplateDir:"]
                if (!Directory.Exists(AbandonedPath))        //判断是否存在，若不存在就创建新文件夹
                {
                    Directory.CreateDirectory(AbandonedPath);//创建新文件夹
                }

                string tailStamp = "_" + dt.ToString(RptConstant.timestampFormat);//添加时间戳

                // The stamp goes before the last '.', so "Daily.xlsx" becomes
                // "Daily_<stamp>.xlsx". A name with no '.' makes Insert throw, and the catch below
                // logs that.
                string destFileName = templateName.Insert(templateName.LastIndexOf("."), tailStamp);// 把MyDrawName的.xls变成_201612312359.xls
                string pathPlusFileName = AbandonedPath + destFileName;//拼成Abandoned文件的全路径名
                if (!isUnderFolder(pathPlusFileName, AbandonedPath))
                {
                    return;
                }

                int index = 0;
                // If the stamped name already exists, "_0" is inserted before its extension once.
                if (File.Exists(pathPlusFileName))
                {
                    pathPlusFileName = pathPlusFileName.Insert(pathPlusFileName.LastIndexOf("."), "_" + index);
                    ++index;
                }
                // Any failure here, such as an existing destination file, is caught and written to
                // the log instead of stopping the page.
                File.Move(TempletPath, pathPlusFileName);              //TempFilename转移到AbandonedPath
                #endregion

                //auditlog
                Utility u = new Utility();
                u.writeLog("DELETE TEMPLATE: " + templateName);

            }
            catch (Exception ex)
            {
                Utility u = new Utility();
                u.writeLog(ex.ToString());
            }

        }

        /// <summary>
        /// Compares the fully resolved paths without regard to case. The trailing separator makes a
        /// sibling such as C:\site\templates2\a.xlsx fail for the folder C:\site\templates.
        /// </summary>
        private static bool isUnderFolder(string path, string folder)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void changeInUseTemplateReport()
        {
            string szPbMdbPath = Path.Combine(Convert.ToString(Session[RptConstant.sessionWaPath]), RptConstant.configBwCfgMdb);
            DAO _dao = new DAO(szPbMdbPath, Server.MapPath(RptConstant.webCfgLog));
        }
    }
}
