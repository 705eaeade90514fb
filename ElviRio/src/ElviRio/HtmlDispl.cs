/*
 * Writes a report held in a DataArray to a single HTML file as one table. The constructor copies
 * the display settings from DisplProp and keeps the shared connection dictionary and DataArray.
 * Open creates the folder and the file, Print streams the styles and the table into it, and Close
 * flushes and releases it, so the calls must come in that order. Print writes a title row and then
 * one of two things: the headers, optional tag rows, data rows and chosen summary rows, or the
 * no-data message. Per-column settings come from comma-separated strings in colArr, read by field
 * position.
 */
using ADODB;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Receiver;

namespace ElviRio
{
    /// <summary>
    /// DB Reporting tool represented in HTML format class.
    /// </summary>
    public class HtmlDispl : BaseDispl, IDispl
    {
        // local private variables go here
        private StreamWriter _hHtml = null;

        /// <summary>
        /// Every setting is copied from the property object up front, and the DataArray reference
        /// is kept, so later changes to that object show up when Print runs.
        /// </summary>
        public HtmlDispl(DisplProp _prop, ref Dictionary<string, ADODB.Connection> ados, ref DataArray dataary)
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

            nbrOfCol = _prop.nbrOfCol; // 列数
            dispRptType = _prop.dispRptType; // Report表示.
            dispRptTypePrt = _prop.dispRptTypePrt; // Print/Mail表示.
            dispDate = _prop.dispDate; // 日付
            nbrTime = _prop.nbrTime; // 行数
        }

        // display HTML header
        private void _WriteHTMLHeader()
        {

            _hHtml.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=utf-8" + Callee.i.gval.CharFont + "'>");

            // The CSS classes e0 to e6 run from 16pt down to 8pt, and the rows below choose their
            // text size by these class names.
            _hHtml.WriteLine("<style type='text/css'>");
            _hHtml.WriteLine("<!--");
            _hHtml.WriteLine(".e0 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 16pt}");
            _hHtml.WriteLine(".e1 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 14pt}");
            _hHtml.WriteLine(".e2 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 12pt}");
            _hHtml.WriteLine(".e3 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 11pt}");
            _hHtml.WriteLine(".e4 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 10pt}");
            _hHtml.WriteLine(".e5 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 9pt}");
            _hHtml.WriteLine(".e6 {  font-family: 'Arial, Helvetica, sans-serif';font-size: 8pt}");




            _hHtml.WriteLine("-->");
            _hHtml.WriteLine("</style>");

        } // _WriteHTMLHeader

        public override void DispNoData()
        {
            // The single cell spans 13 columns to match the title rows, and it shows the message
            // text held in DispMsg.
            _hHtml.WriteLine("<tr>");
            _hHtml.WriteLine("<td nowrap colSpan=13 align=center><font class=e3 color=red><b>" + DispMsg + "</b></font></td></tr>");
        }

        // close HTML file
        public void Close()
        {
            // Closing the writer also flushes its buffer and closes the FileStream opened in Open,
            // so rows written by Print reach the disk only after this call.
            _hHtml.Close();
        }

        // open HTML file
        public void Open()
        {
            // The target folder is created first; CreateDirectory does nothing if the folder
            // exists, and a failure is only logged, so a missing folder shows up as an exception
            // from the FileStream below.
            ReportPath = Directory.GetParent(fName).ToString();
            try
            {
                System.IO.Directory.CreateDirectory(ReportPath);
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error("[XlsDispl] failed to create dir. " + ex.Message);
            }

            // check file extension.
            string extName = System.IO.Path.GetExtension(fName).ToUpper();

            // The uppercased extension must contain .HTM, otherwise it is replaced, so
            // "report.txt" becomes "report.HTM" while "report.html" stays as it is; fName is
            // updated in place.
            if (!extName.Contains(".HTM") && !extName.Contains(".HTML"))
            {
                fName = System.IO.Path.ChangeExtension(fName, ".HTM");
            }

            // FileMode.Create overwrites any existing report of the same name.
            FileStream fstrm = new FileStream(fName, FileMode.Create);
            _hHtml = new StreamWriter(fstrm, Encoding.UTF8);
        }

