/*
 * Shared constants for the report viewer: session keys, file and folder names, date formats,
 * time-format codes, data-source offsets and message ids. The report configuration and template
 * pages join the session's install path with configBwCfgMdb to reach the configuration database.
 * RptConfig adds an offset to a time-format code before it stores the code.
 */
using System.Linq;

namespace ExlViewer
{
    public class RptConstant
    {
        #region["copy from DBAccessor ExlConstant:"]
        public const string utiAuthentication = "false";        //Cancel: for Apache workstation that should be managed by one client
        public const string webAuthentication = "false";        //Cancel: for Apache workstation that should be managed by one client

        public const int fillAndDispReprt = 1;
        public const int onlyDispReport = 2;

        public const string rptAgentExe = @"WaRptAgent\WaRptAgent.exe";
        /// <summary>
        /// A path relative to the install path kept in the session. RptConfig.isSessionExist,
        /// rmTemplate and templateList each join it with Path.Combine.
        /// </summary>
        public const string configBwCfgMdb = @"config/bwCfg.mdb";


        public const string cNewRpt = "true";
        public const string cUpdateRpt = "true";
        public const string cDeleteRpt = "true";

        /// <summary>
        /// The three pages here copy this into redirectUrl and clear isAuth when their session
        /// check fails.
        /// </summary>
        public const string signinPage = @"/waconfig/index#/login";
        #endregion

        #region["copy from ExlViewer ExlViewerConstant :"]
        //session
        public const string sessionWaPath = "ssWaPath";          //Session value
        /// <summary>
        /// RptConfig.isSessionExist uses literal strings with the same values as these keys, so
        /// renaming a key here does not change that method.
        /// </summary>
        public const string sessionProjName = "ssProjName";
        public const string sessionNodeName = "ssNodeName";

        //cookie
        public const string cookieName = "RptCookie";           //cookie name
        #endregion

        public const string appName = "WaExlViewer";
        public const string abandonRptDirName = "_AbandonedRpts";
        /// <summary>
        /// rmTemplate moves a deleted template file into templates/&lt;this name&gt;/ instead of
        /// deleting it.
        /// </summary>
        public const string abandonTemplateDirNane = "_AbandonedTemplates";
        public const string prevImgDirName = "images";


        public const string finalVersionFileTail = "_ex";
        public const string middleFileTail = "_md";
        public const string supportTemplateExtXlsx = "*.xlsx";
        public const string supportTemplateExtXls = "*.xls";
        public const string defaultTemplateDirName = "templates";



        #region["special timeset format:"]
        /// <summary>
        /// Time-format codes stored with each report. RptConfig.cfgSubmit_Click switches on them to
        /// build the start and end times. Codes 1 to 3 have no case in that switch.
        /// </summary>
        public const int specialTimeFormatDefault = 0;
        public const int specialTimeFormatYesterday = 1;
        public const int specialTimeFormatLastMonth = 2;
        public const int specialTimeFormatMultiTimeset = 3;

        public const int specialTimeFormatDaily = 4;    //new added
        public const int specialTimeFormatWeekly = 5;   //new added
        public const int specialTimeFormatMonthly = 6;   //new added
        public const int specialTimeFormatYearly = 7;   //new added
        public const int specialTimeFormatThisDay = 8;   //new added
        public const int specialTimeFormatThisWeek = 9;   //new added
        public const int specialTimeFormatThisMonth = 10;   //new added
        public const int specialTimeFormatThisYear = 11;   //new added
        public const int specialTimeFormatCrossDay = 12;
        /// <summary>
        /// This is the limit for the final stored code. RptConfig writes tag rows only when the
        /// code plus its data-source offset is below 500, so action reports (offset 500) get no tag
        /// rows.
        /// </summary>
        public const int specialMultiYear = 500;    //multi-year
        #endregion


        //string constant
        public const string fullTimeFormat = @"yyyy-MM-dd HH:mm:ss";       //do not modify this string
        public const string timeFormatYMD = @"yyyy-MM-dd";
        /// <summary>
        /// Gives the 14-digit stamp that rmTemplate appends as _stamp to abandoned template file
        /// names.
        /// </summary>
        public const string timestampFormat = @"yyyyMMddHHmmss";

        //auditlog name
        public const string webCfgLog = "webCfg.log";
        public const string rptLog = "rptLog.log";

        //ODBC
        public const int ODBC_Threshold = 100;
        public const int ODBC_AnalogChgLogThreshold = 200;
        public const int ODBC_AlarmThreshold = 300;
        public const int ODBC_EventThreshold = 400;
        public const int ODBC_ActionThreshold = 500;

        //Mail sending result
        public const string MAIL_SUCCESS = "SUCCESS";
        public const string MAIL_SMTP_ERROR = "SMTP ERROR.";
        public const string MAIL_SETTING_ERROR = "MAIL SETTING ERROR.";
        public const string MAIL_SEND_MAIL_ERROR = "SEND MAIL ERROR.";
        public const string MAIL_ATTACH_NOT_FOUND = "FILE NOT FOUND.";
        public const string MAIL_IDBW_ERRIR = "IDBW ERROR.";


        public const string ERR_NOT_SUPPORT = "NOT SUPPORT";


        // For Template Have categories
        public const int TYPE_TEMPLATE_VALUE = 0;
        public const int TYPE_TEMPLATE_ALARM = 1;
        public const int TYPE_TEMPLATE_ACTION = 2;
        public const int TYPE_TEMPLATE_EVENT = 3;

        // What the OS offers the viewer (Utility.isFullSupportByCheckOsVersion).
        public enum emFullWinVerType
        {
            FullWinVer_NotFullSupportWin = 0,
            FullWinVer_NeedNotRegWin32OCX = 1
        }

        // Ids in the host's message catalogue; 114 is the workstation charset (code page).
        public enum MSG
        {
            MSG_CodePage = 114
        }
    }
}
