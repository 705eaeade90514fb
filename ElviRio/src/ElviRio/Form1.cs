/*
 * Runs one report job from start to finish in OnLoad, then closes the form. It reads the report
 * request from the command line and looks the report up in an ADO configuration database. It
 * fetches the report's values through MongoHelper's API call and lays them into a DataArray. It
 * then hands that data and a DisplProp to one output writer per requested type (CSV, XLS, HTML,
 * PRT). _proc shares its ADO connections with the writers through _ados, keyed by ADOKey names,
 * and uses one Recordset for all its queries, closing it after each one. _proc must run before
 * _closeADOs because _proc creates the dictionary; when a step fails, _proc logs and returns
 * early, and OnLoad still closes the connections and the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;

using ADODB;
using Receiver;

namespace ElviRio
{
    public partial class Form1 : Form
    {
        // ===========================================================
        //  한 번만 open 되도록 관리.
        // 
        //  key       : 파일 경로 or BwCfg
        //  value     : Oleconnection 파일 경로는 _ose에도 있으므로
        //              OleConnection은 Dictionary로 관리는 불필요할 수 있으나,
        //              만들어 놓고 나중에 한 번에 닫으려 한다는 정도..
        // ===========================================================
        Dictionary<string, Connection> _ados = null;
        public Form1()
        {
            BwMspool.NameSpace = " [ReportSh] ";
            
            InitializeComponent();
        }

        /// <summary>
        /// The whole job runs here, before the form is first shown, and the form closes itself
        /// right after, so no user input is ever taken.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Set before _proc because _getDataSourceID and _useTableParti return their defaults
            // (-1 and false) when this flag is false, and the table-name choice in _proc reads it
            // too.
            Callee.i.gval.IsGtWebAccess83 = true;


            _proc();

            // Runs even when _proc returned early, so connections opened before a failure still
            // get closed; it relies on _proc having created _ados, which _proc does in its first
            // statement.
            _closeADOs();

            Close();
        }

        /// <summary>
        /// ADOs에 open된 모든 Connection close
        /// </summary>
        void _closeADOs()
        {
            // The dictionary holds BwCfg and, unless the process database is MongoDB, BwPData;
            // writers receive the same dictionary by ref.
            foreach (var ado in _ados)
            {
                ado.Value.Close();
            }
        }


        

        /// <summary>
        /// Decides whether analog data is split into monthly tables. The result is true only when
        /// the flag is on and TextData2 of the first row of the ODBC table is something other than
        /// null, DBNull or the string "0"; no row or any exception gives false. The caller's shared
        /// Recordset is closed again in finally so the caller can open it for its next query.
        /// </summary>
        bool _useTableParti(Connection bwcfg, Recordset rsRec)
        {
            if (!Callee.i.gval.IsGtWebAccess83)
            {
                return false;
            }

            string query = "";
            try
            {
                // "top 1" reads the setting from whichever single row the table returns first.
                query = $"select top 1 TextData2 from {Util.GetODBCTableName()} ";
                rsRec.Open(query, bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);

                if (!rsRec.EOF)
                {
                    dynamic textData2 = rsRec.Fields["TextData2"].Value;
                    // textData2 is dynamic, so comparing it with "0" works only when the field comes
                    // back as a string. A numeric 0 would fail the binding and be caught below as
                    // false.
                    if (textData2 == null || textData2 is DBNull || textData2 == "0")
                    {
                        return false;
                    }
                    else
                        return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Warn($"[_getDataSourceID] {ex.Message}");
                return false;
            }
            finally
            {
                // Closing only when open keeps the shared Recordset reusable: ADO refuses to Open
                // a Recordset that is already open and raises an error when Close is called on a
                // closed one.
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            }
        }

        /// <summary>
        /// pSchReport의 ReportData2 필드에서 DataSource ID를 반환.
        /// GWA7.1/7.1R2: ReportData2 != 0 ? DataSourceID : -1
        /// GWA8.2 이후 일반: ReportData2 = SerBwReal 인덱스 = DataSourceID
        /// GWA8.2 이후 M/S : ReportData2 = SerBwMulsys 인덱스 = DataSourceID
        /// </summary>
        int _getDataSourceID(Connection bwcfg, Recordset rsRec, int rptid)
        {
            // ReportData2	개정(2023.7.10)
            // GWA 7.1, 7.1R2 : (ReportData2 != 0) ? DataSourceID : -1
            // GWA 8.2, MS ON : ReportData2 = SerBwReal[Index]
            //                          ex) ReportData2 = 1
            //                              => ACCESS DB (HKEY_SYSTEM_CUSTOMIZE, SerBwReal) = Index 1에 해당하는 값 사용

            int dataSourceID = -1;
            // With the flag off, no query is made and -1 comes back; ChkPDataSource then receives
            // -1 as the data source ID.
            if (!Callee.i.gval.IsGtWebAccess83)
            {
                return dataSourceID;
            }
            string query = "";
            try
            {
                // rptid is an int, so it goes into the query text as a bare number.
                query = $"select ReportData2 from pSchReport where ReportId={rptid}";
                rsRec.Open(query, bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);

                if (!rsRec.EOF)
                {
                    dynamic reportData2 = rsRec.Fields["ReportData2"].Value;
                    // A non-null field is assigned to the int through dynamic conversion; a value
                    // that cannot convert throws and lands in the catch, giving -1.
                    if (reportData2 == null || reportData2 is DBNull)
                    {
                        dataSourceID = -1;
                    }
                    else
                        dataSourceID = reportData2;
                }
                else
                {
                    // A report id with no pSchReport row is treated the same as an empty field.
                    dataSourceID = -1;
                }
            }
            catch (Exception ex)
            {
                 WaLogger.Instance.Warn($"[_getDataSourceID] {ex.Message}");
                dataSourceID = -1;
            }
            finally
            {
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            }
            return dataSourceID;

        }

        /// <summary>
        /// Branch of Program
        /// </summary>
        void _proc()
        {
            // Created first so that _closeADOs, which OnLoad calls even after an early return,
            // always finds a dictionary.
            _ados = new Dictionary<string, Connection>();

            // get Report Information -----------------------------
            string ssCommand = Environment.CommandLine;
            // The program's path is one element even when it holds spaces.
            string[] SArr = Environment.GetCommandLineArgs();


            // Element 0 is the program itself, so fewer than two elements means no parameters were
            // given.
            if (SArr.Length < 2)
            {
                // 실패.
                WaLogger.Instance.Error($"wrong arguments. {ssCommand}");
                return;
            }
            // 인자로 들어온 실행 파일은 잘라낸다.
            SArr[1] = string.Join(" ", SArr, 1, SArr.Length - 1);

            // Argument의 첫번째 값은 report id와 관련 옵션.
            //  ex> SReport.exe "3:1:M:1:RDB4032:0:0:1"
            //              SReport.exe          3:  1    : M  :       1: RDB4032                             : 0     : 0      : 1
            //              SReport.exe ReportID:type:Begin:Shift Index:Printer Name + pSchReport.DefPrinterName:Left(0)|right(1):Port->1,File->0       
            string cmd = SArr[ 1 ].Trim();

            


            // All arguments after the program name are rejoined with single spaces into SArr[1],
            // so a parameter string split at spaces comes back as one; for example, the args 3:1:M
            // and x give "3:1:M x". After Trim, a parameter made only of spaces is rejected here.
            if (cmd.Length <= 0)
            {
                WaLogger.Instance.Error($"Wrong SReport format");
                return;
            }

            // Defaults for the values ChkCommandFormat fills by ref; curDate later picks the table
            // month, the display date and the API request period.
            int    rptid       = 0;
            string fName       = "";

            DateTime curDate   = DateTime.Now;
            int rptType        = 0;

            int shiftIdx       = 0;
            string fPrtName    = "";
            int    orient      = 0;
            int    nbrOfPrt    = 0;

            // Set to 1 below only when PRT_LOCAL is the sole output type.
            int local_print_flag = 0;                // GWA 8.2 added 
            
            // A negative result means the parameters did not match the expected format; that
            // result is checked only after the file step below.
            int fmtResult = Callee.i.ChkCommandFormat(cmd, ref rptid, ref fName, ref curDate, ref rptType, ref shiftIdx, ref fPrtName, ref orient, ref nbrOfPrt);
            BwMspool.log_sh("{0},{1},{2}", rptid, rptType, shiftIdx);

            // The output file named in the parameters is removed before the format check, so a
            // stale file is gone even when the run stops there.
            if (File.Exists(fName))
            {
                File.Delete(fName);
            }

            if (fmtResult < 0)
            {
                WaLogger.Instance.Error("Wrong SReport format");
                return;
            }


            // PRT_LOCAL is recognised only as the single type. It is rewritten to PRT so the
            // output loop builds a PrtDispl, and local_print_flag in DisplProp marks the local
            // case. PRT_LOCAL given alongside other types matches no case in the output switch and
            // produces nothing.
            if (Callee.i.gval.nbrCmdType == 1 && Callee.i.gval.cmdTypeArr[0] == "PRT_LOCAL")
            {
                local_print_flag = 1;
                Callee.i.gval.cmdTypeArr[0] = "PRT";
            }

            bool isDBCS = false;
            // isDBCS reaches the writers through DisplProp; GetTextStr is called before the
            // report-type switch reads the TextMsg fields of Callee.i.gval.
            Callee.i.ChkIsDBCS(ref isDBCS);
            Callee.i.GetTextStr();


            // open BwCfg
            Connection bwcfg;
            Recordset rsRec;
            // _ados is new in this run, so the lookup finds nothing and the connection is opened
            // here; the check keeps the key from being added twice.
            if (!_ados.TryGetValue(ADOKey.BwCfg, out bwcfg))
            {
                try
                {
                    bwcfg = new Connection();
                    bwcfg.Open("DSN=bwdb_Access");

                    // ADO CommandTimeout is in seconds, so queries on this connection may run up
                    // to ten minutes.
                    bwcfg.CommandTimeout = 600;
                    _ados.Add(ADOKey.BwCfg, bwcfg);
                }
                catch (Exception ex)
                {
                    WaLogger.Instance.Error($"cannot open {ADOKey.BwCfg}");
                    WaLogger.Instance.Error(ex.Message);
                    // Returning here skips all output; OnLoad still closes whatever is in _ados.
                    return;
                }
            }

            // This one Recordset serves every query in _proc and is also passed to
            // DataArrayMaker.Init, which is why every query path closes it before the next Open.
            rsRec = new Recordset();

            // DataSourceID 반환 ReportData2
            int dataSourceID = _getDataSourceID(bwcfg, rsRec, rptid);

            string dataFilePath = "";
            string dataSType = "";
            bool bAccess = false;
            bool bMS = false;
            // Returns the connection string for the process data and fills, by ref, the data file
            // path, its type, and the bAccess and bMS flags, all of which are copied into
            // DisplProp. It receives the ID chosen above, which is -1 when none was found.
            string dataSource = Callee.i.ChkPDataSource(dataSourceID, bwcfg, rsRec, ref dataFilePath, ref dataSType, ref bAccess, ref bMS);



            // When the process database is MongoDB, no ADO connection is opened here, so BwPData
            // is absent from _ados for the writers.
            Connection bwData;
            // open BwPData
            if (Callee.i.gval.PDbType != DatabaseManager.DbType.DBTYPE_MONGODB && !_ados.TryGetValue(ADOKey.BwPData, out bwData))
            {
                try
                {
                    bwData = new Connection();
                    bwData.Open(dataSource);

                    bwData.CommandTimeout = 600;
                    _ados.Add(ADOKey.BwPData, bwData);
                }
                catch (Exception ex)
                {
                    WaLogger.Instance.Error($"cannot open {ADOKey.BwPData}");
                    WaLogger.Instance.Error(ex.Message);
                    return;
                }
            }


            // bwAnalog is never opened in _proc; it is only handed to DataArrayMaker.Init.
            Recordset bwAnalog = new Recordset();

            string nid = "";
            int nbrOfShift = 0;
            string reportName = "";

            string query;
            try
            {
                query = "SELECT ProjNodeIdbw,ReportName,ShiftCount FROM pSchReport WHERE ReportId= " + rptid;
                rsRec.Open(query, bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);
                // With no row, nid and reportName stay empty and nbrOfShift stays 0, so the shift
                // check below then rejects any shiftIdx above 0.
                if (!rsRec.EOF)
                {
                    // The fields are assigned to typed locals through dynamic conversion, so a
                    // null column or an unexpected type throws and lands in the catch.
                    int projNodeIdbw = rsRec.Fields["ProjNodeIdbw"].Value;
                    nid = projNodeIdbw.ToString();
                    string name = rsRec.Fields["ReportName"].Value;
                    reportName = name;
                    nbrOfShift = rsRec.Fields["ShiftCount"].Value;

                    // Strips characters that are not allowed in Windows file names, since the
                    // report name is used to name output files.
                    name = name.Replace("\\", "");
                    name = name.Replace("/", "");
                    name = name.Replace(":", "");
                    name = name.Replace("*", "");
                    name = name.Replace("?", "");
                    name = name.Replace("\"", "");
                    name = name.Replace("'", "");
                    name = name.Replace("<", "");
                    name = name.Replace(">", "");
                    name = name.Replace("|", "");
                    // Example: a report name A/B: C? becomes "AB C".
                    reportName = name;

                }
            }
            catch (Exception ex)
            {
                // A failed lookup carries on with nid "0" and zero shifts, so only a shiftIdx of 0
                // gets past the next check.
                nid = "0";
                nbrOfShift = 0;
                WaLogger.Instance.Warn(ex.ToString());

            }
            finally
            {
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            }


            // Example: with ShiftCount 3, a shiftIdx from 0 to 3 passes and 4 stops the run, so no
            // output is produced.
            if (shiftIdx > nbrOfShift)
            {
                WaLogger.Instance.Error("Err shift index(index=" + shiftIdx +
                    ", report count=" + nbrOfShift + ")");

                return;
            }

            bool bUsePart = _useTableParti(bwcfg, rsRec);
            // (GWA83)
            // 리포트 옵션의 shift index로 날짜를 구하므로 월만 분할해도 된다.
            string dataTbl;
            // Partitioned tables are named by curDate's month, formatted with Util.cult_tw, so the
            // year digits follow that culture's calendar; otherwise the single BwAnalogTable is
            // used. The name only travels on to the writers through prop.dataTbl.
            if (Callee.i.gval.IsGtWebAccess83 == true && bUsePart == true)
            {
                dataTbl = "BwAnalogTable_" + curDate.ToString("yyyyMM", Util.cult_tw);
            }
            else
            {
                dataTbl = "BwAnalogTable";
            }



            // get nbr of columns
            int nbrOfCol;
            try
            {
                // Rows with an empty TagName are not counted, so nbrOfCol counts only named tags
                // of this report and type; a 0 from any path leads to the no-data case.
                query = "SELECT COUNT(TagName) as recCount FROM pSchReportTag Where ReportId=" + rptid + " AND ReportType=" + rptType + " AND TagName<>''";

                rsRec.Open(query, bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);
                if (!rsRec.EOF)
                {
                    nbrOfCol = rsRec.Fields["recCount"].Value;
                }
                else
                {
                    nbrOfCol = 0;
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Warn(ex.ToString());
                nbrOfCol = 0;
            }
            finally
            {
                if (rsRec.State != (int)ObjectStateEnum.adStateClosed)
                {
                    rsRec.Close();
                }
            }

            string dispRptType = "";
            string dispRptTypePrt = "";
            string dispDate = "";
            // Only types 1 to 3 set display text; any other rptType leaves all three strings
            // empty. dispDate has no zero padding, so year Y, month 3, day 5 gives "Y/3/5".
            // dispRptTypePrt is PrtIdf followed by the message number, not the message text.
            switch (rptType)
            {
                case 1:             // 월보고서
                    dispDate = curDate.Year + "/" + curDate.Month + "/" + curDate.Day;
                    dispRptType = Callee.i.gval.TextMsg1561;
                    dispRptTypePrt = Callee.i.gval.PrtIdf + "1561";
                    break;

                case 2:             // 주보고서
                    dispDate = curDate.Year + "/" + curDate.Month + "/" + curDate.Day;
                    dispRptType = Callee.i.gval.TextMsg1569;
                    dispRptTypePrt = Callee.i.gval.PrtIdf + "1569";
                    break;

                case 3:
                    dispDate = curDate.Year + "/" + curDate.Month + "/" + curDate.Day;
                    dispRptType = Callee.i.gval.TextMsg1571;
                    dispRptTypePrt = Callee.i.gval.PrtIdf + "1571";
                    break;
            }

            // DisplProp carries the settings every writer needs; its nbrTime is filled only after
            // the data step.
            DisplProp prop = new DisplProp();
            prop.rptid                      = rptid;
            prop.fName                      = fName;
            prop.curDate                    = curDate;
            prop.rptType                    = rptType;
            prop.shiftIdx                   = shiftIdx;
            prop.fPrtName                   = fPrtName;
            prop.orient                     = orient;
            prop.nbrOfPrt                   = nbrOfPrt;
            prop.isDBCS                     = isDBCS;
            prop.local_print_flag           = local_print_flag;
            prop.dSrc                       = dataFilePath;
            prop.dSrcType                   = dataSType;
            prop.bAccess                    = bAccess;
            prop.bMS                        = bMS;
            prop.nid                        =nid;
            prop.ReportShiftCount           = nbrOfShift;
            prop.ReportName                 = reportName;
            prop.dataTbl                    = dataTbl;
            prop.nbrOfCol                   = nbrOfCol;
            prop.dispRptType                = dispRptType;
            prop.dispRptTypePrt             = dispRptTypePrt;
            prop.dispDate                   = dispDate;

            DataArray data = new DataArray();

            try
            {
                // Init receives the shared connections and recordsets before any Make call uses
                // them.
                DataArrayMaker.i.Init(ref _ados, ref rsRec, ref bwAnalog);
                // MakeColArr and MakeSumArr fill the column arrays and the start, report and shift
                // times by ref; those times later feed MakeTimeArr.
                if (nbrOfCol > 0)
                {
                    data.nbrOfCol = nbrOfCol;
                    data.beNoData = false;

                    DataArrayMaker.i.MakeColArr(nbrOfCol, rptid, rptType,
                        ref data.colArr, ref data.colArrPrt, ref data.tagTitleArr);

                    DataArrayMaker.i.MakeSumArr(rptid, rptType, shiftIdx,
                        ref data.titleArr, ref data.sumArr,
                        ref data.startHour, ref data.startMin,
                        ref data.rptHour, ref data.rptMin,
                        ref data.shiftHour, ref data.shiftMin);

                    MongoHelper mongoHelper = new MongoHelper();
                    MongoHelper.BaseRes<MongoHelper.ReportvalueRes> resValue = new MongoHelper.BaseRes<MongoHelper.ReportvalueRes>();
                    // The token from GetPassword for "admin" is sent with the node id parsed from
                    // nid; an empty nid makes int.Parse throw into the catch below.
                    string token = Callee.i.GetPassword("admin", bwcfg);
                    resValue = mongoHelper.GetDataFromAPI(token, int.Parse(nid), rptid, rptType, curDate, shiftIdx, curDate.Year, curDate.Month);
                    // A null response or a nonzero error ends _proc before any writer runs, so no
                    // file is written and beNoData is not set.
                    if (resValue == null)
                    {
                        return;
                    }
                    else
                    {
                        if (resValue.error != 0)
                        {
                            return;
                        }
                    }
                    
                    // The date count comes from the first returned tag's timeline; an empty
                    // ReportValue leaves nbrDate unchanged, and only a positive count builds
                    // values.
                    if(resValue.result.ReportValue.Length != 0)
                    {
                        data.nbrDate = resValue.result.ReportValue[0].TimeLine.Length;
                    }

                    if (data.nbrDate > 0)
                    {
                        DataArrayMaker.i.MakeTimeArr(rptType, curDate,
                            data.shiftHour, data.shiftMin,
                            data.rptHour, data.rptMin,
                            data.startHour, data.startMin,
                            ref data.nbrTime, ref data.timeArr);

                        // The arrays get one extra slot because values are stored from index 1 and
                        // index 0 is never written here. For example, 2 columns and 24 times give
                        // 49 cells, with indices 1 to 48 in use.
                        data.valArr = new double[nbrOfCol * data.nbrTime + 1];
                        data.valCntArr = new int[nbrOfCol * data.nbrTime + 1];

                        // ------------
                        //  init value Arr
                        // ------------
                        for(int i= 0; i< nbrOfCol * data.nbrTime + 1; i++)
                        {
                            // NaN marks a cell with no value, so empty or unparsable entries stay
                            // distinct from a real 0.
                            data.valArr[i] = double.NaN;
                            data.valCntArr[i] = 0;
                        }

                        ////////min,max,avg,last..
                        for(int i= 0; i < data.lastValArr.Length; i++)
                        {
                            // lastValArr is reset here but is not allocated in _proc.
                            data.lastValArr[i] = double.NaN;
                        }

                        List<MongoHelper.Reportvalue> values = resValue.result.ReportValue.ToList();

                        // Sorting by SeqNbr fixes the tag order for both the value layout and the
                        // summary arrays, and makes values[0] the tag whose timeline sets the time
                        // rows.
                        values.Sort((x, y) => x.SeqNbr.CompareTo(y.SeqNbr));


                        // timeline 저장.
                        List<string> dtTime = new List<string>();

                        // Only times in the first tag's timeline become rows; a time present only
                        // in another tag's timeline is dropped.
                        foreach (var timeItem in values[0].TimeLine)
                        {
                            dtTime.Add(timeItem.Time);
                        }

                        List<string> dtValue = new List<string>();
                        
                        // Values are laid out time-major: for each time, one value per tag. A tag
                        // with no entry for that time adds an empty value, so its cell stays empty
                        // and the later values keep their columns.
                        foreach (var item in dtTime)
                        {

                            // Times are matched by exact string equality. Example: tags A and B
                            // with times t1 and t2, where B lacks t2, give the list A1, B1, A2,
                            // and an empty value.
                            foreach (var tagValue in values)
                            {
                                string found = "";
                                foreach (var timeValue in tagValue.TimeLine)
                                {
                                    if(timeValue.Time == item)
                                    {
                                        found = timeValue.Value;
                                        break;
                                    }
                                }
                                dtValue.Add(found);
                            }                                                                         
                        }
                        // nIdx starts at 1 to match the reserved slot 0 and advances for every
                        // entry, parsed or not, so a cell's index is time index × tag count + tag
                        // index + 1, with both indexes counted from zero.
                        int nIdx = 1;
                        NumberStyles style = NumberStyles.Number;
                        // The en-US culture with NumberStyles.Number reads "." as the decimal
                        // point and allows "," group separators and a leading sign, so "1,234.5"
                        // parses as 1234.5 whatever the machine's locale.
                        CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");

                        foreach (var value in dtValue)
                        {
                            if (string.IsNullOrEmpty(value))
                            {
                                nIdx++;
                                continue;
                            }

                            double doubleValue = 0;

                            if (Double.TryParse(value, style, culture, out doubleValue))
                            {
                                data.valArr[nIdx] = doubleValue;
                            }
                            else
                            {
                                // A failed parse is logged and its cell stays NaN; nIdx still
                                // moves on, so later values keep their places.
                                WaLogger.Instance.Error("can not parse: /" + value + "/");
                            }
                            nIdx++;
                        }

                        // One entry per returned tag, in SeqNbr order; a statistic whose Enable
                        // flag is off is stored as an empty string, so the writers see a blank
                        // rather than a value.
                        data.MaxValueArr = new string [values.Count];
                        data.MinValueArr = new string [values.Count];
                        data.AvgValueArr = new string [values.Count];
                        data.LastValueArr = new string[values.Count];
                        data.TotalValueArr = new string[values.Count];
                        int tagIdx = 0;
                        foreach (var value in values)
                        {
                            if(value.MaximumEnable == true)
                            {
                                data.MaxValueArr[tagIdx] = value.Maximum;
                            }
                            else
                            {
                                data.MaxValueArr[tagIdx] = "";
                            }
                            if(value.MinimumEnable == true)
                            {
                                data.MinValueArr[tagIdx] = value.Minimum;
                            }
                            else
                            {
                                data.MinValueArr[tagIdx] = "";
                            }
                            if (value.AverageEnable == true)
                            {
                                data.AvgValueArr[tagIdx] = value.Average;
                            }
                            else
                            {
                                data.AvgValueArr[tagIdx] = "";
                            }
                            if (value.LastValueEnable == true)
                            {
                                data.LastValueArr[tagIdx] = value.LastValue;
                            }
                            else
                            {
                                data.LastValueArr[tagIdx] = "";
                            }
                            if (value.TotalEnable == true)
                            {
                                data.TotalValueArr[tagIdx] = value.Total;
                            }
                            else
                            {
                                data.TotalValueArr[tagIdx] = "";
                            }

                            tagIdx++;
                        }
                        
                    }
                    else
                    {
                        // beNoData is set when the timeline is empty or nbrOfCol is 0; the writers
                        // below still run and get it.
                        data.beNoData = true;
                    }                    
                }
                else
                {
                    data.beNoData = true;
                }
            }
            catch (Exception ex)
            {
                // After a failure here the writers still run with whatever the arrays already
                // hold; a failure after the column step leaves beNoData false.
                WaLogger.Instance.Error("(make data array failed) " + ex.Message);
            }

            // Copied only now because MakeTimeArr fills nbrTime during the data step.
            prop.nbrTime = data.nbrTime;

            // 각 decoder별로 파일 출력
            try
            {
                Queue<IDispl> displs = new Queue<IDispl>();

                // One writer is made per entry in cmdTypeArr, in that order; a repeated type makes
                // a second writer of the same kind, and an unknown type is skipped.
                for (int i=0;i< Callee.i.gval.nbrCmdType; i++)
                {
                    switch (Callee.i.gval.cmdTypeArr[i])
                    {
                        case "CSV":
                            // Each writer gets the same prop, the shared _ados and the one
                            // DataArray.
                            displs.Enqueue(new CsvDispl(prop, ref _ados, ref data));
                            continue;
                        case "XLS":
                            displs.Enqueue(new XlsDispl(prop, ref _ados, ref data));
                            continue;
                        case "HTML":
                            displs.Enqueue(new HtmlDispl(prop, ref _ados, ref data));
                            continue;
                        case "PRT":
                            displs.Enqueue(new PrtDispl(prop, ref _ados, ref data));
                            continue;
                        default:
                            continue;
                    }
                }

                // The queue is drained in the order it was built. A writer that throws in Open or
                // Print is logged and its Close is skipped, and the next writer still runs.
                while (displs.Count > 0)
                {
                    try
                    {
                        var page = displs.Dequeue();
                        page.Open();
                        page.Print();
                        page.Close();
                    }
                    catch (Exception ex)
                    {
                        WaLogger.Instance.Error("(display failed) " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers the building of the writer queue.
                WaLogger.Instance.Error("(display failed) " + ex.Message);
            }

        }
    }
}
