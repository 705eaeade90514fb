/*
 * Loads the details of every template for the template list page, but only after the cookie-based
 * session check passes. The configuration database path comes from the session's install path.
 * idbw is kept as the raw query text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data.SqlClient;

namespace ExlViewer
{
    public partial class templateList : System.Web.UI.Page
    {
        public string jsAllTempalteDetails;
        public int templateCount;
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;    //redirect to login page if isAuth is false
        public string pubicIdbw;
        public MuiMsg msgOBj;

        protected void Page_Load(object sender, EventArgs e)
        {
            Authority aut = new Authority();
            //check session
            if (!aut.isSessionExistSimple(Request.Cookies))
            {
                this.isAuth = false;
                return;
            }

            msgOBj = new MuiMsg();
            pubicIdbw = Request.QueryString["idbw"];
            string szPbMdbPath = Path.Combine(Convert.ToString(Session[RptConstant.sessionWaPath]), RptConstant.configBwCfgMdb);
            DAO _dao = new DAO(szPbMdbPath, Server.MapPath(RptConstant.webCfgLog));

            List<DAO.RptTemplate> lstAllTemplates = _dao.getAllTemplatesDetail();
            templateCount = lstAllTemplates.Count;

            // The count and this JSON string are the page's only data. Both stay unset when isAuth
            // is false.
            jsAllTempalteDetails = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstAllTemplates);
        }
    }
}
