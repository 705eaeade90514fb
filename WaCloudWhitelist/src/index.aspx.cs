/*
 * Opens the whitelist page for one project node. When the session has no user, it signs the user
 * in from posted credentials. It resolves the project from the query or posted form, makes sure
 * the whitelist tables and columns exist, and loads MQTT settings. It then groups the node's tags
 * into a map kept in the session and serializes the node's comports to JSON for the page.
 * EventGroupForm requires that session map before it opens. The tb value picks the WISE-PaaS table
 * set (1) or the cloud set (anything else).
 */
using System;
using System.Web;
using System.Collections.Generic;
using WaCloudWhitelist.Model;
using Newtonsoft.Json;

namespace WaCloudWhitelist
{
    public partial class index : System.Web.UI.Page
    {
        #region Public Propertys

        public ProjScadaInfo ProjInfo;
        /// <summary>
        /// MQTT connection settings for WebAccess Project.
        /// </summary>
        public WAMQTTConnection WAMQTTConnection;
        /// <summary>
        /// MQTT connection settings for WISE-PaaS Project.
        /// </summary>
        public WISEMQTTConnection WISEMQTTConnection;
        public WaMessage msgOBj;

        /// <summary>
        /// The comports of the current node, refilled by _LoadComportData; ComDataStr holds the
        /// same list as JSON.
        /// </summary>
        public List<ComportData> ComData;
        public string ComDataStr;
        public string SigninPage;
        public string WhitelistTitle;
        public double DefaultDeadband;

        /// <summary>
        /// True only when the entry query value is exactly config9.
        /// </summary>
        public bool isConfig9 = false;
        #endregion

        #region Private Properties

        /// <summary>
        /// Stays -1 until Page_Load reads the tb query value, where a missing value becomes 0.
        /// </summary>
        public int tbtype =-1;
        private IOperation<ComportData> _mComport;
        #endregion