        /// <summary>
        ///   Print data to HTML format
        /// </summary>
        public void Print()
        {
            // _hHtml is set only by Open, so Print needs Open to have run first.
            _WriteHTMLHeader();

            #region create HTML structure
            _hHtml.WriteLine("<table ID=myTable bgColor=#ADACAF width=100% border=0 cellspacing=1 cellpadding=2 >");   // 1.Main table define

            // display Report TITLE
            _hHtml.WriteLine("<tr bgcolor=#FFCCCC>");
            _hHtml.WriteLine("<td colspan= 13 nowrap align=center height=26><font class=e1><b>" + dispRptType + " (" + dispDate + ")</b></font></td></tr>");


            // display data table if data exists
            if (nbrOfCol > 0 && _dataary.nbrDate > 0)
            {
                // explain file titles displaying
                for (int i = 0; i <= 2; i++)
                {
                    // Up to three title lines are shown, with sizes falling from e1 to e3 to e4,
                    // and an empty entry skips its row.
                    if (_dataary.titleArr[i] != "")
                    {
                        _hHtml.WriteLine("<tr bgcolor=#BCBFD2>");

                        string disp_font = "";
                        switch (i)
                        {
                            case 0:
                                disp_font = "<font class=e1>";
                                break;
                            case 1:
                                disp_font = "<font class=e3>";
                                break;
                            case 2:
                                disp_font = "<font class=e4>";
                                break;
                        }

                        _hHtml.WriteLine("<td colspan= 13 nowrap align=center height=20>" + disp_font + "<b>" + _dataary.titleArr[i] + "</b></font></td></tr>");
                    }
                }

                int nbrDecimal = 0;
                double val = 0;
                string dispVal = "";
                int wide_rate = 0;

                // Integer division shares 90% among the data columns, with 5% for the time column;
                // for example 4 columns give 22% each and 7 give 12%.
                wide_rate = 90 / nbrOfCol;

                _hHtml.WriteLine("<tr>");
                // The loop includes nbrOfCol, because colArr slot 0 describes the time column and
                // slots 1 to nbrOfCol the data columns; field 2 of each entry is the header text.
                for (int vcol = 0; vcol <= nbrOfCol; vcol++)
                {
                    if (vcol == 0)
                    {
                        _hHtml.Write("<td width = 5% nowrap align=left height=16>");
                    }
                    else
                    {
                        _hHtml.Write("<td width = " + wide_rate.ToString() + "% nowrap align=center height=16>");
                    }
                    string[] colInfo = _dataary.colArr[vcol].Split(new char[] { ',' });

                    _hHtml.Write("<font class=e6><b>" + colInfo[2] + "</b></font></td>\r\n");
                }
                _hHtml.WriteLine("</tr>");


                string[] titleColInfo = null;

                // tag title 6-9
                for (int tt = 6; tt <= 9; tt++)
                {
                    // Flags 0 to 3 of tagTitleArr turn on rows for fields 6 to 9 of each column
                    // entry; for example tagTitleArr[1] == 1 adds a row of field 7.
                    if (_dataary.tagTitleArr[tt - 6] == 1)
                    {
                        _hHtml.WriteLine("<tr bgcolor=#C8C8C8>");
                        for (int cnt_col = 0; cnt_col <= nbrOfCol; cnt_col++)
                        {
                            if (cnt_col == 0)
                            {
                                _hHtml.WriteLine("<td nowrap bgcolor=#B8B8B8 align=left height=18></td>");
                            }
                            else
                            {
                                titleColInfo = _dataary.colArr[cnt_col].Split(new char[] { ',' });
                                _hHtml.WriteLine("<td nowrap bgcolor=#C8C8C8 align=center height=18><font class=e5>" + titleColInfo[tt] + "</font></td>");
                            }
                        }

                        _hHtml.WriteLine("</tr>");
                    }
                }

                string bgColor = "";
                // The separators are read once from the current culture and reused for every cell.
                string ds = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                string gs = System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
                //データ表示
                // data row
                for (int row = 1; row <= nbrTime; row++)
                {
                    _hHtml.WriteLine("<tr bgcolor=#FFFFFF>");
                    _hHtml.WriteLine("<td bgcolor=#B8B8B8 nowrap align=center><font class=e6><b>" + _dataary.timeArr[row] + "</b></font></td>");

                    // col
                    for (int vcol = 1; vcol <= nbrOfCol; vcol++)
                    {
                        string[] colInfo = _dataary.colArr[vcol].Split(new char[] { ',' });

                        // number of decimal places
                        if (!int.TryParse(colInfo[10], out nbrDecimal))
                        {
                            nbrDecimal = 2;
                        }

                        // bgcolor
                        if (row % 2 == 0)
                        {
                            bgColor = "bgcolor=#E8E8E8 ";
                        }
                        else
                        {
                            bgColor = "";
                        }


                        // data value etc..
                        val = _dataary.valArr[((row - 1) * nbrOfCol) + vcol];
                        dispVal = "";
                        // A NaN value leaves the cell empty instead of printing a number.
                        if (!double.IsNaN(val))
                        {
                            dispVal = Strings.FormatNumber(val, nbrDecimal, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault);
                            // FormatNumber follows the current culture, so the decimal separator
                            // is forced to a dot and the grouping one to a comma; under a comma
                            // culture 1234.5 becomes "1.234,50" and then "1,234.50".
                            if (ds != ".")
                            {
                                // The newline holds the decimal separator for a moment, so that
                                // changing the grouping separator to a comma cannot alter it
                                // before it becomes a dot.
                                dispVal = dispVal.Replace(ds, "\n").Replace(gs, ",").Replace("\n", ".");
                            }
                        }

                        // Field 5 of the column entry is written as the align attribute.
                        _hHtml.WriteLine("<td nowrap " + bgColor + "align=" + colInfo[5] + "> <font class=e6>" + dispVal + "</font></td>");


                    } // for (int vcol = 1; vcol <= nbrOfCol; vcol++)

                    _hHtml.WriteLine("</tr>");

                } // for (int row = 1; row <= nbrTime; row++)



                // base info
                _hHtml.WriteLine("<tr bgcolor=#FFFFFF>");
                // The label row for the summary block spans 13 columns and takes its text from
                // TextMsg1588.
                _hHtml.WriteLine("<td bgcolor=#B8B8B8 nowrap colSpan=13 align=center height=20 ><font class=e3><b>" + Callee.i.gval.TextMsg1588 + "</b></font></td></tr>");

                // 求計、平均...
                string sumV = "";
                string sumVm = "";
                // Each of the five summary kinds appears only when sumArr holds exactly "checked"
                // for it; GetSumMsg supplies the label shown in sumV.
                for (int nRow = 0; nRow <= 4; nRow++)
                {
                    if (_dataary.sumArr[nRow] != "checked")
                    {
                        continue;
                    }

                    GetSumMsg(nRow, out sumV, out sumVm);

                    _hHtml.WriteLine("<tr bgcolor=#FFFFFF>");
                    _hHtml.WriteLine("<td bgcolor=#B8B8B8 nowrap align=right><font class=e6><b>" + sumV + " </b></font></td>");

                    // Kinds 0 to 4 map to the max, min, average, last and total arrays, and their
                    // strings are written as they are, one right-aligned cell per entry.
                    switch (nRow)
                    {
                        case 0:
                            foreach (string s in _dataary.MaxValueArr)
                            {
                                _hHtml.WriteLine("<td nowrap align=right> <font class=e6>" + s + "</font></td>");
                            }
                            break;
                        case 1:
                            foreach (string s in _dataary.MinValueArr)
                            {
                                _hHtml.WriteLine("<td nowrap align=right> <font class=e6>" + s + "</font></td>");
                            }
                            break;
                        case 2:
                            foreach (string s in _dataary.AvgValueArr)
                            {
                                _hHtml.WriteLine("<td nowrap align=right> <font class=e6>" + s + "</font></td>");
                            }
                            break;
                        case 3:
                            foreach (string s in _dataary.LastValueArr)
                            {
                                _hHtml.WriteLine("<td nowrap align=right> <font class=e6>" + s + "</font></td>");
                            }
                            break;
                        case 4:
                            foreach (string s in _dataary.TotalValueArr)
                            {
                                _hHtml.WriteLine("<td nowrap align=right> <font class=e6>" + s + "</font></td>");
                            }
                            break;

                    }  // switch(nRow)


                    _hHtml.WriteLine("</tr>");

                }

                // An empty bar row spanning 13 columns ends the data block.
                _hHtml.WriteLine("<tr bgcolor=#BCBFD2>");
                _hHtml.WriteLine("<td NOWRAP colSpan=13 align=center height=20 ></td></tr>");


            }
            else // display data not exist
            {
                // DispNoData writes a single red message row inside the same table.
                DispNoData();
            }

            // The table is closed in both branches.
            _hHtml.WriteLine("</table>");

            #endregion


        }
    }
}
