using System;
using System.Collections.Generic;

namespace ElviRio
{
    /// <summary>
    /// The base of the outputs: the report settings that each one copies from DisplProp, the
    /// characters of the output formats, and the texts of the no-data line and the summary rows.
    /// </summary>
    public abstract class BaseDispl
    {
        public Dictionary<string, ADODB.Connection> _ados;
        public DataArray _dataary;

        public int rptid;
        public string fName;
        public DateTime curDate;
        public int rptType;
        public int shiftIdx;
        public string fPrtName;
        public int orient;
        public int nbrOfPrt;
        public bool isDBCS;
        public int local_print_flag;
        public string dSrc;
        public string dSrcType;
        public bool bAccess;
        public bool bMS;
        public string nid;
        public int ReportShiftCount;
        public string ReportName;
        public string dataTbl;
        public int nbrOfCol;
        public string dispRptType;
        public string dispRptTypePrt;
        public string dispDate;
        public int nbrTime;

        public string ReportPath;
        public string DispMsg;

        public string ChrDq;
        public string ChrComma;
        public string ChrLmt;
        public string FldLmt;
        public string PrtIdf;

        // Catalogue ids of the summary rows: maximum, minimum, average, last value, total.
        private static readonly int[] _sumMsgIds = { 890, 892, 893, 894, 1737 };

        /// <summary>
        /// The no-data text follows the report type: shift (1), daily (2) or monthly (3) report.
        /// </summary>
        protected BaseDispl(int rptType)
        {
            global_val gval = Callee.i.gval;
            switch (rptType)
            {
                case 1:
                    DispMsg = gval.TextMsg1661;
                    break;
                case 2:
                    DispMsg = gval.TextMsg1669;
                    break;
                default:
                    DispMsg = gval.TextMsg1671;
                    break;
            }

            ChrDq = gval.ChrDq;
            ChrComma = gval.ChrComma;
            ChrLmt = gval.ChrLmt;
            FldLmt = gval.FldLmt;
            PrtIdf = gval.PrtIdf;
        }

        public abstract void DispNoData();

        /// <summary>
        /// The title of summary row nRow (0 max, 1 min, 2 avg, 3 last, 4 total): sumV as text,
        /// sumVm as the print program's message reference (PrtIdf and the four-digit id).
        /// </summary>
        public void GetSumMsg(int nRow, out string sumV, out string sumVm)
        {
            global_val gval = Callee.i.gval;
            int id = _sumMsgIds[nRow];
            string[] texts = { gval.TextMsg890, gval.TextMsg892, gval.TextMsg893, gval.TextMsg894, gval.TextMsg1737 };
            sumV = texts[nRow];
            sumVm = PrtIdf + id.ToString("0000");
        }
    }
}
