/*
 * Serves the event group page. On load it reads pid, nid and tb from the query string and sends
 * the visitor to the sign-in page unless the session holds a user name that is checked through
 * ChkUserInfo and the project's tag names. It then builds an EventGroupAPI for that project and
 * table kind and loads its event list. The API object is kept in session, where the static Delete
 * web method finds it, so a page load must come before any delete in the same session.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using WaCloudWhitelist.EventGoup;

namespace WaCloudWhitelist
{
    public class EventGroup : System.Web.UI.Page
    {
        public ProjScadaInfo ProjInfo;
        public WaMessage msgOBj;
        public int tbtype;
        public string TBName;
        public string RTDBCss;
        public List<EventObject> eventList;
        private EventGroupAPI api;

        public EventGroup()
        {
            msgOBj = new WaMessage();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.ContentType = "text/html";
            Response.ContentEncoding = System.Text.Encoding.UTF8;

            // Convert.ToInt32 turns a missing key (null) into 0 and throws FormatException on
            // non-numeric text, so a URL without pid gives project 0.
            int pid = Convert.ToInt32(Request.QueryString["pid"]);
            int nid = Convert.ToInt32(Request.QueryString["nid"]);
            tbtype = Convert.ToInt32(Request.QueryString["tb"]);
            // Only tb=1 picks the pWSCloudWhitelist table and the Log style; tb=0, tb=2 or a
            // missing tb all fall to pCloudWhitelist and RTDB.
            TBName = tbtype == 1 ? "pWSCloudWhitelist" : "pCloudWhitelist";
            RTDBCss = tbtype == 1 ? "Log" : "RTDB";
            string tagNamesKey = ServerConfig.GetTagNamesDeviceKey(pid, nid);

            // Each failed check below logs, redirects to sign-in and returns, so none of the later
            // steps run for that request.
            if (Session[ServerConfig.UsrIdKey] == null)
            {
                Singleton<WaLogger>.Instance.Error("[EventGroup] Cannot Get UsrIdKey.");
                Response.Redirect(Singleton<ServerConfig>.Instance.SigninPage);
                return;
            }

            string UserName = Convert.ToString(Session[ServerConfig.UsrIdKey]);
            string Password = Convert.ToString(Session[ServerConfig.PwKey]);


            if (!string.IsNullOrEmpty(UserName))
            {
                // ChkUserInfo takes entries 1 to 4 of this array, the last parsed with int.Parse,
                // so the array needs at least five entries and a numeric fifth one.
                string[] userPara = WaTool.getValidPara(UserName);
                WEBDOBJLib.webdraw webDOBJ = new WEBDOBJLib.webdraw();


                dynamic varr = webDOBJ.ChkUserInfo(UserName, userPara[1], userPara[2], userPara[3], int.Parse(userPara[4]));
                if (varr[0] != Password && !string.IsNullOrEmpty(Password))
                {
                    Singleton<WaLogger>.Instance.Error("[EventGroup] Wrong Password.");
                    Response.Redirect(Singleton<ServerConfig>.Instance.SigninPage);
                    return;
                }
            }
            else
            {
                Singleton<WaLogger>.Instance.Error("[EventGroup] username is null.");
                Response.Redirect(Singleton<ServerConfig>.Instance.SigninPage);
                return;
            }

            // The key built from pid and nid must already be filled in session, otherwise the
            // visitor goes back to sign-in before any API object is made.
            if (Session[tagNamesKey] == null)
            {
                Singleton<WaLogger>.Instance.Error("[EventGroup] Cannot Get Project Info.");
                Response.Redirect(Singleton<ServerConfig>.Instance.SigninPage);
                return;
            }
            Singleton<ServerConfig>.Instance.TryGetProjScadaInfo(pid, nid, out ProjInfo);

            // Each load replaces the stored API, so later Delete calls act on the project and
            // table of the latest page load in this session.
            Session["WaCloudWhitelist_EventGroupAPI"] = api = new EventGroupAPI(pid, nid, tbtype == 1);
            eventList = api.GetEventList();
            
        }


        /// <summary>
        /// EnableSession makes HttpContext.Current.Session readable inside this static method; the
        /// stored API could not be reached without it.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void Delete(int eventId)
        {
            // The list that this session opened last, after its sign-in was checked.
            var api = HttpContext.Current.Session["WaCloudWhitelist_EventGroupAPI"] as EventGroupAPI;
            // When no page load has stored an API in this session, the call does nothing.
            if (api != null) api.Delete(eventId);
        }
    }
}
