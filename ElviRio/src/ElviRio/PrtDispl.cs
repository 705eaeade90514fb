/*
 * Writes a report as a line-based print file and, when local_print_flag is 0, starts an external
 * program with that file's path. Open must run first: it builds the three rule records, creates
 * the file at fPrtName and, when rptid is positive and pSchReportPrt has a matching row, writes an
 * attribute record. Print then writes the heading, titles, column captions, tag rows, one row per
 * time slot and the checked summary rows from the shared DataArray, and closes the writer itself.
 * Each record is a letter code, then ChrLmt-separated layout values, then fields each ended by
 * FldLmt.
 */
using System;
using System.IO;

using Microsoft.VisualBasic;

using ADODB;
using Receiver;



namespace ElviRio
{
	public class PrtDispl : BaseDispl, IDispl
	{

		/// <summary>
		/// Created in Open and closed at the end of Print; every write goes through it, so Open has
		/// to come first.
		/// </summary>
		private StreamWriter _hPrt;
		/// <summary>
		/// The three rule records stay null until Open builds them.
		/// </summary>
		private string _prtEmptyLine;
		private string _prtSingleLine;
		private string _prtDoubleLine;
		private string prtAttrStr;
		private string sql;
		private string strPrt;

		private ADODB.Connection _bwcfg;
		private ADODB.Recordset _rsRec = new ADODB.Recordset();

		/// <summary>
		/// Copies every DisplProp value into base fields and keeps the caller's connection
		/// dictionary and DataArray, so Print reads whatever has been filled into them.
		/// </summary>
		public PrtDispl(DisplProp _prop, ref System.Collections.Generic.Dictionary<string, ADODB.Connection> ados, ref DataArray dataary) : base(_prop.rptType)
		{
			//2021.10.12 indicate as "not display other status message"
			ChrDq = "";

			_ados = ados;
			_dataary = dataary;

			rptid = _prop.rptid;
			fName= _prop.fName;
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

			sql = "";
			strPrt = "";
		}

		/// <summary>
		/// Writes the same heading record as Print plus a double rule, with no body; its delimiters
		/// come from Callee.i.gval directly.
		/// </summary>
		public override  void DispNoData()
		{
			strPrt = "H" + Callee.i.gval.ChrLmt + "1" + Callee.i.gval.ChrLmt + "3" + Callee.i.gval.ChrLmt + "9" + Callee.i.gval.ChrLmt + "1" + Callee.i.gval.FldLmt;
			strPrt = strPrt + dispRptTypePrt + " (" + dispDate + ")" + Callee.i.gval.FldLmt;
			_hPrt.WriteLine(strPrt);

			_hPrt.WriteLine(_prtDoubleLine);

		}

		public void Close()
		{
			_hPrt.Close();
		}

		public void Open()
		{
			// Each rule is a letter code followed by four ChrLmt delimiters and no fields.
			_prtEmptyLine = "E" + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt;
			_prtSingleLine = "S" + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt;
			_prtDoubleLine = "D" + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt + Callee.i.gval.ChrLmt;
			// FileMode.Create truncates any existing file at fPrtName.
			_hPrt = new StreamWriter (new FileStream (fPrtName, FileMode.Create), System.Text.Encoding.Default);

			prtAttrStr = Callee.i.gval.TextMsg1999;
			// With rptid zero or negative no lookup runs and no attribute record is written.
			if (rptid > 0) {
				sql = "SELECT ShiftPrt, DailyPrt, MonthPrt FROM pSchReportPrt WHERE ReportId= " + rptid;
				// A missing or null connection is logged and Open returns with the file open;
				// Print still works because the rules are already built.
				if (!_ados.TryGetValue(ADOKey.BwCfg, out _bwcfg) || _bwcfg == null) {
					WaLogger.Instance.Error("[PrtDispl] cannot open bwcfg(mdb)");
					return;
				}

				// Only the first row of the forward-only, read-only cursor is used.
				_rsRec.Open(sql, _bwcfg, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly);
				if (!_rsRec.EOF) {
					// rptType 1, 2 and 3 select the shift, daily and monthly column; any other
					// value keeps TextMsg1999, and that is what gets written.
					switch (rptType) {
					case 1:
						prtAttrStr = this._rsRec.Fields["ShiftPrt"].Value;
						break;
					case 2:
						prtAttrStr = this._rsRec.Fields["DailyPrt"].Value;
						break;
					case 3:
						prtAttrStr = this._rsRec.Fields["MonthPrt"].Value;
						break;
					}
					this._hPrt.WriteLine(prtAttrStr);
				}
			}
		}

