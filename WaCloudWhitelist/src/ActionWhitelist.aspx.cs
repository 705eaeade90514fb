/*
 * Handles a posted form that updates a project node's cloud upload whitelist, its cloud connection
 * settings, or both. Page_Load first checks the session user against the webdraw user lookup, then
 * reads pid, nid, tbtype and dataType from the query string. For the whitelist it splits
 * comma-separated form fields into parallel per-tag arrays and builds one WhitelistData per
 * disabled and per added tag. It writes them in one Create call to a table chosen by tbtype, then
 * calls Arrange on an EventGroupAPI. For the connection it turns a fixed key list into NODE_INFO
 * SystemData rows and passes them to MSystem.Update.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using WaCloudWhitelist.Model;
using WaCloudWhitelist.EventGoup;

namespace WaCloudWhitelist
{
	/// <summary>
	/// The page's public arrays are filled from the form on each request. The loops read each Add
	/// array and each Dis array with one shared index, so a group must hold one entry per tag, in
	/// the same tag order.
	/// </summary>
	public class ActionWhitelist : System.Web.UI.Page
	{
        /// <summary>
        /// Set to MWhitelist by the constructor; Page_Load hands it every built row in a single
        /// Create call together with the target table name.
        /// </summary>
        private IOperation<WhitelistData> _mWhitelist;

        /// <summary>
        /// Filled by TryGetProjScadaInfo in Page_Load; its ProjID and ScadaID are copied into every
        /// whitelist row built below.
        /// </summary>
        public ProjScadaInfo ProjInfo;
        public string TagType = "";
        public string[] DisDeviceIdbw;
        public string[] DisComportIdbw;
        public string[] AddDeviceIdbw;
        public string[] AddComportIdbw;
        public string[] AddTags;
        public string[] AddTagTables;
        public string[] AddDeadband;
        public string[] AddCloudLog;
        public string[] AddTagTypes;
        public string[] AddArraySizes;
        public string[] AddDevName;
        public string[] AddComportNbr;
        public string[] DisTags;
        public string[] DisTagTables;
        public string[] DisDeadband;
        public string[] DisTagTypes;
        public string[] DisCloudLog;
        public string[] DisArraySizes;
        public string[] DisDevName;
        public string[] DisComportNbr;
        public string[] AddScanType;
        public string[] DisScanType;

        /// <summary>
        /// Maps the numeric tag type (TagTypeWA parsed as int) to the name stored as DeviceName for
        /// built-in points, those with ComportIdbw 0. Codes 0 to 5 and 9 to 11 name point kinds,
        /// and 6 to 8 all map to "Device"; for example, "3" gives "ConstPoint". A new dictionary is
        /// built on each call, and a code outside the map throws KeyNotFoundException at lookup.
        /// </summary>
        public Dictionary<int, String> getDBTypeName()//因為db tag type 跟 device 類型太多 做成 new dictionary
        {
            return new Dictionary<int, String>()
            {
                //WebPortal ws_projtag
                {0,"AccPoint"},
                {1,"CalcPoint"},
                {2,"CalcPoint"},
                {3,"ConstPoint"}, //數值
                {4,"ConstPoint"}, //字串
                {5,"ConstPoint"}, //特徵值
                {9,"SystemPoint"}, //numeric
                {10,"SystemPoint"}, //string
                {11,"SystemPoint"}, //feature
                //WebPortal ws_edgemgmt
                {6,"Device"},
                {7,"Device"},
                {8,"Device"},
            };
        }
		
        public ActionWhitelist()
        {
            _mWhitelist = new MWhitelist();
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Without a user id in the session the request is logged and ends with an empty
            // response.
            if (Session[ServerConfig.UsrIdKey] == null)
            {
                Singleton<WaLogger>.Instance.Error("Authorization issue: Unauthorized");
                return;
            }
            string member_id = Convert.ToString(Session[ServerConfig.UsrIdKey]);
            string session_pw = Convert.ToString(Session[ServerConfig.PwKey]);
            if (!string.IsNullOrEmpty(member_id))
            {
                // Entries 1 to 4 of the returned array are passed to ChkUserInfo, and entry 4 is
                // parsed as an int.
                var apiPara = WaTool.getValidPara(member_id);
                var webService = new WEBDOBJLib.webdraw();
                dynamic userInfo = webService.ChkUserInfo(member_id, apiPara[1], apiPara[2], apiPara[3], int.Parse(apiPara[4]));
                // Stops when the lookup's first value differs from the session password. When the
                // session holds no password, the comparison does not stop the request.
                if (userInfo[0] != session_pw && !string.IsNullOrEmpty(session_pw))
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // Convert.ToInt32 turns a missing query value into 0, and throws FormatException on
            // non-numeric text.
            var projidbw = Convert.ToInt32(Request.QueryString["pid"]);
            var nodeidbw = Convert.ToInt32(Request.QueryString["nid"]);
            // With tbtype 1 the rows go to pWSCloudWhitelist and port-prefixed device names are
            // used; tbtype 0 selects the WA key list for connection settings, and any other value
            // selects the WISE list.
            int tableType = Convert.ToInt32(Request.QueryString["tbtype"]);//1 代表是 scadamaster+
            // "all" runs both branches below, "whiteList" runs only the whitelist, "connection"
            // runs only the settings, and any other value does neither.
            String sKey = Request.QueryString["dataType"]; //若同時請求 cloud & white list, 則請求結果為 all
            var nodeKey = ServerConfig.GetTagNamesDeviceKey(projidbw, nodeidbw);
            // The session must already hold an entry under the project/node key; otherwise the
            // response body is "Session Timeout".
            if (Session[nodeKey] == null)
            {
                Singleton<WaLogger>.Instance.Error("[TagInfo] Cannot Get Project Info.");
                Response.Write("Session Timeout");
                return;
            }
            Singleton<ServerConfig>.Instance.TryGetProjScadaInfo(projidbw, nodeidbw, out ProjInfo);

            if (sKey == "all" || sKey == "whiteList")
            {
                string[] allKeys = this.Request.Form.AllKeys;

                // A form without a tagType field is logged and redirected to the sign-in page
                // before any data is read.
                int index = Array.IndexOf(allKeys, "tagType");
                if (index < 0)
                {
                    Singleton<WaLogger>.Instance.Error("[TagInfo] Cannot Get Tag Type.");
                    Response.Redirect(Singleton<ServerConfig>.Instance.SigninPage);
                    return;
                }

                new EventGroupAPI(projidbw, nodeidbw, tableType == 1);
                TagType = Request.Form[allKeys[index]];

                int addTagsIdx = Array.IndexOf(allKeys, "addTags");
                int addTagTablesIdx = Array.IndexOf(allKeys, "addTagTables");
                int addDeadbandIdx = Array.IndexOf(allKeys, "addDeadband");
                int addTagTypesIdx = Array.IndexOf(allKeys, "addTagTypes");
                int addDeviceIdbwIdx = Array.IndexOf(allKeys, "adddeviceIdbw");
                int addComportIdbwIdx = Array.IndexOf(allKeys, "addcomportIdbw");
                int addCloudLogIdx = Array.IndexOf(allKeys, "addcloudLog");
                int addArrSizeIdx = Array.IndexOf(allKeys, "addarrSize");
                int disArrSizeIdx = Array.IndexOf(allKeys, "disarrSize");
                int addDevNameIdx = Array.IndexOf(allKeys, "addDevName");
                int disDevNameIdx = Array.IndexOf(allKeys, "disDevName");

                int disTagIdx = Array.IndexOf(allKeys, "disTags");
                int disTagTableIdx = Array.IndexOf(allKeys, "disTables");
                int disDeadbandIdx = Array.IndexOf(allKeys, "disDeadband");
                int disTagTypesIdx = Array.IndexOf(allKeys, "disTagTypes");
                int disDeviceIdbwIdx = Array.IndexOf(allKeys, "disdeviceIdbw");
                int disComportIdbwIdx = Array.IndexOf(allKeys, "discomportIdbw");
                int disCloudLogIdx = Array.IndexOf(allKeys, "discloudLog");
                int addcomportNbrIdx = Array.IndexOf(allKeys, "addComportNbr");
                int discomportNbrIdx = Array.IndexOf(allKeys, "disComportNbr");
                int addScanTypeIdx = Array.IndexOf(allKeys, "addScantype");
                int disScanTypeIdx = Array.IndexOf(allKeys, "disScantype");

                char[] glue = ",".ToCharArray();

                // decodeAndSplitFormData URL-decodes first and then drops empty entries, so "a,,b"
                // gives two items and "a%2Cb,c" gives three. Device names and scan types are split
                // without dropping empties, so their positions stay in step with the tags.
                AddTags = decodeAndSplitFormData(allKeys[addTagsIdx], glue);
                AddTagTables = decodeAndSplitFormData(allKeys[addTagTablesIdx], glue);
                AddDeadband = decodeAndSplitFormData(allKeys[addDeadbandIdx], glue);
                AddTagTypes = decodeAndSplitFormData(allKeys[addTagTypesIdx], glue);
                AddDeviceIdbw = decodeAndSplitFormData(allKeys[addDeviceIdbwIdx], glue);
                AddComportIdbw = decodeAndSplitFormData(allKeys[addComportIdbwIdx], glue);
                AddCloudLog = decodeAndSplitFormData(allKeys[addCloudLogIdx], glue);
                AddArraySizes = decodeAndSplitFormData(allKeys[addArrSizeIdx], glue);
                // Built-in tags have no device name: their empty entries keep the arrays aligned.
                AddDevName = Uri.UnescapeDataString(Convert.ToString(Request.Form[allKeys[addDevNameIdx]])).Split(glue);
                AddComportNbr = decodeAndSplitFormData(allKeys[addcomportNbrIdx], glue);


                DisArraySizes = decodeAndSplitFormData(allKeys[disArrSizeIdx], glue);
                DisTags = decodeAndSplitFormData(allKeys[disTagIdx], glue);
                DisTagTables = decodeAndSplitFormData(allKeys[disTagTableIdx], glue);
                DisDeadband = decodeAndSplitFormData(allKeys[disDeadbandIdx], glue);
                DisTagTypes = decodeAndSplitFormData(allKeys[disTagTypesIdx], glue);
                DisDeviceIdbw = decodeAndSplitFormData(allKeys[disDeviceIdbwIdx], glue);
                DisComportIdbw = decodeAndSplitFormData(allKeys[disComportIdbwIdx], glue);
                DisCloudLog = decodeAndSplitFormData(allKeys[disCloudLogIdx], glue);
                // Built-in tags have no device name: their empty entries keep the arrays aligned.
                DisDevName = Uri.UnescapeDataString(Convert.ToString(Request.Form[allKeys[disDevNameIdx]])).Split(glue);
                DisComportNbr = decodeAndSplitFormData(allKeys[discomportNbrIdx], glue);
                // An empty scan type keeps its entry too.
                AddScanType = Uri.UnescapeDataString(Convert.ToString(Request.Form[allKeys[addScanTypeIdx]])).Split(glue);
                DisScanType = Uri.UnescapeDataString(Convert.ToString(Request.Form[allKeys[disScanTypeIdx]])).Split(glue);

                // Disabled rows go in first and added rows after them, all in one list for a
                // single write.
                List<WhitelistData> updateWhitelistDatas = new List<WhitelistData>();

                #region Disable whitelist

                // Only tags, tables and deadbands are compared; the other Dis arrays are read at
                // the same index, so each must be at least as long as DisTags. On a mismatch the
                // disable group is skipped and logged, while the add group still runs.
                if (DisTags.Length == DisTagTables.Length && DisTagTables.Length == DisDeadband.Length)
                {
                    for (int i = 0; i < DisTags.Length; i++)
                    {
                        WhitelistData data = new WhitelistData();
                        data.ProjID = ProjInfo.ProjID;
                        data.ScadaID = ProjInfo.ScadaID;
                        data.TagName = DisTags[i];
                        data.Deadband = Convert.ToDouble(DisDeadband[i]);
                        // False marks a tag being disabled; the add loop builds rows the same way
                        // but sets this to true.
                        data.BeUploadCloud = false;
                        data.TagType = Convert.ToInt32(DisTagTables[i]);
                        data.TagTypeWA = DisTagTypes[i];
                        data.DeviceIdbw = int.Parse(DisDeviceIdbw[i]);
                        data.ComportIdbw = int.Parse(DisComportIdbw[i]);
                        data.CloudDataLog = bool.Parse(DisCloudLog[i]);
                        data.ArraySize = int.Parse(DisArraySizes[i]);
                        // An empty device name is stored as the literal text "null" unless it is
                        // replaced below.
                        data.DeviceName = (string.IsNullOrEmpty(DisDevName[i]) ? "null" : DisDevName[i]);
                        // If parsing fails, TryParse leaves ScanType at the enum's default value.
                        Enum.TryParse(DisScanType[i], out data.ScanType);
                        // Pads single-digit port numbers to two digits: "3" becomes "03", while
                        // "12" is kept as it is.
                        string comNo = int.Parse(DisComportNbr[i]) < 10 ? "0"+DisComportNbr[i] : DisComportNbr[i];
                        Dictionary<int, String> dbTypeName = getDBTypeName(); //因為db tag type 跟 device 類型太多 做成 new dictionary
                        // Port 0 marks a built-in point, whose DeviceName becomes its type name;
                        // TagTypeWA "9", for example, gives "SystemPoint". For tbtype 1, port "3"
                        // and device "Dev1" give "P03_Dev1".
                        if (data.ComportIdbw == 0)
                        {
                            //內建點: 改存 device name
                            data.DeviceName = dbTypeName[int.Parse(data.TagTypeWA)];
                        }
                        else if (tableType == 1)
                        {
                            data.DeviceName = "P"+comNo + "_" + data.DeviceName;
                        }
                        updateWhitelistDatas.Add(data);
                    }
                }
                else
                {
                    Singleton<WaLogger>.Instance.Error("[ActionWhitelist.Dis] not correct format");
                }

                #endregion

                #region Add whitelist
                // Same length check and row construction as the disable group, with BeUploadCloud
                // set to true.
                if (AddTags.Length == AddTagTables.Length && AddTagTables.Length == AddDeadband.Length)
                {
                    for (int i = 0; i < AddTags.Length; i++)
                    {
                        WhitelistData data = new WhitelistData();
                        data.ProjID = ProjInfo.ProjID;
                        data.ScadaID = ProjInfo.ScadaID;
                        data.TagName = AddTags[i];
                        data.Deadband = Convert.ToDouble(AddDeadband[i]);
                        data.BeUploadCloud = true;
                        data.TagType = Convert.ToInt32(AddTagTables[i]);
                        data.TagTypeWA = AddTagTypes[i];
                        data.DeviceIdbw = int.Parse(AddDeviceIdbw[i]);
                        data.ComportIdbw = int.Parse(AddComportIdbw[i]);
                        data.CloudDataLog = bool.Parse(AddCloudLog[i]);
                        data.ArraySize = int.Parse(AddArraySizes[i]);
                        data.DeviceName = (string.IsNullOrEmpty(AddDevName[i]) ? "null" : AddDevName[i]);
                        Enum.TryParse(AddScanType[i], out data.ScanType);
                        string comNo = int.Parse(AddComportNbr[i]) < 10 ? "0" + AddComportNbr[i] : AddComportNbr[i];
                        Dictionary<int, String> dbTypeName = getDBTypeName(); //因為db tag type 跟 device 類型太多 做成 new dictionary
                        if (data.ComportIdbw == 0)
                        {
                            //內建點: 改存 device name
                            data.DeviceName = dbTypeName[int.Parse(data.TagTypeWA)];
                        }
                        else if (tableType == 1)
                        {
                            // Port "12" with device "Dev2" gives "P12_Dev2".
                            data.DeviceName = "P"+comNo + "_" + data.DeviceName;
                        }
                        updateWhitelistDatas.Add(data);
                    }
                }
                else
                {
                    Singleton<WaLogger>.Instance.Error("[ActionWhitelist.Add] not correct format");
                }
                #endregion

                // Only tbtype 1 selects the pWS table; every other value uses pCloudWhitelist.
                string WLtableName = tableType == 1 ? "pWSCloudWhitelist": "pCloudWhitelist";
                // Create is called even when both groups were skipped, in which case it receives
                // an empty array.
                _mWhitelist.Create(updateWhitelistDatas.ToArray(), WLtableName);
                // Arrange runs only after the rows have been written by Create.
                new EventGroupAPI(projidbw, nodeidbw, tableType == 1).Arrange();
            }

            if (sKey == "all" || sKey == "connection")
            {
                List<SystemData> systemDatas = new List<SystemData>();

                // Only 0 selects the WA key list; every other tbtype, not just 1, uses the WISE
                // list.
                if (tableType == 0) // it is WA
                {
                    systemDatas = convertWAFormToSystemData(projidbw, nodeidbw);
                }
                else
                {
                    systemDatas = convertWISEFormToSystemData(projidbw, nodeidbw);
                }

                updateSystemData(systemDatas);
            }
        }

        /// <summary>
        /// Returns without writing when the list is null or empty; otherwise it sends all rows in
        /// one MSystem.Update call with null as the second argument.
        /// </summary>
        private void updateSystemData(List<SystemData> systemDatas)
        {
            if (systemDatas == null) return;
            if (systemDatas.Count() == 0) return;

            WaCloudWhitelist.Model.MSystem mSystem = new WaCloudWhitelist.Model.MSystem();
            mSystem.Update(systemDatas.ToArray(), null);
        }

        private List<SystemData> convertWAFormToSystemData(int projIdbw, int projNodeIdbw)
        {
            return convertFormToSystemData(projIdbw, projNodeIdbw, true);
        }

        private List<SystemData> convertWISEFormToSystemData(int projIdbw, int projNodeIdbw)
        {
            return convertFormToSystemData(projIdbw, projNodeIdbw, false);
        }

        /// <summary>
        /// Makes one NODE_INFO row per key, in key-list order, reading each value from the form
        /// field of the same name. A missing or empty field is stored as a single space, so a
        /// missing CLOUD_TCP yields Value " ".
        /// </summary>
        private List<SystemData> convertFormToSystemData(int projIdbw, int projNodeIdbw, bool isWA)
        {
            List<SystemData> result = new List<SystemData>();
            string section = "NODE_INFO";
            string[] allKeys = getKeyByMQTTType(isWA);

            CWebdobj webDObj = new CWebdobj();

            foreach (string key in allKeys)
            {
                string value = string.IsNullOrEmpty(Request.Form[key]) ? " " : Request.Form[key];

                if (key == "CLOUD_PASSWORD_ENCRYPT")
                {
                    // Element 1 of the Array returned by BlowfishEncrypt replaces the plain value.
                    // When the field is empty, the single space is what gets encrypted.
                    value = webDObj.BlowfishEncrypt(value).GetValue(1).ToString();
                }

                SystemData row = new SystemData()
                {
                    ProjIdbw = projIdbw,
                    ProjNodeIdbw = projNodeIdbw,
                    Section = section,
                    Key = key,
                    Value = value
                };

                result.Add(row);
            }

            return result;
        }

        /// <summary>
        /// Returns 16 CLOUD_ keys for WA and 8 WPCLOUD_ keys otherwise. Each key is used verbatim
        /// as the form field name and as the stored key, so they must match the form exactly,
        /// spelling included.
        /// </summary>
        private string[] getKeyByMQTTType(bool isWA)
        {
            if (isWA)
            {
                return new string[]
                {
                    "CLOUD_ENABLE",
                    "CLOUD_PROJECT_NAME", "CLOUD_SCADA_NAME",
                    "CLOUD_PRIMARY_DEVICE_ID", "CLOUD_BACKUP_DEVICE_ID",
                    "CLOUD_BROKER_IP", "CLOUD_BROKER_PORT", "CLOUD_TCP", "CLOUD_SSL_TLS",
                    "CLOUD_USER_NAME",
                    "CLOUD_PASSWORD", "CLOUD_PASSWORD_ENCRYPT",
                    "CLOUD_KEEP_ALIVE", "CLOUD_DATA_PUBLISH_INTERVAL",
                    "CLOUD_DATA_CHNAGE_ENABLE", "CLOUD_DATAON_ENABLE"
                };
            }

            return new string[]
            {
                "WPCLOUD_ENABLE",  "WPCLOUD_PRIMARY_SCADA_ID", "WPCLOUD_BACKUP_SCADA_ID", "WPCLOUD_KEEP_ALIVE",
                "WPCLOUD_DATA_PUBLISH_INTERVAL", "WPCLOUD_DATA_CHNAGE_ENABLE",
                "WPCLOUD_CREDENTIAL_KEY", "WPCLOUD_DCCS_API_URL"
            };
        }

        /// <summary>
        /// Decoding happens before splitting, so encoded commas also act as separators; the glue is
        /// a single comma.
        /// </summary>
        private string[] decodeAndSplitFormData(String key, char[] glue)
        {
            return Uri.UnescapeDataString(Convert.ToString(Request.Form[key])).Split(glue, StringSplitOptions.RemoveEmptyEntries);
        }
    }

}
