/*
 * Builds the data for a tag list page of a cloud whitelist editor. Page_Load checks the session
 * user and password, wraps the session's cached tag dictionary in an MTag, and then picks a loader
 * from the posted tagType. The loader is one of these: a device list for "Device_" types, a tag
 * list for a fixed category, a name search, or the already set tags. The tag loaders fill TagData
 * with one page of tags and overlay whitelist settings from the table named by TBName by matching
 * tag names. They also compute the paging fields that the markup reads along with the other public
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using WaCloudWhitelist.Model;
using static WaCloudWhitelist.Model.Enumeration;

namespace WaCloudWhitelist
{
    public partial class TagInfo : System.Web.UI.Page
    {
        public ProjScadaInfo ProjInfo;
        public WaMessage msgOBj;
        public string TagType;
        /// <summary>
        /// Names of the ScanType enum members in declaration order, rebuilt as a new array on each
        /// read.
        /// </summary>
        public string[] ScanTypes
        {
            get
            {
                List<string> type = new List<string>();
                foreach (string scan in Enum.GetNames(typeof(ScanType))) type.Add(scan);
                return type.ToArray();
            }
        }

        /// <summary>
        /// _mTag stays null until Page_Load wraps the session cache, so the tag loaders can only
        /// run after that step.
        /// </summary>
        IOperation<DeviceData> _mDevice;
        IOperation<TagData> _mTag;
        IOperation<WhitelistData> _mWhitelist;

        public List<DeviceData> DevData;
        public List<TagData> TagData;
        /// <summary>
        /// Total matching records, used for the page count; the search and set-tag loaders fill it
        /// through an out argument.
        /// </summary>
        public int CountResult;
        /// <summary>
        /// Query string value tbtype. A value of 1 selects the WS cloud table and the "Log" label
        /// style; any other value, including a missing one read as 0, selects the cloud table and
        /// "RTDB".
        /// </summary>
        public int tbtype;

        public int CurPage;
        public int PageSize;
        public int TotalPages;
        public int DispStart;
        public int DispEnd;
        public int DispSize;

        public int ComportID;
        public int DeviceID;
        public string DeviceName;
        public int ComportNbr;
        public string DeviceUID;

        /// <summary>
        /// Static, so a change here would apply to every request of this page in the process, not
        /// to one request.
        /// </summary>
        public static double DefaultDeadband = 0D;
        public string SearchTagName;


        public string TBName;    // for cloudCfg or WScloudCfg
        public string RTDBCss;   // Control Label Style

        public TagInfo()
        {
            CurPage = 1;
            // With 500 rows per page, 1201 results give 3 pages in the page count.
            PageSize = 500;
            CountResult = 0;
            DispStart = 0;
            DispEnd = 0;
            // Number of page links shown; passed to WaTool.CalPages with the current and total
            // page to get DispStart and DispEnd.
            DispSize = 10;
            TagType = "";
            ComportID = 0;
            DeviceID = 0;
            ComportNbr = 0;
            DeviceUID = "";
            SearchTagName = "";
            msgOBj = new WaMessage();

            _mDevice = new MDevice();
            _mWhitelist = new MWhitelist();
            _mTag = null;

            DevData = new List<DeviceData>();
            TagData = new List<TagData>();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.ContentType = "text/html";
            Response.ContentEncoding = System.Text.Encoding.UTF8;

            // Convert.ToInt32 gives 0 for a missing query value, so an absent pid, nid or tbtype
            // reads as 0 rather than throwing.
            int projID = Convert.ToInt32(Request.QueryString["pid"]); // Project ID
            int nodeID = Convert.ToInt32(Request.QueryString["nid"]); // Node ID
            tbtype = Convert.ToInt32(Request.QueryString["tbtype"]);
            TBName = tbtype == 1 ? "pWSCloudWhitelist" : "pCloudWhitelist";
            RTDBCss = tbtype == 1 ? "Log" : "RTDB";
            string cacheTagNamesKey = ServerConfig.GetTagNamesDeviceKey(projID, nodeID);


            #region Check Session
            // A missing or empty user id, or a wrong password, ends the request without writing
            // anything.
            if (Session[ServerConfig.UsrIdKey] == null)
            {
                return; // Do nothing
            }

            string userID = Convert.ToString(Session[ServerConfig.UsrIdKey]);
            string password = Convert.ToString(Session[ServerConfig.PwKey]);
            if (string.IsNullOrEmpty(userID))
            {
                return; // Do nothing
            }

            string[] validPara = WaTool.getValidPara(userID);
            var mainSystem = new WEBDOBJLib.webdraw();
            dynamic userInfo = mainSystem.ChkUserInfo(userID, validPara[1], validPara[2], validPara[3], int.Parse(validPara[4]));
            // The check fails only when the session holds a non-empty password that differs from
            // the first element of the user info; an empty session password passes.
            if (userInfo[0] != password && !string.IsNullOrEmpty(password))
            {
                return; // Do nothing
            }

            // Without the cached tag dictionary for this project and node, the page answers with
            // the text "Session Timeout".
            if (Session[cacheTagNamesKey] == null)
            {
                Singleton<WaLogger>.Instance.Error("[TagInfo] Cannot Get Project Info.");
                Response.Write("Session Timeout");
                return;
            }
            #endregion

            #region Cache to Session
            Dictionary<long, List<TagData>> cacheTagNames = null;
            if (Session[cacheTagNamesKey] == null)
            {
                Singleton<WaLogger>.Instance.Error("<TagInfo.aspx>Cannot find global variable 'cacheTagNames'. Session timeout?");
            }
            
            else
            {
                // The type of session object should be Dictionary<long, List<TagData>> type.
                // Only when other page was activated.
                // (> 1 use case, Ex:搜尋紀錄、依端口與設備列出、一般列表)
                cacheTagNames = Session[cacheTagNamesKey] as Dictionary<long, List<TagData>>;
            }

            // The dictionary is passed by reference, so MTag works on the same object held in the
            // session.
            _mTag = new MTag(ref cacheTagNames);
            #endregion

            NameValueCollection nvc = Request.Form;
            var allKeys = Request.Form.AllKeys;

            // The posted form must carry tagType; without it the user is sent to the sign-in page.
            int tagIndex = Array.IndexOf(allKeys, "tagType");
            // A missing page value gives CurPage 0, which replaces the constructor's default of 1.
            CurPage = Convert.ToInt32(Request.QueryString["page"]);

            if (tagIndex < 0)
            {
                Singleton<WaLogger>.Instance.Error("[TagInfo] Cannot Get Tag Type.");
                Response.Redirect(Singleton<ServerConfig>.Instance.SigninPage);
                return;
            }

            // Update global project info
            Singleton<ServerConfig>.Instance.TryGetProjScadaInfo(projID, nodeID, out this.ProjInfo);

            ComportID = Convert.ToInt32(Request.QueryString["comportid"]);
            DeviceID = Convert.ToInt32(Request.QueryString["deviceid"]);
            DeviceName = Uri.UnescapeDataString(Convert.ToString(Request.QueryString["devicename"]));
            ComportNbr = Convert.ToInt32(Request.QueryString["comportNbr"]);
            TagType = nvc["tagType"];
            int searchNameIdx = Array.IndexOf(allKeys, "searchName");
            if (searchNameIdx >= 0)
            {
                SearchTagName = Uri.UnescapeDataString(Convert.ToString(nvc[allKeys[searchNameIdx]]));
                // Bracket sequences are removed first and underscores are wrapped afterwards, so
                // the brackets added around each underscore survive; "my_tag[1]" becomes
                // "my[_]tag1".
                SearchTagName = SearchTagName.Replace("[^", "");
                SearchTagName = SearchTagName.Replace("[", "");
                SearchTagName = SearchTagName.Replace("]", "");
                SearchTagName = SearchTagName.Replace("_", "[_]");
            }
            DeviceUID = Convert.ToString(Request.QueryString["deviceUID"]);

            // This is a Contains test, not a prefix test, so any tag type holding "Device_" goes
            // to the device list and skips the switch.
            if (TagType.Contains("Device_"))
            {
                _LoadDeviceData();
                return;
            }

            // Check Tag Type
            switch (TagType)
            {
                case "AccureType": // Accure Tag
                    // Each case passes its type codes as a quoted list, a label used as the device
                    // name, a number used as the comport number, and a uid; only a uid of -1 makes
                    // _LoadTagData look the uid up.
                    _LoadTagData("'0'", "AccPoint", 0, -2);
                    break;

                case "CalcType": // Calc Tag
                    _LoadTagData("'1','2'", "CalcPoint", 0, -3);
                    break;

                case "ConType": // Const Tag
                    _LoadTagData("'3','4','5'", "ConstPoint", -4, -1);
                    break;

                case "SysType": // System Tag
                    _LoadTagData("'9','10','11','12'", "SysPoint", 0, -5);
                    break;

                case "DeviceType": // From Device (Child Page - Device tag list, Not Whitelist tags)
                    // Device tags use the device name, comport number and ids from the query
                    // string, with uid -1 so the uid comes from MTag.GetUid.
                    _LoadTagData("'6','7','8','b'", DeviceName, ComportNbr, -1, ComportID, DeviceID);
                    break;

                case "SearchType": // Search Tag
                    _SearchTagData(SearchTagName);
                    break;

                case "SettedType": // Setted Tag
                    _LoadSettedTagData();
                    break;

                default: break;
            }


        }
        
        /// <summary>
        /// Builds the argument dictionary that the data layer's Get and GetCount receive. Project
        /// and SCADA ids come from ProjInfo, paging comes from CurPage and PageSize, and tags is
        /// either a comma-separated name list or empty.
        /// </summary>
        private Dictionary<string, object> CreateArgs(long uid, int comportID = 0, int deviceID = 0, string tagType = "", string tags = "")
        {
            var args = new Dictionary<string, object>();
            args.Add("uid", uid);
            args.Add("projID", ProjInfo.ProjID);
            args.Add("scadaID", ProjInfo.ScadaID);
            args.Add("comportID", comportID);
            args.Add("deviceID", deviceID);
            args.Add("tagType", tagType);
            args.Add("curPage", CurPage);
            args.Add("pageSize", PageSize);
            args.Add("defaultDeadband", DefaultDeadband);
            args.Add("tags", tags);
            return args;
        }

        private void _LoadDeviceData()
        {
            // Remove 'Device_' string in TagType.
            int comportID = Convert.ToInt32(TagType.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[1]);

            // Get record from Database
            var args = CreateArgs(-1, comportID);
            DevData.Clear();
            foreach (var d in _mDevice.Get(args, string.Empty, string.Empty))
            {
                DevData.Add(d);
            }
            // The count is queried separately from the rows, using the same arguments.
            CountResult = _mDevice.GetCount(args, string.Empty);
        }

        private void _LoadTagData(string tagType, string deviceName, int comportNbr, long uid = -1, int comportID = 0, int deviceID = 0)
        {
            this.TagData.Clear();

            if (uid == -1)
            {
                // The cast to MTag holds because Page_Load assigns an MTag before any loader runs.
                uid = (_mTag as MTag).GetUid(comportID, deviceID);
            }

            #region Logic Query
            var args = CreateArgs(uid, comportID, deviceID, tagType, "");

            string tags = "";
            string sep = "";
            // The query takes the page's DeviceName field, while the deviceName parameter only
            // labels rows whose type code is in the list below.
            foreach (TagData row in _mTag.Get(args, TBName, DeviceName))
            {
                // For device tag types, show devname and comport nbr.
                string[] types = { "b", "12", "6", "7", "8" };
                if (Array.IndexOf(types, row.TypeWA) > -1)
                {
                    row.DeviceName = deviceName;
                    row.ComportNbr = comportNbr;
                }

                TagData.Add(row);
                // Names are joined in the same order the rows are added, so a name's position in
                // tagArr is its index in TagData. This holds only while no name is empty or
                // contains a comma, since Split would drop or break such a name; a duplicated name
                // maps to its first row.
                tags = tags + sep + row.Name;
                sep = ",";
            }
            // The whitelist query receives this list so it can be narrowed to the tags on this
            // page.
            args["tags"] = tags;

            // Fine tune the query result by tags
            string[] tagArr = tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var row in _mWhitelist.Get(args, TBName, string.Empty))
            {
                int idx = Array.IndexOf(tagArr, row.TagName);
                if (idx >= 0)
                {
                    this.TagData[idx].BeUploadCloud = row.BeUploadCloud;
                    this.TagData[idx].Deadband = row.Deadband;
                    this.TagData[idx].CloudDataLog = row.CloudDataLog;
                    this.TagData[idx].ArraySize = row.ArraySize;
                    this.TagData[idx].ScanType = row.ScanType;

                    // For tbtype 1, a tag with a nonzero DeviceIdbw gets its comport number and
                    // device name from the whitelist device name via ConvertToWA. Other tags take
                    // the whitelist device name, or, when that is empty, the name getDBTypeName
                    // maps from the tag's TypeWA, with comport number 0.
                    if (tbtype==1 && this.TagData[idx].DeviceIdbw != 0)
                    {
                        string[] Wa = ConvertToWA(row.DeviceName);
                        this.TagData[idx].DeviceName = Wa[1];
                        this.TagData[idx].ComportNbr = int.Parse(Wa[0]);
                    }
                    else
                    {
                        ActionWhitelist action = new ActionWhitelist();
                        Dictionary<int, string> types = action.getDBTypeName();
                        this.TagData[idx].DeviceName = string.IsNullOrEmpty(row.DeviceName) ? types[int.Parse(this.TagData[idx].TypeWA)] : row.DeviceName;
                        this.TagData[idx].ComportNbr = 0;
                        
                    }
                }
            }
            // The count runs with args that now carry the page's tag list.
            CountResult = _mTag.GetCount(args, string.Empty);
            #endregion

            #region Calc Page
            // Decimal division keeps the fraction, so Ceiling rounds a partial page up; zero
            // results give zero pages.
            TotalPages = Convert.ToInt32(Math.Ceiling((decimal)CountResult / PageSize));
            WaTool.CalPages(DispSize, CurPage, TotalPages, out DispStart, out DispEnd);
            #endregion
        }


        private void _SearchTagData(string searchTag)
        {
            // Get record from database
            var tagResult = WaTool.SearchTag(searchTag, ProjInfo.ProjID, ProjInfo.ScadaID, CurPage, PageSize, DefaultDeadband, string.Empty, out CountResult);

            this.TagData.Clear();
            if (CountResult > 0)
            {
                string tags = "";
                string sep = "";
                foreach (TagData row in tagResult)
                {                 
                    this.TagData.Add(row);
                    tags = tags + sep + row.Name;
                    sep = ",";
                }

                #region Fine tune the query result by tags
                // Here the uid is -1 and the comport and device ids are 0; the tags list is what
                // ties the whitelist query to the found tags.
                var args = CreateArgs(-1, 0, 0, "", tags);
                string[] tagArr = tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var row in _mWhitelist.Get(args, TBName, string.Empty))
                {
                    int idx = Array.IndexOf(tagArr, row.TagName);
                    if (idx >= 0)
                    {
                        this.TagData[idx].BeUploadCloud = row.BeUploadCloud;
                        this.TagData[idx].Deadband = row.Deadband;
                        this.TagData[idx].CloudDataLog = row.CloudDataLog;
                        this.TagData[idx].ArraySize = row.ArraySize;
                        this.TagData[idx].ScanType = row.ScanType;

                        if (tbtype == 1 && this.TagData[idx].DeviceIdbw != 0)
                        {
                            string[] Wa = ConvertToWA(row.DeviceName);
                            this.TagData[idx].DeviceName = Wa[1];
                            this.TagData[idx].ComportNbr = int.Parse(Wa[0]);                                

                        }
                        else
                        {
                            // Unlike _LoadTagData, an empty whitelist device name is copied as is,
                            // with no lookup by type.
                            this.TagData[idx].DeviceName = row.DeviceName;
                            this.TagData[idx].ComportNbr = 0;
                            
                        }
 
                    }
                }
                #endregion
            }

            #region Calc Page
            TotalPages = Convert.ToInt32(Math.Ceiling((decimal)CountResult / PageSize));
            WaTool.CalPages(DispSize, CurPage, TotalPages, out DispStart, out DispEnd);
            #endregion
        }

        private void _LoadSettedTagData()
        {
            // Get records
            var settingTagResult = WaTool.GetSettedTag(ProjInfo.ProjID, ProjInfo.ScadaID, CurPage, PageSize, out CountResult,TBName);

            this.TagData.Clear();
            if (CountResult > 0)
            {
                foreach (TagData row in settingTagResult)
                {
                    // Rows with an empty device name are added unchanged and keep the comport
                    // number they came with.
                    if (!string.IsNullOrEmpty(row.DeviceName))
                    {
                        if (tbtype==1 && row.DeviceIdbw != 0)
                        {
                            
                            string[] Wa = ConvertToWA(row.DeviceName);
                            row.DeviceName = Wa[1];
                            row.ComportNbr = int.Parse(Wa[0]);
                        }
                        else
                        {
                            ActionWhitelist action = new ActionWhitelist();
                            Dictionary<int, string> types = action.getDBTypeName();
                            row.DeviceName = string.IsNullOrEmpty(row.DeviceName) ? types[int.Parse(row.TypeWA)] : row.DeviceName;
                            row.ComportNbr = 0;
                            
                        }
                    }
                    this.TagData.Add(row);
                }
            }

            #region Calc Page
            TotalPages = Convert.ToInt32(Math.Ceiling((decimal)CountResult / PageSize));
            WaTool.CalPages(DispSize, CurPage, TotalPages, out DispStart, out DispEnd);
            #endregion
        }
        private string[] ConvertToWA(string DeviceName)
        {
            // Default result: comport "0" and the name unchanged, used when the name is empty or
            // has no underscore after its first character.
            string[] Wa = new string[] { "0", DeviceName };
            if (!string.IsNullOrEmpty(DeviceName) && DeviceName.IndexOf("_") > 0)
            {
                // Example: "A12_Pump_B" splits into "A12", "Pump" and "B". Dropping the first
                // character gives "12", and the name is taken from the original after "A12_" so
                // later underscores stay, giving "Pump_B". Callers parse the first element with
                // int.Parse, so a non-numeric remainder throws FormatException.
                Wa = DeviceName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                Wa[0] = Wa[0].Remove(0, 1);
                Wa[1] = DeviceName.Remove(0, Wa[0].Length + 2);                
            }
            return Wa;
        }
    }
}