		public void Print()
		{
			int nbrDecimal;
			double prtVal;
			string dispVal;
			string sumType = "";
			string sumVal = "";

			strPrt = "H" + ChrLmt + "1" + ChrLmt + "3" + ChrLmt + "9" + ChrLmt + "1" + FldLmt;
			strPrt = strPrt + dispRptTypePrt + " (" + dispDate + ")" + FldLmt;
			_hPrt.WriteLine(strPrt);

			_hPrt.WriteLine(_prtDoubleLine);

			// Needs at least one column and one date; otherwise DispNoData adds its own heading
			// and double rule after the ones just written.
			if (nbrOfCol > 0 && _dataary.nbrDate > 0) {
				for (int i = 0; i <= 2; i++) {
					if ("" != _dataary.titleArr [i]) {
						strPrt = "T";
						strPrt = strPrt + ChrLmt + "1" + ChrLmt + "1" + ChrLmt + "10" + ChrLmt + "1" + FldLmt;
						strPrt = strPrt + _dataary.titleArr [i] + FldLmt;
						_hPrt.WriteLine(strPrt);
						_hPrt.WriteLine (_prtEmptyLine);
					}
				}
				_hPrt.WriteLine (_prtSingleLine);

				nbrDecimal = 0;
				prtVal = 0.0;
				dispVal = "";
				int colWidth;

				colWidth = 90 / nbrOfCol;

				// The count nbrOfCol + 1 includes the time column at index 0; with nbrOfCol 3 the
				// record says 4 and takes captions from element 2 of colArrPrt[0] to colArrPrt[3].
				strPrt = "I" + ChrLmt + (nbrOfCol + 1).ToString() + ChrLmt + "0" + ChrLmt + "0" + ChrLmt + "0" + FldLmt;
				for (int j = 0; j <= nbrOfCol; j++) {
					string[] colInfo = _dataary.colArrPrt [j].Split(new Char[]{ ',' });
					strPrt = strPrt + colInfo [2] + FldLmt;
				}
				_hPrt.WriteLine (strPrt);

				// Elements 6 to 9 of each column entry are optional tag rows, switched on by
				// tagTitleArr[0..3]; the layout value j - 5 numbers them 1 to 4, and the blank
				// first field stands under the time column.
				for (int j = 6; j <= 9; j++) {
					if (_dataary.tagTitleArr[j-6] == 1) {
						strPrt = "I" + ChrLmt + (nbrOfCol + 1).ToString() + ChrLmt + "9" + ChrLmt + (j - 5).ToString() + ChrLmt + "0" + FldLmt + " " + FldLmt;
						for (int k = 0; k <= nbrOfCol; k++) {
							if (k > 0) {
								string[] colInfo = _dataary.colArrPrt [k].Split (new Char[]{ ',' });
								strPrt = strPrt + colInfo [j] + FldLmt;
							}
						}
						_hPrt.WriteLine (strPrt);
					}
				}
				_hPrt.WriteLine (_prtSingleLine);

				string ds = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
				string gs = System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
				// timeArr is read from index 1, one row per slot up to nbrTime.
				for (int j = 1; j <= nbrTime; j++) {
					strPrt = "I" + ChrLmt + (nbrOfCol + 1).ToString() + ChrLmt + "1" + ChrLmt + "9" + ChrLmt + "0" + FldLmt;
					strPrt = strPrt + _dataary.timeArr [j] + FldLmt;
					for (int k = 1; k <= nbrOfCol; k++) {
						string[] colInfo = _dataary.colArrPrt [k].Split (new Char[]{ ',' });

						nbrDecimal = 2;
						// TryParse leaves nbrDecimal at 0 on failure, so the fallback to 2 has to
						// be set again.
						if (!int.TryParse(colInfo[10], out nbrDecimal))
							nbrDecimal = 2;

						dispVal = "";
						// valArr is row-major and 1-based: with nbrOfCol 3, slot 2 column 1 reads
						// index 4.
						prtVal = _dataary.valArr [(j - 1) * nbrOfCol + k];
						if (!double.IsNaN (prtVal)) {
							dispVal = Strings.FormatNumber (prtVal, nbrDecimal);

							// Forces "." as the decimal mark and "," as the grouping one regardless
							// of culture.
							if (ds != ".") {
								// The newline is a placeholder so the two swaps cannot collide:
								// "1.234,50" with ds "," and gs "." becomes "1.234\n50", then
								// "1,234\n50", then "1,234.50".
								dispVal = dispVal.Replace (ds, "\n").Replace (gs, ",").Replace ("\n", ".");
							}
						}
						// ChrDq was emptied in the constructor, so values go out unquoted; a NaN
						// value gives an empty field.
						strPrt = strPrt + ChrDq + dispVal + ChrDq + FldLmt;
					}
					_hPrt.WriteLine (strPrt);
				}
				_hPrt.WriteLine (_prtEmptyLine);
				_hPrt.WriteLine (_prtSingleLine);
				_hPrt.WriteLine (_prtEmptyLine);

				strPrt = "T" + ChrLmt + "1" + ChrLmt + "1" + ChrLmt + "10" + ChrLmt + "1" + FldLmt;
				strPrt = strPrt + PrtIdf + "1588" + FldLmt;
				_hPrt.WriteLine(strPrt);
				_hPrt.WriteLine(_prtEmptyLine);
				_hPrt.WriteLine(_prtSingleLine);
				_hPrt.WriteLine(_prtEmptyLine);

				sumType = "";
				sumVal = "";
				// Positions 0 to 4 of sumArr map to the max, min, average, last and total arrays;
				// only entries equal to "checked" produce a row, labelled with sumVal.
				for (int i = 0; i <= 4; i++) {
					if ("checked" == (_dataary.sumArr [i])) {
						GetSumMsg (i, out sumType, out sumVal);
						strPrt = "I" + ChrLmt + (nbrOfCol + 1).ToString() + ChrLmt + "1" + ChrLmt + "9" + ChrLmt + "0" + FldLmt;
						strPrt = strPrt + sumVal + FldLmt;
						switch (i) {
						case 0:
							foreach (string iVal in _dataary.MaxValueArr) {
								strPrt = strPrt + ChrDq + iVal + ChrDq + FldLmt;
							}
							break;
						case 1:
							foreach (string iVal in _dataary.MinValueArr) {
								strPrt = strPrt + ChrDq + iVal + ChrDq + FldLmt;
							}
							break;
						case 2:
							foreach (string iVal in _dataary.AvgValueArr) {
								strPrt = strPrt + ChrDq + iVal + ChrDq + FldLmt;
							}
							break;
						case 3:
							foreach (string iVal in _dataary.LastValueArr) {
								strPrt = strPrt + ChrDq + iVal + ChrDq + FldLmt;
							}
							break;
						case 4:
							foreach (string iVal in _dataary.TotalValueArr) {
								strPrt = strPrt + ChrDq + iVal + ChrDq + FldLmt;
							}
							break;
						}
						_hPrt.WriteLine(strPrt);
					}
				}
				_hPrt.WriteLine(_prtEmptyLine);
				_hPrt.WriteLine(_prtSingleLine);
			} else {
				DispNoData();
			}

			// The file is complete and closed before the external program is started.
			_hPrt.Close();

			if (0 == local_print_flag) {
				// The arguments are comma-joined: file path, rptid, rptType, a literal 0, orient
				// and nbrOfPrt; the command is logged before launch.
				string args = Util.GetCurrentPath() + "BwVBPrt.exe " + fPrtName + "," + rptid + "," + rptType + ",0," + orient + "," + nbrOfPrt;
				BwMspool.log_sh(args);

				Kernel32.WinExec(args, 0);
			}
		}




	}

}
