/*
 * Reads and writes report settings in a Jet .mdb database through OLE DB. The data covers report
 * configs, their tags and time sets, report templates, ODBC data-source entries, project and node
 * tag lists, node mail settings and per-user area data. A typical public method opens a fresh
 * connection with connectDB into the shared conn field, then runs parameterized or formatted SQL.
 * It copies the rows into lists or structs and closes the connection with disconnectDB. Caught
 * exceptions are appended to the log at szLogPath and replaced by default return values. The
 * database path comes from the two-argument constructor, or from getWaPath, which must run first
 * when the one-argument constructor is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Security.Cryptography;

using System.IO;

namespace ExlViewer
{
    public class DAO
    {
        /// <summary>
        /// Path of the .mdb file that connectDB opens. The two-argument constructor sets it, and
        /// every getWaPath call overwrites it. The one-argument constructor leaves it null until
        /// getWaPath runs.
        /// </summary>
        private string szMdbPath;
        /// <summary>
        /// Log file that writeLog appends to. writeLog runs inside the catch blocks, so an
        /// exception it throws, for example on a null or unwritable path, escapes from those
        /// blocks.
        /// </summary>
        private string szLogPath;
        /// <summary>
        /// Connection shared by every method of one instance, and connectDB replaces it with a new
        /// OleDbConnection on each call. getMailSettingInternalUse and GetMongoDBDataBaseName run
        /// their commands on a connection they never open, so they work only while their caller
        /// holds it open.
        /// </summary>
        private OleDbConnection conn;

        //===========================================================================================
        public string getWaPath()
        {
            // Reads a directory value from a key under HKLM and points szMdbPath at the
            // configuration database file inside that directory, then returns the directory. With
            // the one-argument constructor, this call must come before any query method.
            Utility u = new Utility();
            string path = string.Empty;  //return value

            try
            {
                // The Registry64 view reads the 64-bit registry even from a 32-bit process, so the
                // lookup is not redirected to the WOW6432Node branch.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using (Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(@"SOFTWARE\WebAccess"))
                    {
                        // A missing key or a missing value leaves path empty without raising an
                        // exception; the method then continues to the assignment below as on
                        // failure.
                        if (key2 != null)
                        {
                            object object_dir = key2.GetValue("svDir");
                            if (object_dir != null)
                            {
                                path = object_dir.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Registry errors are logged through Utility rather than writeLog and are not
                // rethrown, so execution still reaches the szMdbPath assignment with an empty
                // path.
                u.writeLog("get wapath error:" + e.ToString());
            }
            // Path.Combine with an empty first argument returns the file name alone, so after a
            // failed lookup the database is looked up relative to the process's current directory.
            // The assignment runs on every call and replaces any path given to the constructor.
            szMdbPath = Path.Combine(path, RptConstant.configBwCfgMdb);
            return path;
        }

        /// <summary>
        /// Tick count of the Unix epoch, 1970-01-01 00:00 UTC. toJavaScriptDatetimeMiliseconds
        /// subtracts it to measure elapsed time since that instant.
        /// </summary>
        private readonly long DatetimeMinTimeTicks=(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            
        /// <summary>
        /// Leaves szMdbPath null, so getWaPath must be called before any database method; otherwise
        /// connectDB concatenates null into the connection string and ends up with no file name
        /// after "data source=".
        /// </summary>
        public DAO(string logPath)
        {
            szLogPath = logPath;
        }
        /// <summary>
        /// Uses the given database path directly; getWaPath is then needed only if the path should
        /// come from the registry instead.
        /// </summary>
        public DAO(string mdbPath, string logPath)
        {
            szMdbPath = mdbPath;
            szLogPath = logPath;
        }
        /// <summary>
        /// Loads one report configuration by node id and report name, plus the node's mail
        /// settings, into a RptCfgWithMailInfo. connectDB is called outside the try block, so a
        /// failed open throws to the caller instead of being logged here. A query failure after the
        /// open is logged, and the object is returned with whatever fields were filled before the
        /// failure.
        /// </summary>
        public Mail.RptCfgWithMailInfo getRptConfigDetailFromIdbwAndRptName(int idbw, string rptName)
        {
            Mail.RptCfgWithMailInfo myCfg = new Mail.RptCfgWithMailInfo();
            connectDB();

            //Read rpt info
            if (conn.State == System.Data.ConnectionState.Open)
            {
                try
                {
                    // The INNER JOIN with rRptTemplate means a config whose TemplateId has no
                    // template row is not found, and myCfg keeps the values it was constructed
                    // with.
                    string queryString = "SELECT rRptCfg.*, rRptTemplate.TemplateName " +
                        "FROM rRptCfg INNER JOIN rRptTemplate ON rRptCfg.TemplateId = rRptTemplate.TemplateId " +
                        "WHERE (((rRptCfg.ProjNodeIdbw)=?) AND ((rRptCfg.RptName)=?));";
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    // OLE DB binds ? placeholders by position, so these two Adds must stay in the
                    // WHERE clause's order, node id first. A null rptName is sent as an empty
                    // string, which matches only rows whose name is empty.
                    cmd.Parameters.Add("@ProjNodeIdbw", OleDbType.Integer).Value = idbw;
                    cmd.Parameters.Add("@RptName", OleDbType.VarWChar).Value = rptName ?? string.Empty;
                    OleDbDataReader reader = cmd.ExecuteReader();

                    // If several rows match, each one overwrites the fields set by the previous
                    // one, so the last row read wins. With no match, the object keeps its
                    // constructed values.
                    while (reader.Read())
                    {
                        myCfg.nProjNodeIdbw = Convert.ToInt32(reader["ProjNodeIdbw"]);
                        myCfg.nRptId = Convert.ToInt32(reader["RptId"]);
                        myCfg.szRptName = Convert.ToString(reader["RptName"]);
                        myCfg.nTemplateId = Convert.ToInt32(reader["TemplateId"]);
                        myCfg.szDesc = (Convert.IsDBNull(reader["Description"])) ? string.Empty : Convert.ToString(reader["Description"]);
                        myCfg.nInterval = Convert.ToInt32(reader["TimeInterval"]);
                        myCfg.nSpeTimeFmt = Convert.ToInt32(reader["SpeTimeFmt"]);
                        myCfg.multiTimeOffset = Convert.ToInt32(reader["MultiTimeOffset"]);
                        myCfg.fileType = Convert.ToInt32(reader["FileType"]);
                        // FileType 4 is the only value that sets isYearFileType; for example,
                        // FileType 3 or 5 leaves it false.
                        myCfg.isYearFileType = (myCfg.fileType == 4) ? true : false;

                        // Each optional column is read only when the result set contains it, so
                        // the same code runs against tables that lack these columns. A NULL in a
                        // present column becomes 0 or an empty string.
                        if (hasColumn(reader, "AttachmentType"))
                        {
                            myCfg.attachmentType = (Convert.IsDBNull(reader["AttachmentType"])) ? 0 : Convert.ToInt32(reader["AttachmentType"]);
                        }
                        if (hasColumn(reader, "Mailto"))
                        {
                            myCfg.mailto = (Convert.IsDBNull(reader["Mailto"])) ? string.Empty : Convert.ToString(reader["Mailto"]);
                        }
                        if (hasColumn(reader, "CCto"))
                        {
                            myCfg.ccto = (Convert.IsDBNull(reader["CCto"])) ? string.Empty : Convert.ToString(reader["CCto"]);
                        }
                        if (hasColumn(reader, "Priority"))
                        {
                            myCfg.priority = (Convert.IsDBNull(reader["Priority"])) ? 0 : Convert.ToInt32(reader["Priority"]);
                        }
                        if (hasColumn(reader, "AlarmSymbol"))
                        {
                            myCfg.alarmSymbol = (Convert.IsDBNull(reader["AlarmSymbol"])) ? 0 : Convert.ToInt32(reader["AlarmSymbol"]);
                        }
                        if (hasColumn(reader, "Filter"))
                        {
                            myCfg.filter = (Convert.IsDBNull(reader["Filter"])) ? string.Empty : Convert.ToString(reader["Filter"]);
                        }
                        myCfg.szTemplateName = Convert.ToString(reader["TemplateName"]);
                    }
                    reader.Close();

                    // Runs a second query on the connection that is still open, keyed by
                    // myCfg.nProjNodeIdbw, which is set only if a row matched above. The call must
                    // come before disconnectDB because the helper never opens a connection itself.
                    myCfg = getMailSettingInternalUse(myCfg, conn);
                    myCfg.alarmSortType = -1; //this parameter is not used in the service, so just set -1.
                    disconnectDB();
                }
                catch (Exception e)
                {
                    writeLog(e.ToString());
                }
            }
            else
            {
                writeLog("Connect MDB failed.");
            }
            return myCfg;
        }
        /// <summary>
        /// Fills cfgObj.mainMailSetting from the pSystem key/value rows of the config's node and
        /// returns the same object it was given. It opens and closes nothing, so the caller must
        /// pass a connection that is already open.
        /// </summary>
        private Mail.RptCfgWithMailInfo getMailSettingInternalUse(Mail.RptCfgWithMailInfo cfgObj, System.Data.OleDb.OleDbConnection connection)
        {
            OleDbCommand cmd = new OleDbCommand("SELECT pSystem.ProjNodeIdbw, pSystem.Key, pSystem.Value " +
                                                 "FROM pSystem " +
                                                 "WHERE (((pSystem.ProjNodeIdbw)=?) AND (" +
                                                 "((pSystem.Key)='EMAIL_SERVER') OR " +
                                                 "((pSystem.Key)='EMAIL_PORT') OR " +
                                                 "((pSystem.Key)='EMAIL_ADDRESS') OR " +
                                                 "((pSystem.Key)='EMAIL_FROM') OR " +
                                                 "((pSystem.Key)='EMAIL_TO_SRPT') OR " +
                                                 "((pSystem.Key)='EMAIL_CC_SRPT') OR " +
                                                 "((pSystem.Key)='EMAIL_USER') OR " +
                                                 "((pSystem.Key)='EMAIL_PASSWORD')));", connection);
            // The parameter name is arbitrary; OLE DB fills the single ? by position with the node
            // id.
            OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
            param.Direction = System.Data.ParameterDirection.Input;
            cmd.Parameters.Add(param);
            cmd.Parameters["temp"].Value = cfgObj.nProjNodeIdbw;
            OleDbDataReader reader = cmd.ExecuteReader();

            // A new MainMailSetting replaces any earlier one, so a key with no row keeps that
            // object's default field value.
            cfgObj.mainMailSetting = new Mail.MainMailSetting();
            while (reader.Read())
            {
                // Rows with a NULL value are skipped entirely, so a stored NULL never overwrites a
                // setting.
                if (!reader.IsDBNull(2))
                {
                    // Key matching here is an exact, case-sensitive C# string comparison on the
                    // Key column; keys that match none of the cases fall to the empty default
                    // branch.
                    switch (reader.GetString(1))
                    {
                        case "EMAIL_SERVER":
                            cfgObj.mainMailSetting.smtpHost = reader.GetString(2);
                            break;
                        case "EMAIL_PORT":
                            // int.Parse throws on a non-numeric or out-of-range port text; for
                            // example, "25a" raises FormatException. The exception reaches the
                            // caller's catch, which logs it, and keys not yet read stay unset.
                            cfgObj.mainMailSetting.smtpPort = int.Parse(reader.GetString(2));
                            break;
                        case "EMAIL_ADDRESS":
                            cfgObj.mainMailSetting.fromAddress = reader.GetString(2);
                            break;
                        case "EMAIL_FROM":
                            cfgObj.mainMailSetting.dispName = reader.GetString(2);
                            break;
                        case "EMAIL_TO_SRPT":
                            cfgObj.mainMailSetting.mainMailTo = reader.GetString(2);
                            break;
                        case "EMAIL_CC_SRPT":
                            cfgObj.mainMailSetting.mainMailCC = reader.GetString(2);
                            break;
                        case "EMAIL_USER":
                            cfgObj.mainMailSetting.userId = reader.GetString(2);
                            break;
                        case "EMAIL_PASSWORD":
                            cfgObj.mainMailSetting.password = reader.GetString(2);
                            break;
                        default:
                            break;
                    }
                }
            }
            reader.Close();
            return cfgObj;
        }
        public List<string> getAlarmAllTags(int idbw)
        {
            // Returns the RefTagName of every analog and then every discrete alarm row for the
            // node, sorted. If a query fails, the names gathered before the exception are returned
            // unsorted.
            List<string> lstTagList = new List<string>();
            try
            {
                connectDB();

                //read data
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;

                    // idbw is an int, so formatting it into the SQL text adds only digits, e.g.
                    // "... Where ProjNodeIdbw = 3".
                    string queryString = string.Format("select * from pAlarmAnalog Where ProjNodeIdbw = {0}", idbw);

                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Analog alarm tags come first, then discrete ones. The sort below merges
                        // them, and a tag in both tables appears twice.
                        lstTagList.Add(Convert.ToString(reader["RefTagName"]));
                    }
                    reader.Close();

                    queryString = string.Format("select * from pAlarmDiscrete Where ProjNodeIdbw = {0}", idbw);
                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        lstTagList.Add(Convert.ToString(reader["RefTagName"]));
                    }
                    reader.Close();

                    disconnectDB();
                }

                // List.Sort uses the default culture-aware string comparer. It also runs when the
                // connection was not open, and then sorts an empty list.
                lstTagList.Sort();
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstTagList;
        }

        /// <summary>
        /// Value type for one report configuration, filled by getSingleCfgRec and getAllCfgRecs.
        /// Copying it copies the fields, but the two DateTime lists remain shared references.
        /// Fields for optional columns keep their defaults (0, null or false) when the column is
        /// absent.
        /// </summary>
        public struct RptCfg
        {
            public int nProjNodeIdbw;
            public int nRptId;
            public string szRptName;
            public int nTemplateId;
            public string szTemplateName;
            public string szDesc;
            /// <summary>
            /// dtStartList and dtEndList are parallel, so index i of each forms one time set. Only
            /// getAllCfgRecs fills them; getSingleCfgRec leaves them null.
            /// </summary>
            public List<DateTime> dtStartList;
            public List<DateTime> dtEndList;
            public int nInterval;
            public int nSpeTimeFmt;
            public int multiTimeOffset;
            public int fileType;
            /// <summary>
            /// getSingleCfgRec stores -1 here when LastValue is NULL. getAllCfgRecs does not read
            /// the column, so this field stays 0 there.
            /// </summary>
            public int nLastValue;

            /// <summary>
            /// Milliseconds from the Unix epoch to the start of the first time set returned,
            /// computed by toJavaScriptDatetimeMiliseconds. Only getAllCfgRecs sets it.
            /// </summary>
            public long jsStarttimeMiliseconds;
            //alarm pilot
            public int attachmentType;
            public string mailto;
            public string ccto;
            /// <summary>
            /// Derived rather than stored: it becomes true when nSpeTimeFmt is at or above
            /// RptConstant.ODBC_Threshold, and otherwise it stays false.
            /// </summary>
            public bool isODBC;
            public int priority;
            public int alarmSymbol;
            public string filterString;
            public string dataSrc;
            /// <summary>
            /// Filled only when an OdbcDataSrc name was read. If the DataSourceId column is NULL,
            /// the value comes from a lookup by that name instead.
            /// </summary>
            public int dataSrcId;
            public string DecimalPlace;   

            public int SendMailWhenManully;
        }
        public DAO.RptCfg getSingleCfgRec(int idbw, int rptid)
        {
            // Loads one report configuration by node id and report id. With no matching row, or
            // after an error, the result is a default RptCfg with zero ids and null strings, or
            // the fields filled before the error.
            DAO.RptCfg myCfg = new DAO.RptCfg();
            try
            {

                connectDB();
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    // The INNER JOIN with rRptTemplate drops a config whose template row is
                    // missing, so such a report reads back as the default struct.
                    string queryString = "SELECT rRptCfg.*, rRptTemplate.TemplateName " +
                                        " FROM rRptCfg INNER JOIN rRptTemplate ON rRptCfg.TemplateId = rRptTemplate.TemplateId" +
                                        " WHERE ProjNodeIdbw=? AND RptId=?";
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    // Two positional parameters: the first Add fills the ProjNodeIdbw marker and
                    // the second fills the RptId marker. Swapping the Adds would swap the values.
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = idbw;
                    OleDbParameter param2 = new OleDbParameter("temp2", OleDbType.Integer, 10);
                    param2.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param2);
                    cmd.Parameters["temp2"].Value = rptid;
                    OleDbDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        myCfg.nProjNodeIdbw = Convert.ToInt32(reader["ProjNodeIdbw"]);
                        myCfg.nRptId = Convert.ToInt32(reader["RptId"]);
                        myCfg.szRptName = Convert.ToString(reader["RptName"]);
                        myCfg.nTemplateId = Convert.ToInt32(reader["TemplateId"]);
                        myCfg.szDesc = (Convert.IsDBNull(reader["Description"])) ? string.Empty : Convert.ToString(reader["Description"]);
                        myCfg.nInterval = Convert.ToInt32(reader["TimeInterval"]);
                        myCfg.nSpeTimeFmt = Convert.ToInt32(reader["SpeTimeFmt"]);
                        myCfg.multiTimeOffset = Convert.ToInt32(reader["MultiTimeOffset"]);
                        myCfg.fileType = Convert.ToInt32(reader["FileType"]);
                        myCfg.nLastValue = (Convert.IsDBNull(reader["LastValue"])) ? -1 : Convert.ToInt32(reader["LastValue"]);  //in older databases this column could be NULL
                        

                        if (hasColumn(reader, "AttachmentType"))
                        {
                            myCfg.attachmentType = (Convert.IsDBNull(reader["AttachmentType"])) ? 0 : Convert.ToInt32(reader["AttachmentType"]);
                        }
                        if (hasColumn(reader, "Mailto"))
                        {
                            myCfg.mailto = (Convert.IsDBNull(reader["Mailto"])) ? string.Empty : Convert.ToString(reader["Mailto"]);
                        }
                        if (hasColumn(reader, "CCto"))
                        {
                            myCfg.ccto = (Convert.IsDBNull(reader["CCto"])) ? string.Empty : Convert.ToString(reader["CCto"]);
                        }
                        if (hasColumn(reader, "Priority"))
                        {
                            myCfg.priority = (Convert.IsDBNull(reader["Priority"])) ? 0 : Convert.ToInt32(reader["Priority"]);
                        }
                        if (hasColumn(reader, "AlarmSymbol"))
                        {
                            myCfg.alarmSymbol = (Convert.IsDBNull(reader["AlarmSymbol"])) ? 0 : Convert.ToInt32(reader["AlarmSymbol"]);
                        }
                        if (hasColumn(reader, "Filter"))
                        {
                            myCfg.filterString = (Convert.IsDBNull(reader["Filter"])) ? string.Empty : Convert.ToString(reader["Filter"]);
                        }
                        if (hasColumn(reader, "OdbcDataSrc"))
                        {
                            myCfg.dataSrc = (Convert.IsDBNull(reader["OdbcDataSrc"])) ? string.Empty : Convert.ToString(reader["OdbcDataSrc"]);
                        }
                        myCfg.szTemplateName = Convert.ToString(reader["TemplateName"]);
                        // Example: if nSpeTimeFmt equals the threshold, isODBC becomes true; one
                        // below the threshold leaves it false.
                        if (myCfg.nSpeTimeFmt >= RptConstant.ODBC_Threshold)
                        {
                            myCfg.isODBC = true;
                        }

                        // DataSourceId is taken only when a data-source name was read. A stored id
                        // is parsed from its text form. A NULL id is resolved by GetDataSrcId,
                        // which looks the name up in pODBCSrcEnc on the same connection while this
                        // reader is still open.
                        if (hasColumn(reader, "DataSourceId"))
                        {
                            if (!string.IsNullOrEmpty(myCfg.dataSrc))
                            {
                                myCfg.dataSrcId = (Convert.IsDBNull(reader["DataSourceId"])) ? GetDataSrcId(conn, myCfg.dataSrc) : int.Parse(reader["DataSourceId"].ToString());
                            }
                        }
                        if (hasColumn(reader, "DecimalPlace"))
                        {
                            myCfg.DecimalPlace = (Convert.IsDBNull(reader["DecimalPlace"])) ? "" : reader["DecimalPlace"].ToString();
                        }
                        if (hasColumn(reader, "SendMailWhenManully"))
                        {
                            myCfg.SendMailWhenManully = (Convert.IsDBNull(reader["SendMailWhenManully"])) ? 0 : Convert.ToInt32(reader["SendMailWhenManully"]);
                        }
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }

            return myCfg;
        }
        /// <summary>
        /// Returns the DataSourceId of the first pODBCSrcEnc row whose DataSource equals the given
        /// name, or 0 when none matches. It runs on the connection passed in, which the caller
        /// keeps open.
        /// </summary>
        private int GetDataSrcId(OleDbConnection conn, string dataSrc)
        {
            int DataSourceId = 0;
            // The @DataSource marker is filled by position like a ?, which lines up because it is
            // the only parameter.
            OleDbCommand cmd = new OleDbCommand("SELECT * FROM pODBCSrcEnc where DataSource= @DataSource", conn);
            cmd.Parameters.Add("@DataSource", System.Data.OleDb.OleDbType.VarWChar).Value = dataSrc;

            OleDbDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                DataSourceId = int.Parse(reader["DataSourceId"].ToString());
            }
            reader.Close();

            return DataSourceId;
        }


        /// <summary>
        /// Converts to milliseconds since 1970-01-01 UTC. A tick is 100 ns, so dividing the tick
        /// difference by 10000 gives milliseconds; for example, 1970-01-01 00:00:01 UTC is
        /// 10,000,000 ticks after the epoch and yields 1000. ToUniversalTime treats a DateTime of
        /// unspecified kind as local time, so such a value shifts with the machine's time zone.
        /// Integer division truncates toward zero.
        /// </summary>
        public long toJavaScriptDatetimeMiliseconds(DateTime dt)
        {

            return (dt.ToUniversalTime().Ticks - DatetimeMinTimeTicks) / 10000;
        }
        public List<DAO.RptCfg> getAllCfgRecs(int idbw)
        {
            // Returns every report of a node with all of its time sets, one RptCfg per report, in
            // RptId order. The query yields one row per time set, and consecutive rows with the
            // same RptId are folded into one entry. Reports with no rRptTime row are absent
            // because of the INNER JOIN.
            Utility u = new Utility();
            List<DAO.RptCfg> lstReport = new List<DAO.RptCfg>();
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    // ORDER BY RptId keeps the rows of each report adjacent, which the folding
                    // below relies on. It does not order the time sets within a report, so their
                    // order is whatever the engine returns.
                    string queryString = "SELECT rRptCfg.*, rRptTemplate.TemplateName, rRptTime.StartTime, rRptTime.EndTime" +
                                        " FROM rRptTime INNER JOIN" + 
                                        " (rRptCfg INNER JOIN rRptTemplate ON rRptCfg.TemplateId = rRptTemplate.TemplateId) ON (rRptTime.ProjNodeIdbw = rRptCfg.ProjNodeIdbw) AND (rRptTime.RptId = rRptCfg.RptId)" +
                                        "WHERE (((rRptCfg.ProjNodeIdbw)=?)) ORDER BY rRptCfg.RptId;";                                        
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = idbw;
                    OleDbDataReader reader = cmd.ExecuteReader();

                    // myCfg holds the report being built. It is added to lstReport only when a row
                    // of a different report arrives, or after the loop ends.
                    DAO.RptCfg myCfg = new DAO.RptCfg();
                    bool firstIn = true;
                    int lastRptId = -1;
                    List<DateTime> dtStartListTemp = new List<DateTime>();
                    List<DateTime> dtEndListTemp = new List<DateTime>();

                    while (reader.Read())
                    {
                        // Reads RptId by ordinal 1, the second column of rRptCfg.*, so this
                        // depends on the table's column order, unlike the reads by name below.
                        int nRptIdCurrent = reader.GetInt32(1);
                        
                        //discrimination of cfg record result；
                        //if the cfg has more than two time sets,the result of the query would contain it in two qury record.
                        //in this place,if it is a beginning or a new report,it will fill the reportcfg data;or
                        //if it is the same report,it just write the time set result again.
                        if (lastRptId != nRptIdCurrent)
                        {
                            //the first record
                            if (!firstIn)
                            {
                                //the second time or later,it is another rpt, so last rpt should be add
                                lstReport.Add(myCfg);
                            }
                            // Example: rows (1, t1), (1, t2), (2, t3) give report 1 with two time
                            // sets, added when the row of report 2 arrives, and report 2 with one
                            // time set, added after the loop.
                            firstIn = false;
                            lastRptId = nRptIdCurrent;

                            // A fresh struct for each report. The Filter, OdbcDataSrc,
                            // DataSourceId, DecimalPlace, LastValue and SendMailWhenManully
                            // columns are not read here, so those fields keep their defaults.
                            myCfg = new DAO.RptCfg();
                            myCfg.nProjNodeIdbw = Convert.ToInt32(reader["ProjNodeIdbw"]);
                            myCfg.nRptId = Convert.ToInt32(reader["RptId"]);
                            myCfg.szRptName = Convert.ToString(reader["RptName"]);
                            myCfg.nTemplateId = Convert.ToInt32(reader["TemplateId"]);
                            myCfg.szDesc = (Convert.IsDBNull(reader["Description"])) ? string.Empty : Convert.ToString(reader["Description"]);
                            myCfg.nInterval = Convert.ToInt32(reader["TimeInterval"]);
                            myCfg.nSpeTimeFmt = Convert.ToInt32(reader["SpeTimeFmt"]);
                            myCfg.multiTimeOffset = Convert.ToInt32(reader["MultiTimeOffset"]);
                            myCfg.fileType = Convert.ToInt32(reader["FileType"]);

                            if (hasColumn(reader, "AttachmentType"))
                            {
                                myCfg.attachmentType = (Convert.IsDBNull(reader["AttachmentType"])) ? 0 : Convert.ToInt32(reader["AttachmentType"]);
                            }
                            if (hasColumn(reader, "Mailto"))
                            {
                                myCfg.mailto = (Convert.IsDBNull(reader["Mailto"])) ? string.Empty : Convert.ToString(reader["Mailto"]);
                            }
                            if (hasColumn(reader, "CCto"))
                            {
                                myCfg.ccto = (Convert.IsDBNull(reader["CCto"])) ? string.Empty : Convert.ToString(reader["CCto"]);
                            }
                            if (hasColumn(reader, "Priority"))
                            {
                                myCfg.priority = (Convert.IsDBNull(reader["Priority"])) ? 0 : Convert.ToInt32(reader["Priority"]);
                            }
                            if (hasColumn(reader, "AlarmSymbol"))
                            {
                                myCfg.alarmSymbol = (Convert.IsDBNull(reader["AlarmSymbol"])) ? 0 : Convert.ToInt32(reader["AlarmSymbol"]);
                            }
                            myCfg.szTemplateName = Convert.ToString(reader["TemplateName"]);

                            // New lists are created for each report, so the previous report's
                            // entry, which holds references to its own lists, gets no more
                            // appends.
                            dtStartListTemp = new List<DateTime>();
                            dtEndListTemp = new List<DateTime>();
                            dtStartListTemp.Add(Convert.ToDateTime(reader["StartTime"]));
                            dtEndListTemp.Add(Convert.ToDateTime(reader["EndTime"]));
                            myCfg.dtStartList = dtStartListTemp;
                            myCfg.dtEndList = dtEndListTemp;
                            // Computed only from the first row of each report, that is, from the
                            // first time set returned for it.
                            myCfg.jsStarttimeMiliseconds = this.toJavaScriptDatetimeMiliseconds(Convert.ToDateTime(reader["StartTime"]));
                            if (myCfg.nSpeTimeFmt >= RptConstant.ODBC_Threshold)
                            {
                                myCfg.isODBC = true;
                            }
                        }
                        else
                        {
                            // The row belongs to the same report as the previous one, so only its
                            // time set is appended and the config fields from the first row are
                            // kept.
                            dtStartListTemp.Add(Convert.ToDateTime(reader["StartTime"]));
                            dtEndListTemp.Add(Convert.ToDateTime(reader["EndTime"]));
                            myCfg.dtStartList = dtStartListTemp;
                            myCfg.dtEndList = dtEndListTemp;
                        }

                    }
                    // Adds the report still pending after the last row. With no rows at all, myCfg
                    // is the default struct with a null name, so nothing is added.
                    if (!String.IsNullOrEmpty(myCfg.szRptName))
                    {
                        lstReport.Add(myCfg);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstReport;
        }
        /// <summary>
        /// Scans the current result's column names with a case-insensitive invariant comparison and
        /// returns on the first match. Callers use it to skip reading an absent column, where the
        /// reader's indexer would throw IndexOutOfRangeException. It is called once per optional
        /// column per row, and each call is one pass over FieldCount.
        /// </summary>
        public bool hasColumn(IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        public List<string> getOdbcAllNormalTags(int idbw, string projName, string nodeName)
        {
            // Returns the names of tags from six tag tables, for the named project and node, whose
            // ReservedInt1 is non-zero, merged into one sorted list. A null projName or nodeName
            // is sent as an empty string.
            List<string> lstTagList = new List<string>();
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    List<string> tagTableList = new List<string>();
                    tagTableList.Add("tAnalog");
                    tagTableList.Add("tDiscrete");
                    tagTableList.Add("tText");
                    tagTableList.Add("tAcc");
                    tagTableList.Add("tCalcAnalog");
                    tagTableList.Add("tCalcDiscrete");

                    for (int i = 0; i < tagTableList.Count; i++)
                    {
                        OleDbCommand cmd;
                        OleDbDataReader reader;
                        // The table name comes from the fixed list above, so only these six names
                        // are ever formatted into the SQL text. {0} both names the joined table
                        // and qualifies its columns.
                        string queryString = string.Format("SELECT {0}.TagName, {0}.ReservedInt1 "+
                                                            "FROM (pProject INNER JOIN pNode ON pProject.ProjIdbw = pNode.ProjIdbw) " +
                                                            "INNER JOIN {0} ON (pNode.ProjNodeIdbw = {0}.ProjNodeIdbw) " + 
                                                            "WHERE pProject.ProjName=? AND pNode.NodeName=? AND {0}.ReservedInt1 <> 0 ;",
                                                            tagTableList[i]);

                        cmd = new OleDbCommand(queryString, conn);
                        cmd.Parameters.Add("@projName", OleDbType.VarWChar).Value = projName ?? string.Empty;
                        cmd.Parameters.Add("@nodeName", OleDbType.VarWChar).Value = nodeName ?? string.Empty;
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // ReservedInt1 <> 0 in the SQL already excludes NULLs, since a
                            // comparison with NULL is never true; this check repeats that test on
                            // the client.
                            if (!reader.IsDBNull(1))
                            {
                                // GetString(0) requires TagName to be non-NULL text; the trailing
                                // ToString returns the same string.
                                lstTagList.Add(reader.GetString(0).ToString());
                            }
                        }
                        reader.Close();
                    }

                    if (lstTagList != null)
                    {
                        lstTagList.Sort();
                    }
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstTagList;
        }

        public void getProjectAllTags(int idbw, string projName, string nodeName, out List<string> datalogTagList, out List<string> odbcTagList, out List<string> analogChgLogTagList)
        {
            // Builds three sorted tag-name lists for one project and node in a single pass over
            // six tag tables. The first holds tags with Datalog set. The second holds tags with a
            // non-zero ReservedInt1, and the third holds those among them whose ReservedInt1 is
            // 0x10000 or more. The out lists are created before the try, so callers always get
            // non-null lists, which after an error may be partial and unsorted.
            Utility u = new Utility();
            datalogTagList = new List<string>();
            odbcTagList = new List<string>();
            analogChgLogTagList = new List<string>();

            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    List<string> tagTableList = new List<string>();
                    tagTableList.Add("tAnalog");
                    tagTableList.Add("tDiscrete");
                    tagTableList.Add("tText");
                    tagTableList.Add("tAcc");
                    tagTableList.Add("tCalcAnalog");
                    tagTableList.Add("tCalcDiscrete");

                    u.writeLog("tagTblList.Count: " + tagTableList.Count);
                    for (int i = 0; i < tagTableList.Count; i++)
                    {
                        u.writeLog("i: " +i+" tagTblList: "+ tagTableList[i]);
                        OleDbCommand cmd;
                        OleDbDataReader reader;
                        // Index 2 of the list is tText, so text tags are never queried for Datalog
                        // and never enter datalogTagList. They are still checked for ReservedInt1
                        // below.
                        if (i != 2)
                        {
                            string queryString = string.Format("SELECT TagName " +
                                                                "FROM (pProject INNER JOIN pNode ON pProject.ProjIdbw = pNode.ProjIdbw) " +
                                                                "INNER JOIN {0} ON (pNode.ProjNodeIdbw = {1}.ProjNodeIdbw) " + 
                                                                "WHERE pProject.ProjName=? AND pNode.NodeName=? AND {2}.Datalog <> 0;",
                                                                tagTableList[i],
                                                                tagTableList[i],
                                                                tagTableList[i]);
                            u.writeLog(queryString);

                            cmd = new OleDbCommand(queryString, conn);
                            // OLE DB fills the two ? markers in Add order, project name first and
                            // node name second.
                            OleDbParameter param = new OleDbParameter("temp", OleDbType.VarChar, 50);
                            param.Direction = System.Data.ParameterDirection.Input;
                            cmd.Parameters.Add(param);
                            cmd.Parameters["temp"].Value = projName;

                            OleDbParameter param2 = new OleDbParameter("temp2", OleDbType.VarChar, 50);
                            param2.Direction = System.Data.ParameterDirection.Input;
                            cmd.Parameters.Add(param2);
                            cmd.Parameters["temp2"].Value = nodeName;

                            reader = cmd.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    //Datalog
                                    if (!reader.IsDBNull(0))
                                    {
                                        datalogTagList.Add(reader.GetString(0).ToString());
                                    }
                                }
                            }
                            reader.Close();
                        }

                        string queryString2 = string.Format("SELECT {0}.TagName, {0}.ReservedInt1 " +
                                                            "FROM (pProject INNER JOIN pNode ON pProject.ProjIdbw = pNode.ProjIdbw) " +
                                                            "INNER JOIN {0} ON (pNode.ProjNodeIdbw = {1}.ProjNodeIdbw) " + 
                                                            "WHERE pProject.ProjName=? AND pNode.NodeName=? AND {2}.ReservedInt1 <> 0 ;",
                                                            tagTableList[i],
                                                            tagTableList[i],
                                                            tagTableList[i]);
                        u.writeLog(queryString2);

                        cmd = new OleDbCommand(queryString2, conn);

                        OleDbParameter param3 = new OleDbParameter("temp3", OleDbType.VarChar, 50);
                        param3.Direction = System.Data.ParameterDirection.Input;
                        cmd.Parameters.Add(param3);
                        cmd.Parameters["temp3"].Value = projName;

                        OleDbParameter param4 = new OleDbParameter("temp4", OleDbType.VarChar, 50);
                        param4.Direction = System.Data.ParameterDirection.Input;
                        cmd.Parameters.Add(param4);
                        cmd.Parameters["temp4"].Value = nodeName;

                        reader = cmd.ExecuteReader();

                        // Sorts each tag with a non-NULL, non-zero ReservedInt1. Every such tag
                        // goes to odbcTagList, and values of 0x10000 (65536) or above also go to
                        // analogChgLogTagList. Examples: 1 goes to odbcTagList only; 65536 and
                        // 70000 go to both; -5 goes to odbcTagList only.
                        while (reader.Read())
                        {
                            //Analog Chg
                            if (!reader.IsDBNull(1))
                            {
                                // GetInt32 needs ReservedInt1 to be a 32-bit integer column.
                                // Another type throws InvalidCastException, which ends the whole
                                // method in the catch.
                                int tagInt = reader.GetInt32(1);
                                if (tagInt == 0x10000)
                                {
                                    odbcTagList.Add(reader.GetString(0).ToString());
                                    analogChgLogTagList.Add(reader.GetString(0).ToString());
                                }
                                else if (tagInt > 65536)
                                {
                                    odbcTagList.Add(reader.GetString(0).ToString());
                                    analogChgLogTagList.Add(reader.GetString(0).ToString());
                                }
                                else
                                {
                                    odbcTagList.Add(reader.GetString(0).ToString());
                                }
                            }
                        }
                        reader.Close();
                    }

                    // Each list is sorted with the default culture-aware comparer. A tag name
                    // found in several tables stays in the list once per table.
                    if (datalogTagList != null)
                    {
                        datalogTagList.Sort();
                    }
                    if (odbcTagList != null)
                    {
                        odbcTagList.Sort();
                    }
                    if (analogChgLogTagList != null)
                    {
                        analogChgLogTagList.Sort();
                    }
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }

        public string getReportEventName(int idbw, int rptid)
        {
            // Returns the TagName of the first rRptTags row of the report, or an empty string when
            // there is none or the query fails. Without an ORDER BY, which row comes first is left
            // to the database engine.
            string strName = string.Empty;
            try
            {
                connectDB();
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;

                    // Both values are ints, so the formatted SQL contains only numbers in these
                    // places.
                    string queryString = string.Format("SELECT rRptTags.TagName FROM rRptTags WHERE (((rRptTags.ProjNodeIdbw)={0}) AND ((rRptTags.RptId)={1}));",
                                                        idbw,
                                                        rptid);

                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        strName = Convert.ToString(reader["TagName"]);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return strName;
        }
        public int getTemplateIdByName(string templateName)
        {
            // Looks up a template id by name. It returns 1 when no template has that name or the
            // query fails, so a caller cannot tell a missing name from template 1.
            int templateId = 1;
            try
            {
                connectDB();
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    // string.Format with no arguments returns the text unchanged; the ? marker is
                    // filled by the parameter below.
                    string queryString = string.Format("SELECT TemplateId FROM rRptTemplate WHERE TemplateName = ?");

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.VarChar, 50);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = templateName;

                    OleDbDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        templateId = reader.GetInt32(0);
                    }
                    reader.Close();
                    disconnectDB();
                    return templateId;
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return templateId;
        }
        /// <summary>
        /// Value type for one rRptTemplate row. type is also 0 when the Type column is missing or
        /// NULL, and insertRptTemplate's comment gives 0 as normal and 1 as alarm pilot. None of
        /// the readers in this class fill tagsLimit, so it stays 0.
        /// </summary>
        public struct RptTemplate
        {
            public int id;
            public string name;
            public string description;
            public int tagsLimit;
            public string imageName;
            public int type;
        }
        public DAO.RptTemplate getTemplateDetailByName(string templateName)
        {
            // Reads one template by name. name is copied from the argument rather than from the
            // column. With no match, every field keeps its default, including a null name and id
            // 0.
            DAO.RptTemplate rst = new DAO.RptTemplate();
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;

                    string queryString = "SELECT * FROM rRptTemplate WHERE TemplateName = ?";

                    cmd = new OleDbCommand(queryString, conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.VarChar, 50);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = templateName;

                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        rst.id = Convert.ToInt32(reader["TemplateId"]);
                        // Convert.ToString turns a NULL Description or ImageName into an empty
                        // string rather than null, whereas getAllTemplatesDetail leaves those
                        // fields null.
                        rst.description = Convert.ToString(reader["Description"]);
                        rst.imageName = Convert.ToString(reader["ImageName"]);
                        if (hasColumn(reader, "Type"))
                        {
                            rst.type = (Convert.IsDBNull(reader["Type"])) ? 0 : Convert.ToInt32(reader["Type"]);
                        }
                        else
                        {
                            rst.type = 0;
                        }
                        rst.name = templateName;
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return rst;
        }
        public List<string> getAllTemplateName()
        {
            // Returns every template name in the engine's order. GetString(0) throws on a NULL
            // name, which ends the method with the names read so far.
            List<string> lstTemplateName = new List<string>();
            
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    
                    //don't join query tables
                    string queryString = "SELECT rRptTemplate.TemplateName FROM rRptTemplate;";

                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string strName = reader.GetString(0);
                        lstTemplateName.Add(strName);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch(Exception e)
            {
                writeLog(e.ToString());
            }
            return lstTemplateName;
        }
        //get the other templates of the same template type.
        //if it is a general type, so analog and accumulator ....etc.
        //if is an event type, just show other event type template.
        public List<DAO.RptTemplate> getOtherSameTypeTemplate(string templateName, int templateType)
        {
            List<DAO.RptTemplate> lstTemplates = new List<DAO.RptTemplate>();

            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    // The WHERE is built in two steps: the type condition is formatted into {0},
                    // while the excluded name stays a positional ? filled below. For templateType
                    // 0, rows with a NULL Type also match; for templateType 2, the text becomes
                    // "... AND ((rRptTemplate.Type)=2));".
                    string queryString = "SELECT * FROM rRptTemplate WHERE (((rRptTemplate.TemplateName)<>?) AND {0});";

                    String typepart;
                    if (templateType == 0)
                    {
                        typepart = string.Format("((rRptTemplate.Type) Is Null Or (rRptTemplate.Type)=0)");
                    }
                    else
                    {
                        typepart = string.Format("((rRptTemplate.Type)={0})", templateType);
                    }

                    queryString = string.Format(queryString, typepart);

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    cmd.Parameters.Add("@templateName", OleDbType.VarWChar).Value = templateName ?? string.Empty;
                    OleDbDataReader reader = cmd.ExecuteReader();
                    // Only name and id are filled; description, image name and type stay at their
                    // defaults.
                    while (reader.Read())
                    {
                        DAO.RptTemplate rst = new DAO.RptTemplate();
                        rst.name = Convert.ToString(reader["TemplateName"]);
                        rst.id = Convert.ToInt32(reader["TemplateId"]);
                        lstTemplates.Add(rst);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstTemplates;
        }
        public List<DAO.RptTemplate> getAllTemplatesDetail()
        {
            // Reads every template with all its fields except tagsLimit. A NULL Description or
            // ImageName leaves the field null, and type is 0 when the Type column is absent or
            // NULL.
            List<DAO.RptTemplate> lstTemplates = new List<DAO.RptTemplate>();

            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;

                    //don't join query tables
                    string queryString = "SELECT * FROM rRptTemplate;";

                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        DAO.RptTemplate trst = new DAO.RptTemplate();
                        trst.id = Convert.ToInt32(reader["TemplateId"]);
                        trst.name = Convert.ToString(reader["TemplateName"]);
                        if (!Convert.IsDBNull(reader["Description"]))
                        {
                            trst.description = Convert.ToString(reader["Description"]);
                        }
                        if (!Convert.IsDBNull(reader["ImageName"]))
                        {
                            trst.imageName = Convert.ToString(reader["ImageName"]);
                        }
                        // Set before the column check, so a table without a Type column still
                        // yields 0.
                        trst.type = 0;
                        if (hasColumn(reader, "Type"))
                        {
                            //Type is null in older templates
                            if (!Convert.IsDBNull(reader["Type"]))
                            {
                                trst.type = Convert.ToInt32(reader["Type"]);
                            }
                            else
                            {
                                trst.type = 0;
                            }
                        }
                        lstTemplates.Add(trst);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstTemplates;
        }

        /// <summary>
        /// Value type for one pODBCSrcEnc row; id holds the row's ProjIdbw, not its DataSourceId.
        /// dbName is filled only for entries whose textData1 is mongodb in any letter case, using a
        /// separate option table.
        /// </summary>
        public struct RptOdbcDataSource
        {
            public int id;
            public int dataSrcId;
            public string dataSrcName;
            public string description;
            public int active;
            public string textData1;
            public int textData2;

            public string dbName;
        }
        public List<DAO.RptOdbcDataSource> getAllOdbcDataSource()
        {
            // Returns every pODBCSrcEnc row. For each MongoDB entry, GetMongoDBDataBaseName runs a
            // nested query on the same connection while this reader is still on that row.
            Utility u = new Utility();
            List<DAO.RptOdbcDataSource> lstOdbcDataSource = new List<RptOdbcDataSource>();

            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT * FROM pODBCSrcEnc;";

                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        DAO.RptOdbcDataSource rODS = new RptOdbcDataSource();
                        // ProjIdbw, DataSourceId and Active are converted without a NULL check, so
                        // a NULL in any of them throws and ends the loop. The nullable text
                        // columns are guarded.
                        rODS.id = Convert.ToInt32(reader["ProjIdbw"]);
                        rODS.dataSrcId = Convert.ToInt32(reader["DataSourceId"]);
                        if (!Convert.IsDBNull(reader["DataSource"]))
                        {
                            rODS.dataSrcName = Convert.ToString(reader["DataSource"]);
                        }
                        if (!Convert.IsDBNull(reader["Description"]))
                        {
                            rODS.description = Convert.ToString(reader["Description"]);
                        }
                        rODS.active = Convert.ToInt32(reader["Active"]);
                        if (!Convert.IsDBNull(reader["TextData1"]))
                        {
                            rODS.textData1 = Convert.ToString(reader["TextData1"]);
                        }
                        if (!Convert.IsDBNull(reader["TextData2"]))
                        {
                            // TextData2 is read as an integer; a NULL leaves the field at 0.
                            rODS.textData2 = Convert.ToInt32(reader["TextData2"]);
                        }

                        // A NULL TextData1 is no MongoDB source. The comparison is
                        // case-insensitive, so "MongoDB" matches too.
                        if (rODS.textData1 != null && rODS.textData1.ToLower() == "mongodb")  //mongodb have other table
                        {
                            rODS.dbName = GetMongoDBDataBaseName(rODS.dataSrcId);
                        }

                        lstOdbcDataSource.Add(rODS);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstOdbcDataSource;
        }
        public List<DAO.RptOdbcDataSource> getActiveOdbcDataSource()
        {
            // Works like getAllOdbcDataSource but keeps only rows whose Active equals 1, so values
            // such as 0 or 2 are excluded.
            Utility u = new Utility();
            List<DAO.RptOdbcDataSource> lstOdbcDataSource = new List<RptOdbcDataSource>();

            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT * FROM pODBCSrcEnc WHERE Active = 1;";

                    cmd = new OleDbCommand(queryString, conn);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        DAO.RptOdbcDataSource rODS = new RptOdbcDataSource();
                        rODS.id = Convert.ToInt32(reader["ProjIdbw"]);
                        rODS.dataSrcId = Convert.ToInt32(reader["DataSourceId"]);
                        if (!Convert.IsDBNull(reader["DataSource"]))
                        {
                            rODS.dataSrcName = Convert.ToString(reader["DataSource"]);
                        }
                        if (!Convert.IsDBNull(reader["Description"]))
                        {
                            rODS.description = Convert.ToString(reader["Description"]);
                        }
                        rODS.active = Convert.ToInt32(reader["Active"]);
                        if (!Convert.IsDBNull(reader["TextData1"]))
                        {
                            rODS.textData1 = Convert.ToString(reader["TextData1"]);
                        }
                        if (!Convert.IsDBNull(reader["TextData2"]))
                        {
                            rODS.textData2 = Convert.ToInt32(reader["TextData2"]);
                        }

                        // The same NULL rule as in getAllOdbcDataSource applies.
                        if (rODS.textData1 != null && rODS.textData1.ToLower() == "mongodb")  //mongodb have other table
                        {
                            rODS.dbName = GetMongoDBDataBaseName(rODS.dataSrcId);
                        }

                        lstOdbcDataSource.Add(rODS);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstOdbcDataSource;
        }

        /// <summary>
        /// Returns the OptionValue of a data source's DBName option, or an empty string when there
        /// is none; if several rows match, the last one read wins. It uses the shared conn field
        /// and opens nothing, so it works only while a caller holds that connection open.
        /// </summary>
        private string GetMongoDBDataBaseName(int DataSourceId)
        {
            // DataSourceId is an int, so concatenating it adds only digits to the SQL.
            string queryString = "select * from pNoSqlODBCSrcOption where DataSourceId = " + DataSourceId + " and OptionKey = 'DBName'";
            OleDbCommand cmd = new OleDbCommand(queryString, conn);
            OleDbDataReader reader = cmd.ExecuteReader();

            string DBName = "";
            while (reader.Read())
            {
                DBName = Convert.ToString(reader["OptionValue"]);
            }
            reader.Close();

            return DBName;
        }

        public bool isRptAlreadyExist(int idbw, string rptName)
        {
            // Reports whether the node already has a config with this name. Any exception makes it
            // return true, so insertRptCfg, which calls it first, returns 0 without inserting when
            // the check itself fails.
            bool isExist = false;
            try
            {
                connectDB();

                //read data
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT rRptCfg.RptName FROM rRptCfg WHERE (((rRptCfg.ProjNodeIdbw)=?) AND ((rRptCfg.RptName)=?));";

                    cmd = new OleDbCommand(queryString, conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = idbw;
                    OleDbParameter param2 = new OleDbParameter("temp2", OleDbType.VarChar, 50);
                    param2.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param2);
                    cmd.Parameters["temp2"].Value = rptName;

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // A row comes back only when RptName equalled the parameter, so any
                        // non-NULL value in it means a match.
                        if (!reader.IsDBNull(0))
                        {
                            isExist = true;
                        }
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                isExist = true;
                writeLog(e.ToString());
            }
            return isExist;
        }
        public void getTimesetStringById(int idbw, int rptid, string format, out List<string> starttimeList, out List<string> endtimeList)
        {
            // Returns a report's time sets as two parallel lists of formatted strings, ordered by
            // rRptTime.Seq. format is any DateTime format string, e.g. "yyyy/MM/dd HH:mm".
            starttimeList = new List<string>();
            endtimeList = new List<string>();
            Utility u = new Utility();
            bool isThai = u.isThaiCalendar();

            try
            {
                connectDB();

                //read data
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT rRptTime.StartTime, rRptTime.Endtime FROM rRptTime INNER JOIN rRptCfg ON (rRptTime.RptId = rRptCfg.RptId) AND (rRptTime.ProjNodeIdbw = rRptCfg.ProjNodeIdbw)" +
                        " WHERE (rRptCfg.ProjNodeIdbw=?) AND (rRptCfg.RptId=?) ORDER BY rRptTime.Seq";

                    cmd = new OleDbCommand(queryString, conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = idbw;
                    OleDbParameter param2 = new OleDbParameter("temp2", OleDbType.Integer, 10);
                    param2.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param2);
                    cmd.Parameters["temp2"].Value = rptid;

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // When Utility reports a Thai calendar, 543 years are subtracted before
                        // formatting, so a stored start in year 2567 is written with year 2024.
                        // Otherwise the stored value is formatted unchanged.
                        if (isThai)
                        {
                            DateTime startDt = reader.GetDateTime(0).AddYears(-543);
                            DateTime endDt = reader.GetDateTime(1).AddYears(-543);

                            starttimeList.Add(startDt.ToString(format));
                            endtimeList.Add(endDt.ToString(format));
                        }
                        else
                        {
                            starttimeList.Add(reader.GetDateTime(0).ToString(format));
                            endtimeList.Add(reader.GetDateTime(1).ToString(format));
                        }
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch(Exception e)
            {
                writeLog(e.ToString());
            }
        }      

        /// <summary>
        /// Tag name and tag type of one rRptTags row.
        /// </summary>
        public struct ReqTagsAndType
        {
            public string szTagName;
            public int nType;
        }
        public List<DAO.ReqTagsAndType> getReqTagsAndTypeById(int idbw, int rptid)
        {
            // Returns a report's tags in rRptTags.Seq order. Because of the join with rRptCfg,
            // tags of a report that has no config row are not returned. GetString and GetInt32
            // throw on a NULL name or type, which ends the list at that row.
            List<DAO.ReqTagsAndType> lstReqTagAndType = new List<DAO.ReqTagsAndType>();

            try
            {
                connectDB();

                //read data
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT rRptTags.TagName, rRptTags.TagType FROM rRptTags INNER JOIN rRptCfg ON (rRptTags.RptId = rRptCfg.RptId) AND (rRptTags.ProjNodeIdbw = rRptCfg.ProjNodeIdbw)" +
                        " WHERE (rRptCfg.ProjNodeIdbw=?) AND (rRptCfg.RptId=?) ORDER BY rRptTags.Seq";

                    cmd = new OleDbCommand(queryString, conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = idbw;
                    OleDbParameter param2 = new OleDbParameter("temp2", OleDbType.Integer, 10);
                    param2.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param2);
                    cmd.Parameters["temp2"].Value = rptid;

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        DAO.ReqTagsAndType myReqTagsAndType = new DAO.ReqTagsAndType();
                        myReqTagsAndType.szTagName = reader.GetString(0);
                        myReqTagsAndType.nType = reader.GetInt32(1);
                        lstReqTagAndType.Add(myReqTagsAndType);
                    }
                    reader.Close();

                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstReqTagAndType;
        }
        public List<string> getNodeList(string projName)
        {
            // Lists the node names of the named project. The @projName marker is bound by position
            // like a ?.
            List<string> nodeList = new List<string>();
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT pNode.NodeName FROM pProject INNER JOIN pNode ON pProject.ProjIdbw = pNode.ProjIdbw WHERE (((pProject.ProjName)=@projName))";
                    cmd = new OleDbCommand(queryString, conn);
                    cmd.Parameters.Add("@projName", System.Data.OleDb.OleDbType.VarWChar).Value = projName;

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        nodeList.Add(Convert.ToString(reader["NodeName"]));
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return nodeList;
        }
        public void getEventList(string projName, string nodeName, out List<int> eventIdList, out List<string> eventList)
        {
            // Fills two parallel lists in which eventIdList[i] is the id of eventList[i]. Both
            // stay empty when the project or node is not found.
            eventList = new List<string>();
            eventIdList = new List<int>();

            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;
                    string queryString = "SELECT pEventLogA.EventLogId, pEventLogA.EventLogName"
                                        + " FROM pProject INNER JOIN (pNode INNER JOIN pEventLogA ON pNode.ProjNodeIdbw = pEventLogA.ProjNodeIdbw) ON pProject.ProjIdbw = pNode.ProjIdbw"
                                        + " WHERE (((pProject.ProjName)=@projName) AND ((pNode.NodeName)=@nodeName));";
                    cmd = new OleDbCommand(queryString, conn);
                    cmd.Parameters.Add("@projName", System.Data.OleDb.OleDbType.VarWChar).Value = projName;
                    cmd.Parameters.Add("@nodeName", System.Data.OleDb.OleDbType.VarWChar).Value = nodeName;

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        eventList.Add(Convert.ToString(reader["EventLogName"]));
                        eventIdList.Add(Convert.ToInt32(reader["EventLogId"]));
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }
        public int getIdbwFromProjNodeName(string projName, string nodeName)
        {
            // Returns the ProjNodeIdbw of the named project and node, or -1 when nothing matches
            // or the query fails. If several rows match, the first one read is used.
            int idbw = -1;
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    OleDbDataReader reader;

                    string queryString = "SELECT pNode.ProjNodeIdbw FROM pProject INNER JOIN pNode ON pProject.ProjIdbw = pNode.ProjIdbw WHERE (((pProject.ProjName)=@projName) AND ((pNode.NodeName)=@nodeName))";
                    cmd = new OleDbCommand(queryString, conn);
                    cmd.Parameters.Add("@projName", System.Data.OleDb.OleDbType.VarWChar).Value = projName;
                    cmd.Parameters.Add("@nodeName", System.Data.OleDb.OleDbType.VarWChar).Value = nodeName;

                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        idbw = reader.GetInt32(0);
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return idbw;
        }

        /// <summary>
        /// Inserts a new report config and returns its RptId. 0 means a config with that name
        /// already exists on the node, or the existence check failed. -1 means the database could
        /// not be opened or written. Description is not among the inserted columns.
        /// </summary>
        public int insertRptCfg(int idbw, string rptName, int templateId, int nInter, int nSpeTimeFmt, int multiTimeOffset, int fileType, int attachmentType, string mailto, string ccto, int priority, int alarmSymbol, string filterStr, string odbcDataSrc, int odbcDataSrcId, int DecimalPlace, int lastType, int SendMailWhenManully)
        {
            // The existence check opens and closes its own connection before this method opens
            // one.
            if (isRptAlreadyExist(idbw, rptName))
            {
                return 0;
            }

            int rptid = 0;
            // connectDB is outside any try here, so a failed open throws to the caller. The else
            // branch below runs only if Open returns without reaching the Open state.
            connectDB();
            if (conn.State == System.Data.ConnectionState.Open)
            {
                string queryString = string.Format("INSERT INTO rRptCfg (ProjNodeIdbw, RptName, TemplateId, TimeInterval, SpeTimeFmt, MultiTimeOffset, FileType, LastValue, AttachmentType, Mailto, CCto, Priority, AlarmSymbol, Filter, OdbcDataSrc, DataSourceId, DecimalPlace, SendMailWhenManully) " +
                                                "Values (@ProjNodeIdbw, @RptName, @TemplateId, @TimeInterval, @SpeTimeFmt, @MultiTimeOffset, @FileType, @LastValue, @AttachmentType, @Mailto, @CCto, @Priority, @AlarmSymbol, @Filter, @OdbcDataSrc, @DataSourceId, @DecimalPlace, @SendMailWhenManully)");

                OleDbCommand cmd = new OleDbCommand(queryString, conn);

                cmd.Connection = conn;
                // OLE DB binds by position, so these Adds must follow the column order of the
                // VALUES list; the parameter names play no part in the binding.
                cmd.Parameters.Add("@ProjNodeIdbw", OleDbType.Integer).Value = idbw;
                cmd.Parameters.Add("@RptName", OleDbType.VarWChar).Value = rptName;
                cmd.Parameters.Add("@TemplateId", OleDbType.Integer).Value = templateId;
                cmd.Parameters.Add("@Interval", OleDbType.Integer).Value = nInter;
                cmd.Parameters.Add("@SpeTimeFmt", OleDbType.Integer).Value = nSpeTimeFmt;
                cmd.Parameters.Add("@MultiTimeOffset", OleDbType.Integer).Value = multiTimeOffset;
                cmd.Parameters.Add("@FileType", OleDbType.Integer).Value = fileType;
                // Sentinel values become NULL: lastType -1 stores a NULL LastValue, odbcDataSrcId
                // 0 stores a NULL DataSourceId, and DecimalPlace -1 stores a NULL DecimalPlace.
                // For example, a DecimalPlace of 0 is stored as 0.
                if (lastType == -1)
                {
                    cmd.Parameters.Add("@LastValue", OleDbType.Integer).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("@LastValue", OleDbType.Integer).Value = lastType;
                }

                //auto mailer
                cmd.Parameters.Add("@AttachmentType", OleDbType.Integer).Value = attachmentType;
                cmd.Parameters.Add("@Mailto", OleDbType.VarWChar).Value = mailto;
                cmd.Parameters.Add("@CCto", OleDbType.VarWChar).Value = ccto;
                cmd.Parameters.Add("@Priority", OleDbType.Integer).Value = priority;
                cmd.Parameters.Add("@AlarmSymbol", OleDbType.Integer).Value = alarmSymbol;
                cmd.Parameters.Add("@Filter", OleDbType.VarWChar).Value = filterStr;
                cmd.Parameters.Add("@OdbcDataSrc", OleDbType.VarWChar).Value = odbcDataSrc;
                if (odbcDataSrcId == 0)
                {
                    cmd.Parameters.Add("@DataSourceId", OleDbType.Integer).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("@DataSourceId", OleDbType.Integer).Value = odbcDataSrcId;
                }
                if (DecimalPlace == -1)
                {
                    cmd.Parameters.Add("@DecimalPlace", OleDbType.Integer).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("@DecimalPlace", OleDbType.Integer).Value = DecimalPlace;
                }

                cmd.Parameters.Add("@SendMailWhenManully", OleDbType.Integer).Value = SendMailWhenManully;

                try
                {
                    cmd.ExecuteNonQuery();

                    // RptId is read back by node and name. The existence check above makes that
                    // pair unique for rows added through this method, so the matching row is the
                    // one just inserted.
                    cmd = new OleDbCommand("SELECT RptId FROM rRptCfg WHERE ProjNodeIdbw = ? AND RptName = ?", conn);
                    OleDbParameter param = new OleDbParameter("temp", OleDbType.Integer, 10);
                    param.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param);
                    cmd.Parameters["temp"].Value = idbw;
                    OleDbParameter param2 = new OleDbParameter("temp2", OleDbType.VarChar, 50);
                    param2.Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.Add(param2);
                    cmd.Parameters["temp2"].Value = rptName;

                    OleDbDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        rptid = reader.GetInt32(0);
                    }

                    disconnectDB();
                }
                catch (Exception e)
                {
                    writeLog(e.ToString());
                    disconnectDB();
                    // -1 signals that the insert or the read-back threw.
                    rptid = -1;
                }
            }
            else
            {
                writeLog("Can't Open Mdb.");
                rptid = -1;
            }

            return rptid;
        }

        public bool insertRptTags(int idbw, int rptId, List<string> lstTags, List<int> lstType)
        {
            // Inserts one rRptTags row per tag, pairing lstTags[i] with lstType[i], so lstType
            // must have at least as many entries as lstTags. Each insert is attempted on its own:
            // a failed row is logged and makes result false, and the remaining rows are still
            // inserted. Rows already written stay in the table.
            bool result = true;
            connectDB();
            if (conn.State == System.Data.ConnectionState.Open)
            {
                int count = 0;
                string queryString = "INSERT INTO rRptTags (ProjNodeIdbw, RptId, TagName, TagType) " +
                                    "Values (@ProjNodeIdbw, @RptId, @TagName, @TagType)";

                foreach (string stTag in lstTags)
                {
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ProjNodeIdbw", OleDbType.Integer).Value = idbw;
                    cmd.Parameters.Add("@RptId", OleDbType.Integer).Value = rptId;
                    cmd.Parameters.Add("@TagName", OleDbType.VarWChar).Value = stTag;
                    cmd.Parameters.Add("@TagType", OleDbType.Integer).Value = lstType[count++];

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        writeLog(e.ToString());
                        result = false;
                    }


                }
                disconnectDB();
            }
            else
            {
                writeLog("Can't Open Mdb.");
                result = false;
            }
            return result;
        }
        public bool insertRptTimesets(int idbw, int rptId, List<DateTime> starttimeList, List<DateTime> endtimeList)
        {
            // Lists of different lengths are rejected before the database is opened, so nothing is
            // written; for example, three starts with two ends returns false.
            if (starttimeList.Count != endtimeList.Count)
            {
                return false;
            }

            bool result = true;
            connectDB();
            if (conn.State == System.Data.ConnectionState.Open)
            {

                string queryString = "INSERT INTO rRptTime (ProjNodeIdbw, RptId, StartTime, EndTime) " +
                                        "Values (@ProjNodeIdbw, @RptId, @StartTime, @EndTime)";

                // Each time set is inserted on its own. A failure is logged and makes the result
                // false, but the remaining inserts still run.
                for (int i = 0; i < starttimeList.Count; i++)
                {
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ProjNodeIdbw", OleDbType.Integer).Value = idbw;
                    cmd.Parameters.Add("@RptId", OleDbType.Integer).Value = rptId;
                    // starttimeList[i] and endtimeList[i] form one rRptTime row.
                    cmd.Parameters.Add("@StartTime", OleDbType.DBTimeStamp).Value = starttimeList[i];
                    cmd.Parameters.Add("@EndTime", OleDbType.DBTimeStamp).Value = endtimeList[i];

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        writeLog(e.ToString());
                        result = false;
                    }
                }
                disconnectDB();
            }
            else
            {
                writeLog("Can't Open Mdb.");
                result = false;
            }
            return result;
        }

        //templateType: 0:normal, 1: alarm pilot
        public bool insertRptTemplate(string templateName, string description, int tagsLimit, string imageName, int templateType)
        {
            // Returns false when the database cannot be opened or the insert throws. The
            // parameters bind in Add order, matching the VALUES list.
            bool result = true;
            connectDB();
            if (conn.State == System.Data.ConnectionState.Open)
            {
                string queryString = "INSERT INTO rRptTemplate (TemplateName, Description, TagsLimit, ImageName, Type) Values (@TemplateName, @Description, @TagsLimit, @ImageName, @Type)";

                OleDbCommand cmd = new OleDbCommand(queryString, conn);

                cmd.Connection = conn;
                cmd.Parameters.Add("@TemplateName", OleDbType.VarWChar).Value = templateName;
                cmd.Parameters.Add("@Description", OleDbType.VarWChar).Value = description;
                cmd.Parameters.Add("@TagsLimit", OleDbType.Integer).Value = tagsLimit;
                cmd.Parameters.Add("@ImageName", OleDbType.VarWChar).Value = imageName;
                cmd.Parameters.Add("@Type", OleDbType.Integer).Value = templateType;

                try
                {
                    cmd.ExecuteNonQuery();
                    disconnectDB();
                }
                catch (Exception e)
                {
                    writeLog(e.ToString());
                    disconnectDB();
                    result = false;
                }
            }
            else
            {
                writeLog("Can't Open Mdb.");
                result = false;
            }
            return result;
        }
        public void deleteFromTable(string tableName, int idbw, int rptid)
        {
            // Deletes a report's rows from the named table by node id and report id, so the table
            // must have ProjNodeIdbw and RptId columns. ExecuteReader().Close() runs the DELETE
            // and releases its reader. Errors are only logged, and callers get no result.
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "DELETE FROM " + tableName + " WHERE ProjNodeIdbw=" + idbw + " AND RptId=" + rptid;

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);

                    cmd.ExecuteReader().Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }
        public void deleteRptAllTags(int idbw, int rptid)
        {
            // Removes every rRptTags row of one report; ids are ints, so the concatenated SQL
            // holds only numbers.
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "DELETE FROM rRptTags WHERE ProjNodeIdbw=" + idbw + " AND RptId=" + rptid;

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);

                    cmd.ExecuteReader().Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }
        public void deleteRptAllTimesets(int idbw, int rptid)
        {
            // Removes every rRptTime row of one report; ids are ints, so the concatenated SQL
            // holds only numbers.
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "DELETE FROM rRptTime WHERE ProjNodeIdbw=" + idbw + " AND RptId=" + rptid;

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);

                    cmd.ExecuteReader().Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }
        public void deleteTemplateByTemplateName(string templateName)
        {
            Utility u = new Utility();
            // Deletes every template with the given name. Configs in rRptCfg that use its id are
            // not touched here; updateInuseTemplate can move them to another id.
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "DELETE FROM rRptTemplate WHERE (TemplateName = @templateName)";

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);

                    cmd.Parameters.Add("@templateName", System.Data.OleDb.OleDbType.VarWChar).Value = templateName;

                    cmd.ExecuteReader().Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }
        public bool updateInuseTemplate(int oldTemplateId, int newTemplateId)
        {
            // Moves every config that uses oldTemplateId to newTemplateId. The AddWithValue calls
            // must match the placeholder order, new id first. true means the statement ran, even
            // if it changed no rows.
            bool result = false;
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "UPDATE rRptCfg SET TemplateId=@NewTemplateId WHERE TemplateId=@OldTemplateId";

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    cmd.Parameters.AddWithValue("@NewTemplateId", newTemplateId);
                    cmd.Parameters.AddWithValue("@OldTemplateId", oldTemplateId);
                    cmd.ExecuteNonQuery();

                    disconnectDB();
                    result = true;
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return result;
        }

        //rststus: 1 record exist, edit
        //rststus: -1 error
        public int updateCfgRec(int idbw, int rptid, string name, int tid, string desc, int inter, int nSpeTimeFmt, int multimeOffset, int fileType, int attachmentType, string mailto, string ccto, int priority, int alarmSymbol, string filterStr, string odbcDataSrc, int odbcDataSrcId, int DecimalPlace, int lastType, int SendMailWhenManully)
        {
            // Rewrites every editable column of one report config. It returns 1 on success and -1
            // when the database could not be opened or the update threw; a report id that matches
            // no row still returns 1.
            Utility u = new Utility();
            int result = -1;
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "UPDATE rRptCfg SET RptName=@RptName, TemplateId=@TemplateID, Description=@Description, TimeInterval=@TimeInterval, SpeTimeFmt=@SpeTimeFmt" +
                        ", MultiTimeOffset = @MultiTimeOffset, FileType = @FileType, AttachmentType = @AttachmentType, Mailto = @Mailto, CCto = @CCto, Priority = @Priority, AlarmSymbol = @AlarmSymbol, Filter = @Filter, OdbcDataSrc = @OdbcDataSrc " +
                        ", DataSourceId = @DataSourceId , DecimalPlace = @DecimalPlace, LastValue = @LastValue" +
                        ", SendMailWhenManully=@SendMailWhenManully";

                    // idbw and rptid are ints, so appending them to the WHERE adds only digits.
                    queryString += " WHERE ProjNodeIdbw=" + idbw
                        + " AND RptId=" + rptid;
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    // Values are bound in Add order, which must match the order of the @ markers
                    // in the SET list; the names given here are not matched against the SQL.
                    cmd.Parameters.AddWithValue("@RptName", name);
                    cmd.Parameters.AddWithValue("@TemplateId", tid);
                    cmd.Parameters.AddWithValue("@Description", desc);
                    cmd.Parameters.AddWithValue("@TimeInterval", inter);
                    cmd.Parameters.AddWithValue("@SpeTimeFmt", nSpeTimeFmt);

                    cmd.Parameters.AddWithValue("@MultiTimeOffset", multimeOffset);
                    cmd.Parameters.AddWithValue("@FileType", fileType);
                    cmd.Parameters.AddWithValue("@AttachmentType", attachmentType);
                    cmd.Parameters.AddWithValue("@Mailto", mailto);
                    cmd.Parameters.AddWithValue("@CCto", ccto);
                    cmd.Parameters.AddWithValue("@Priority", priority);
                    cmd.Parameters.AddWithValue("@AlarmSymbol", alarmSymbol);
                    cmd.Parameters.AddWithValue("@Filter", filterStr);
                    // The NULL rules differ from insertRptCfg. An empty or null odbcDataSrc
                    // becomes NULL, an id of 0 or less becomes NULL, and a DecimalPlace below 1
                    // becomes NULL, so 0 is stored as NULL here but as 0 by insertRptCfg. A
                    // lastType of -1 gives NULL in both.
                    if (string.IsNullOrEmpty(odbcDataSrc))
                    {
                        cmd.Parameters.AddWithValue("@OdbcDataSrc", System.DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@OdbcDataSrc", odbcDataSrc);
                    }
                    if (odbcDataSrcId > 0)
                    {
                        cmd.Parameters.AddWithValue("@DataSourceId", odbcDataSrcId);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@DataSourceId", System.DBNull.Value);
                    }
                    if (DecimalPlace >= 1)
                    {
                        cmd.Parameters.AddWithValue("@DecimalPlace", DecimalPlace);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@DecimalPlace", System.DBNull.Value);
                    }
                    if (lastType != -1)
                    {
                        cmd.Parameters.AddWithValue("@LastValue", lastType);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@LastValue", System.DBNull.Value);
                    }
                    cmd.Parameters.AddWithValue("@SendMailWhenManully", SendMailWhenManully);

                    cmd.ExecuteNonQuery();
                    disconnectDB();
                    result = 1;
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return result;
        }
        public bool updateTemplateDetailsById(int templateId, string templateName, string description, string imageName, int templateType)
        {
            // Updates the name, description, image name and type of one template by id. true means
            // the statement ran, not that a row with that id existed.
            bool result = false;
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string queryString = "UPDATE rRptTemplate SET TemplateName=@TemplateName, Description=@Description, ImageName=@ImageName, Type=@TemplateType WHERE TemplateId=" + templateId;

                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    cmd.Parameters.AddWithValue("@TemplateName", templateName);
                    cmd.Parameters.AddWithValue("@Description", description);
                    cmd.Parameters.AddWithValue("@ImageName", imageName);
                    cmd.Parameters.AddWithValue("@Type", templateType);
                    cmd.ExecuteNonQuery();

                    disconnectDB();
                    result = true;
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return result;
        }

        private void connectDB()
        {
            // Creates a new OleDbConnection on the Jet 4.0 provider for szMdbPath, stores it in
            // conn and opens it. On failure it logs the connection string and the error through
            // Utility, then rethrows. Callers whose connectDB call sits inside a try therefore log
            // the error again through writeLog.
            Utility u = new Utility();
            string connDBStr = "";
            try
            {
                connDBStr = "Provider=Microsoft.Jet.OLEDB.4.0;data source=" + szMdbPath;
                conn = new OleDbConnection(connDBStr);
                conn.Open();
            }
            catch (Exception e)
            {
                u.writeLog(connDBStr);
                u.writeLog("connectDB error:" + e.ToString());
                throw e;
            }
        }
        private void disconnectDB()
        {
            try
            {
                // Closes the connection last stored in conn by connectDB; errors are rethrown to
                // the caller.
                conn.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public void writeLog(string msg)
        {
            // Appends one line made of the local time, "(mdb) - " and the message to szLogPath,
            // creating the file if needed. The writer is disposed after each line, so every call
            // reopens the file.
            using (StreamWriter sw = File.AppendText(szLogPath))
            {
                sw.WriteLine(DateTime.Now + "(mdb) - " + msg);
            }
        }

        public List<string> getUserPwd(string user)
        {
            // Reads a user's row from pUserPassword and returns four strings in this order:
            // Password, Password2, a hex string built from 128 Area columns, and CRC. With no
            // matching user, the list is empty.
            Utility u = new Utility();
            List<string> lstUserInfo = new List<string>();
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    string sID = string.Empty;
                    OleDbCommand cmd = new OleDbCommand("SELECT * FROM pUserPassword WHERE (UserName = @userName)", conn);
                    cmd.Parameters.Add("@userName", System.Data.OleDb.OleDbType.VarWChar).Value = user;
                    OleDbDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        string areaStr = string.Empty;
                        // Column names are zero-padded to three digits: i = 7 reads Area007, i =
                        // 42 reads Area042, and i = 127 reads Area127.
                        for (int i = 0; i < 128; i++)
                        {
                            if (i < 10)
                            {
                                areaStr = "Area00" + i.ToString();
                            }
                            else if (i < 100)
                            {
                                areaStr = "Area0" + i.ToString();
                            }
                            else
                            {
                                areaStr = "Area" + i.ToString();
                            }

                            // Each value is cast to a byte, and BitConverter.ToString renders it
                            // as two upper-case hex digits, so 10 gives "0A" and 255 gives "FF". A
                            // value above 255 keeps only its low byte, so 300 gives "2C". The 128
                            // pairs make a 256-character string.
                            int val = Convert.ToInt32(reader[areaStr]);
                            
                            //instead of BCDConvert tool.
                            string hexDigit = BitConverter.ToString(new byte[1] { (byte)val });

                            if (val <= 15)
                            {
                                sID += hexDigit;
                            }
                            else
                            {
                                sID += hexDigit;
                            }
                        }
                        lstUserInfo.Add(Convert.ToString(reader["Password"]));
                        lstUserInfo.Add(Convert.ToString(reader["Password2"]));
                        lstUserInfo.Add(Convert.ToString(sID));
                        lstUserInfo.Add(Convert.ToString(reader["CRC"]));
                    }
                    reader.Close();
                    disconnectDB();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
            return lstUserInfo;
        }

        #region for update i/nreporter tool 1532 to 1612
        public void UpdateRptName(Dictionary<int, string> dic)
        {
            // Renames reports from a map of RptId to new name, reusing one command for every
            // entry. The WHERE filters on RptId alone, so rows with that id under every node are
            // renamed. A failed entry is logged and the loop continues with the next one.
            try
            {
                connectDB();

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    OleDbCommand cmd;
                    string queryString = "Update rRptCfg set RptName = @RptName where RptId = @RptId";
                    cmd = new OleDbCommand(queryString, conn);

                    foreach (var item in dic)
                    {
                        // Clearing keeps exactly two parameters on the reused command, bound by
                        // position: name first, then id.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@RptName", System.Data.OleDb.OleDbType.VarWChar).Value = item.Value;
                        cmd.Parameters.Add("@RptId", System.Data.OleDb.OleDbType.Integer).Value = item.Key;
                        try
                        {
                            cmd.ExecuteNonQuery();

                        }
                        catch (Exception e)
                        {
                            writeLog(e.ToString());
                        }

                    }

                    disconnectDB();
                }

            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }
        #endregion
    }
}
