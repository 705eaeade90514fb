using System;
using System.Globalization;
using System.IO;
using ADODB;
using ASPVCOBJLib;
using DatabaseManager;
using Receiver;

namespace ElviRio
{
    /// <summary>
    /// The program's shared helpers (Callee.i) and its global values (gval).
    /// </summary>
    class Callee
    {
        private static Callee _instance;
        public static Callee i
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Callee();
                }
                return _instance;
            }
        }

        public global_val gval = new global_val();

        /// <summary>
        /// Parses the argument
        /// "ReportID:types:begin:shift index:printer:orientation:copies:file", where types is the
        /// report type (1 shift, 2 daily, 3 monthly) followed by the outputs (HTML, CSV, XLS, PRT,
        /// PRT_LOCAL; at most five), all comma-separated; begin is the report's date, yyyyMMdd;
        /// printer is the spool file of PRT; file, the rest of the argument, is the output file.
        /// Example: "1:1,HTML,CSV:20240503:2:/tmp/r.prt:0:1:/tmp/out/report".
        /// Returns 0, or a negative number for the first field that is wrong.
        /// </summary>
        public int ChkCommandFormat(string cmd, ref int rptid, ref string fName, ref DateTime curDate, ref int rptType,
            ref int shiftIdx, ref string fPrtName, ref int orient, ref int nbrOfPrt)
        {
            string[] arr = cmd.Trim().Trim('"').Split(new char[] { ':' }, 8);
            if (arr.Length < 8)
            {
                return -1;
            }
            if (!int.TryParse(arr[0], out rptid) || rptid <= 0)
            {
                return -2;
            }

            string[] types = arr[1].Split(',');
            if (!int.TryParse(types[0], out rptType) || rptType < 1 || rptType > 3
                || types.Length < 2 || types.Length - 1 > gval.cmdTypeArr.Length)
            {
                return -3;
            }
            gval.nbrCmdType = types.Length - 1;
            for (int k = 1; k < types.Length; k++)
            {
                gval.cmdTypeArr[k - 1] = types[k].Trim().ToUpper();
            }

            if (!TryGetDate(arr[2], "yyyyMMdd", out curDate))
            {
                return -4;
            }
            if (!int.TryParse(arr[3], out shiftIdx) || shiftIdx < 0 || (rptType == 1 && shiftIdx == 0))
            {
                return -5;
            }
            fPrtName = arr[4];
            if (!int.TryParse(arr[5], out orient) || !int.TryParse(arr[6], out nbrOfPrt))
            {
                return -6;
            }
            fName = arr[7].Trim();
            if (fName.Length == 0)
            {
                return -7;
            }
            return 0;
        }

        /// <summary>
        /// isDBCS is true when the system's ANSI code page is a double-byte one (Japanese,
        /// Chinese, Korean).
        /// </summary>
        public void ChkIsDBCS(ref bool isDBCS)
        {
            int cp = CultureInfo.CurrentCulture.TextInfo.ANSICodePage;
            isDBCS = cp == 932 || cp == 936 || cp == 949 || cp == 950;
        }

        /// <summary>
        /// Fills the texts of the outputs from the host's message catalogue.
        /// </summary>
        public void GetTextStr()
        {
            AspMsg msg = new AspMsg();
            gval.TextMsg456 = msg.GetTextMsg(456);
            gval.TextMsg872 = msg.GetTextMsg(872);
            gval.TextMsg873 = msg.GetTextMsg(873);
            gval.TextMsg874 = msg.GetTextMsg(874);
            gval.TextMsg875 = msg.GetTextMsg(875);
            gval.TextMsg890 = msg.GetTextMsg(890);
            gval.TextMsg892 = msg.GetTextMsg(892);
            gval.TextMsg893 = msg.GetTextMsg(893);
            gval.TextMsg894 = msg.GetTextMsg(894);
            gval.TextMsg1561 = msg.GetTextMsg(1561);
            gval.TextMsg1569 = msg.GetTextMsg(1569);
            gval.TextMsg1571 = msg.GetTextMsg(1571);
            gval.TextMsg1576 = msg.GetTextMsg(1576);
            gval.TextMsg1588 = msg.GetTextMsg(1588);
            gval.TextMsg1661 = msg.GetTextMsg(1661);
            gval.TextMsg1669 = msg.GetTextMsg(1669);
            gval.TextMsg1671 = msg.GetTextMsg(1671);
            gval.TextMsg1737 = msg.GetTextMsg(1737);
            gval.TextMsg1999 = msg.GetTextMsg(1999);
            // The pages are written in UTF-8, which needs no font of the code page.
            gval.CharFont = "";
        }

        /// <summary>
        /// The report's data source: the row of pODBCSrc(Enc) whose DataSourceId is dataSourceID
        /// gives its ODBC data source (DataSource) and its type by name (TextData1, into
        /// gval.PDbType); without one, the default Access source gval.sqlConnectDataDefault.
        /// dataSType is the date delimiter of its SQL.
        /// </summary>
        public string ChkPDataSource(int dataSourceID, Connection bwcfg, Recordset rsRec, ref string dataFilePath,
            ref string dataSType, ref bool bAccess, ref bool bMS)
        {
            string conn = gval.sqlConnectDataDefault;
            gval.PDbType = DatabaseManager.DbType.DBTYPE_ACCESS;
            dataFilePath = "";
            if (dataSourceID >= 0)
            {
                try
                {
                    rsRec.Open("SELECT DataSourceId, DataSource, TextData1 FROM " + Util.GetODBCTableName(), bwcfg,
                        CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);
                    while (!rsRec.EOF)
                    {
                        if (Convert.ToInt32(rsRec.Fields["DataSourceId"].Value) == dataSourceID)
                        {
                            dataFilePath = Convert.ToString(rsRec.Fields["DataSource"].Value);
                            conn = "DSN=" + dataFilePath;
                            switch (Convert.ToString(rsRec.Fields["TextData1"].Value).Replace(" ", "").ToUpper())
                            {
                                case "MSSQL":
                                case "SQLSERVER":
                                    gval.PDbType = DatabaseManager.DbType.DBTYPE_SQL;
                                    break;
                                case "MYSQL":
                                    gval.PDbType = DatabaseManager.DbType.DBTYPE_MYSQL;
                                    break;
                                case "ORACLE":
                                    gval.PDbType = DatabaseManager.DbType.DBTYPE_ORACLE;
                                    break;
                                case "POSTGRESQL":
                                    gval.PDbType = DatabaseManager.DbType.DBTYPE_POSTGRESQL;
                                    break;
                                case "MONGODB":
                                    gval.PDbType = DatabaseManager.DbType.DBTYPE_MONGODB;
                                    break;
                            }
                            break;
                        }
                        rsRec.MoveNext();
                    }
                }
                catch (Exception ex)
                {
                    WaLogger.Instance.Warn("[ChkPDataSource] " + ex.Message);
                }
                finally
                {
                    if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                    {
                        rsRec.Close();
                    }
                }
            }

            bAccess = gval.PDbType == DatabaseManager.DbType.DBTYPE_ACCESS;
            bMS = gval.PDbType == DatabaseManager.DbType.DBTYPE_SQL;
            dataSType = bAccess ? "#" : "'";
            return conn;
        }

        /// <summary>
        /// The password of user in pUserPassword, or "" when there is none.
        /// </summary>
        public string GetPassword(string user, Connection bwcfg)
        {
            Recordset rs = new Recordset();
            try
            {
                rs.Open("SELECT UserName, Password FROM pUserPassword", bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);
                while (!rs.EOF)
                {
                    if (string.Equals(Convert.ToString(rs.Fields["UserName"].Value), user, StringComparison.OrdinalIgnoreCase))
                    {
                        return Convert.ToString(rs.Fields["Password"].Value);
                    }
                    rs.MoveNext();
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Warn("[GetPassword] " + ex.Message);
            }
            finally
            {
                if (rs.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rs.Close();
                }
            }
            return "";
        }

        public string GetPDbCol(string key)
        {
            return gval.GetPDbCol(key);
        }

        public string AddLeadingZero2(int n)
        {
            return n < 10 && n >= 0 ? "0" + n : n.ToString();
        }

        public string AddLeadingZero2(string s)
        {
            return (s ?? "").PadLeft(2, '0');
        }

        /// <summary>
        /// Year (four digits), month and day of date, read in the format fmt.
        /// </summary>
        public void DateYYMMDD(string date, string fmt, ref string yy, ref string mm, ref string dd)
        {
            DateTime dt;
            if (TryGetDate(date, fmt, out dt))
            {
                yy = dt.Year.ToString();
                mm = dt.Month.ToString();
                dd = dt.Day.ToString();
            }
        }

        public int GetLastDay(int month, int year)
        {
            return DateTime.DaysInMonth(year, month);
        }

        public bool TryGetDate(string s, string fmt, out DateTime dt)
        {
            return DateTime.TryParseExact(s, fmt, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        /// <summary>
        /// The slot of timeArr (1..nbrTime) that a row's time falls in, searched from timeIdx on:
        /// LogTime against "HH:mm-HH:mm" slots (report types 1 and 2, a slot may pass midnight),
        /// LogDate's day against the day numbers (type 3). 0 when it falls in none.
        /// </summary>
        public int ChkTimeZone(int rptType, dynamic value, string[] timeArr, int timeIdx, int nbrTime, DateTime curDate, bool bAccess)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            if (timeIdx < 1)
            {
                timeIdx = 1;
            }
            if (rptType == 3)
            {
                DateTime day;
                if (value is DateTime)
                {
                    day = value;
                }
                else if (!TryGetDate((string)value, bAccess ? "MM/dd/yyyy" : "yy/MM/dd", out day))
                {
                    return 0;
                }
                return day.Day >= timeIdx && day.Day <= nbrTime ? day.Day : 0;
            }

            TimeSpan t;
            if (value is DateTime)
            {
                t = ((DateTime)value).TimeOfDay;
            }
            else if (!TimeSpan.TryParse((string)value, out t))
            {
                return 0;
            }
            for (int k = timeIdx; k <= nbrTime; k++)
            {
                string[] s = timeArr[k].Split('-');
                TimeSpan st, ed;
                if (s.Length < 2 || !TimeSpan.TryParse(s[0], out st) || !TimeSpan.TryParse(s[1], out ed))
                {
                    continue;
                }
                ed = ed.Add(TimeSpan.FromSeconds(59));
                bool inSlot = st <= ed ? (t >= st && t <= ed) : (t >= st || t <= ed);
                if (inSlot)
                {
                    return k;
                }
            }
            return 0;
        }

        /// <summary>
        /// fName when no such file exists, else the first free "name_n.ext".
        /// </summary>
        public string GetUniqueFilename(string fName)
        {
            string ext = Path.GetExtension(fName);
            string stem = fName.Substring(0, fName.Length - ext.Length);
            string name = fName;
            for (int n = 1; File.Exists(name); n++)
            {
                name = stem + "_" + n + ext;
            }
            return name;
        }
    }
}
