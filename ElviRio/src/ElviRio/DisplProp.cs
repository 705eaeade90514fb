/*
 * These are only fields: each output's constructor copies every one into BaseDispl's field of the
 * same name, so a new setting needs a field here and a copy line in each constructor.
 */
using System;

namespace ElviRio
{
    /// <summary>
    /// What Form1 hands to every output: the parsed argument and the report's settings.
    /// </summary>
    public class DisplProp
    {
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
        /// <summary>
        /// Zero or less makes CsvDispl write the no-data line instead of the table.
        /// </summary>
        public int nbrOfCol;
        public string dispRptType;
        public string dispRptTypePrt;
        public string dispDate;
        public int nbrTime;
    }
}
