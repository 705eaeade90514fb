/*
 * Replaces the workbook and, optionally, the preview image of one report template. Page_Load
 * checks the session cookie, reads the template name and idbw from the query, and serializes the
 * stored template details for the page script. updateSubmit_Click stops when validation fails or
 * the template is unknown. It then saves an uploaded .xls/.xlsx file after moving the old workbook
 * into _AbandonedTemplates, and saves any .jpg/.png preview. Finally it writes the file names,
 * description and type to the record and redirects to the template list. The upload helpers return
 * RptConstant.ERR_NOT_SUPPORT for rejected files, which ends the handler before the record is
 * written.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

namespace ExlViewer
{
    public class updateTemplate : System.Web.UI.Page
    {
        public string pubicIdbw;
        public string jsRptTempalte;
        public MuiMsg msgOBj;
        private string waPath;
        private string mdbPath;
        private string logPath;
        private string templateName;
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;

        protected HtmlForm form1;
        protected FileUpload updateTemplateFile;
        protected RegularExpressionValidator extensionCheck;
        protected FileUpload uploadImage;
        protected RegularExpressionValidator imgExtCheck;
        protected Button updateSubmit;

        /// <summary>
        /// Sets templateName, pubicIdbw and the paths that updateSubmit_Click reuses in the same
        /// postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Authority auth = new Authority();
            if (!auth.isSessionExistSimple(Request.Cookies))
            {
                isAuth = false;
                return;
            }

            msgOBj = new MuiMsg();

            templateName = Request.QueryString["template"];
            pubicIdbw = Request.QueryString["idbw"];

            // The working-area path comes from the session, while authentication above checks only
            // the cookies.
            waPath = Convert.ToString(Session["ssWaPath"]);
            mdbPath = Path.Combine(waPath, RptConstant.configBwCfgMdb);
            logPath = Server.MapPath(RptConstant.webCfgLog);

            DAO dao = new DAO(this.mdbPath, logPath);
            DAO.RptTemplate tempInfo = dao.getTemplateDetailByName(templateName);
            jsRptTempalte = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(tempInfo);
        }

        /// <summary>
        /// Submit handler. Its order matters: the workbook is handled first, then the image, and
        /// the record is written last.
        /// </summary>
        protected void updateSubmit_Click(object sender, EventArgs e)
        {
            if (!isAuth)
            {
                return;
            }
            DAO dao = new DAO(this.mdbPath, this.logPath);
            // Looked up by the current name before any file changes, so the record updated below
            // is the one the page was opened for.
            int templateId = dao.getTemplateIdByName(templateName);
            
            DAO.RptTemplate currentTemplateInfo = dao.getTemplateDetailByName(templateName);
            string description = Request.Form["templateDescription"];
            if (!IsValid || currentTemplateInfo.name == null) //workbook or image of a type not supported, or no template of this name: nothing is replaced
            {
                return;
            }
            // Returns the old name when no file was uploaded, the uploaded file name when
            // accepted, or ERR_NOT_SUPPORT.
            string excelTemplateFile = uploadTempalteFile(templateName);
            // Compares before the ERR_NOT_SUPPORT check, so a rejected upload is also logged here.
            if (excelTemplateFile != templateName)
            {
                Utility util = new Utility();
                util.writeLog(string.Format("Template: {0} REPLACE BY: {1}",templateName,excelTemplateFile));
            }
            if (excelTemplateFile == RptConstant.ERR_NOT_SUPPORT) //template file not support
            {
                Utility util = new Utility();
                util.writeLog("TEMPLATE NOT SUPPORT: " + excelTemplateFile);
                return;
            }
            // By this point an accepted workbook has already been moved and saved, even if the
            // image is rejected next.
            string imageFile = uploadPreviewImage();
            if (imageFile == RptConstant.ERR_NOT_SUPPORT) //image file not support
            {
                Utility util = new Utility();
                util.writeLog("IMAGE NOT SUPPORT: " + imageFile);
                return;
            }
            // An empty result means no new image, so the stored image name is kept.
            if (string.IsNullOrEmpty(imageFile))
            {
                imageFile = currentTemplateInfo.imageName;
            }
            int templateType = Convert.ToInt32(Request.Form["templateType"]);
            dao.updateTemplateDetailsById(templateId, excelTemplateFile, description, imageFile, templateType);
            Response.Redirect("templateList.aspx?idbw=" + pubicIdbw);
        }

        /// <summary>
        /// Returns oldName when nothing was uploaded. Otherwise it needs an extension matching XLS
        /// or XLSX in any case, so "Book.XLSX" passes, while "book" and ".xls" (dot at index 0) are
        /// rejected.
        /// </summary>
        private string uploadTempalteFile(string oldName)
        {
            string expectedName = oldName;
            if (updateTemplateFile.HasFile)
            {
                expectedName = updateTemplateFile.FileName;
                if (expectedName.IndexOf('.') > 0)
                {
                    // Takes the text after the last dot. For example, "a.b.xls" gives "xls".
                    int length = expectedName.LastIndexOf('.') + 1;
                    string ext = expectedName.Substring(length, expectedName.Length - length);

                    if (String.Compare(ext, "XLS", true) != 0 && String.Compare(ext, "XLSX", true) != 0)
                    {                       
                        return RptConstant.ERR_NOT_SUPPORT; //file not support
                    }
                }
                else
                {
                    return RptConstant.ERR_NOT_SUPPORT; //file not support
                }

                string path = "~/templates/";
                string pathFinal = HttpContext.Current.Server.MapPath(path) + expectedName;

                try 
                {
                    // Moves the old workbook aside before saving the new one. If either step
                    // throws, it is logged and expectedName is still returned, so the record is
                    // updated with that name.
                    replaceTemplateFile(oldName, expectedName);

                    updateTemplateFile.SaveAs(pathFinal);
                }
                catch(Exception ex)
                {
                    Utility util = new Utility();
                    util.writeLog(ex.ToString());
                }
            }
            return expectedName;
        }
        /// <summary>
        /// Moves the current workbook into _AbandonedTemplates, renamed with "_replacedBy_", the
        /// new file's base name and a yyyyMMddHHmmss timestamp before its extension. For example,
        /// "Daily.xls" replaced by "Week.xlsx" becomes "Daily_replacedBy_Week_yyyyMMddHHmmss.xls".
        /// </summary>
        private void replaceTemplateFile(string oldTemplateName, string newTemplateName)
        {
            string projName = Convert.ToString(Session["ssProjName"]);
            string nodeName = Convert.ToString(Session["ssNodeName"]);          

            string path = "~/templates/" + oldTemplateName;
            string pathFinal = HttpContext.Current.Server.MapPath(path);

            // Does nothing when the old file is absent or resolves outside ~/templates/.
            if (!File.Exists(pathFinal) || !Utility.isUnderFolder(pathFinal, HttpContext.Current.Server.MapPath("~/templates/")))
            {
                return;
            }

            path = "~/templates/_AbandonedTemplates/";          

            string pathFinalAbandoned = HttpContext.Current.Server.MapPath(path);


            try
            {              
                DateTime nowTime = DateTime.Now;
                

                if (!Directory.Exists(pathFinalAbandoned))
                {
                    Directory.CreateDirectory(pathFinalAbandoned);
                }

                string ts = nowTime.ToString("yyyyMMddHHmmss");
                // The new name passed in always contains a dot, because uploadTempalteFile rejects
                // names without one before calling here.
                string newTemplateFront = newTemplateName.Substring(0,newTemplateName.LastIndexOf("."));
                string addUpdate = "_replacedBy_" + newTemplateFront + "_" + ts;
                string postFix = oldTemplateName.Insert(oldTemplateName.LastIndexOf("."), addUpdate);
                string newPostFix = pathFinalAbandoned + postFix;

                int postFixindex = 0;
                // A clash is resolved once, by inserting "_0" before the extension.
                if (File.Exists(newPostFix))
                {
                    newPostFix = newPostFix.Insert(newPostFix.LastIndexOf("."), "_" + postFixindex.ToString());

                    postFixindex++;
                }

                // Throws if the target still exists. The catch only logs that, and the old
                // workbook stays in place.
                File.Move(pathFinal, newPostFix);
            }
            catch(Exception ex)
            {
                Utility util = new Utility();
                util.writeLog(ex.ToString());
            }
        }

        /// <summary>
        /// Returns "" when no image was saved, the uploaded file name when saved under
        /// ~/templates/, or ERR_NOT_SUPPORT when the name has no dot at an index above 0 or its
        /// extension is not JPG or PNG in any case.
        /// </summary>
        private string uploadPreviewImage()
        {
            string expcetedImageName = "";
            if (uploadImage.HasFile)
            {
                string oldImageName = uploadImage.FileName;
                
                if (string.IsNullOrEmpty(oldImageName.Trim())) return expcetedImageName;

                if (oldImageName.IndexOf('.') <= 0)
                {
                    return RptConstant.ERR_NOT_SUPPORT; //error,this is not a image designation no dot
                }

                string path = "~/templates/"; 
                string path_Final = HttpContext.Current.Server.MapPath(path);

                string fileExt = oldImageName.Substring(oldImageName.LastIndexOf(".") + 1,
                    oldImageName.Length - oldImageName.LastIndexOf(".") - 1);

                string newImageName = oldImageName;

                if (String.Compare(fileExt, "JPG", true) != 0 &&
                    String.Compare(fileExt, "PNG", true) != 0)
                {
                    return RptConstant.ERR_NOT_SUPPORT; //error
                }               

                string pathFile = path_Final + newImageName;
                if (!Directory.Exists(path_Final))
                {
                    try
                    {
                      
                        Directory.CreateDirectory(path_Final);
                    }
                    catch (Exception ex)
                    {
                        Utility util = new Utility();
                        util.writeLog(ex.ToString());
                    }
                }

                try
                {
                    // An existing file of the same name is deleted first, so the new upload takes
                    // its place.
                    if (File.Exists(pathFile))
                    {
                        File.Delete(pathFile);
                    }
                    uploadImage.SaveAs(pathFile);
                    expcetedImageName = newImageName;
                }
                catch (Exception ex)
                {
                    Utility util = new Utility();
                    util.writeLog(ex.ToString());
                }
            }
            return expcetedImageName;
        }
    }
}
