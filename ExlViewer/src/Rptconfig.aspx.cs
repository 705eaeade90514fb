/*
 * Serves the page that creates a report configuration. Page_Load goes on only after isSessionExist
 * finds the three session values and derives the database and log paths from them. It then creates
 * the data access object, reads idbw and uti from the query string, and fills the tag list box and
 * the JSON strings for templates, ODBC sources and tags. On postback, cfgSubmit_Click runs after
 * Page_Load and uses its dao and idbw. It validates the form, turns the chosen time format into
 * one start and end time, adds a data-source offset to the time-format code, and writes the
 * configuration, its tags and its time set before redirecting. The static web methods build a
 * fresh page instance to repeat the session check and return node, event or ODBC tag lists, or an
 * ini setting.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ExlViewer
{
    public partial class RptConfig : System.Web.UI.Page
    {
        //Config path
        private string szMdbPath;       // default -> c:\broadWin\webacces\config\bwCfg.mdb
        private string szLogPath;
        private string szProjName;
        private string szNodeName;
        private string szWaPath;

        //Request from control
        public string szPbRptName;
        public string szPbtStart;
        public string szPbtEnd;
        public string szPbInterval;     // 1=daily, 2=weekly, 3=monthly, 4=yearly
        public string szPbValType;      // 0: RAW, 1: average, 2: total value
        public string fileType;           //0-->C, 1-->SQLite
        public string szPbTemplateName;
        /// <summary>
        /// Set from uti=1 in the query string. It picks which list page cfgSubmit_Click redirects
        /// to.
        /// </summary>
        public bool   isFromUti;
        /// <summary>
        /// Cleared by Page_Load when the session is missing. cfgSubmit_Click then returns without
        /// doing anything.
        /// </summary>
        public bool   isAuth = true;
        public string redirectUrl = RptConstant.signinPage;
        /// <summary>
        /// These defaults are replaced by the newreport, update and delete query values on the
        /// first, non-postback load.
        /// </summary>
        public string newRpt = "false";
        public string updateRpt = "false";
        public string deleteRpt = "false";

        public string jsAllTemplates;
        public string jsAllOdbcDataSource;
        public string jsActiveOdbcDataSource;
        /// <summary>
        /// Parallel lists: the entry at index i of lstTagsType is the value type for tag i of
        /// lstSelectedTags. They stay null unless a submission supplies tags or an event.
        /// </summary>
        private List<string> lstSelectedTags;
        private List<Int32> lstTagsType;
        /// <summary>
        /// Convert.ToInt32 turns a missing idbw query value (null) into 0.
        /// </summary>
        public int pubicIdbw;
        /// <summary>
        /// Created only after the session check passes. The click handler depends on it being set.
        /// </summary>
        DAO dao;
        public MuiMsg msgOBj;
        public int isFullSupport;

        /// <summary>
        /// These English defaults are replaced from the resource strings in Page_Load.
        /// </summary>
        public string SendMailSettingStr = "Send email when manually generating report";
        public string CrossDayReportStr = "Cross-day report";

        //datalog (integration), agent
        public string jsDatalogTagList;
        public string jsOdbcTagList;
        public string jsAnaChgLogTagList;
        public string jsAlarmTagList;

        /// <summary>
        /// Win32 INI reader. It copies the value of key in section into retVal, up to size
        /// characters, and returns the number of characters copied. It uses def when the key is
        /// absent.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        protected void Page_Load(object sender, EventArgs e)
        {
            Utility u = new Utility();
            //check session
            if (!isSessionExist())
            {
                this.isAuth = false;
                return;
            }


            isFullSupport = u.isFullSupportByCheckOsVersion();

            //Config Instance
            msgOBj = new MuiMsg();
            // Both paths were filled in by isSessionExist just above.
            dao = new DAO(szMdbPath, szLogPath);  
            pubicIdbw = Convert.ToInt32(Request.QueryString["idbw"]);

            // Only the exact value 1 counts. A missing uti converts to 0, which gives false.
            isFromUti = (Convert.ToInt32(Request.QueryString["uti"]) == 1) ? true : false;

            List<string> tmpLeftList, tmpTags, tmpAnalogTags;
            // Three lists come back: tmpLeftList fills the list box and jsDatalogTagList, tmpTags
            // feeds jsOdbcTagList, and tmpAnalogTags feeds jsAnaChgLogTagList.
            dao.getProjectAllTags(pubicIdbw, szProjName, szNodeName, out tmpLeftList, out tmpTags, out tmpAnalogTags);

            List<string> alarmTags = dao.getAlarmAllTags(pubicIdbw);

            // Page_Load also runs on postbacks, so the items are cleared before they are added
            // again to avoid duplicates.
            tagsLeftList.Items.Clear();
            foreach (string t in tmpLeftList) {
                tagsLeftList.Items.Add(new ListItem(t, t));
            }

            // value template
            List<DAO.RptTemplate> lstAllTemplates = dao.getAllTemplatesDetail();
            List<DAO.RptOdbcDataSource> lstAllOdbcDataSource = dao.getAllOdbcDataSource();
            List<DAO.RptOdbcDataSource> lstActiveOdbcDataSource = dao.getActiveOdbcDataSource();

            jsAllTemplates = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstAllTemplates);
            jsAllOdbcDataSource = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(lstAllOdbcDataSource);
            // Only the first active ODBC source is used. With none, the value is an empty string,
            // and that empty value is also what gets logged.
            jsActiveOdbcDataSource = lstActiveOdbcDataSource.Count > 0 ? lstActiveOdbcDataSource[0].dataSrcName : string.Empty;
            u.writeLog(jsActiveOdbcDataSource);

            jsDatalogTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(tmpLeftList);
            jsOdbcTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(tmpTags);
            jsAnaChgLogTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(tmpAnalogTags);
            jsAlarmTagList = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(alarmTags);

            SendMailSettingStr = u.GetStringFromResource(msgOBj, "SendMailSetting");
            CrossDayReportStr = u.GetStringFromResource(msgOBj, "CrossDayReport");

            // The permission flags are read only on the first request. buttonParameter holds them
            // across the postback, and the click handler appends them to its redirect.
            if (!IsPostBack) {
                //get critearia from command line, then control show/hide action button
				newRpt = Request.QueryString["newreport"];
				updateRpt = Request.QueryString["update"];
				deleteRpt = Request.QueryString["delete"];
				// For example, newreport=true, update=false and delete=true give
				// "&newreport=true&update=false&delete=true".
				buttonParameter.Value = "&newreport=" + newRpt + "&update=" + updateRpt + "&delete=" + deleteRpt;

            }
        }

        /// <summary>
        /// Returns true only when the project, node and install-path session values are all
        /// present. It then URL-decodes each value into the fields and derives the database path
        /// (install path joined with config/bwCfg.mdb) and the log path (webCfg.log mapped under
        /// the site).
        /// </summary>
        private Boolean isSessionExist()
        {
            Utility u = new Utility();
            string sessionProjName = "ssProjName";
            string sessionNodeName = "ssNodeName";
            string sessionWaPath = "ssWaPath";
            
            if (Session[sessionProjName] != null && Session[sessionNodeName] != null && Session[sessionWaPath] != null)//login from wa_config
            {
                szProjName = Server.UrlDecode(Convert.ToString(Session[sessionProjName]));
                szNodeName = Server.UrlDecode(Convert.ToString(Session[sessionNodeName]));
                szWaPath = Server.UrlDecode(Convert.ToString(Session[sessionWaPath]));
                szMdbPath = Server.UrlDecode(Path.Combine(szWaPath, RptConstant.configBwCfgMdb));
                szLogPath = Server.UrlDecode(Server.MapPath(RptConstant.webCfgLog));
                u.writeLog("szProjName0: " + szProjName);
                u.writeLog("szNodeName0: " + szNodeName);
                return true;
            }

            return false;
        }

        //Insert Configuration DB
        protected void cfgSubmit_Click(object sender, EventArgs e)
        {
            // isAuth was cleared by Page_Load when the session was missing, and in that case dao
            // is null.
            if (!isAuth)
            {
                return;
            }
            Utility u = new Utility();
            List<DateTime> lstArraytStart = new List<DateTime>();
            List<DateTime> lstArraytEnd = new List<DateTime>();

            // Leading and trailing whitespace is removed, so " Plant A " is checked and stored as
            // "Plant A".
            szPbRptName = Request.Form["rptName"];
            szPbRptName = szPbRptName.TrimStart();
            szPbRptName = szPbRptName.TrimEnd();


            //页面中的hidden控件
            string strSpeTimeFmt = Request.Form["speTimeFmt"];               //特殊时间
            // Stays empty, with id 0, when no data source is posted.
            string strselectDataSrcName = "";			                                                   //ODBC数据源
            int intselectDataSrcID = 0;					                                                   //ODBC数据源ID
            if (!string.IsNullOrEmpty(Request.Form["selectDataSrc"])) {
                // The posted value has the form name/id. For example, "MyDsn/3" gives the name
                // "MyDsn" and the id 3.
                strselectDataSrcName = (Request.Form["selectDataSrc"].Split('/'))[0];
                intselectDataSrcID = int.Parse(Request.Form["selectDataSrc"].Split('/')[1]);
            }

            // A duplicate name for this idbw stops the submission before anything is written.
            // Message 3210 has its %s replaced with the report name.
            if (dao.isRptAlreadyExist(pubicIdbw, szPbRptName))
            {
                String szMsgExist = msgOBj.getMsg(3210);
                szMsgExist = szMsgExist.Replace("%s", szPbRptName);
                Type cstype = this.GetType();
                ClientScriptManager cs = Page.ClientScript;

                if (!cs.IsStartupScriptRegistered(cstype, "PopupScript"))
                {
                    // JavaScriptStringEncode escapes quotes in the name so that the alert string
                    // literal stays intact.
                    String cstext = "alert('" + HttpUtility.JavaScriptStringEncode(szMsgExist) + "');";
                    cs.RegisterStartupScript(cstype, "PopupScript", cstext, true);
                }
                return;
            }

            
            //decimals
            int intRepDecimal = -1; //report customized decimal digits

            if (!string.IsNullOrEmpty(Request.Form["decimal"]))
            {
                // Non-numeric input such as "abc" fails TryParse and shows message 6254 without
                // saving.
                if (!Int32.TryParse(Request.Form["decimal"], out intRepDecimal))//precision ==> decimals
                {
                    String szMsg = msgOBj.getMsg(6254);
                    Type cstype = this.GetType();
                    ClientScriptManager cs = Page.ClientScript;

                    if (!cs.IsStartupScriptRegistered(cstype, "PopupScript"))
                    {
                        String cstext = "alert('" + szMsg + "');";//"The value of precision needs to be a number between 1~15!";
                        cs.RegisterStartupScript(cstype, "PopupScript", cstext, true);
                    }
                    return;

                }

                // Only 1 to 15 is accepted. For example, 0 and 16 are rejected and 3 passes.
                if (intRepDecimal <= 0 || intRepDecimal > 15)
                {
                    String szMsg = msgOBj.getMsg(6254);
                    Type cstype = this.GetType();
                    ClientScriptManager cs = Page.ClientScript;

                    if (!cs.IsStartupScriptRegistered(cstype, "PopupScript"))
                    {
                        String cstext = "alert('" + szMsg + "');";//"The value of precision needs to be a number between 1~15!";
                        cs.RegisterStartupScript(cstype, "PopupScript", cstext, true);
                    }
                    return;
                }
            }

            //插入EXL_PBINNS
            szPbInterval = Request.Form["interval"];                //产生周期 字符串形式
            // Any interval text longer than four characters is replaced by "9999" before it is
            // converted to an integer for storage.
            if (szPbInterval.Length>4)
            {
                szPbInterval = "9999";
            }
            szPbValType = Request.Form["valueType"];                //数据取值方式--> 1：平均值 2：累积值 0：瞬时值
            fileType = Request.Form["fileType"];                    //报表保存类型：值是0还是1

            //Set report period
            bool isThaiCalendar = u.isThaiCalendar();
            // A missing speTimeFmt converts to 0, which selects the default case with explicit
            // start and end times.
            int specialTimeFormat = Convert.ToInt32(strSpeTimeFmt); //1=Yesterday, 2=Previous month , 3 = Multi-timeset; 4=Daily, 5=Weekly, 6=Monthly, 7=Yearly 
            // Each case must produce text that Convert.ToDateTime can parse below. For a code with
            // no case here, both strings stay null and convert to DateTime.MinValue.
            switch (specialTimeFormat)
            {
                case RptConstant.specialTimeFormatDefault:           //default, user have specified start time and end time
                    szPbtStart = Request.Form["tStart"];
                    szPbtEnd = Request.Form["tEnd"];
                    break;

                case RptConstant.specialTimeFormatDaily:         //daily
                    if (isThaiCalendar)
                    {
                        DateTime tmpToday = u.thaiToUs(DateTime.Now);
                        // Today's date followed by the posted time text of tStart, and of tEnd for
                        // the end time.
                        szPbtStart = tmpToday.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];//@"yyyy-MM-dd"
                        szPbtEnd = tmpToday.ToString("yyyy-MM-dd") + " " + Request.Form["tEnd"];
                        
                    }
                    else
                    {
                        szPbtStart = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];//@"yyyy-MM-dd"
                        szPbtEnd = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tEnd"];
                        
                    }


                	break;
                
                case RptConstant.specialTimeFormatMonthly:       //monthly
                    // Builds "<current year>-01-" and appends the posted day numbers and hours.
                    // For example, tStart 5 and tStartHr 08 give "<year>-01-5 08:00:00". The end
                    // time uses :59:59 so that the whole end hour is covered.
                    string tmpDateTime = String.Concat(DateTime.Now.Year + @"-01-");
                    string tmpTime = ":00:00";
                    
                    szPbtStart = tmpDateTime + Request.Form["tStart"] + " " + Request.Form["tStartHr"] + tmpTime;
                    szPbtEnd = tmpDateTime + Request.Form["tEnd"] + " " + Request.Form["tEndHr"] + ":59:59";
                    
                    break;

                case RptConstant.specialTimeFormatWeekly:        //weekly
                    DateTime dtLastMonth = DateTime.Now.AddMonths(-1);//上个月
                    // Weekly reports are anchored on the first day of the previous month. tStart
                    // and tEnd are DayOfWeek numbers (0 is Sunday, 6 is Saturday) and must be in 0
                    // to 6 for the loops to stop.
                    DateTime dtTmpDateTime = new DateTime(dtLastMonth.Year, dtLastMonth.Month, 1);//上个月的第一天
                    
                    

                    int intDay1 = Convert.ToInt32(Request.Form["tStart"]);
                    int intDay2 = Convert.ToInt32(Request.Form["tEnd"]);
                    string tmpHr1 = Request.Form["tStartHr"];
                    string tmpHr2 = Request.Form["tEndHr"];

                    //find start datetime      
                    for (; (Convert.ToInt32(dtTmpDateTime.DayOfWeek) != intDay1); dtTmpDateTime = dtTmpDateTime.AddDays(1)) ;
                    // The loop above steps forward to the first tStart weekday. For example, if
                    // the 1st is a Wednesday (3) and tStart is 1, the start is Monday the 6th.
                    szPbtStart = dtTmpDateTime.ToString(@"yyyy-MM-dd") + " " + tmpHr1 + ":00:00";
                    if (isThaiCalendar)
                    {
                        szPbtStart = u.thaiToUs(dtTmpDateTime).ToString(@"yyyy-MM-dd") + " " + tmpHr1 + ":00:00";
                    }  

                    //find end datetime
                    for (; Convert.ToInt32(dtTmpDateTime.DayOfWeek) != intDay2; dtTmpDateTime = dtTmpDateTime.AddDays(1)) ;
                    // The search continues from the start date, so the end is the same or a later
                    // day within six days. With tEnd 5 in the example above, the end is Friday the
                    // 10th.
                    szPbtEnd = dtTmpDateTime.ToString(@"yyyy-MM-dd") + " " + tmpHr2 + ":00:00";

                    if (isThaiCalendar)
                    {
                        szPbtEnd = u.thaiToUs(dtTmpDateTime).ToString(@"yyyy-MM-dd") + " " + tmpHr2 + ":00:00";
                    }
                    break;

                case RptConstant.specialTimeFormatYearly:        //yearly in this year
                    int intMon = Convert.ToInt32(Request.Form["tStart"]);
                    int intMon2 = Convert.ToInt32(Request.Form["tEnd"]);
                    
                    // The posted months must be 1 to 12, or the DateTime constructor throws.
                    // Months 3 and 6 give the first of March and the first of June at 00:00:00.
                    DateTime dtTmpDateTime2 = new DateTime(System.DateTime.Now.Year, intMon, 1);
                    DateTime dtTmpDateTime3 = new DateTime(System.DateTime.Now.Year, intMon2, 1);
                    if (isThaiCalendar)
                    {
                        DateTime tmpToday = u.thaiToUs(System.DateTime.Now);
                        dtTmpDateTime2 = new DateTime(tmpToday.Year, intMon, 1);
                        dtTmpDateTime3 = new DateTime(tmpToday.Year, intMon2, 1);
                    }
                    szPbtStart = dtTmpDateTime2.ToString(RptConstant.fullTimeFormat);
                    szPbtEnd = dtTmpDateTime3.ToString(RptConstant.fullTimeFormat);
                    break;

                case RptConstant.specialTimeFormatThisDay:       //today so far
                    if (isThaiCalendar)
                    {
                        DateTime tmpToday = u.thaiToUs(DateTime.Now);
                        szPbtStart = tmpToday.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];//@"yyyy-MM-dd"
                        // For this format, both ends use the tStart time, so the start and end
                        // times are the same.
                        szPbtEnd = tmpToday.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                        
                    }
                    else
                    {
                        szPbtStart = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];//@"yyyy-MM-dd"
                        szPbtEnd = DateTime.Now.ToString("yyyy-MM-dd") + " " + Request.Form["tStart"];
                        
                    }
                    break;

                case RptConstant.specialTimeFormatThisWeek:          //single week report
                    int intSpeWeekDay1 = Convert.ToInt32(Request.Form["tStart"]);
                    DateTime dtDateTime1 = DateTime.Now;
                    if (isThaiCalendar)
                    {
                        dtDateTime1 = u.thaiToUs(dtDateTime1);
                    }
                    string tmpHr = Request.Form["tStartHr"];
                    // Steps backward from now to the latest day, today included, whose weekday
                    // equals tStart. For example, on a Thursday (4) with tStart 1, it goes back
                    // three days to Monday.
                    for (; ((int)dtDateTime1.DayOfWeek) != intSpeWeekDay1; dtDateTime1 = dtDateTime1.AddDays(-1)) ;

                    // The time is cut to the posted whole hour, and that one instant becomes both
                    // the start and the end.
                    DateTime tmpSpeTime1 = new DateTime(dtDateTime1.Year, dtDateTime1.Month, dtDateTime1.Day, Convert.ToInt32(tmpHr), 0, 0);
                    szPbtStart = tmpSpeTime1.ToString(RptConstant.fullTimeFormat);
                    szPbtEnd = tmpSpeTime1.ToString(RptConstant.fullTimeFormat);
                    break;

                case RptConstant.specialTimeFormatThisMonth:         //single month report
                    // The month is fixed at 01, as in the monthly case. Here the start and end are
                    // both built from tStart and tStartHr.
                    tmpDateTime = String.Concat(System.DateTime.Now.Year + @"-01-");
                    if (isThaiCalendar)
                    {
                        tmpDateTime = String.Concat(u.thaiToUs(System.DateTime.Now).Year + @"-01-");
                    }
                    
                    szPbtStart = tmpDateTime + Request.Form["tStart"] + " " + Request.Form["tStartHr"] + ":00:00";
                    szPbtEnd = tmpDateTime + Request.Form["tStart"] + " " + Request.Form["tStartHr"] + ":00:00";
                    break;

                case RptConstant.specialTimeFormatThisYear:          //single year report
                    int intSpeMonth = Convert.ToInt32(Request.Form["tStart"]);
                    
                    // The month in tStart must be 1 to 12. Both ends are set to the first of that
                    // month at midnight.
                    DateTime tmpSpeTime = new DateTime(System.DateTime.Now.Year, intSpeMonth, 1);
                    if (isThaiCalendar)
                    {
                        tmpSpeTime = new DateTime(u.thaiToUs(System.DateTime.Now).Year, intSpeMonth, 1);  
                    }
                    
                    szPbtStart = tmpSpeTime.ToString(RptConstant.fullTimeFormat);
                    szPbtEnd = tmpSpeTime.ToString(RptConstant.fullTimeFormat);
                    break;
                case RptConstant.specialTimeFormatCrossDay:
                    // Appends a seconds field to the posted value, and that one value is used for
                    // both ends.
                    szPbtStart = Request.Form["tStart"] + ":00";
                    szPbtEnd = Request.Form["tStart"] + ":00";
                    break;
            }

            // One start and end pair per submission. These lists are passed to insertRptTimesets
            // after the configuration row exists.
            lstArraytStart.Add(Convert.ToDateTime(szPbtStart));
            lstArraytEnd.Add(Convert.ToDateTime(szPbtEnd));
           
            
            /* ${ 报表自动生成+发送邮件  配置字段数据解析 对应的入库前处理 2016-4-7 */
            int intLastType = Convert.ToInt32(Request.Form["lastType"]);
            int intAttachFmt = Convert.ToInt32(Request.Form["attachFormat"]);
            // The address fields are trimmed but otherwise passed on as posted.
            string strMailTo = Request.Form["emailto"].Trim();
            string strMailCc = Request.Form["ccto"].Trim();
            int rmsendmailsetting = Convert.ToInt32(Request.Form["sendmailsetting"]);
            string strMultiTimeOffset = Request.Form["multiTimeOffset"];
            // The offset defaults to 1 when the field is blank.
            int intMultiTimeOffset = 1;
            if (!string.IsNullOrEmpty(strMultiTimeOffset))
            {
                intMultiTimeOffset = Convert.ToInt32(strMultiTimeOffset);
            }

            //get the "strSelTagNames" from the hidden input
            string strSelTagNames = Request.Form[tagsRightList.UniqueID]; 
            // The right-hand list box is rebuilt from the comma-separated selection posted under
            // its UniqueID. Every selected tag gets the report's value type, so "T1,T2" with
            // valueType 1 gives the tags [T1,T2] and the types [1,1].
            tagsRightList.Items.Clear();
            if (!String.IsNullOrEmpty(strSelTagNames))
            {
                lstSelectedTags = new System.Collections.Generic.List<string>();
                lstTagsType = new System.Collections.Generic.List<Int32>();
                foreach (var tagname in strSelTagNames.Split(','))
                {
                    tagsRightList.Items.Add(tagname);
                    lstSelectedTags.Add(tagname);
                    lstTagsType.Add(Convert.ToInt32(szPbValType));
                }
            }
            
            //select template
            szPbTemplateName = Convert.ToString(Request.Form["selectTemplate"]);
            // The template is stored by id, so the posted name is resolved here.
            int tmpIdPbt = dao.getTemplateIdByName(szPbTemplateName);

            //embedded condition
            int intReport = 0;              //condition-->include report or not, for data log input check
            int intContainEmail = 0;        //condition-->include email or not, for data log input check
            
            // Posted data-source codes: 0 is value, 1 is ODBC, 2 is alarm, 3 is action and 4 is
            // event, as the switch below treats them.
            int templateType = Convert.ToInt32(Request.Form["dataSrc"]);       
            // Custom decimals are kept only for value and ODBC reports, and lastType only for
            // value reports. Both are -1 for any other source.
            if (templateType != 0 && templateType != 1)
            {
                intRepDecimal = -1;
            }
            if (templateType != 0)
            {
                intLastType = -1;
            }


            string strTemplateFilterConds = string.Empty;
            string sep = ";";

            // For every source except value, the posted time-format code is raised by a
            // source-specific offset before it is stored.
            if (templateType != RptConstant.TYPE_TEMPLATE_VALUE)
            {
                int specialTimeFormat_offset = 0;
                switch (templateType)
                {
                    case 1:
                        specialTimeFormat_offset = RptConstant.ODBC_Threshold;
                        break;

                    case 2:
                        specialTimeFormat_offset = RptConstant.ODBC_AlarmThreshold;
                        // Alarm reports store interval 1. The posted alarmOrder replaces fileType,
                        // and alarmSymbol is stored in intContainEmail.
                        szPbInterval = "1";
                        intReport = 0;

                        intContainEmail = Convert.ToInt32(Request.Form["alarmSymbol"]);

                        string strAlarmOrder = Convert.ToString(Request.Form["alarmOrder"]);
                        fileType = strAlarmOrder;
                        string strAlarmLevelFilter = Convert.ToString(Request.Form["alarmLevelFilter"]);
                        // ';' is the field separator, so semicolons are removed from each filter,
                        // when one appears past the first character, before the filters are
                        // joined.
                        strAlarmLevelFilter = (strAlarmLevelFilter.IndexOf(sep) > 0) ? strAlarmLevelFilter.Replace(sep, "") : strAlarmLevelFilter;
                        
                        string strAlarmGroupFilter = Convert.ToString(Request.Form["alarmGroupFilter"]);
                        strAlarmGroupFilter = (strAlarmGroupFilter.IndexOf(sep) > 0) ? strAlarmGroupFilter.Replace(sep, "") : strAlarmGroupFilter;
                        string strUserNameFilter = Convert.ToString(Request.Form["userNameFilter"]);
                        strUserNameFilter = (strUserNameFilter.IndexOf(sep) > 0) ? strUserNameFilter.Replace(sep, "") : strUserNameFilter;
                        string strNodeNameFilter = Convert.ToString(Request.Form["nodeNameFilter"]);
                        strNodeNameFilter = (strNodeNameFilter.IndexOf(sep) > 0) ? strNodeNameFilter.Replace(sep, "") : strNodeNameFilter;
                        string strNodeIPFilter = Convert.ToString(Request.Form["nodeIPFilter"]);
                        strNodeIPFilter = (strNodeIPFilter.IndexOf(sep) > 0) ? strNodeIPFilter.Replace(sep, "") : strNodeIPFilter;

   
                        // Five filters, each followed by ';'. For example, level A, group G, node
                        // N and empty user and IP give "A;G;;N;;".
                        strTemplateFilterConds = string.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}{1}", strAlarmLevelFilter, sep, strAlarmGroupFilter,
                                                                                                strUserNameFilter, strNodeNameFilter, strNodeIPFilter);
                        break;

                    case 3:
                        specialTimeFormat_offset = RptConstant.ODBC_ActionThreshold;
                        szPbInterval = "1";
                        fileType = "0";

                        string strUserNameFilter_ac = Convert.ToString(Request.Form["userNameFilter"]);
                        strUserNameFilter_ac = (strUserNameFilter_ac.IndexOf(sep) > 0) ? strUserNameFilter_ac.Replace(sep, "") : strUserNameFilter_ac;
                        string strNodeNameFilter_ac = Convert.ToString(Request.Form["nodeNameFilter"]);
                        strNodeNameFilter_ac = (strNodeNameFilter_ac.IndexOf(sep) > 0) ? strNodeNameFilter_ac.Replace(sep, "") : strNodeNameFilter_ac;
                        string strNodeIPFilter_ac = Convert.ToString(Request.Form["nodeIPFilter"]);
                        strNodeIPFilter_ac = (strNodeIPFilter_ac.IndexOf(sep) > 0) ? strNodeIPFilter_ac.Replace(sep, "") : strNodeIPFilter_ac;
                        string strTagNameFilter_ac = Convert.ToString(Request.Form["tagNameFilter"]);
                        strTagNameFilter_ac = (strTagNameFilter_ac.IndexOf(sep) > 0) ? strTagNameFilter_ac.Replace(sep, "") : strTagNameFilter_ac;


                        // Uses the same five-field layout with an empty first field:
                        // ";user;node;ip;tag;".
                        strTemplateFilterConds = string.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}{1}", string.Empty, sep, strUserNameFilter_ac,
                                                                                                strNodeNameFilter_ac, strNodeIPFilter_ac,
                                                                                                strTagNameFilter_ac);
                        break;
                    case 4:
                        specialTimeFormat_offset = RptConstant.ODBC_EventThreshold;
                        szPbInterval = "1";
                        fileType = "0";
                        // Event reports replace any selected tags with the single posted event
                        // name, which has type 0.
                        string strEvent = Convert.ToString(Request.Form["eventList"]);
                        lstSelectedTags = new System.Collections.Generic.List<string>();
                        lstTagsType = new System.Collections.Generic.List<Int32>();
                        lstSelectedTags.Add(strEvent);
                        lstTagsType.Add(0);
                        break;
                }

                // For example, an alarm report (offset 300) with daily format 4 is stored as 304.
                // The offset is added to the posted code, so the time-format switch above still
                // used the unshifted value.
                specialTimeFormat = Convert.ToInt32(strSpeTimeFmt) + specialTimeFormat_offset;
                strSpeTimeFmt = specialTimeFormat.ToString();
            }
            
            // A positive return value is the new configuration's id. The tags and time set below
            // are keyed to it.
            int insertRptCfgRet = dao.insertRptCfg(pubicIdbw, szPbRptName, tmpIdPbt,
                                Convert.ToInt32(szPbInterval),
                                Convert.ToInt32(strSpeTimeFmt),
                                intMultiTimeOffset,
                                Convert.ToInt32(fileType), intAttachFmt,
                                strMailTo, strMailCc, intReport, intContainEmail,
                                strTemplateFilterConds,
                                strselectDataSrcName, intselectDataSrcID,
                                intRepDecimal, intLastType, rmsendmailsetting);

            if (insertRptCfgRet > 0)
            {
                // Tag rows are written only when the stored code is below 500, so action reports,
                // which are shifted by 500, store none.
                if (Convert.ToInt32(strSpeTimeFmt) < RptConstant.specialMultiYear)
                {
                    dao.insertRptTags(pubicIdbw, insertRptCfgRet, lstSelectedTags, lstTagsType);
                }
                dao.insertRptTimesets(pubicIdbw, insertRptCfgRet, lstArraytStart, lstArraytEnd);
                
            }
            else
            {
                // On a failed insert, the same message 3210 as for a duplicate name is shown.
                String szMsg = msgOBj.getMsg(3210);
                szMsg = szMsg.Replace("%s", szPbRptName);
                Type cstype = this.GetType();
                ClientScriptManager cs = Page.ClientScript;

                if (!cs.IsStartupScriptRegistered(cstype, "PopupScript"))
                {
                    String cstext = "alert('" + HttpUtility.JavaScriptStringEncode(szMsg) + "');";
                    cs.RegisterStartupScript(cstype, "PopupScript", cstext, true);
                }
                        
            }

            // Runs after both success and failure. Response.Redirect ends the response, so the
            // return below is reached only if the redirect does not end it.
            if (isFromUti)
            {
                // buttonParameter still holds the permission flags saved on the first load, and
                // they are appended to keep the buttons on the list page in step.
                Response.Redirect("utiDispRptList.aspx?idbw=" + pubicIdbw + buttonParameter.Value);//auth button
            }
            else
            {
                Response.Redirect("dispCfgList.aspx?idbw=" + pubicIdbw);
            }

            return;
        }

        /// <summary>
        /// get the node name list from configBw.mdb
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string getNodeList()
        {
            // Static page methods have no page instance, so one is created just to run
            // isSessionExist and get the database paths.
            RptConfig rptcfg = new RptConfig();
            if (rptcfg.isSessionExist())
            {
                DAO _dao = new DAO(rptcfg.szMdbPath, rptcfg.szLogPath);
                string nodeList = string.Empty;
                 
                List<string> lstNodeList = _dao.getNodeList(rptcfg.szProjName);
                foreach (string n in lstNodeList)
                {
                    // Each name is followed by '$'. For example, N1 and N2 give "N1$N2$", and an
                    // empty list gives "".
                    nodeList = nodeList + n + "$";             
                }
                return nodeList;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// get the event list from node_table
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string getEventList()
        {
            RptConfig rptcfg = new RptConfig();
            if (rptcfg.isSessionExist())
            {
                List<string> NamelstTags = new List<string>();
                List<Int32> TypelstTags = new List<Int32>();
                DAO _dao = new DAO(rptcfg.szMdbPath, rptcfg.szLogPath);
                string eventList = string.Empty;

                // Only the names are returned, joined with '$' in the same way as getNodeList.
                _dao.getEventList(rptcfg.szProjName, rptcfg.szNodeName, out TypelstTags, out NamelstTags);
                for (int i = 0; i < NamelstTags.Count; i++)
                {
                    eventList += NamelstTags[i] + "$";
                }
                return eventList;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// get the secondary ditment of viewing report by wa_rpt_agent
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static string checkSecondRadio()
        {
            RptConfig rptcfg = new RptConfig();
            var helperObject = new WEBDOBJLib.webdraw();
            // The ini file is looked up in the folder returned by the COM helper's GetServerPath.
            String szBwRootPath = helperObject.GetServerPath();
            String szbwIni = System.IO.Path.Combine(szBwRootPath, "bwclient.ini");
            System.Text.StringBuilder secondRadio = new System.Text.StringBuilder(255);
            // Reads key sec of section excel_report with an empty default and a 255-character
            // buffer, so an absent key returns "".
            GetPrivateProfileString("excel_report", "sec", "", secondRadio, 255, szbwIni);

            return secondRadio.ToString();
        }

        /// <summary>
        /// get ODBC dataset by data range(except alarm and action)
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static List<string> getODBCNormalTagList()
        {
            List<string> lstTags = new List<string>();
            RptConfig rptcfg = new RptConfig();
            if (rptcfg.isSessionExist())
            {
                
                // Without a session, the empty list is returned. Any exception from the database
                // read propagates to the caller.
                try
                {
                    DAO _dao = new DAO(rptcfg.szMdbPath, rptcfg.szLogPath);
                    lstTags = _dao.getOdbcAllNormalTags(rptcfg.pubicIdbw, rptcfg.szProjName, rptcfg.szNodeName);
                    
                }
                catch (Exception ex)
                {
                    throw ex;
                }     
            }

            return lstTags;
        }
    }//end of class
}//end of namespace
