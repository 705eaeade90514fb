/*
 * Handles three kinds of page request in a web reporting site: uploading Excel templates with
 * optional preview images, answering an AJAX mail request, and checking the session. Each page
 * first confirms that the session holds the project, node and work-area path keys. After that, the
 * work-area path is combined with a config constant to find the database file handed to the
 * data-access object. The upload page saves the workbook, saves the preview, records both in the
 * database and redirects to the template list. The AJAX page returns the mail result as JSON, and
 * BaseMailInfo is a mail settings holder that formats itself for logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ExlViewer
{
    /// <summary>
    /// Upload page: Page_Load sets up authorization and message state before the button's click
    /// handler runs, so the handler can rely on both.
    /// </summary>
    public class addTemplate : System.Web.UI.Page
    {
        /// <summary>
        /// Starts true and is cleared only when the session check fails; submitTemplate_Click then
        /// does nothing.
        /// </summary>
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;

        /// <summary>
        /// The idbw query value, passed back on the redirect so the template list opens with the
        /// same value.
        /// </summary>
        public string pubicIdbw;

        /// <summary>
        /// Only created on an authorized load, which is the only case where the click handler
        /// reaches the message lookups.
        /// </summary>
        public MuiMsg msgOBj;

        protected HtmlForm form1;
        protected FileUpload uploadTemplate;
        protected RequiredFieldValidator emptyCheck;
        protected RegularExpressionValidator extensionCheck;
        protected FileUpload uploadPreview;
        protected RegularExpressionValidator imgExtCheck;
        protected Button submitTemplate;

        protected void Page_Load(object sender, EventArgs e)
        {
            Authority auth = new Authority();
            // Passes only when all three session keys are present; the cookies argument goes along
            // as given.
            if (!auth.isSessionExistSimple(Request.Cookies))
            {
                this.isAuth = false;
                return;
            }
            //获取多语信息
            msgOBj = new MuiMsg();
            pubicIdbw = Request.QueryString["idbw"];
        }

        protected void submitTemplate_Click(object sender, EventArgs e)
        {
            if (!isAuth)
            {
                return;
            }
            if (uploadTemplate.HasFile)//如果确实传了文件
            {
                string szFileName = uploadTemplate.FileName;
                // Takes the text after the last dot, e.g. "sales.xlsx" gives LastIndexOf 5,
                // Substring(6, 10-5-1=4) = "xlsx"; a name with no dot yields the whole name.
                string szExt = szFileName.Substring(szFileName.LastIndexOf(".") + 1, szFileName.Length - szFileName.LastIndexOf(".") - 1);
                // Names containing &, #, + or - are refused with a browser alert instead of being
                // saved.
                if (uploadTemplate.FileName.IndexOfAny(new char[] { '&', '#', '+', '-' }) != -1)
                {
                    System.Type cstype = this.GetType();
                    ClientScriptManager csm = this.Page.ClientScript;
                    // The key "PopupScript" is shared with the duplicate-file alert, so at most
                    // one alert is registered per response.
                    if (!csm.IsStartupScriptRegistered(cstype, "PopupScript"))
                    {
                        // Message 1335 is split around "%s" and needs at least two non-empty
                        // pieces; the forbidden characters are placed between them, after the file
                        // name.
                        string[] szTmpS = msgOBj.getMsg(1335).Split(new string[] { "%s" }, StringSplitOptions.RemoveEmptyEntries);
                        // Encoding the text lets quotes in the file name or message sit inside the
                        // single-quoted alert call.
                        string szMapS = "alert('" + HttpUtility.JavaScriptStringEncode(uploadTemplate.FileName + szTmpS[0] + "& # + - " + szTmpS[1]) + "');";
                        csm.RegisterStartupScript(cstype, "PopupScript", szMapS, true);
                    }
                    return;
                }
                // Case-insensitive check for xls, xlsx or xlsm; any other extension returns with
                // no message shown.
                if (String.Compare(szExt, "XLS", true) != 0 && (String.Compare(szExt, "XLSX", true) != 0) && String.Compare(szExt, "XLSM", true) != 0)
                {
                    return;
                }
                string templateRelativePath = "~/templates/";
                // The file keeps its uploaded name inside the mapped templates folder.
                String szSaveFullName = HttpContext.Current.Server.MapPath(templateRelativePath) + uploadTemplate.FileName;
                // An existing template is never overwritten; instead message 3210 is shown with
                // its %s replaced by the file name.
                if (System.IO.File.Exists(szSaveFullName))//判断文件是否存在
                {
                    System.Type cstype = this.GetType();
                    ClientScriptManager csm = this.Page.ClientScript;
                    if (!csm.IsStartupScriptRegistered(cstype, "PopupScript"))
                    {
                        string szMsg = msgOBj.getMsg(3210);
                        szMsg = szMsg.Replace("%s", uploadTemplate.FileName);
                        string szMapS = "alert('" + HttpUtility.JavaScriptStringEncode(szMsg) + "');";
                        csm.RegisterStartupScript(cstype, "PopupScript", szMapS, true);
                    }
                    return;
                }
                // The database path depends on the ssWaPath session value that the Page_Load check
                // required.
                string szMdbPath = System.IO.Path.Combine(System.Convert.ToString(Session["ssWaPath"]), RptConstant.configBwCfgMdb);
                string szLogPath = Server.MapPath(RptConstant.webCfgLog);
                DAO dao = new DAO(szMdbPath, szLogPath);
                string szDescription = Request.Form["templateDescription"];
                // The template is saved before the preview and the database insert, so the record
                // is written only after the workbook is on disk.
                uploadTemplate.SaveAs(szSaveFullName);
                string szPreivewImageName = this.uploadPreviewImage(uploadTemplate.FileName);
                // Convert.ToInt32 turns a missing field into 0 and throws on non-numeric text.
                int iType = Convert.ToInt32(Request.Form["templateType"]);
                dao.insertRptTemplate(uploadTemplate.FileName, szDescription, 50, szPreivewImageName, iType);
                Response.Redirect("templateList.aspx?idbw=" + pubicIdbw);
            }
        }

        /// <summary>
        /// Returns the stored preview file name, or an empty string when no preview was sent, its
        /// extension is not jpg/png, or saving failed.
        /// </summary>
        private string uploadPreviewImage(String templateName)
        {
            String fileName = "";
            if (uploadPreview.HasFile)
            {
                string templateRelativePath = "~/templates/";
                String previewImageDir = HttpContext.Current.Server.MapPath(templateRelativePath);

                string szInputFullName = uploadPreview.FileName;
                string szExt = szInputFullName.Substring(szInputFullName.LastIndexOf(".") + 1, szInputFullName.Length - szInputFullName.LastIndexOf(".") - 1);
                if (String.Compare(szExt, "JPG", true) != 0 && (String.Compare(szExt, "PNG", true) != 0))
                {
                    return fileName;
                }

                String f = szInputFullName;
                String fileFullPath = previewImageDir + f;
                // A failed directory creation is logged and the save is still tried; a failure
                // there is logged too and leaves the result empty.
                if (!Directory.Exists(previewImageDir))
                {
                    try
                    {
                        Directory.CreateDirectory(previewImageDir);
                    }
                    catch (Exception e)
                    {
                        Utility utility = new Utility();
                        utility.writeLog(e.ToString());
                    }
                }

                try
                {
                    // Unlike templates, an existing preview with the same name is deleted and
                    // replaced.
                    if (System.IO.File.Exists(fileFullPath))
                    {
                        System.IO.File.Delete(fileFullPath);
                    }
                    uploadPreview.SaveAs(fileFullPath);
                    fileName = f;
                }
                catch (Exception e)
                {
                    Utility utility = new Utility();
                    utility.writeLog(e.ToString());
                }
            }
            return fileName;
        }
    }

    /// <summary>
    /// AJAX endpoint: Page_Load checks the session, which fills the fields, then dispatches on
    /// actionName; only "sendMail" does anything.
    /// </summary>
    public class AjaxAction : System.Web.UI.Page
    {
        /// <summary>
        /// Filled by isSessionExist; sendMail reads szWaPath and szLogPath, so it depends on that
        /// check having succeeded first.
        /// </summary>
        string szMdbPath;
        string szLogPath;
        string szProjName;
        string szNodeName;
        string szWaPath;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!isSessionExist())
            {
                return;
            }

            if (Request["actionName"] == null || Request["actionName"].ToString().Length == 0)
            {
                return;
            }

            string szActionName = Request["actionName"].ToString();
            if (szActionName == "sendMail")
            {
                this.sendMail();
            }
        }

        /// <summary>
        /// Same three-key test as Authority.isSessionExistSimple, but it also caches the values and
        /// derives the database and log paths.
        /// </summary>
        private Boolean isSessionExist()
        {
            string szCsKeyName, szCsKeyName2, szCsKeyName3;
            szCsKeyName = "ssProjName";
            szCsKeyName2 = "ssNodeName";
            szCsKeyName3 = "ssWaPath";
            if (Session[szCsKeyName] != null && Session[szCsKeyName2] != null && Session[szCsKeyName3] != null)
            {
                this.szProjName = Convert.ToString(Session[szCsKeyName]);
                this.szNodeName = Convert.ToString(Session[szCsKeyName2]);
                this.szWaPath = Convert.ToString(Session[szCsKeyName3]);
                this.szMdbPath = Path.Combine(this.szWaPath, RptConstant.configBwCfgMdb);
                this.szLogPath = Server.MapPath(RptConstant.webCfgLog);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the book, report, directory and file from the request and writes the mail result
        /// back as a JSON string.
        /// </summary>
        public void sendMail()
        {
            string rptDir = Request["rptDir"];
            string fileName = Request["file"];
            string bookName = Request["idbw"];
            string rptName = Request["rptName"];
            string result = new Mail(szWaPath, szLogPath).directSendMailFromView(bookName, rptName, rptDir, fileName);
            Utility utility = new Utility();
            Response.Write(utility.getJsonSerializerObj(result));
        }
    }
    public class Authority : System.Web.UI.Page
    {
        public Boolean isSessionExistSimple(HttpCookieCollection cookies)
        {
            string szCsKeyName, szCsKeyName2, szCsKeyName3;
            szCsKeyName = "ssProjName";
            szCsKeyName2 = "ssNodeName";
            szCsKeyName3 = "ssWaPath";
            if (Session[szCsKeyName] != null && Session[szCsKeyName2] != null && Session[szCsKeyName3] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success the three session values are returned URL-decoded; on failure all out values
        /// are null and the result is false.
        /// </summary>
        public Boolean isSessionExistAndGetInfo(HttpCookieCollection cookies, out String projName, out String nodeName, out String waPath)
        {
            if (Session["ssProjName"] != null && Session["ssNodeName"] != null && Session["ssWaPath"] != null)
            {
                projName = Server.UrlDecode(Convert.ToString(Session["ssProjName"]));
                nodeName = Server.UrlDecode(Convert.ToString(Session["ssNodeName"]));
                waPath = Server.UrlDecode(Convert.ToString(Session["ssWaPath"]));
                return true;
            }
            projName = null;
            nodeName = null;
            waPath = null;
            return false;
        }
    }
    /// <summary>
    /// String members default to empty and lists to empty lists, so unset values format as blanks
    /// rather than failing.
    /// </summary>
    public class BaseMailInfo
    {
        public string from { get; set; } = "";

        public string body { get; set; } = "";

        public bool isBodyHtml { get; set; }

        public string subject { get; set; } = "";

        public string host { get; set; } = "";

        public int port { get; set; }

        public string user { get; set; } = "";

        public string password { get; set; } = "";

        public List<string> attachments { get; set; } = new List<string>();

        public List<string> to { get; set; } = new List<string>();

        public List<string> cc { get; set; } = new List<string>();

        /// <summary>
        /// Builds a log line with every field except the password, which always appears as a fixed
        /// mask; any formatting exception is swallowed and the text built so far is returned.
        /// </summary>
        public override string ToString()
        {
            string msg = "";
            try
            {
                msg = string.Format("isbodyhtml:{0} from:{1} body:{2} subject:{3} host:{4} ", this.isBodyHtml, this.from, this.body, this.subject, this.host);
                msg += string.Format("port:{0} user:{1} password:xxxx attachments:[{2}]", this.port, this.user, string.Join(",", this.attachments));
                msg += "to:[" + string.Join(",", this.to) + "] cc:[" + string.Join(",", this.cc) + "]";
            }
            catch (Exception)
            {
            }
            return (msg ?? "");
        }
    }
}
