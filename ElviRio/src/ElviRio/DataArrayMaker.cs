/*
 * Builds the arrays a report view is filled from: a descriptor for each tag column of a report,
 * summary check flags and shift timing, the dates or months that hold data, slot labels, and
 * per-slot aggregated tag values. Init must run first, storing the shared connection dictionary
 * and two caller-owned recordsets; MakeColArr, MakeSumArr, MakeDateArr and MakeTimeArr each start
 * with AssertInit. Configuration queries go through rsRec on the bwcfg connection and data queries
 * through rsData on the bwpdata connection, each opened forward-only and read-only and closed in a
 * finally block, so the two recordsets serve one query at a time. Outputs chain: MakeSumArr yields
 * the shift and interval values MakeTimeArr takes, and MakeValArr splits the column strings from
 * MakeColArr and walks the slot labels from MakeTimeArr. Arrays are 1-based, with index 0 unused
 * or reserved for the time column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using ADODB;

using WEBDOBJLib;
using Receiver;

namespace ElviRio
{
    /// <summary>
    /// Keeps recordsets, connections and scratch lists as instance state, so one instance serves
    /// one sequence of report queries at a time; the static i property hands out a shared instance,
    /// though the public constructor still allows separate ones.
    /// </summary>
    public class DataArrayMaker
    {
        #region INSTANCE
        /// <summary>
        /// Backing field for i; stays null until i is first read.
        /// </summary>
        private static DataArrayMaker _instance;
        /// <summary>
        /// Returns the shared instance, creating it with the public constructor on first access;
        /// that instance has no connections until a caller passes them through Init.
        /// </summary>
        public static DataArrayMaker i
        {
            get
            {
                // INSTANCE CHECKER
                if (_instance == null)
                {
                    _instance = new DataArrayMaker();
                }

                return _instance;

            } // end getter

        } // end prop
        #endregion // INSTANCE

        #region members

        private Iwebdraw _webdobj;
        /// <summary>
        /// Config-side recordset supplied by Init and opened against _bwcfg by ChkTagTitle,
        /// MakeColArr and MakeSumArr; each of them closes it in finally so the next query finds it
        /// closed.
        /// </summary>
        private ADODB.Recordset rsRec;
        /// <summary>
        /// Data-side recordset supplied by Init and opened against _bwpdata by MakeDateArr and
        /// _MakeValArr, again closed in finally after every query.
        /// </summary>
        private ADODB.Recordset rsData;

        // unify to aggregate para/objs
        private System.Collections.Generic.Dictionary<string, Connection> _ados = null;
        /// <summary>
        /// Configuration connection taken from the dictionary under ADOKey.BwCfg; Init fails
        /// without it.
        /// </summary>
        private Connection _bwcfg = null;
        /// <summary>
        /// Data connection under ADOKey.BwPData; it may stay null after a successful Init when the
        /// configured PDbType is MongoDB.
        /// </summary>
        private Connection _bwpdata = null;
        
        /// <summary>
        /// Holds the raw LogDate values of one MakeDateArr call; it is cleared before the query and
        /// again after the labels are built, so nothing carries over between calls.
        /// </summary>
        private System.Collections.Generic.List<dynamic> _dates = null;                   // multi reuse

        /// <summary>
        /// Set by Init; AssertInit throws while it is false.
        /// </summary>
        private bool _beInit;

        //prealloc
        private System.Collections.Generic.List<TimeSpan> _lhs = null;
        /// <summary>
        /// Scratch lists for ls, kept as fields and cleared at the start of every ls call instead
        /// of being allocated per comparison; pairs with _lhs.
        /// </summary>
        private System.Collections.Generic.List<TimeSpan> _rhs = null;
        #endregion // members

        #region life cycle
        /// <summary>
        /// Leaves the instance uninitialised: no connection or recordset is set until Init runs.
        /// </summary>
        public DataArrayMaker()
        {
            _bwcfg = null;
            _beInit = false;        // when init succeed

            _webdobj = new webdraw();
            _dates = new List<object>();

            _lhs = new List<TimeSpan>();
            _rhs = new List<TimeSpan>();
        }
        #endregion // life cycle

        #region public methods
        // effect :
        //      make local objects
        public void Init(ref System.Collections.Generic.Dictionary<string, Connection> ados, ref ADODB.Recordset rsRec, ref ADODB.Recordset rsData)
        {
            // Keeps references to the caller's recordsets and dictionary; nothing is opened here,
            // so the caller still owns those objects and their connections.
            this.rsRec = rsRec;
            this.rsData = rsData;
            _ados = ados;

            // A missing key and a key mapped to null both count as failure, leaving the instance
            // unusable so later AssertInit calls throw.
            if (!_ados.TryGetValue(ADOKey.BwCfg, out _bwcfg)
                || _bwcfg == null)
            {
                WaLogger.Instance.Error("[DataArrayMaker] cannot open bwcfg(mdb)");
                this._beInit = false;
                return;
            }
            // Marks success as soon as the config connection exists; the data-connection check
            // below can still turn it back to false.
            _beInit = true;

            if (!_ados.TryGetValue(ADOKey.BwPData, out _bwpdata)
                    || _bwpdata == null)
            {
                // With a MongoDB data store no ADO data connection is expected, so Init still
                // succeeds and _bwpdata stays null.
                if (Callee.i.gval.PDbType == DatabaseManager.DbType.DBTYPE_MONGODB)
                {
                    _beInit = true;
                    return;
                }

                // Any other store type requires the data connection.
                WaLogger.Instance.Error("[DataArrayMaker] cannot open bwpdata");
                this._beInit = false;
                return;
            }

            _beInit = true;
        }//.e method

        /// <summary>
        /// Guards the public builders: after a failed or missing Init it throws at the first call
        /// instead of letting the queries run on null connections.
        /// </summary>
        private void AssertInit()
        {
            if (!_beInit)
            {
                throw new Exception("[DataArrayMaker] init failed");
            }
        }//.e method
        
        /// <summary>
        /// Unpacks ReportSummary into the low byte, the second byte and everything above 16 bits.
        /// For example 197121 gives shift 197121 % 256 = 1, daily (197121 % 65536) / 256 = 513 /
        /// 256 = 2, and month 197121 / 65536 = 3. The month part is not masked, and a negative
        /// input yields negative parts because C# remainder keeps the sign of the dividend.
        /// </summary>
        private void GetRptSummarySub(int sumReport, ref int sumShift, ref int sumDaily, ref int sumMonth)
        {
            sumShift = sumReport % 256;
            sumDaily = (sumReport % 65536) / 256;
            sumMonth = sumReport / 65536;
        }//.e method

        /// <summary>
        /// Chooses the part of the packed value that belongs to the report type: daily takes the
        /// shift byte, monthly the daily byte and yearly the month byte. For any other rptType
        /// sumReportSub keeps the value the caller passed, which MakeSumArr sets to 0.
        /// </summary>
        private void GetRptSummaryEach(int sumReport, int rptType, ref int sumShift, ref int sumDaily, ref int sumMonth, ref int sumReportSub)
        {
            GetRptSummarySub(sumReport, ref sumShift, ref sumDaily, ref sumMonth);

            switch (rptType)
            {
                case 1:                               // daily
                    sumReportSub = sumShift;
                    break;
                case 2:                               // monthly
                    sumReportSub = sumDaily;
                    break;
                case 3:                               // yearly
                    sumReportSub = sumMonth;
                    break;
            } // end switch
        }//.e method

        /// <summary>
        /// Returns 1 when at least one tag row of the report has a non-empty value in column tName,
        /// else 0, telling callers which of the four title rows hold text. tName is concatenated as
        /// a column name, and the callers here pass the literals Title1 to Title4. In standard SQL
        /// a NULL fails the &lt;&gt; '' test, so NULL titles count as empty. A failing query is
        /// logged and reported as 0.
        /// </summary>
        private int ChkTagTitle(string tName, int rptid, int rptType)
        {
            int chkTag = 0;
            string strSql;

            try
            {
                strSql = "SELECT " + tName + " FROM pSchReportTag Where ReportId=" + rptid + " AND ReportType=" + rptType + " AND " + tName + " <> ''";

                rsRec.Open(strSql, _bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

                if (rsRec.EOF)
                {
                    chkTag = 0;
                }
                else
                {
                    chkTag = 1;
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.Message);
                chkTag = 0;
            }
            finally
            {
                // Closing in finally keeps rsRec reusable by the next config query even after an
                // exception; the state check avoids closing a recordset whose Open never
                // succeeded.
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            }//..try

            return chkTag;
        }//.e method

        /// <summary>
        /// Turns the low five bits of the chosen summary byte into check-box strings: bit k sets
        /// sumArr[k] to "checked", otherwise to an empty string. For example 9 (binary 01001)
        /// checks entries 0 and 3 and clears 1, 2 and 4. Higher bits are ignored, and the caller
        /// must pass at least five entries because nothing here resizes the array.
        /// </summary>
        private void SetSumArr(int sumReport, ref string[] sumArr)
        {
            if (sumReport % 2 == 1)
            {
                sumArr[0] = "checked";
            }
            else
            {
                sumArr[0] = "";
            }

            if ((sumReport / 2) % 2 == 1)
            {
                sumArr[1] = "checked";
            }
            else
            {
                sumArr[1] = "";
            }

            if ((sumReport / 4) % 2 == 1)
            {
                sumArr[2] = "checked";
            }
            else
            {
                sumArr[2] = "";
            }

            if ((sumReport / 8) % 2 == 1)
            {
                sumArr[3] = "checked";
            }
            else
            {
                sumArr[3] = "";
            }

            if ((sumReport / 16) % 2 == 1)
            {
                sumArr[4] = "checked";
            }
            else
            {
                sumArr[4] = "";
            }
        }//.e method

        /// <summary>
        /// Maps null and DBNull to an empty string so field values can be trimmed and concatenated;
        /// any other value goes through a runtime string cast, which throws when the field holds a
        /// non-string type.
        /// </summary>
        private string dbNullTestS(dynamic val)
        {
            string retVal;

            if (val == null || val is System.DBNull)
            {
                retVal = "";
            }
            else
            {
                retVal = (string)val;
            }

            return retVal;
        }//.e method

        /// <summary>
        /// Maps null and DBNull to 0; other values go through a runtime int cast, so a type that
        /// cannot convert throws into the caller's catch.
        /// </summary>
        private int dbNullTestI(dynamic val)
        {
            int retVal;

            if (val == null || val is System.DBNull)
            {
                retVal = 0;
            }
            else
            {
                retVal = (int)val;
            }

            return retVal;
        }//.e method

        // arg : nbrOfCol = simple
        // arg :colArrPrt = colArr dup
        public void MakeColArr(int nbrOfCol, int rptid, int rptType, ref string[] colArr, ref string[] colArrPrt, ref int[] tagTitleArr)
        {
            // Builds the column list: entry 0 describes the time column and entries 1 onward
            // describe each tag of the report in SeqNbr order, as comma-separated strings that
            // _MakeValArr later splits. tagTitleArr receives one 0/1 flag per title row. A failing
            // query is logged, leaving the remaining entries null.
            AssertInit();

            // Both arrays are reallocated with nbrOfCol + 1 entries. With fewer tag rows the tail
            // stays null; with more, the write past the end throws, the catch logs it and the
            // extra rows are dropped. tagTitleArr is not reallocated, so the caller must supply at
            // least four entries.
            colArr = new string[nbrOfCol + 1];
            colArrPrt = new string[nbrOfCol + 1];

            // Time가 들어가 있는 첫번째 칼럼
            colArr[0] = "0,TagName," + Callee.i.gval.TextMsg456 + ",0,0,center"; 
            // The print copy of the time column uses a string built from gval.PrtIdf in place of
            // the display text; data columns are identical in both arrays.
            colArrPrt[0] = "0,TagName," + Callee.i.gval.PrtIdf + "0456,0,0,center";

            // Four separate queries run before the main one because each ChkTagTitle call opens
            // and closes rsRec itself, and the main query below needs it closed.
            tagTitleArr[0] = ChkTagTitle("Title1", rptid, rptType);
            tagTitleArr[1] = ChkTagTitle("Title2", rptid, rptType);
            tagTitleArr[2] = ChkTagTitle("Title3", rptid, rptType);
            tagTitleArr[3] = ChkTagTitle("Title4", rptid, rptType);

            // Ordering by SeqNbr fixes the column index each tag gets, which is also its position
            // within each slot of the flat value array MakeValArr fills.
            string strSql = "SELECT * FROM pSchReportTag Where ReportId=" + rptid + " AND ReportType=" + rptType + " AND TagName <> '' Order by SeqNbr ASC";

            try
            {
                rsRec.Open(strSql, _bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

                // Data columns start at 1 because entry 0 is the time column.
                int colIdx = 1;
                while (!rsRec.EOF)
                {
                    // DBNull-tolerant reads: missing text becomes empty and missing numbers become
                    // 0 before they go into the descriptor.
                    string colTagName = dbNullTestS(rsRec.Fields["TagName"].Value);
                    int colDispMethod = dbNullTestI(rsRec.Fields["DispMethod"].Value);
                    int colDispDigit = dbNullTestI(rsRec.Fields["DispDigit"].Value);
                    string colTitle1 = dbNullTestS(rsRec.Fields["Title1"].Value);
                    string colTitle2 = dbNullTestS(rsRec.Fields["Title2"].Value);
                    string colTitle3 = dbNullTestS(rsRec.Fields["Title3"].Value);
                    string colTitle4 = dbNullTestS(rsRec.Fields["Title4"].Value);
                    string colFactor = dbNullTestS(rsRec.Fields["DispFactor"].Value);
                    

                    // Descriptor fields by position after a comma split: 2 tag name, 3 DispMethod,
                    // 4 DispDigit, 5 alignment, 6 to 9 the titles, 10 DispDigit again, 11
                    // DispFactor, and an empty 12 from the trailing comma. Tag T1 with method 1,
                    // digit 2, titles A and B and factor 0.1 becomes
                    // 0,TagName,T1,1,2,right,A,B,,,2,0.1, so _MakeValArr finds the digit at [10]
                    // and the factor at [11]. A comma inside a title or tag name would shift these
                    // positions.
                    colArr[colIdx] = "0,TagName," + colTagName.Trim() + "," + colDispMethod + "," + colDispDigit + ",right";
                    colArr[colIdx] += "," + colTitle1.Trim() + "," + colTitle2.Trim() + "," + colTitle3.Trim() + "," + colTitle4.Trim() + "," + colDispDigit + "," + colFactor + ",";

                    colArrPrt[colIdx] = colArr[colIdx];

                    rsRec.MoveNext();

                    ++colIdx;
                } // end while
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.Message);
            }
            finally
            {
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            } // end try

            // Every entry is logged, including null ones left by a short result.
            for (int k = 0; k < colArr.Length; ++k)
            {
                BwMspool.log_sh("colArr[{0}] {1}", k, colArr[k]);
            }
        }//.e method

        // arg : rptType 1-daily , 2-monthly, 3-yearly
        // arg : sumArr =  "" or "checked"
        // arg : startHout
        // arg : startMin
        // arg : rptHour > 0 then shiftHour,rptMin > shdhtMin are not used
        // arg : rptMin
        // arg : shiftHour = 0(i.e., shiftMin >= 60 )
        // arg : shiftMin
        public void MakeSumArr(int rptid, int rptType, int shiftIdx,
                ref string[] titleArr, ref string[] sumArr,
                ref int startHour, ref int startMin, ref int rptHour, ref int rptMin, ref int shiftHour, ref int shiftMin)
        {
            // Reads the pSchReport row for rptid: three titles go into titleArr[0..2], the summary
            // flags for this report type into sumArr, and for daily reports the chosen shift's
            // start plus the shift and slot lengths. The ref time values are written only for
            // daily reports with a row present; otherwise they keep what the caller passed. Errors
            // are logged, so outputs may be partly written.
            AssertInit();

            int sumReportShift = 0;
            int sumReportDaily = 0;
            int sumReportMonth = 0;
            int sumReportSub = 0;

            // ShiftInterval packs two values: the remainder mod 65536 is the shift length in
            // minutes and the quotient is the slot length in minutes. For example 3932640 gives
            // 480 minutes (shiftHour 8, shiftMin 0) and rptMin 3932640 / 65536 = 60, so
            // MakeTimeArr makes eight slots.
            int oneMin = 65536;

            string strSql = "SELECT * FROM pSchReport Where ReportId=" + rptid;

            try
            {
                rsRec.Open(strSql, _bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);
                // With no row, titles and times stay untouched and the summary flags are cleared
                // below.
                if (!rsRec.EOF)
                {
                    titleArr[0] = dbNullTestS(rsRec.Fields["Title1"].Value);
                    titleArr[1] = dbNullTestS(rsRec.Fields["Title2"].Value);
                    titleArr[2] = dbNullTestS(rsRec.Fields["Title3"].Value);
                    int dispSummation = dbNullTestI(rsRec.Fields["ReportSummary"].Value);

                    // Only the byte matching rptType reaches SetSumArr; the other two parts are
                    // unpacked but not used here.
                    GetRptSummaryEach(dispSummation, rptType, ref sumReportShift, ref sumReportDaily, ref sumReportMonth, ref sumReportSub);

                    SetSumArr(sumReportSub, ref sumArr);

                    if (rptType == 1)       // daily
                    {
                        // ShiftCount sizes a 1-based list of shift start labels, so shiftIdx must
                        // lie between 1 and ShiftCount. These fields are read without a DBNull
                        // test, so a NULL throws into the outer catch.
                        int nbrOfShift = rsRec.Fields["ShiftCount"].Value;
                        string[] shiftArr = new string[nbrOfShift + 1];
                        // ShiftStartTime is split into hours and minutes with / 60 and % 60: 450
                        // gives startHour 7 and startMin 30, the label of shift 1.
                        startHour = (int)rsRec.Fields["ShiftStartTime"].Value / 60;
                        startMin = rsRec.Fields["ShiftStartTime"].Value;
                        startMin = startMin % 60;

                        int shiftTime = rsRec.Fields["ShiftInterval"].Value;
                        shiftHour = (shiftTime % oneMin) / 60;
                        shiftMin = (shiftTime % oneMin) % 60;

                        shiftArr[1] = Callee.i.AddLeadingZero2(startHour) + ":" + Callee.i.AddLeadingZero2(startMin);

                        // Each later shift starts one shift length after the previous one: DateAdd
                        // converts the HH:mm string to a time, adds the minutes and then the
                        // hours, and only hour and minute are kept, so times wrap past midnight.
                        // With start 07:30, length 480 minutes and three shifts the labels are
                        // 07:30, 15:30 and 23:30.
                        for (int k = 2; k <= nbrOfShift; ++k)
                        {
                            DateTime dt = Microsoft.VisualBasic.DateAndTime.DateAdd("n", shiftMin, shiftArr[k - 1]);
                            shiftArr[k] = Callee.i.AddLeadingZero2(dt.Hour) + ":" + Callee.i.AddLeadingZero2(dt.Minute);
                            dt = Microsoft.VisualBasic.DateAndTime.DateAdd("h", shiftHour, shiftArr[k]);
                            shiftArr[k] = Callee.i.AddLeadingZero2(dt.Hour) + ":" + Callee.i.AddLeadingZero2(dt.Minute);
                        } // end for

                        // The requested shift's start replaces the first shift's start in
                        // startHour and startMin, so MakeTimeArr numbers its slots from that
                        // shift.
                        try
                        {
                            DateTime dt = Convert.ToDateTime(shiftArr[shiftIdx]);
                            startHour = dt.Hour;
                            startMin = dt.Minute;
                            BwMspool.log_sh("shiftArr[shiftIdx] h:" + startHour.ToString() + " m:" + startMin.ToString());
                        }catch(Exception ex)
                        {
                            WaLogger.Instance.Warn("[MakeSumArr] " + ex.Message);
                            string[] hour_min = shiftArr[shiftIdx].Split(new char[] { ':' });
                            if (hour_min.Length >= 2)
                            {
                                if (!int.TryParse(hour_min[0], out startHour) || !int.TryParse(hour_min[1], out startMin))
                                {
                                    startHour = startMin = 0;
                                    WaLogger.Instance.Error("[MakeSumArr] cannot parse hour and min");
                                }
                            }
                            else
                            {
                                startHour = startMin = 0;
                                WaLogger.Instance.Error("[MakeSumArr] cannot parse hour and min");
                            }
                        }
                            
                        

                        // The slot length is returned entirely in rptMin with rptHour 0;
                        // MakeTimeArr combines them as rptHour * 60 + rptMin.
                        rptHour = 0;
                        rptMin = shiftTime / oneMin;
                    }//..if (rptType == 1)       // daily
                }
                else
                {
                    // Every flag is cleared when the report id has no row, so no summary check box
                    // stays set from a previous report.
                    for (int k = 0; k < sumArr.Length; ++k)
                    {
                        sumArr[k] = "";
                    }
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.Message);
            }
            finally
            {
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            }//..try
        }//.e method

        // arg : bAccess
        public void MakeDateArr(int rptType, string nid, bool bAccess, string dataTbl, ref string[] dateArr, ref int nbrDate)
        {
            // Lists the distinct LogDate values of node nid in dataTbl, oldest first, as
            // dateArr[1..nbrDate]. Daily and monthly reports keep one entry per stored date; any
            // other rptType replaces them with one label per calendar month from the first to the
            // last stored date, inclusive.
            AssertInit();

            string strSql = "";
            dynamic firstDate = null;
            dynamic lastDate = null;

            try
            {
                _dates.Clear();

                // Column names go through GetPDbCol, and nid is inserted without quotes.
                strSql = "SELECT Distinct " + Callee.i.GetPDbCol("LogDate")
                         + " FROM " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid
                         + " Order by " + Callee.i.GetPDbCol("LogDate") + " ASC";

                rsData.Open(strSql, _bwpdata, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

                // Reset before counting, so nbrDate matches the rows read even when the query
                // throws partway.
                nbrDate = 0;
                while (!rsData.EOF)
                {
                    _dates.Add(rsData.Fields["LogDate"].Value);
                    ++nbrDate;

                    rsData.MoveNext();
                } // end while


                // Index 0 is left unused to match the 1-based convention of the other arrays.
                dateArr = new string[nbrDate + 1];

                // k walks dateArr from 1 while m walks _dates from 0.
                for (int k = 1, m = 0; k < nbrDate + 1; ++k, ++m)
                {
                    if (_dates[m] is System.DateTime)
                    {
                        // DateTime values are formatted month-first; values of another type, such
                        // as text dates, are copied as read.
                        dateArr[k] = _dates[m].ToString("MM/dd/yyyy");
                    }
                    else
                    {
                        dateArr[k] = _dates[m];
                    }
                } // end for

                // The ends are kept before _dates is cleared because the month expansion below
                // needs them; with an empty result they stay null.
                if(_dates.Count > 0)
                {
                    firstDate = _dates[0];
                    lastDate = _dates[_dates.Count - 1];
                }

                _dates.Clear();
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error("[MakeDateArr] " + ex.Message);
            }
            finally
            {
                if (rsData.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsData.Close();
                }
            } // end try

            // not daily and monthly
            if (rptType != 1 && rptType != 2)
            {
                // Month expansion needs at least one date and both ends; it then branches on
                // whether the driver returned DateTime values or text.
                if (nbrDate > 0
                    && firstDate != null && lastDate != null)
                {
                    if (firstDate is System.DateTime
                        && lastDate is System.DateTime)
                    {
                        int fMonth = firstDate.Month;
                        int fYear = firstDate.Year;
                        int lMonth = lastDate.Month;
                        int lYear = lastDate.Year;

                        // The count includes both ends: a first date in November of year Y and a
                        // last date in February of Y+1 give 12 - 9 + 1 = 4 months.
                        nbrDate = ((lYear - fYear) * 12) + (lMonth - fMonth) + 1;
                        // When this guard returns, nbrDate is 0 but dateArr still holds the
                        // per-date labels built above.
                        if(nbrDate < 0)
                        {
                            WaLogger.Instance.Error("[MakeDateArr] wrong nbrDate(1): " + nbrDate);
                            nbrDate = 0;
                            return;
                        }
                        dateArr = new string[nbrDate + 1];

                        for (int i = 1; i <= nbrDate; ++i)
                        {
                            // The month cycles through 1 to 12 and the year advances each time
                            // fMonth + i - 2 passes a multiple of 12. With fMonth 11: i = 1 gives
                            // 11/01/Y, i = 2 gives 12/01/Y and i = 3 gives 1/01/Y+1; months are
                            // not zero-padded.
                            int m = (fMonth + i - 1) % 12;
                            if (m == 0)
                            {
                                m = 12;
                            }

                            dateArr[i] = m.ToString() + "/01/" + (fYear + (fMonth + i - 2) / (12)).ToString();
                        } // end for
                    }
                    else if (firstDate is string
                        && lastDate is string)
                    {
                        int fMonth;
                        int fYear;
                        int lMonth;
                        int lYear;
                        string fY = "";
                        string fM = "";
                        string fDay = "";
                        string lY = "";
                        string lM = "";
                        string lDay = "";
                        string toDtFormat = "yy/MM/dd";

                        // Text dates are read as yy/MM/dd unless the source is Access, where they
                        // are MM/dd/yyyy; DateYYMMDD fills the year and month strings parsed
                        // below.
                        if (bAccess)
                        {
                            toDtFormat = "MM/dd/yyyy";
                        }

                        Callee.i.DateYYMMDD((string)firstDate, toDtFormat, ref fY, ref fM, ref fDay);
                        Callee.i.DateYYMMDD((string)lastDate, toDtFormat, ref lY, ref lM, ref lDay);

                        if (int.TryParse(fY, out fYear)
                            && int.TryParse(fM, out fMonth)
                            && int.TryParse(lY, out lYear)
                            && int.TryParse(lM, out lMonth))
                        {
                            // Same inclusive month count as the DateTime branch, computed from the
                            // parsed parts.
                            nbrDate = ((lYear - fYear) * 12) + (lMonth - fMonth) + 1;
                            if (nbrDate < 0)
                            {
                                WaLogger.Instance.Error("[MakeDateArr] wrong nbrDate(2): " + nbrDate);
                                nbrDate = 0;
                                return;
                            }
                            dateArr = new string[nbrDate + 1];

                            for (int i = 1; i <= nbrDate; ++i)
                            {
                                int m = (fMonth + i - 1) % 12;
                                if (m == 0)
                                {
                                    m = 12;
                                }

                                // Text-date labels put the year first, as year/month/01, with the
                                // year as parsed from the stored text and the month unpadded.
                                dateArr[i] = (fYear + (fMonth + i - 2) / (12)).ToString() 
                                             + "/" 
                                             + m.ToString() + "/01";
                            } // end for
                        }
                        else
                        {
                            // On a parse failure the count is zeroed while dateArr keeps the
                            // per-date labels.
                            WaLogger.Instance.Warn("[MakeDateArr] parse date failed");
                            nbrDate = 0;
                        }
                        
                    }
                    else
                    {
                        // Mixed or other value types cannot be expanded, so the month list is
                        // empty.
                        WaLogger.Instance.Warn("[MakeDateArr] Unknown type first date or last date");
                        nbrDate = 0;
                    } // end if

                }
                else
                {
                    // An empty result also reaches this branch with both ends null, so it logs the
                    // warning as well.
                    if(firstDate == null
                        ||lastDate == null)
                    {
                        WaLogger.Instance.Warn("[MakeDateArr] Unknown date format");
                    }

                    nbrDate = 0;
                } // end if

            } // end if

        }//.e method

        public void MakeTimeArr(int rptType, DateTime curDate, int shiftHour, int shiftMin, int rptHour, int rptMin, int startHour, int startMin, 
                    ref int nbrTime, ref string[] timeArr)
        {
            // Builds 1-based slot labels for the report type and stores their count in nbrTime.
            // Daily slots are HH:mm-HH:mm ranges from startHour:startMin, monthly slots are the 24
            // hours, and yearly slots are the day numbers of curDate's month. For any other
            // rptType nbrTime and timeArr keep their incoming values.
            AssertInit();

            switch (rptType)
            {
                case 1:                                                                //Daily
                    // Slots per shift use integer division, so a remainder shorter than one slot
                    // is dropped: a 480-minute shift with 90-minute slots yields 5. A zero slot
                    // length throws DivideByZeroException, which is not caught here.
                    nbrTime = (shiftHour * 60 + shiftMin) / (rptHour * 60 + rptMin);
                    timeArr = new string[nbrTime + 1];

                    for (int i = 1; i < nbrTime + 1; ++i)
                    {
                        // The end label is one second before the next start, so with start 07:30
                        // and 60-minute slots TimeSerial(7, 90, -1) normalises to 08:29:59 and the
                        // label reads 07:30-08:29.
                        DateTime dt = Microsoft.VisualBasic.DateAndTime.TimeSerial(startHour + rptHour, startMin + rptMin, -1);
                        string endHour = dt.Hour.ToString();
                        string endMin = dt.Minute.ToString();

                        string s1 = Callee.i.AddLeadingZero2(startHour);
                        string s2 = Callee.i.AddLeadingZero2(startMin);
                        string s3 = Callee.i.AddLeadingZero2(Convert.ToInt32(endHour));
                        string s4 = Callee.i.AddLeadingZero2(Convert.ToInt32(endMin));

                        timeArr[i] = "" + s1 + ":" + s2 + "-" + s3 + ":" + s4 + "";

                        // The next start is one minute and one second after the shown end:
                        // TimeSerial(8, 30, 1) gives 08:30:01, and only hour and minute are kept.
                        dt = Microsoft.VisualBasic.DateAndTime.TimeSerial(Convert.ToInt32(endHour), Convert.ToInt32(endMin) + 1, 1);

                        startHour = dt.Hour;
                        startMin = dt.Minute;
                    } // end for

                    break;
                case 2:                                                                //Monthly
                    // Monthly views show a fixed 24 hourly slots.
                    nbrTime = 24;
                    timeArr = new string[nbrTime + 1];

                    for (int i = 1; i <= nbrTime; ++i)
                    {
                        // For i up to 10 the hour i - 1 has one digit and gets a leading zero,
                        // giving 00:00-00:59 through 09:00-09:59; later slots run 10:00-10:59 to
                        // 23:00-23:59.
                        if (i <= 10)
                        {
                            timeArr[i] = "0" + (i - 1).ToString() + ":00-0" + (i - 1).ToString() + ":59";
                        }
                        else
                        {
                            timeArr[i] = (i - 1).ToString() + ":00-" + (i - 1).ToString() + ":59";
                        }
                    } // end for

                    break;
                case 3:                                                                  //Yearly

                    // Yearly views take one slot per day; GetLastDay gives the day count for
                    // curDate's month, and labels are plain day numbers starting at 1.
                    nbrTime = Callee.i.GetLastDay(curDate.Month, curDate.Year);
                    timeArr = new string[nbrTime + 1];

                    for (int i = 1; i <= nbrTime; ++i)
                    {
                        timeArr[i] = i.ToString();
                    } // end for

                    break;
            }//..switch
        }//.e method

        /// <summary>
        /// Defined as the negation of ls, so it is also true for equal times and for any input ls
        /// cannot parse.
        /// </summary>
        private bool gt(string ts1, string ts2)
        {
            return !ls(ts1, ts2);
        }//.e method

        /// <summary>
        /// Splits each argument on '-' and parses every part as a TimeSpan, then returns true when
        /// any part of ts1 is earlier than any part of ts2. ls("07:30-08:29", "23:59") is true
        /// because 07:30 &lt; 23:59, while ls("08:30-09:29", "07:30-08:29") is false since no part
        /// is earlier. A part that fails to parse logs a warning and returns false.
        /// </summary>
        private bool ls(string ts1, string ts2)
        {
            _lhs.Clear();
            _rhs.Clear();

            string[] s1 = ts1.Split(new char[] { '-' });
            string[] s2 = ts2.Split(new char[] { '-' });

            if(s1.Length < 1 || s2.Length < 1)
            {
                WaLogger.Instance.Warn("[ls] wrong time format. {0} {1}", ts1, ts2);
                return false;
            }

            TimeSpan ts;
            for(int i = 0 ; i < s1.Length; ++i)
            {
                if(!TimeSpan.TryParse(s1[i].Trim(), out ts))
                {
                    WaLogger.Instance.Warn("[ls] wrong time format. {0} {1}", ts1, ts2);
                    return false;
                }

                _lhs.Add(ts);
            }

            for (int i = 0; i < s2.Length; ++i)
            {
                if (!TimeSpan.TryParse(s2[i].Trim(), out ts))
                {
                    WaLogger.Instance.Warn("[ls] wrong time format. {0} {1}", ts1, ts2);
                    return false;
                }

                _rhs.Add(ts);
            }

            for(int i = 0; i < _lhs.Count; ++i)
            {
                for(int k = 0; k < _rhs.Count; ++k)
                {
                    if(_lhs[i] < _rhs[k])
                    {
                        return true;
                    }
                }
            }

            return false;
        }//.e method

        /// <summary>
        /// Builds the select list for the DispMethod code in descriptor field 3: codes 1 and 5 read
        /// AvgValue, 2 MaxValue, 3 MinValue and 4 LastValue, each paired with LogTime, or with
        /// LogDate when beMonthRpt is true. Any other code leaves selItem as passed in, which in
        /// _MakeValArr is the previous column's list, or empty for the first column.
        /// </summary>
        private void getSelItem(string colInfo_3, bool beMonthRpt, ref string selItem)
        {
            if(false == beMonthRpt)
            {
                switch (colInfo_3)
                {
                    case "1":                                 //Avg
                        selItem = Callee.i.GetPDbCol("AvgValue") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                    case "2":                                 //Max
                        selItem = Callee.i.GetPDbCol("MaxValue") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                    case "3":                                 //Min
                        selItem = Callee.i.GetPDbCol("MinValue") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                    case "4":                                 //Last
                        selItem = Callee.i.GetPDbCol("LastValue") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                    case "5":                                 //Boolean
                        selItem = Callee.i.GetPDbCol("AvgValue") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                } // end switch
            }
            else
            {
                switch (colInfo_3)
                {
                    case "1":                                 //Avg
                        selItem = Callee.i.GetPDbCol("AvgValue") + "," + Callee.i.GetPDbCol("LogDate");
                        break;
                    case "2":                                 //Max
                        selItem = Callee.i.GetPDbCol("MaxValue") + "," + Callee.i.GetPDbCol("LogDate");
                        break;
                    case "3":                                 //Min
                        selItem = Callee.i.GetPDbCol("MinValue") + "," + Callee.i.GetPDbCol("LogDate");
                        break;
                    case "4":                                 //Last
                        selItem = Callee.i.GetPDbCol("LastValue") + "," + Callee.i.GetPDbCol("LogDate");
                        break;
                    case "5":                                 //Boolean
                        selItem = Callee.i.GetPDbCol("AvgValue") + "," + Callee.i.GetPDbCol("LogDate");
                        break;
                } // end switch
            }
        }//.e method

        /// <summary>
        /// Fills the flat value arrays for one date: for each column 1..nbrOfCol it queries that
        /// tag's rows, maps each row to a slot through ChkTimeZone and aggregates per slot by the
        /// column's DispMethod. Slot s of column c lands at index (s - 1) * nbrOfCol + c, so with
        /// three columns slot 2 of column 1 is index 4. The caller sizes and presets the arrays,
        /// since slots without rows are never written. When sumArr[3] is checked it also stores
        /// each column's latest value in lastValArr[c].
        /// </summary>
        private void _MakeValArr(int rptType, bool bAccess, DateTime curDate, 
                    string dataTbl, string nid, string dSrcType, int nbrTime, 
                    string[] timeArr, int nbrOfCol, 
                    string[] colArr, string[] sumArr, 
                    ref double[] lastValArr, ref double[] valArr, ref int[] valCntArr)
        {
            string strSql = "";
            string tagName = "";
            string selItem = "";

            const int IDX_START_TIME = 0;
            const int IDX_END = 1;
            int i = 1;
            string[] colInfo = null;
            string startTime = "";
            string endTime = "";
            string monthStr = "";
            string yearStr = "";
            int valIdx = 0;
            string currDate = "";
            string dateCond = "";
            DateTime queryDate = curDate;


            // The date filter matches only curDate: an equality on the month-first text for
            // Access, otherwise a >= and <= pair on the same yy/MM/dd value. dSrcType is placed
            // around every literal, and dates are formatted with Util.cult_tw.
            if (bAccess)
            {
                dateCond = " AND " + Callee.i.GetPDbCol("LogDate") + "=" + dSrcType + curDate.ToString("MM/dd/yyyy", Util.cult_tw) + dSrcType + " ";
            }
            else
            {
                dateCond = " AND " + Callee.i.GetPDbCol("LogDate") + ">=" + dSrcType + curDate.ToString("yy/MM/dd", Util.cult_tw) + dSrcType
                         + " AND " + Callee.i.GetPDbCol("LogDate") + "<=" + dSrcType + curDate.ToString("yy/MM/dd", Util.cult_tw) + dSrcType + " ";
            }

            switch (rptType)
            {
                case 1:                                 // daily

                    // Despite their names, maxTime ends up holding the earliest slot and minTime
                    // the latest: ls replaces maxTime when any part of the slot is earlier, and
                    // gt, the negation of ls, replaces minTime unless the slot is earlier. With
                    // slots 07:30-08:29 and 08:30-09:29 the query range becomes 07:30 to 09:29.
                    string maxTime = "23:59";
                    string minTime = "00:00";
                    for (int k = 1; k <= nbrTime; ++k)
                    {
                        if(ls(timeArr[k], maxTime))
                        {
                            maxTime = timeArr[k];
                        }

                        if(gt(timeArr[k], minTime))
                        {
                            minTime = timeArr[k];
                        }
                    }

                    startTime = maxTime.Split(new char[] { '-' })[IDX_START_TIME];
                    endTime = minTime.Split(new char[] { '-' })[IDX_END];

                    break;
                case 3:                                          // yearly 
                    
                    // Yearly queries work on the month of curDate; its month and year strings
                    // build the first and last day dates below.
                    monthStr = Callee.i.AddLeadingZero2(curDate.Month);
                    yearStr = Callee.i.AddLeadingZero2(curDate.Year);

                    break;
            } // end switch

            int dispDigit = 0;
            double factor = 0;

            // One query per column; i doubles as the column index in the flat arrays.
            for (i = 1; i <= nbrOfCol; ++i)
            {
                colInfo = colArr[i].Split(new char[] { ',' });
                if(!int.TryParse(colInfo[10], out dispDigit))
                {
                    dispDigit = 0;
                }

                // An empty or unparsable DispFactor becomes NaN, which later means no scaling
                // rather than multiplying by zero.
                if(!double.TryParse(colInfo[11], out factor))
                {
                    factor = Double.NaN;
                }

                // Doubling single quotes keeps a tag name containing an apostrophe inside its SQL
                // string literal.
                tagName = colInfo[2].Replace("'", "''");


                switch (rptType)
                {
                    case 1:                                   // daily
                        getSelItem(colInfo[3], false, ref selItem);
                        // The daily query limits LogTime to the earliest start and latest end
                        // found above and orders by date then time, so the rows of one slot arrive
                        // together and a change of slot index means the previous slot is complete.
                        strSql = "Select " + selItem + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' AND " + Callee.i.GetPDbCol("LogTime") + " between " + dSrcType + startTime + dSrcType + " And " + dSrcType + endTime + dSrcType + dateCond + " Order by " + Callee.i.GetPDbCol("LogDate") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                    case 2:                                  // monthly
                        getSelItem(colInfo[3], false, ref selItem);
                        // Monthly data for the day has no time filter; rows are spread over the
                        // hourly slots in timeArr.
                        strSql = "Select " + selItem + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' " + dateCond + " Order by " + Callee.i.GetPDbCol("LogDate") + "," + Callee.i.GetPDbCol("LogTime");
                        break;
                    case 3:                                     // yearly
                        // Yearly queries select LogDate instead of LogTime, because rows are
                        // placed into day slots.
                        getSelItem(colInfo[3], true, ref selItem);
                        // The yearly range runs from the first to the last day label of the month;
                        // queryDate moves to the last day for the last-value query below.
                        if(Callee.i.TryGetDate(monthStr + "/" + Callee.i.AddLeadingZero2(timeArr[1]) + "/" + yearStr, "MM/dd/yyyy", out DateTime stDt)
                            && Callee.i.TryGetDate(monthStr + "/" + Callee.i.AddLeadingZero2(timeArr[nbrTime]) + "/" + yearStr, "MM/dd/yyyy", out DateTime edDt))
                        {
                            queryDate = edDt;
                            if(bAccess)
                            {
                                strSql = "Select " + selItem + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' AND " + Callee.i.GetPDbCol("LogDate") + " between " + dSrcType + stDt.ToString("MM/dd/yyyy", Util.cult_tw) + dSrcType + " and " + dSrcType + edDt.ToString("MM/dd/yyyy", Util.cult_tw) + dSrcType + " Order by " + Callee.i.GetPDbCol("LogDate") + "," + Callee.i.GetPDbCol("LogTime");
                            }
                            else
                            {
                                strSql = "Select " + selItem + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' AND " + Callee.i.GetPDbCol("LogDate") + " >=" + dSrcType + stDt.ToString("yy/MM/dd", Util.cult_tw) + dSrcType + " and " + Callee.i.GetPDbCol("LogDate") + " <=" + dSrcType + edDt.ToString("yy/MM/dd", Util.cult_tw) + dSrcType + " Order by " + Callee.i.GetPDbCol("LogDate") + "," + Callee.i.GetPDbCol("LogTime");
                            }
                        }
                        else
                        {
                            // When a day label does not form a date, strSql keeps its previous
                            // text, the prior column's query or an empty string for the first
                            // column, and that text is still opened below.
                            WaLogger.Instance.Error("[MakeValArr] wrong date format. " + monthStr + "/" + Callee.i.AddLeadingZero2(timeArr[1]) + "/" + yearStr + " - " + monthStr + "/" + Callee.i.AddLeadingZero2(timeArr[nbrTime]) + "/" + yearStr);
                        }
                            
                        break;
                } // end switch

                try
                {
                    // slotVal accumulates the open slot and starts as NaN for an empty slot;
                    // timeIdxSpare is the slot being filled and validCnt its row count.
                    double slotVal = double.NaN;
                    int timeIdx = 1;
                    int validCnt = 0;

                    int timeIdxSpare = timeIdx;
                    rsData.Open(strSql, _bwpdata, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);
                    while (!rsData.EOF)
                    {
                        if (rptType == 3)
                        {
                            // Yearly rows are placed by LogDate and the others by LogTime; the
                            // previous index is passed along, and a result of 0 or less leaves the
                            // row out of every slot.
                            timeIdx = Callee.i.ChkTimeZone(rptType, rsData.Fields["LogDate"].Value, timeArr, timeIdx, nbrTime, curDate, bAccess);
                        }
                        else
                        {
                            timeIdx = Callee.i.ChkTimeZone(rptType, rsData.Fields["LogTime"].Value, timeArr, timeIdx, nbrTime, curDate, bAccess);
                        }

                        if (timeIdx > 0)
                        {
                            // A new slot index flushes the previous slot: an average becomes sum /
                            // count, the factor is applied, and value and count are stored at that
                            // slot's flat index before the accumulators reset. Rows 2 and 4 in
                            // slot 1 with factor 10 store (2 + 4) / 2 * 10 = 30.
                            if (timeIdxSpare != timeIdx)
                            {
                                if (colInfo[3] == "1" && double.IsNaN(slotVal) == false && validCnt > 0)
                                {   // Avg
                                    slotVal /= validCnt;
                                }

                                if (!double.IsNaN(slotVal) && !double.IsNaN(factor))
                                {
                                    slotVal *= factor;
                                }

                                valIdx = ((timeIdxSpare - 1) * nbrOfCol) + i;
                                valArr[valIdx] = slotVal;
                                valCntArr[valIdx] = validCnt;

                                timeIdxSpare = timeIdx;
                                slotVal = Double.NaN;
                                validCnt = 0;
                            }

                            // The count rises before the NaN check, so NaN rows still enlarge the
                            // divisor and the stored count: rows 2, NaN and 4 average to 6 / 3 =
                            // 2.
                            ++validCnt;
                            switch (colInfo[3])
                            {
                                case "5":
                                case "1":                             // avg
                                    {
                                        // Codes 5 and 1 both sum AvgValue, but only code 1 is
                                        // divided by the count at a flush, so code 5 stores the
                                        // sum. The break inside the braces leaves the switch,
                                        // skipping a NaN value; a DBNull field fails the cast and
                                        // the catch ends this column.
                                        double avgVal = (double)rsData.Fields["AvgValue"].Value;
                                        if (double.IsNaN(avgVal))
                                        {
                                            break;
                                        }

                                        if (false == double.IsNaN(slotVal))
                                        {
                                            slotVal += avgVal;
                                        }
                                        else
                                        {
                                            slotVal = avgVal;
                                        }
                                    }
                                    break;
                                case "2":                             // max
                                    {
                                        // Max keeps the largest non-NaN value of the slot; the
                                        // first one replaces the NaN start.
                                        double maxVal = (double)rsData.Fields["MaxValue"].Value;
                                        if (double.IsNaN(maxVal))
                                        {
                                            break;
                                        }

                                        if (false == double.IsNaN(slotVal))
                                        {
                                            if (maxVal > slotVal)
                                            {
                                                slotVal = maxVal;
                                            }
                                        }
                                        else
                                        {
                                            slotVal = maxVal;
                                        }
                                    }
                                    break;
                                case "3":                             // min
                                    {
                                        // Min mirrors max, keeping the smallest value.
                                        double minVal = (double)rsData.Fields["MinValue"].Value;
                                        if (double.IsNaN(minVal))
                                        {
                                            break;
                                        }

                                        if (false == double.IsNaN(slotVal))
                                        {
                                            if (minVal < slotVal)
                                            {
                                                slotVal = minVal;
                                            }
                                        }
                                        else
                                        {
                                            slotVal = minVal;
                                        }
                                    }
                                    break;
                                case "4":                             // last
                                    {
                                        // Last keeps the most recent non-NaN value, since rows
                                        // arrive ordered by date and time.
                                        double lastVal = (double)rsData.Fields["LastValue"].Value;
                                        if (double.IsNaN(lastVal))
                                        {
                                            break;
                                        }

                                        slotVal = lastVal;
                                    }
                                    break;
                            } // end switch                    
                        } // end if
               

                        rsData.MoveNext();

                        // After the final row the open slot is flushed the same way, but at
                        // timeIdx and only when that index is positive, because no later slot
                        // change would write it.
                        if (rsData.EOF && validCnt > 0)
                        {
                            if (colInfo[3] == "1" && double.IsNaN(slotVal) == false)
                            {                                //Avg
                                slotVal = slotVal / validCnt;
                            }

                            if (!double.IsNaN(slotVal) && !double.IsNaN(factor))
                            {
                                slotVal *= factor;
                            }

                            if (timeIdx > 0)
                            {
                                valIdx = ((timeIdx - 1) * nbrOfCol) + i;
                                valArr[valIdx] = slotVal;
                                valCntArr[valIdx] = validCnt;
                            }
                        }
                    } // end while
                }
                catch (Exception ex)
                {
                    // The message carries the flat index and array lengths, which identify a write
                    // past an array the caller sized too small; the loop then goes on with the
                    // next column.
                    WaLogger.Instance.Error("[MakeValArr] " + ex.Message + " idxTmp=" + valIdx + " valArr.length=" + valArr.Length + " valCntArr.length=" + valCntArr.Length);
                }
                finally
                {
                    if (rsData.State != (int)ObjectStateEnum.adStateClosed)
                    {
                        rsData.Close();
                    }
                } // end try
            } // end for

            //Last value
            if (sumArr[3] == "checked")
            {
                // The latest-value pass runs only when summary flag 3 (bit value 8) is set, with
                // one query per column ordered newest first so the first row is the answer.
                for (i = 1; i <= nbrOfCol; ++i)
                {
                    colInfo = colArr[i].Split(new char[] { ',' });

                    dispDigit = 0;
                    // A failed parse is logged and does not stop the pass.
                    if(!int.TryParse(colInfo[10], out dispDigit))
                    {
                        WaLogger.Instance.Error("Wrong to parse dispdig. colinfo[10]:" + colInfo[10]);
                    }

                    tagName = colInfo[2].Replace("'", "''");

                    if (bAccess)
                    {                          // MS Access
                        currDate = curDate.ToString("MM/dd/yyyy", Util.cult_tw);
                    }
                    else
                    {
                        currDate = curDate.ToString("yy/MM/dd", Util.cult_tw);
                    }

                    switch (rptType)
                    {
                        case 1:                  // daily
                            // The daily range takes the first slot's start and the last slot's end
                            // in array order, with an exact date match for every source type,
                            // unlike the range form used in the first pass.
                            startTime = timeArr[1].Split(new char[] { '-' })[IDX_START_TIME];
                            endTime = timeArr[nbrTime].Split(new char[] { '-' })[IDX_END];
                            strSql = "Select " + Callee.i.GetPDbCol("LastValue") + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' AND " + Callee.i.GetPDbCol("LogDate") + "=" + dSrcType + currDate + dSrcType + " AND " + Callee.i.GetPDbCol("LogTime") + " Between " + dSrcType + startTime + dSrcType + " AND " + dSrcType + endTime + dSrcType + " Order by " + Callee.i.GetPDbCol("LogTime") + " desc";
                            break;
                        case 2:                  // monthly
                            strSql = "Select " + Callee.i.GetPDbCol("LastValue") + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' AND " + Callee.i.GetPDbCol("LogDate") + "=" + dSrcType + currDate + dSrcType + " Order by " + Callee.i.GetPDbCol("LogTime") + " desc";
                            break;
                        case 3:                  // yearly
                            // The yearly range ends at queryDate, the month's last day when the
                            // first pass could build it, otherwise curDate.
                            if (bAccess)         // MS access
                            {
                                currDate = queryDate.ToString("MM/dd/yyyy", Util.cult_tw);
                            }
                            else
                            {
                                currDate = queryDate.ToString("yy/MM/dd", Util.cult_tw);
                            }

                            // The start is the first of the month, reformatted for the source; if
                            // it does not parse, the raw month/01/year text is used.
                            if (Callee.i.TryGetDate(monthStr + "/01/" + yearStr, "MM/dd/yyyy", out DateTime dt))
                            {
                                if (bAccess)
                                {
                                    startTime = dt.ToString("MM/dd/yyyy", Util.cult_tw);
                                }
                                else
                                {
                                    startTime = dt.ToString("yy/MM/dd", Util.cult_tw);
                                }
                            }
                            else
                            {
                                startTime = monthStr + "/01/" + yearStr;
                            }

                            // For yearly reports the range runs from the first of the month up to
                            // queryDate, which is the last day label.
                            strSql = "Select " + Callee.i.GetPDbCol("LastValue") + " From " + dataTbl + " Where " + Callee.i.GetPDbCol("ProjNodeId") + "=" + nid + " AND " + Callee.i.GetPDbCol("TagName") + "='" + tagName + "' AND " + Callee.i.GetPDbCol("LogDate") + " Between " + dSrcType + startTime + dSrcType + " AND " + dSrcType + currDate + dSrcType + " Order by " + Callee.i.GetPDbCol("LogDate") + " desc, " + Callee.i.GetPDbCol("LogTime") + " desc";
                            break;
                    } // end switch


                    try
                    {
                        rsData.Open(strSql, _bwpdata, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);
                        if (!rsData.EOF)
                        {
                            // The newest row wins and no rows yields NaN; a DBNull value fails the
                            // cast, so the catch logs it and lastValArr[i] keeps its previous
                            // content. lastValArr needs at least nbrOfCol + 1 entries.
                            lastValArr[i] = (double)rsData.Fields["LastValue"].Value;
                        }
                        else
                        {
                            lastValArr[i] = Double.NaN;
                        }
                    }
                    catch (Exception ex)
                    {
                        WaLogger.Instance.Error("[MakeValArr] " + ex.Message + " idxCol=" + i + " colArr.length=" + colArr.Length + " lastValArr.length=" + lastValArr.Length + " nbrOfCol=" + nbrOfCol);
                    }
                    finally
                    {
                        if (rsData.State != (int)ObjectStateEnum.adStateClosed)
                        {
                            rsData.Close();
                        }
                    }
                } // end for

            } // end if

        }//.e method

        /// <summary>
        /// Public entry for value arrays. Non-daily reports go straight to _MakeValArr. Daily
        /// reports whose slots run past midnight are split into one slot list per calendar day,
        /// each day is filled by _MakeValArr with curDate advanced, and the results are stitched
        /// back into the caller's arrays in slot order.
        /// </summary>
        public void MakeValArr(int rptType, bool bAccess, DateTime curDate,
                    string dataTbl, string nid, string dSrcType, int nbrTime,
                    string[] timeArr, int nbrOfCol,
                    string[] colArr, string[] sumArr,
                    ref double[] lastValArr, ref double[] valArr, ref int[] valCntArr)
        {
            if(rptType != 1)
            {
                // not daily
                _MakeValArr(rptType, bAccess, curDate, dataTbl, nid, dSrcType, nbrTime, timeArr, nbrOfCol, colArr, sumArr, ref lastValArr, ref valArr, ref valCntArr);
                return;
            }

            // daily
            bool beNextDay = false;
            // tss holds one slot list per day; each list keeps index 0 as a placeholder so it can
            // be passed as a 1-based timeArr.
            List<List<string>> tss = new List<List<string>>();
            tss.Add(new List<string>());                       // tss[0]는 빈 리스트로...
            string opperand = "";
            foreach(string item in timeArr)
            {
                // Entry 0 of timeArr, and any empty entry, is copied unchanged into the current
                // day's list.
                opperand = item;
                if(!string.IsNullOrEmpty(opperand))
                {
                    // Splitting on both separators gives start hour, start minute, end hour and
                    // end minute: 23:30-00:29 becomes 23, 30, 00, 29.
                    string[] s = opperand.Split(new char[] { '-', ':' });

                    // A slot starting at hour 23 marks that a midnight crossing is near; the flag
                    // stays set until a slot ending in another hour opens a new day.
                    if(s != null
                        && s.Length > 0
                        && s[0] == "23")
                    {
                        beNextDay = true;
                    }

                    if(beNextDay)
                    {
                        if (   s != null 
                            && s.Length >= 4 
                            && s[2] != "23")
                        {                                               // 24:00 will be 0:00
                            // When the crossing slot itself starts at 23, the previous slot's end
                            // is replaced by this slot's start and this slot is cut to begin at
                            // 00:00 in the new day. Slots 22:30-23:29 and 23:30-00:29 become
                            // 22:30-23:30 as the last of day one and 00:00-00:29 as the first of
                            // day two.
                            if(s[0] == "23")
                            {
                                s = opperand.Split(new char[] { '-' });
                                string[] prevSlot = tss[tss.Count - 1][tss[tss.Count - 1].Count - 1].Split(new char[] { '-' });
                                tss[tss.Count - 1][tss[tss.Count - 1].Count - 1] = prevSlot[0] + "-" + s[0];       // ends at 23:59
                                opperand = "00:00-" + s[1];                                                          // start at 00:00
                            }
                            
                            // next day start
                            tss.Add(new List<string>());
                            // The null placeholder fills index 0 of the new day's list.
                            tss[tss.Count - 1].Add(null);                                           // ignore first one

                            beNextDay = false;
                        }
                    }
                }

                // Each slot, including a cut one, goes into the list of the day it now belongs to;
                // a slot like 23:00-23:59 stays in the old day and the following 00:00 slot opens
                // the new one.
                tss[tss.Count - 1].Add(opperand);
            } // end for

            List<double[]> lastValArrs = new List<double[]>();
            List<double[]> valArrs = new List<double[]>();
            List<int[]> valCntArrs = new List<int[]>();
            foreach (List<string> list in tss)
            {
                // Per-day buffers: values and counts get nbrOfCol entries per list element, which
                // covers the highest flat index nbrTime * nbrOfCol with index 0 spare; last values
                // get a fixed 20 entries, so indexes 1 to 19.
                double[] lastValArr_ = new double[20];
                double[] valArr_ = new double[nbrOfCol * list.Count];
                int[] valCntArr_ = new int[nbrOfCol * list.Count];

                // NaN and 0 presets mark slots that receive no rows.
                for (int i = 0; i < (nbrOfCol * list.Count); ++i)
                {
                    valArr_[i] = double.NaN;
                    valCntArr_[i] = 0;
                }

                for (int i = 0; i < (lastValArr_.Length); ++i)
                {
                    lastValArr_[i] = double.NaN;
                }

                // Each day runs with its own slot list and nbrTime = list.Count - 1; curDate moves
                // one day forward for the next list.
                _MakeValArr(rptType, bAccess, curDate, dataTbl, nid, dSrcType, list.Count - 1, list.ToArray(), nbrOfCol, colArr, sumArr, ref lastValArr_, ref valArr_, ref valCntArr_);
                curDate = curDate.AddDays(1);
                lastValArrs.Add(lastValArr_);
                valArrs.Add(valArr_);
                valCntArrs.Add(valCntArr_);
            }

            // step records which copy stage threw, for the log below.
            int step = 0;
            try
            {
                int idx = 1;
                int idx2 = 1;
                foreach (double[] v in valArrs)
                {
                    // Copies each day's entries from index 1 into valArr from idx, stopping at the
                    // end of valArr. With two columns and three slots in day one, v has 8 entries,
                    // v[1..7] go to valArr[1..7], idx becomes 8 and drops back to 7, where day
                    // two's first slot, column 1, begins.
                    for (idx2 = 1; idx2 < v.Length && idx < valArr.Length; ++idx2, ++idx)
                    {
                        valArr[idx] = v[idx2];
                    }

                    // continue right after the day's last slot: v ends with nbrOfCol - 1 values
                    // past it, which the next day overwrites
                    idx -= nbrOfCol - 1;

                    // Keeps idx at 1 or above when little or nothing was copied.
                    if (idx <= 0)
                    {
                        idx = 1;
                    }
                }

                step = 1;
                idx = 1;
                foreach(int[] v in valCntArrs)
                {
                    // Counts are stitched with the same offsets as the values.
                    for(idx2 = 1; idx2 < v.Length && idx < valCntArr.Length; ++idx2, ++idx)
                    {
                        valCntArr[idx] = v[idx2];
                    }

                    idx -= nbrOfCol - 1;

                    if (idx <= 0)
                    {
                        idx = 1;
                    }
                }

                step = 2;
                idx = 1;
                // Last values come from the final day list only, which is the day after curDate
                // when the slots cross midnight.
                double[] arr = lastValArrs[lastValArrs.Count - 1];

                idx2 = 1;
                for(;  idx2 < arr.Length && idx < lastValArr.Length; ++idx2, ++idx)
                {
                    lastValArr[idx] = arr[idx2];
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged with its stage, leaving the caller's arrays partly
                // filled.
                WaLogger.Instance.Error("[MakeValArr] " + ex.Message + " step=" + step);
            }
        }//.e method

        #endregion // public methods
    }//.c
}//.ns
