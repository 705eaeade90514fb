/*
 * Loads one report configuration for editing and writes the edited values back. Page_Load
 * authenticates the caller, either through session values when the query has uti=1 or through
 * cookies. It then reads the record chosen by idbw and rptid and fills public js* strings, list
 * boxes and fields that the page markup renders for its script. On postback, cfgUpdate_Click reads
 * the form and builds one start/end time pair from the chosen time format. It folds the data
 * source type into the stored time-format index, saves the record, replaces the tag and time-set
 * rows, moves files made under the previous report name aside, and redirects. The click handler
 * relies on the fields Page_Load sets in the same request, and a false isAuth stops both handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;
using System.Resources;

namespace ExlViewer
{
    /// <summary>
    /// Page state lives in fields. Page_Load fills them before any click handler runs, and the
    /// public ones are read by the page markup.
    /// </summary>
    public class updateCfg : System.Web.UI.Page
    {
        /// <summary>
        /// Full path of the configuration database, built from szWaPath and passed to every DAO
        /// created here.
        /// </summary>
        private string  szMdbPath;
        private string  szLogPath;
        /// <summary>
        /// Project and node names. Besides the DAO calls, they also form the
        /// ~/report/{project}_{node}/ folder used when old report files are moved.
        /// </summary>
        private string  szProjName;
        private string  szNodeName;
        private string  szWaPath;
        /// <summary>
        /// Record loaded in Page_Load. Its fields seed the public values below, and its report name
        /// is kept in rptNameBeforeUpdate.
        /// </summary>
        public DAO.RptCfg rptCfgObj;
        public int nValType;
        public int nTimeFmt;
        public int nLastValue;
        private DAO     dao;
        public int      pubicIdbw;
        public int      g_nRptID;
        public bool     isFromUti = false;
        List<string> starttimeList;
        List<string> endtimeList;
        public string jsStarttime;
        public string jsEndtime;
        public string jsStartWeekDay;
        public string jsEndWeekDay;
        public string jsAllTemplates;
        public string jsAllOdbcDataSource;
        /// <summary>
        /// Count of stored time sets, set from the length of the start-time list in getTimeSet.
        /// </summary>
        public int pbTimesetNum = 1;
        public int pbPositionOffset = 1;
        /// <summary>
        /// Copy of rptCfgObj.fileType, which for alarm reports holds the alarm order posted as
        /// alarmOrder in cfgUpdate_Click.
        /// </summary>
        public int alarmOrderBy = 1;
        public string eventName = "";
        public bool isAuth = true;
        public string redirectUrl = RptConstant.signinPage;
        /// <summary>
        /// Flags taken from the query on the first request and carried across postbacks in
        /// buttonParameter, not in these fields.
        /// </summary>
        public string newRpt = "false";
        public string updateRpt = "false";
        public string deleteRpt = "false";
        /// <summary>
        /// Report name read before saving. After a successful update, deleteOldRpt uses it to find
        /// the files generated under that name.
        /// </summary>
        private string rptNameBeforeUpdate;
        public MuiMsg msgOBj;
        public int isFullSupport;
        public string jsDatalogTagList;
        public string jsOdbcTagList;
        public string jsAnaChgLogTagList;
        public string jsAlarmTagList;
        public string jsFilterList;
        public string DecimalPlaceStr = "";
        /// <summary>
        /// Holds "dataSrc/dataSrcId". cfgUpdate_Click splits the posted selectDataSrc value back
        /// apart at the slash.
        /// </summary>
        public string selectDataSourceValue = "";

        /// <summary>
        /// English defaults, replaced in every authenticated Page_Load by the resource strings.
        /// </summary>
        public string SendMailSettingStr = "Send email when manually generating report";
        public string CrossDayReportStr = "Cross-day report";

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected ListBox tagsLeftList;
        protected ListBox tagsRightList;
        protected Button cfgSubmit;
        protected HiddenField buttonParameter;
        
        /// <summary>
        /// Runs on every request, including the postback that triggers cfgUpdate_Click, so all
        /// lookups here are repeated before each save.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Utility objUti = new Utility();
            Authority auth = new Authority();

            // Convert.ToInt32 turns a missing uti parameter into 0, which selects the cookie path.
            // A non-numeric value throws.
            isFromUti = Convert.ToInt32(Request.QueryString["uti"]) == 1 ? true : false;

            if (isFromUti)
            {
                // All three session values are required. If any one is missing, the request is
                // treated as unauthenticated.
                if(Request != null && 
                    (Session["ssProjName"] != null) && 
                    (Session["ssNodeName"] != null) &&
                    (Session["ssWaPath"] != null))
                {
                    szProjName = Server.UrlDecode(Convert.ToString(Session["ssProjName"]));
                    szNodeName = Server.UrlDecode(Convert.ToString(Session["ssNodeName"]));
                    szWaPath = Server.UrlDecode(Convert.ToString(Session["ssWaPath"]));
                }
                else
                {
                    isAuth = false;
                    return;
                }
            }
            else
            {
                // Fills the project name, node name and working-area path from the cookies. It
                // returns false when no valid session is found.
                if (!auth.isSessionExistAndGetInfo(Request.Cookies, out szProjName, out szNodeName, out szWaPath))
                {
                    isAuth = false;
                    return;
                }
            }

            isFullSupport = objUti.isFullSupportByCheckOsVersion();

            msgOBj = new MuiMsg();

            // The database file sits directly inside the working-area folder taken from the
            // session or cookie.
            szMdbPath = Path.Combine(szWaPath, RptConstant.configBwCfgMdb);
            szLogPath = Server.MapPath(RptConstant.webCfgLog);

            //get query string
            pubicIdbw = Convert.ToInt32(Request.QueryString["idbw"]);
            // A missing idbw or rptid becomes 0 through Convert.ToInt32(null) and is passed to the
            // DAO as is.
            g_nRptID = Convert.ToInt32(Request.QueryString["rptid"]);

            dao = new DAO(szMdbPath, szLogPath);
           
            rptCfgObj = dao.getSingleCfgRec(pubicIdbw, g_nRptID);
            // Any stored file type outside 0 through 4 is treated as 1 for this page.
            if (rptCfgObj.fileType != 0 && rptCfgObj.fileType != 1 && rptCfgObj.fileType != 2 && rptCfgObj.fileType != 3 && rptCfgObj.fileType != 4)
            {
                rptCfgObj.fileType = 1;
            }

            this.alarmOrderBy = rptCfgObj.fileType;


            // Must run before the time sets and before the form is rendered. It fills both tag
            // list boxes and sets nValType.
            getAllTagsAndHandleTagListBox(dao, pubicIdbw, g_nRptID,rptCfgObj);        

            getTimeSet(dao, pubicIdbw, g_nRptID);

            nTimeFmt = rptCfgObj.nSpeTimeFmt;

            //get last valid value or today's value
            nLastValue = rptCfgObj.nLastValue;

            //position offset
            pbPositionOffset = rptCfgObj.multiTimeOffset;

            //string for oldrptname
            rptNameBeforeUpdate = rptCfgObj.szRptName;

            // The stored time-format index includes the threshold that cfgUpdate_Click adds per
            // data source, so this range picks out event reports.
            if(nTimeFmt >= RptConstant.ODBC_EventThreshold && nTimeFmt < RptConstant.ODBC_ActionThreshold){
                //type is event
                eventName = dao.getReportEventName(pubicIdbw, g_nRptID);
            }

            DecimalPlaceStr = rptCfgObj.DecimalPlace;
            // Joins source and id with a slash so the page can preselect the matching entry of
            // jsAllOdbcDataSource.
            selectDataSourceValue = rptCfgObj.dataSrc + "/" + rptCfgObj.dataSrcId;

            List<DAO.RptOdbcDataSource> allDataSources = dao.getAllOdbcDataSource();
            List<DAO.RptTemplate> allTemplatesInfor = dao.getAllTemplatesDetail();
            jsAllTemplates = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(allTemplatesInfor);
            jsAllOdbcDataSource = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(allDataSources);

            // Splits the stored filter string into positional entries for the script.
            List<string> filterList = getFilterList(rptCfgObj.filterString);
            jsFilterList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(filterList);
            SendMailSettingStr = objUti.GetStringFromResource(msgOBj, "SendMailSetting");
            CrossDayReportStr = objUti.GetStringFromResource(msgOBj, "CrossDayReport");
            // Only the first GET reads the flags. The hidden field keeps them through postbacks,
            // and cfgUpdate_Click appends them to the redirect.
            if (!IsPostBack)
            {
                newRpt = Request.QueryString["newreport"];
                updateRpt = Request.QueryString["update"];
                deleteRpt = Request.QueryString["delete"];
                buttonParameter.Value = "&newreport=" + newRpt + "&update=" + updateRpt + "&delete=" + deleteRpt;
            }
        }
        /// <summary>
        /// Splits on ';' and keeps empty segments as empty strings, so each filter keeps its
        /// position. For example, "a;;b;" gives ["a", "", "b", ""]; null or empty input gives an
        /// empty list.
        /// </summary>
        private List<string> getFilterList(string filterString)
        {
            List<string> filterList = new List<string>();
            if (!String.IsNullOrEmpty(filterString))
            {
                string[] splitFilterString = filterString.Split(';');
                for (int index = 0; index < splitFilterString.Length; index++)
                {
                    string filterText = String.Empty;
                    if (!String.IsNullOrEmpty(splitFilterString[index]))
                    {
                        filterText = splitFilterString[index];
                    }
                    filterList.Add(filterText);
                }
            }
            return filterList;
        }
        /// <summary>
        /// Loads the stored time sets as formatted strings and derives the weekday of each start
        /// and end. All four lists are serialized for the page script.
        /// </summary>
        private void getTimeSet(DAO dao, int  idbw, int rptid)
        {
            //the time format is yyyy-MM-dd HH:mm:ss
            string tfmt = "yyyy-MM-dd HH:mm:ss";
            // The DAO formats each stored time with tfmt. The date parsing below depends on that
            // "yyyy-MM-dd" prefix.
            dao.getTimesetStringById(idbw, rptid, tfmt, out this.starttimeList, out this.endtimeList);

            string[] startTimes = this.starttimeList.ToArray();
            string[] endTimes = this.endtimeList.ToArray();

            List<int> startWeekDayList = new List<int>();
            List<int> endWeekDayList = new List<int>();
            for (int i = 0; i < starttimeList.Count; i++)
            {
                // Takes the text before the first space and splits it on '-' into year, month and
                // day. The time of day is ignored when computing the weekday.
                string[] stSplit = starttimeList[i].Split(' ')[0].Split('-');
                System.DateTime st = new DateTime(Convert.ToInt32(stSplit[0]), Convert.ToInt32(stSplit[1]), Convert.ToInt32(stSplit[2]));
                // DayOfWeek converts to 0 for Sunday through 6 for Saturday, matching the numbers
                // the weekly cases of cfgUpdate_Click read from the form.
                startWeekDayList.Add(Convert.ToInt32(st.DayOfWeek));

                // Reads endtimeList with the same index, so the end list must have at least as
                // many entries as the start list.
                string[] etSplit = endtimeList[i].Split(' ')[0].Split('-');
                System.DateTime et = new DateTime(Convert.ToInt32(etSplit[0]), Convert.ToInt32(etSplit[1]), Convert.ToInt32(etSplit[2]));          
                endWeekDayList.Add(Convert.ToInt32(et.DayOfWeek));
            }
            pbTimesetNum = startTimes.Length;
            jsStarttime = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(startTimes);
            jsEndtime = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(endTimes);
            jsStartWeekDay = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(startWeekDayList);
            jsEndWeekDay = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(endWeekDayList);
        }

        // Only right list items (selected) control which tags are in the report.
        // Left list items come from the ODBC or data logger tags of the project.
        private void getAllTagsAndHandleTagListBox(DAO dao, int idbw, int rptid, DAO.RptCfg config)
        {
            // Filled by the DAO through out parameters. The analogue-change and alarm lists reach
            // only the script, not the list boxes.
            List<string> lstDataloggerDefnNodeTag;
            List<string> lstOdbcDefnNodeTag;
            List<string> lstAnaChgLogDefnNodeTag;
            dao.getProjectAllTags(idbw, szProjName, szNodeName, out lstDataloggerDefnNodeTag, out lstOdbcDefnNodeTag, out lstAnaChgLogDefnNodeTag);
            List<string> lstAlarmNoticeTag = dao.getAlarmAllTags(idbw);

            jsDatalogTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstDataloggerDefnNodeTag);
            jsOdbcTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstOdbcDefnNodeTag);
            jsAnaChgLogTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstAnaChgLogDefnNodeTag);
            jsAlarmTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstAlarmNoticeTag);

            List <DAO.ReqTagsAndType> reqTagList = new List<DAO.ReqTagsAndType>();
            // The stored tags of this report, in the order the DAO returns them, become the right
            // list.
            reqTagList = dao.getReqTagsAndTypeById(idbw, rptid);
            foreach (DAO.ReqTagsAndType newTag in reqTagList)
            {
                tagsRightList.Items.Add(new ListItem(newTag.szTagName, newTag.szTagName));
                // After the loop, nValType holds the type of the last stored tag. With no tags it
                // keeps its default of 0.
                nValType = newTag.nType;
            }            

            // The left list offers ODBC tags for ODBC reports and data-logger tags otherwise.
            if (config.isODBC)
            {
                foreach (string odbcTagInProject in lstOdbcDefnNodeTag)
                {
                    tagsLeftList.Items.Add(new ListItem(odbcTagInProject, odbcTagInProject));
                }
            }
            else
            {
                foreach (string dataLogTagInProject in lstDataloggerDefnNodeTag)
                {
                    tagsLeftList.Items.Add(new ListItem(dataLogTagInProject, dataLogTagInProject));
                }
            }
        }

        /// <summary>
        /// Moves, not deletes, the files of a report. Each file matching "{name}_*" directly in
        /// ~/report/{project}_{node}/{name}/ goes to _AbandonedRpts/{name}/ with "_update_" and a
        /// yyyyMMddHHmmss timestamp inserted before its extension.
        /// </summary>
        private void deleteOldRpt(string oldRptName)
        {
            string path = "~/report/" + szProjName + "_" + szNodeName + "/" + oldRptName + "/";
            string pathFinal = HttpContext.Current.Server.MapPath(path);
            string searchPattern = oldRptName + "_*";
            // Returns without touching the disk when the resolved folder is not inside ~/report/.
            if (!Utility.isUnderFolder(pathFinal, HttpContext.Current.Server.MapPath("~/report/")))
            {
                return;
            }

            string[] filePaths = null;

            try
            {
                // Throws when the folder does not exist; the catch below logs that.
                filePaths = Directory.GetFiles(pathFinal, searchPattern, SearchOption.TopDirectoryOnly);
                if (filePaths != null && filePaths.Length > 0)
                {
                    path = "~/report/" + szProjName + "_" + szNodeName + "/_AbandonedRpts/" + oldRptName + "/";
                    string pathFinalAbandoned = HttpContext.Current.Server.MapPath(path);
                    if (!Directory.Exists(pathFinalAbandoned))
                    {
                        Directory.CreateDirectory(pathFinalAbandoned);
                    }

                    foreach (string filePath in filePaths)
                    {
                        // The folder path ends with a separator, so what remains is the bare file
                        // name. For example, "R_a.xlsx" becomes "R_a_update_yyyyMMddHHmmss.xlsx"
                        // after the insert.
                        string postFix = filePath.Substring(pathFinal.Length);
                        DateTime nowTime = DateTime.Now;
                        string addUpdate = "_update_" + nowTime.ToString("yyyyMMddHHmmss");
                        // A file name without a dot makes LastIndexOf return -1 and Insert throw.
                        // The catch then stops the loop with the remaining files left in place.
                        string finalPostFix = postFix.Insert(postFix.LastIndexOf("."), addUpdate);

                        File.Move(filePath, pathFinalAbandoned + finalPostFix);
                    }
                }
            }
            catch(Exception ex)
            {
                Utility util = new Utility();
                util.writeLog(ex.ToString());
            }            
        }
        /// <summary>
        /// Posted back by the page's submit button. It validates a few inputs, returns early with
        /// an alert for a bad decimal value, and otherwise saves and redirects only when the DAO
        /// reports success.
        /// </summary>
        protected void cfgUpdate_Click(object sender, EventArgs e)
        {          
            // isAuth was set by Page_Load in this same postback.
            if (!isAuth)
            {
                return;
            }
            string newRptName;

            newRptName = Request.Form["rptName"];

            string interval = Request.Form["interval"];
            // Caps the interval text at four characters. For example, "12345" becomes "9999".
            // Shorter text is converted to an int only in the DAO call.
            if (interval.Length > 4)
            {
                interval = "9999";
            }
            string valueType = Request.Form["valueType"];
            int fTypeId = Convert.ToInt32(Request.Form["fileType"]);
            string timeFormatIdx = Request.Form["speTimeFmt"];
            // Overridden to -1 below for every data source type except 0.
            int lastValueType = Convert.ToInt32(Request.Form["lastType"]);  //-1,0,1...

            string dataSrc = "";
            int dataSrcID = 0;

            // Expects "source/id". A value without a slash throws when index 1 is read, and a
            // non-numeric id throws in int.Parse.
            if(!String.IsNullOrEmpty(Request.Form["selectDataSrc"])){
                dataSrc = Request.Form["selectDataSrc"].Split('/')[0];
                dataSrcID = int.Parse(Request.Form["selectDataSrc"].Split('/')[1]);
            }
               

            // -1 is what gets saved when no decimal place is given, or when the data source type
            // is not 0 or 1.
            int valueDecimalPlace = -1;

            // An empty field keeps -1. A non-numeric value, or one outside 1 through 15, shows an
            // alert and returns before anything is saved. For example, "0" and "16" are rejected
            // and "15" is accepted.
            if (!String.IsNullOrEmpty(Request.Form["decimal"]))
            {
                if (!Int32.TryParse(Request.Form["decimal"], out valueDecimalPlace))
                {
                    string message = msgOBj.getMsg(6254); //You have entered invalid value. Please re-enter.
                    Type cstype = this.GetType();
                    ClientScriptManager cs = Page.ClientScript;
                    // The fixed key registers the alert only once per response.
                    if (!cs.IsStartupScriptRegistered(cstype, "PopupScript"))
                    {
                        String cstext = "alert('" + message + "');";
                        cs.RegisterStartupScript(cstype, "PopupScript", cstext, true);
                    }                    
                    return;
                }

                if(valueDecimalPlace <= 0 || valueDecimalPlace > 15){
                    string message = msgOBj.getMsg(6254); //You have entered invalid value. Please re-enter.
                    Type cstype = this.GetType();
                    ClientScriptManager cs = Page.ClientScript;
                    if (!cs.IsStartupScriptRegistered(cstype, "PopupScript"))
                    {
                        String cstext = "alert('" + message + "');";
                        cs.RegisterStartupScript(cstype, "PopupScript", cstext, true);
                    }                    
                    return;
                }
            }




            string dynTimeSetNum = Request.Form["dynTimeSetNum"]; //dynamic time set
            int attachFormat = Convert.ToInt32(Request.Form["attachFormat"]);
            string emailto = Request.Form["emailto"].Trim();
            string ccto = Request.Form["ccto"].Trim();
            int sendMail = Convert.ToInt32(Request.Form["sendmailsetting"]);

            if (!String.IsNullOrEmpty(dynTimeSetNum))
            { 
                Convert.ToInt32(dynTimeSetNum);
            }
            Utility objUti = new Utility();
            bool isThaiCalendar = objUti.isThaiCalendar();
            List<DateTime> envTimeSt = new List<DateTime>();
            List<DateTime> envTimeEnd = new List<DateTime>();
            string timeStFmt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string timeEndFmt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Each case builds timeStFmt and timeEndFmt as text, which is parsed further down. Any
            // index not listed keeps both at the current time.
            switch (Convert.ToInt32(timeFormatIdx))
            {
                // Custom range: the posted start and end text is used as entered.
                case RptConstant.specialTimeFormatDefault: //Customer Define.
                     timeStFmt = Request.Form["tStart"];
                     timeEndFmt = Request.Form["tEnd"];
                    break;
                // Today's date joined with the posted start and end times. On the Thai calendar,
                // the date comes from thaiToUs first.
                case RptConstant.specialTimeFormatDaily: //yesterday
                    if (isThaiCalendar)
                    {
                        System.DateTime thaiDt = objUti.thaiToUs(DateTime.Now);
                        timeStFmt = thaiDt.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                        timeEndFmt = thaiDt.ToString("yyyy-MM-dd") + " " + Request.Form["tEnd"];
                    }
                    else
                    {
                        timeStFmt = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                        timeEndFmt = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tEnd"];
                    }
                    break;
                // The month part is fixed at January of the current year, and tStart/tStartHr give
                // day and hour. For example, tStart "15" and tStartHr "08" give "<year>-01-15
                // 08:00:00"; the end uses ":59:59".
                case RptConstant.specialTimeFormatMonthly: //month
                    string monthStr = DateTime.Now.Year + "-01-";
                    string defaultTime = ":00:00";
                    timeStFmt = monthStr + Request.Form["tStart"] + " " + Request.Form["tStartHr"] + defaultTime;
                    timeEndFmt = monthStr + Request.Form["tEnd"] + " " + Request.Form["tEndHr"] + ":59:59";
                    break;
                // Starts at the first day of the previous month and walks forward to the first day
                // whose weekday number equals tStart. It then walks on to the weekday tEnd. If the
                // first is a Wednesday (3), tStart 1 reaches the Monday five days later, and tEnd
                // 5 reaches the Friday four days after that.
                case RptConstant.specialTimeFormatWeekly: //Last Month
                   {
                        DateTime timeNow = DateTime.Now.AddMonths(-1);
                        DateTime thisMonthTime = new System.DateTime(timeNow.Year, timeNow.Month,1);                       
                        int dayOfWeekStart = Convert.ToInt32(Request.Form["tStart"]);
                        int dayOfWeekEnd = Convert.ToInt32(Request.Form["tEnd"]);
                        string hourStart = Request.Form["tStartHr"];
                        string hourEnd = Request.Form["tEndHr"];
                        //calculate the first day of the week
                        while (Convert.ToInt32(thisMonthTime.DayOfWeek) != dayOfWeekStart)
                        {
                            thisMonthTime = thisMonthTime.AddDays(1);
                        }

                        timeStFmt = thisMonthTime.ToString("yyyy-MM-dd") + " " + hourStart + ":00:00";
                        if (isThaiCalendar)
                        {
                            // The Thai conversion is applied after the weekday search, so the
                            // search itself runs on the unconverted date.
                            DateTime thaiTime = objUti.thaiToUs(thisMonthTime);
                            timeStFmt = thaiTime.ToString("yyyy-MM-dd") + " " + hourStart + ":00:00";
                        }

                        //calculate the last day of the week
                        while (Convert.ToInt32(thisMonthTime.DayOfWeek) != dayOfWeekEnd)
                        {
                            thisMonthTime = thisMonthTime.AddDays(1);
                        }
                        timeEndFmt = thisMonthTime.ToString("yyyy-MM-dd") + " " + hourEnd + ":00:00";
                        if(isThaiCalendar){
                            DateTime thaiTime = objUti.thaiToUs(thisMonthTime);
                            timeEndFmt = thaiTime.ToString("yyyy-MM-dd") + " " + hourEnd + ":00:00";
                        }
                       
                    }
                    break;
                // tStart and tEnd are read as month numbers, and each time is midnight on the 1st
                // of that month. For example, 3 and 6 give the 1st of March and the 1st of June of
                // the current year. A value outside 1 through 12 throws in the DateTime
                // constructor.
                case RptConstant.specialTimeFormatYearly: //period of last year
                    {
                        int dayOfMonthStart = Convert.ToInt32(Request.Form["tStart"]);
                        int dayOfMonthEnd = Convert.ToInt32(Request.Form["tEnd"]);
                        DateTime lastPeriodTime;
                        DateTime lastPeriodTimeMe;
                        if (isThaiCalendar)
                        {

                            System.DateTime thaiDt = objUti.thaiToUs(DateTime.Now);
                            lastPeriodTime = new DateTime(thaiDt.Year, dayOfMonthStart, 1);
                            lastPeriodTimeMe = new DateTime(thaiDt.Year, dayOfMonthEnd, 1);
                        }
                        else
                        {
                            lastPeriodTime = new DateTime(DateTime.Now.Year, dayOfMonthStart, 1);
                            lastPeriodTimeMe = new DateTime(DateTime.Now.Year, dayOfMonthEnd, 1);
                        }

                        timeStFmt = lastPeriodTime.ToString("yyyy-MM-dd HH:mm:ss");
                        timeEndFmt = lastPeriodTimeMe.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    break;
                // Both times are built from tStart on today's date.
                case RptConstant.specialTimeFormatThisDay: //day
                    if (isThaiCalendar)
                    {
                        System.DateTime thaiDt = objUti.thaiToUs(DateTime.Now);
                        timeStFmt = thaiDt.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                        timeEndFmt = thaiDt.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                    }
                    else
                    {
                        timeStFmt = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                        timeEndFmt = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                    }
                    break;
                // Walks back from today, inclusive, to the most recent day whose weekday equals
                // tStart, then sets hour tStartHr. For example, on a Thursday (4), tStart 1 goes
                // back three days to Monday.
                case RptConstant.specialTimeFormatThisWeek: //last week
                    int dayOfWeek = Convert.ToInt32(Request.Form["tStart"]);
                    DateTime lastWeekTime = DateTime.Now;
                    if (isThaiCalendar)
                    {
                        lastWeekTime = objUti.thaiToUs(DateTime.Now);
                    }
                    string hourStr = Request.Form["tStartHr"];
                    while((int)lastWeekTime.DayOfWeek != dayOfWeek){
                        lastWeekTime = lastWeekTime.AddDays(-1);
                    }
                    DateTime specLastWeek = new DateTime(lastWeekTime.Year, lastWeekTime.Month, lastWeekTime.Day, Convert.ToInt32(hourStr), 0,0);
                    timeStFmt = specLastWeek.ToString("yyyy-MM-dd HH:mm:ss");
                    timeEndFmt = specLastWeek.ToString("yyyy-MM-dd HH:mm:ss");
                    break;
                // Both times are built from January of the current year, with tStart as the day
                // and tStartHr as the hour.
                case RptConstant.specialTimeFormatThisMonth: //period of last month
                    string thisMonthStr = DateTime.Now.Year + "-01-";
                    if (isThaiCalendar)
                    {
                        System.DateTime thaiDt = objUti.thaiToUs(DateTime.Now);
                        thisMonthStr = thaiDt.Year + "-01-";
                    }
                    timeStFmt = thisMonthStr + Request.Form["tStart"] + " " + Request.Form["tStartHr"] + ":00:00";
                    timeEndFmt = thisMonthStr + Request.Form["tStart"] + " " + Request.Form["tStartHr"] + ":00:00";
                    break;
                // tStart is used as the month, and both times are midnight on its 1st.
                case RptConstant.specialTimeFormatThisYear: //the current month of this year
                    {
                        int dayOfMonth = Convert.ToInt32(Request.Form["tStart"]);
                        DateTime currentMonthTime = DateTime.Now;
                        if (isThaiCalendar)
                        {
                            currentMonthTime = objUti.thaiToUs(DateTime.Now);
                        }
                        DateTime thisMonthTime = new System.DateTime(currentMonthTime.Year, dayOfMonth, 1);

                        timeStFmt = thisMonthTime.ToString("yyyy-MM-dd HH:mm:ss");
                        timeEndFmt = thisMonthTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    break;
                // Appends seconds to the posted start text and uses it for both ends.
                case RptConstant.specialTimeFormatCrossDay: //event duration
                    timeStFmt = Request.Form["tStart"] + ":00";
                    timeEndFmt = Request.Form["tStart"] + ":00";
                    break;
                default:
                    break;
            }           
            
            // Convert.ToDateTime parses with the current culture and throws on text it cannot
            // read. Only this one pair is saved as the report's time sets.
            envTimeSt.Add(Convert.ToDateTime(timeStFmt));
            envTimeEnd.Add(Convert.ToDateTime(timeEndFmt));
           
            /* time offset for compare reports */
            int timeOffset = 1;
            // Defaults to 1 when the field is absent or empty.
            string compareOffset = Request.Form["multiTimeOffset"];
            if (!String.IsNullOrEmpty(compareOffset))
                timeOffset = Convert.ToInt32(compareOffset);

            /* tag sequence(tag name,tag value type) must be stored in order */
            string tmpSeqList = Request.Form[tagsRightList.UniqueID];
            // Rebuilds the right list from the post so that a re-rendered page, for example after
            // a failed save, shows what was submitted.
            tagsRightList.Items.Clear();
            List<string> tagNameList = new List<string>();
            List<int> tagValueType = new List<int>();
            if (!String.IsNullOrEmpty(tmpSeqList))
            {
                string[] tmpTagUienumeratorSet = tmpSeqList.Split(',');
                foreach (string newTag in tmpTagUienumeratorSet)
                {
                    tagsRightList.Items.Add(newTag);

                    tagNameList.Add(newTag);
                    // Every tag gets the single posted value type.
                    tagValueType.Add(Convert.ToInt32(valueType));
                }
            }      

            string selectedTemplate = Convert.ToString(Request.Form["selectTemplate"]);
            int selectedTemplateID = dao.getTemplateIdByName(selectedTemplate);

            string fextra = String.Empty;

            string SEPERATOR = ";";
            int priority = 0;   //moddelaymode
            int alarmSymbol = 0;
            // Types 1 through 4 are handled in the switch below. Types other than 0 and 1 discard
            // the decimal place.
            int dataSrcType = Convert.ToInt32(Request.Form["dataSrc"]);

            if (dataSrcType != 0 && dataSrcType != 1)
            {
                valueDecimalPlace = -1;
            }

            objUti.writeLog("dataSrcType:" + dataSrcType);


            // Types 0, 2 and 3 save no data source. Types 1 and 4 keep the one parsed from
            // selectDataSrc.
            if (dataSrcType == 0 || dataSrcType == 2 || dataSrcType == 3)
            {
                dataSrc = "";
                dataSrcID = 0;
                
            }

            // For types other than 0, the matching threshold is added to the time-format index.
            // This lets Page_Load recover the source type from the stored value by range.
            if (dataSrcType != 0)
            {
                int speTimeFmt = 0;
                switch (dataSrcType)
                {
                    case 1:
                        speTimeFmt = RptConstant.ODBC_Threshold;
                        break;
                    case 2: //alarm
                        speTimeFmt = RptConstant.ODBC_AlarmThreshold;
                        interval = "1";

                        /* Currently File Type parameter is useless for alarm report*/
                        fTypeId = 0;

                        alarmSymbol = Convert.ToInt32(Request.Form["alarmSymbol"]);
                        // The file-type slot stores the alarm order. Page_Load reads it back into
                        // alarmOrderBy.
                        fTypeId =  Convert.ToInt32(Request.Form["alarmOrder"]);

                        string flevel = Convert.ToString(Request.Form["alarmLevelFilter"]);
                        // Removes every ';' so a value cannot shift the fields of fextra. A value
                        // whose first ';' is at index 0 is left unchanged, because IndexOf returns
                        // 0, which fails the > 0 test.
                        flevel = flevel.IndexOf(SEPERATOR) > 0 ? flevel.Replace(SEPERATOR,"") : flevel;

                        string fuserGroup = Convert.ToString(Request.Form["alarmGroupFilter"]);
                        fuserGroup = fuserGroup.IndexOf(SEPERATOR) > 0 ? fuserGroup.Replace(SEPERATOR, "") : fuserGroup;

                        string fuserName = Convert.ToString(Request.Form["userNameFilter"]);
                        fuserName = fuserName.IndexOf(SEPERATOR) > 0 ? fuserName.Replace(SEPERATOR, "") : fuserName;

                        string fnodeName = Convert.ToString(Request.Form["nodeNameFilter"]);
                        fnodeName = fnodeName.IndexOf(SEPERATOR) > 0 ? fnodeName.Replace(SEPERATOR, "") : fnodeName;

                        string fIp = Convert.ToString(Request.Form["nodeIPFilter"]);
                        fIp = fIp.IndexOf(SEPERATOR) > 0 ? fIp.Replace(SEPERATOR, "") : fIp;
                                             
                        // Five fields, each followed by ';'. For example, level "2", user "admin"
                        // and the rest empty give "2;;admin;;;".
                        fextra = String.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}{1}", new object[]{ flevel,SEPERATOR,fuserGroup,fuserName,fnodeName,fIp});
                        break;
                    case 3: //log
                        speTimeFmt = RptConstant.ODBC_ActionThreshold;
                        interval = "1";
                        /* Currently File Type parameter is useless for alarm report*/
                        fTypeId = 0;

                        string fuserName2 = Convert.ToString(Request.Form["userNameFilter"]);
                        fuserName2 = fuserName2.IndexOf(SEPERATOR) > 0 ? fuserName2.Replace(SEPERATOR, "") : fuserName2;

                        string fnodeName2 = Convert.ToString(Request.Form["nodeNameFilter"]);
                        fnodeName2 = fnodeName2.IndexOf(SEPERATOR) > 0 ? fnodeName2.Replace(SEPERATOR, "") : fnodeName2;

                        string fIp2 = Convert.ToString(Request.Form["nodeIPFilter"]);
                        fIp2 = fIp2.IndexOf(SEPERATOR) > 0 ? fIp2.Replace(SEPERATOR, "") : fIp2;

                        string fTagName2 = Convert.ToString(Request.Form["tagNameFilter"]);
                        fTagName2 = fTagName2.IndexOf(SEPERATOR) > 0 ? fTagName2.Replace(SEPERATOR, "") : fTagName2;

                        // Same layout as the alarm case, with the first field empty and the tag
                        // filter last.
                        fextra = String.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}{1}", new object[] { String.Empty, SEPERATOR, fuserName2, fnodeName2, fIp2, fTagName2 });
                        break;
                    case 4: //event
                        speTimeFmt = RptConstant.ODBC_EventThreshold;
                        interval = "1";

                        /* Currently File Type parameter is useless for alarm report*/
                        fTypeId = 0;


                        // An event report stores just the chosen event name with type 0, replacing
                        // the selected tags.
                        string eventTargetName = Convert.ToString(Request.Form["eventList"]);
                        tagNameList = new List<string>();
                        tagValueType = new List<int>();
                        tagNameList.Add(eventTargetName);
                        tagValueType.Add(0);     
                        break;
                    default:
                        break;
                }

                // The stored index becomes the posted index plus the threshold of the source type.
                timeFormatIdx = Convert.ToString(Convert.ToInt32(timeFormatIdx) + speTimeFmt);
            }

            if (dataSrcType != 0)
            {
                lastValueType = -1;
            }

            // Any conversion failure in the arguments throws here before the database is touched.
            // A result of 0 or less skips everything below and no redirect happens.
            int ret = dao.updateCfgRec(pubicIdbw, g_nRptID, newRptName, 
                selectedTemplateID, "", Convert.ToInt32(interval), Convert.ToInt32(timeFormatIdx),
                timeOffset, fTypeId, attachFormat, emailto, ccto, 
                priority, alarmSymbol, fextra, dataSrc, dataSrcID, valueDecimalPlace, lastValueType, sendMail);


            if (ret > 0)
            {
                //clear this report's all tags related info
                if (Convert.ToInt32(timeFormatIdx) < RptConstant.specialMultiYear)
                {
                    dao.deleteRptAllTags(pubicIdbw, g_nRptID);
                    dao.insertRptTags(pubicIdbw, g_nRptID, tagNameList, tagValueType);
                }
                
                //clear this report's all timesets related info
                dao.deleteRptAllTimesets(pubicIdbw, g_nRptID);
                dao.insertRptTimesets(pubicIdbw, g_nRptID, envTimeSt, envTimeEnd);

                // Runs after every successful save, even when the name is unchanged, so files
                // generated earlier are moved to _AbandonedRpts.
                deleteOldRpt(rptNameBeforeUpdate);

                if (isFromUti)
                {
                    // Appends the flags kept in the hidden field since the first request.
                    Response.Redirect("utiDispRptList.aspx?idbw=" + pubicIdbw + buttonParameter.Value);
                }
                else
                {
                    Response.Redirect("dispCfgList.aspx?idbw=" + pubicIdbw);
                }
            }           
        }

        /// <summary>
        /// Picks a language resource file from the workstation charset message and copies the first
        /// non-null "SendMailSetting" entry into SendMailSettingStr. If nothing is found, the
        /// current value stays.
        /// </summary>
        private void SetSendMailSettingStr()
        {
            string msgid = "";
            if (msgOBj != null)
            {
                // With no message object, msgid stays empty and the default file without a suffix
                // is used.
                msgid = msgOBj.getMsg((int)RptConstant.MSG.MSG_CodePage);//Workstation Charset
            }
            string languageExtension = "";
            switch (msgid)
            {
                case "big5":
                    languageExtension = "_tw";
                    break;
                case "gb2312":
                    languageExtension = "_zh";
                    break;
                case "Shift_JIS":
                    languageExtension = "_jpn";
                    break;
                case "ks_c_5601":
                    languageExtension = "_kr";
                    break;
                case "ANSI_CHARSET"://French DefaultLCID 1036
                    languageExtension = "_fra";
                    break;
                default:
                    languageExtension = "";
                    break;
            }
            // For example, "gb2312" gives "LanguageResource_zh.resx", and any unlisted charset
            // gives "LanguageResource.resx".
            string filepath = "LanguageResource" + languageExtension + ".resx";
            ResXResourceReader reader = new ResXResourceReader(Server.MapPath("bin/stringresource/" + filepath));
            IDictionaryEnumerator enumerator = reader.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Key != null && enumerator.Key.ToString() == "SendMailSetting")
                {
                    if (enumerator.Value != null)
                    {
                        SendMailSettingStr = enumerator.Value.ToString();
                        break;
                    }
                }
            }
            reader.Close();
            return;
        }
       
    }
}
