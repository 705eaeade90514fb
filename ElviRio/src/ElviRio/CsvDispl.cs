/*
 * Open must run before Print, DispNoData or Close, because it creates the writer they all use; the
 * constructor only copies the settings out of DisplProp and keeps the shared connections and
 * DataArray. Print reads everything from DataArray, where times and columns are counted from 1 and
 * colArr[0] holds the time column's heading. Each colArr entry is one comma-separated string whose
 * fields give the heading, the tag titles and the decimals. Every line ends with ChrComma, because
 * each field is followed by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic;
using Receiver;

namespace ElviRio
{
    /// <summary>
    /// Writes the report as the CSV file named in the argument (extension .CSV): the title rows,
    /// the header, the tag title rows, one row per time and the summary rows, every field quoted
    /// and followed by a comma, as XlsDispl writes its CSV.
    /// </summary>
    public class CsvDispl : BaseDispl, IDispl
    {
        private StreamWriter _hCSV;

        public CsvDispl(DisplProp _prop, ref Dictionary<string, ADODB.Connection> ados, ref DataArray dataary)
            : base(_prop.rptType)
        {
            _ados = ados;
            _dataary = dataary;
            rptid = _prop.rptid;
            fName = _prop.fName;
            curDate = _prop.curDate;
            rptType = _prop.rptType;
            shiftIdx = _prop.shiftIdx;
            fPrtName = _prop.fPrtName;
            orient = _prop.orient;
            nbrOfPrt = _prop.nbrOfPrt;
            isDBCS = _prop.isDBCS;
            local_print_flag = _prop.local_print_flag;
            dSrc = _prop.dSrc;
            dSrcType = _prop.dSrcType;
            bAccess = _prop.bAccess;
            bMS = _prop.bMS;
            nid = _prop.nid;
            ReportShiftCount = _prop.ReportShiftCount;
            ReportName = _prop.ReportName;
            dataTbl = _prop.dataTbl;
            nbrOfCol = _prop.nbrOfCol;
            dispRptType = _prop.dispRptType;
            dispRptTypePrt = _prop.dispRptTypePrt;
            dispDate = _prop.dispDate;
            nbrTime = _prop.nbrTime;
        }

        public override void DispNoData()
        {
            _hCSV.WriteLine(ChrDq + DispMsg + ChrDq + ChrComma);
        }

        public void Close()
        {
            _hCSV.Close();
        }

        public void Open()
        {
            // A failure to create the folder is only logged, so a missing folder shows up as an
            // exception from the FileStream below.
            ReportPath = Directory.GetParent(fName).ToString();
            try
            {
                Directory.CreateDirectory(ReportPath);
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error("[CsvDispl] failed to create dir. " + ex.Message);
            }

            // Any other extension is replaced, so "/tmp/out/report" becomes "/tmp/out/report.CSV";
            // FileMode.Create then overwrites an existing file of that name.
            if (Path.GetExtension(fName).ToUpper() != ".CSV")
            {
                fName = Path.ChangeExtension(fName, ".CSV");
            }
            _hCSV = new StreamWriter(new FileStream(fName, FileMode.Create), System.Text.Encoding.Default);
        }

        public void Print()
        {
            _hCSV.WriteLine(ChrDq + dispRptType + " (" + dispDate + ")" + ChrDq + ChrComma);

            // The title line is written even without data; with no columns or no dates, the file
            // ends with the no-data text that BaseDispl chose by report type.
            if (nbrOfCol <= 0 || _dataary.nbrDate <= 0)
            {
                DispNoData();
                return;
            }

            for (int i = 0; i <= 2; i++)
            {
                if (_dataary.titleArr[i] != "")
                {
                    _hCSV.WriteLine(ChrDq + _dataary.titleArr[i] + ChrDq + ChrComma);
                }
            }

            string sLine = "";
            // j = 0 is the time column's heading and 1..nbrOfCol are the data columns; field 2 of
            // each entry is the heading.
            for (int j = 0; j <= nbrOfCol; j++)
            {
                sLine += ChrDq + _dataary.colArr[j].Split(',')[2] + ChrDq + ChrComma;
            }
            _hCSV.WriteLine(sLine);

            // Fields 6 to 9 of an entry are tag titles; a row is written only where tagTitleArr at
            // index j - 6 (0 to 3) is 1.
            for (int j = 6; j <= 9; j++)
            {
                if (_dataary.tagTitleArr[j - 6] == 1)
                {
                    sLine = "";
                    for (int k = 1; k <= nbrOfCol; k++)
                    {
                        sLine += ChrDq + _dataary.colArr[k].Split(',')[j] + ChrDq + ChrComma;
                    }
                    // The time column stays empty under the tag titles.
                    _hCSV.WriteLine(ChrComma + sLine);
                }
            }

            string ds = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            string gs = System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
            for (int j = 1; j <= nbrTime; j++)
            {
                sLine = ChrDq + _dataary.timeArr[j] + ChrDq + ChrComma;
                for (int k = 1; k <= nbrOfCol; k++)
                {
                    int nbrDecimal;
                    // Field 10 is the column's number of decimals; anything that is not an integer
                    // falls back to 2.
                    if (!int.TryParse(_dataary.colArr[k].Split(',')[10], out nbrDecimal))
                    {
                        nbrDecimal = 2;
                    }
                    string dispVal = "";
                    // valArr holds one block of nbrOfCol values per time, so with nbrOfCol = 3 the
                    // value for time 2, column 1 is at index 4; NaN leaves the cell empty.
                    double val = _dataary.valArr[(j - 1) * nbrOfCol + k];
                    if (!double.IsNaN(val))
                    {
                        dispVal = Strings.FormatNumber(val, nbrDecimal);
                        // Turns the number into point-decimal form: with ds "," and gs ".",
                        // "1.234,50" becomes "1.234\n50", then "1,234\n50", then "1,234.50".
                        if (ds != ".")
                        {
                            dispVal = dispVal.Replace(ds, "\n").Replace(gs, ",").Replace("\n", ".");
                        }
                    }
                    sLine += ChrDq + dispVal + ChrDq + ChrComma;
                }
                _hCSV.WriteLine(sLine);
            }

            _hCSV.WriteLine(ChrDq + Callee.i.gval.TextMsg1588 + ChrDq + ChrComma);

            string[][] sums = { _dataary.MaxValueArr, _dataary.MinValueArr, _dataary.AvgValueArr, _dataary.LastValueArr, _dataary.TotalValueArr };
            for (int i = 0; i <= 4; i++)
            {
                // Summary rows come in the order maximum, minimum, average, last and total, each
                // only where sumArr holds "checked"; their values are written as the strings
                // DataArray already holds.
                if (_dataary.sumArr[i] != "checked")
                {
                    continue;
                }
                string sumType, sumVal;
                GetSumMsg(i, out sumType, out sumVal);
                sLine = ChrDq + sumType + ChrDq + ChrComma;
                foreach (string s in sums[i])
                {
                    sLine += ChrDq + s + ChrDq + ChrComma;
                }
                _hCSV.WriteLine(sLine);
            }
        }
    }
}