        public index()
        {
            this.msgOBj = new WaMessage();
            this._mComport = new MComport();
            ComData = new List<ComportData>();
            SigninPage = ServerConfig.Instance.SigninPage;
            DefaultDeadband = TagInfo.DefaultDeadband;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // With no session user, the posted username and password are checked. On a match they
            // are stored in the session, so later pages such as EventGroupForm pass their own
            // session check.
            if (this.Session[ServerConfig.UsrIdKey] == null)
            {
                // Cannot Get UsrIdKey, Check If Form Contains Username 

                string username = Request.Form["username"];
                string password = Request.Form["password"];

                if (String.IsNullOrEmpty(username))
                {
                    WaLogger.Instance.Error("[index] username is null.");
                    Response.Redirect(ServerConfig.Instance.SigninPage);
                    return;
                }

                string[] strPara = WaTool.getValidPara(username);
                WEBDOBJLib.webdraw drawObj = new WEBDOBJLib.webdraw();
                dynamic Setinfo = drawObj.ChkUserInfo(username, strPara[1], strPara[2], strPara[3], int.Parse(strPara[4]));
                // A missing password is treated as empty before it is compared with element 0 of
                // ChkUserInfo's result.
                password = string.IsNullOrEmpty(password) ? string.Empty : password;

                if (Convert.ToString(Setinfo[0]) != password)
                {
                    WaLogger.Instance.Error("[index] Wrong Password.");
                    Response.Redirect(ServerConfig.Instance.SigninPage);
                    return;
                }

                password = string.IsNullOrEmpty(password) ? string.Empty : password;

                this.Session.Add(ServerConfig.UsrIdKey, username);
                this.Session.Add(ServerConfig.PwKey, password);
            }

            // The project id comes from the pid query value. When pname or pid is missing, the
            // posted projIdbw field is used instead, but only if a projName field is also posted.
            string[] keynames = Request.Form.AllKeys;
            string projName = Convert.ToString(Request.QueryString["pname"]);
            int projId = Convert.ToInt32(Request.QueryString["pid"]);
            int idxProjName = Array.IndexOf(keynames, "projName");
            int idxProjId = Array.IndexOf(keynames, "projIdbw");

            if (String.IsNullOrEmpty(projName) || projId == 0)
            {
                if (idxProjName >= 0 && idxProjId >= 0)
                {
                    projId = Convert.ToInt32(Request.Form[keynames[idxProjId]]);
                }
                else
                {
                    WaLogger.Instance.Error("[index] Cannot Get Project Info.");
                    Response.Redirect(ServerConfig.Instance.SigninPage);
                    return;
                }
            }
            isConfig9 = ((Convert.ToString(Request.QueryString["entry"]) == "config9")) ? true : false;
            //tbtype 可指定及連線的Project是何種Table架構 1 WISEPaaS , other Cloud
            tbtype = (String.IsNullOrEmpty(Request.QueryString["tb"])) ? 0 : Convert.ToInt32(Request.QueryString["tb"]);
            string whitelistTB = (tbtype == 1) ? "pWSCloudWhitelist" : "pCloudWhitelist";
            WhitelistTitle = (tbtype == 1) ? "WISE-PaaS" : "Cloud";


            // Makes sure the chosen whitelist table exists with the listed columns, using the
            // create statements for the selected table type.
            var defCloud = (tbtype == 1) ? ServerConfig.Instance.CreateWSWhitelistSqls : ServerConfig.Instance.CreateWhitelistSqls; 

            WaTool.CheckAndCreateTable(whitelistTB, new string[] {"TagTypeWA", "DeviceIdbw", "ComportIdbw", "CloudDataLog", "ArraySize", "DeviceName" }, defCloud);

            int nodeId = Convert.ToInt32(Request.QueryString["nid"]);
            // The first lookup by ids supplies the project and node names, which the second lookup
            // then uses to fill ProjInfo again.
            ServerConfig.Instance.TryGetProjScadaInfo(projId, nodeId, out ProjInfo);
            ServerConfig.Instance.TryGetProjScadaInfo(projId, ProjInfo.ProjName, ProjInfo.ScadaName, out ProjInfo);

            // Only tb 0 loads WebAccess MQTT settings; every other value, 1 included, loads
            // WISE-PaaS settings.
            if (tbtype == 0)
            {
                ServerConfig.Instance.TryGetWebAccessMQTTConnectionSettings(projId, nodeId, out WAMQTTConnection);
            }
            else
            {
                ServerConfig.Instance.TryGetWISEMQTTConnectionSettings(projId, nodeId, out WISEMQTTConnection);
            }

            WaTool.SetDefauktScanTypeColumnIfNotExist(whitelistTB);

            WhitelistTableMgt tblName = new WhitelistTableMgt(tbtype == 1);

            // Event, event tag and trigger tables are created only for the WISE-PaaS table set.
            if (tbtype == 1)
            {
                WaTool.CheckAndCreateTable(tblName.Event, null, ServerConfig.Instance.CreateWSWhitelistEventTbl);
                WaTool.CheckAndCreateTable(tblName.EventTags, null, ServerConfig.Instance.CreateWSWhitelistEventTagsTbl);
                WaTool.CheckAndCreateTable(tblName.EventTriggerTags, null, ServerConfig.Instance.CreateWSWhitelistEventTriggerTbl);
            }

            int projid = ProjInfo.ProjID;
            int scadaId = ProjInfo.ScadaID
            ;

            // Groups the node's tags by key. TypeWA 0 goes to -2, 1–2 to -3, 3–5 to -4, and 9–12
            // to -5. Any other type goes to the id GetUid returns for the tag's comport and
            // device. Example: TypeWA 2 lands under -3, while TypeWA 7 lands under
            // GetUid(ComportIdbw, DeviceIdbw).
            Dictionary<long, List<TagData>> TagNames = new Dictionary<long, List<TagData>>();
            //Cloud Whitelist 結構  只有[_AnalogTags、_DiscreteTags、密碼區_DigitalTags、Message DI/_DigitalTags]這四個 MapTable 存取 IO Alias 名稱
            MTag _mTag = new MTag();
            TagData[] _tagData = _mTag.GetTagData(ProjInfo.ProjID, ProjInfo.ScadaID);
            for (int c = 0; c < _tagData.Length; c++)
            {
                Int64 key = -1;
                if (_tagData[c].TypeWA == "0")  //AnalogTags 沒有 Deadband
                {
                    key = -2;
                }
                else if (_tagData[c].TypeWA == "1" || _tagData[c].TypeWA == "2") //DiscreteTags  沒有 Deadband
                {
                    key = -3;
                }                     
                else if (_tagData[c].TypeWA == "3" || _tagData[c].TypeWA == "4" || _tagData[c].TypeWA == "5")  //密碼區DigitalTags  沒有 Deadband
                {
                    key = -4;
                }
                else if (_tagData[c].TypeWA == "9" || _tagData[c].TypeWA == "10" || _tagData[c].TypeWA == "11" || _tagData[c].TypeWA == "12")  //Message DI/DigitalTags  沒有 Deadband
                {
                    key = -5;
                }
                else // 依 ComportIdbw and DeviceIdbw 找 其 Cloud_Whitelist 的 Documentid
                {
                    key = _mTag.GetUid(_tagData[c].ComportIdbw, _tagData[c].DeviceIdbw);
                }
                // The first tag seen for a key creates its list, so each key maps to one list
                // holding its tags in read order.
                List<TagData> tagList = null;
                if (!TagNames.TryGetValue(key, out tagList))
                {
                    tagList = new List<TagData>();
                    TagNames.Add(key, tagList);
                }
                tagList.Add(_tagData[c]);
            }

            // Stored under the key built from ProjInfo's project and node ids. EventGroupForm
            // checks this key and redirects to sign-in when it is absent.
            Session.Add(ServerConfig.GetTagNamesDeviceKey(projid, scadaId), TagNames);    

            _LoadComportData();
        }

        
        /// <summary>
        /// Replaces ComData with the comports that match the node's project and SCADA ids, passing
        /// empty strings as Get's other two arguments. It then serializes the list to ComDataStr
        /// for the page.
        /// </summary>
        private void _LoadComportData()
        {
            ComData.Clear();
            Dictionary<string, object> filter = new Dictionary<string, object>();
            filter.Add("projID", ProjInfo.ProjID);

            filter.Add("scadaID", ProjInfo.ScadaID);
            IEnumerable<ComportData> comportData = _mComport.Get(filter, String.Empty, string.Empty);
            foreach(ComportData i in comportData)
            {
                ComData.Add(i);
            }
            ComDataStr = JsonConvert.SerializeObject(ComData);
        }
    }
}
