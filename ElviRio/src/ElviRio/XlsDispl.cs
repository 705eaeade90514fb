/*
 * Writes the report data as comma-separated lines to a dated file in fName's folder and then
 * copies it into an .xlsx workbook. Open builds the name from ReportName, the date and, for shift
 * reports, the shift index. It takes a unique name when the file exists, creates the folder and
 * opens the writer. Print writes heading, titles, captions, tag rows, time rows and checked
 * summaries from the shared DataArray. It then closes the writer and passes the path to
 * _ConverterCsvtoXls, which reads it through the text ODBC driver, inserts the rows into a Report
 * table through the ACE OLE DB provider, and deletes the CSV on success. Without columns or dates
 * Print writes only the heading and DispMsg lines and leaves the writer open for Close.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;
using ADODB;
using Receiver;



namespace ElviRio
{
	public class XlsDispl : BaseDispl, IDispl
	{

		/// <summary>
		/// Created in Open; Print closes it only on the path that has data.
		/// </summary>
		private StreamWriter _hCSV;

		/// <summary>
		/// Same copy as PrtDispl, but ChrDq is not cleared here, so the base value quotes every
		/// field.
		/// </summary>
		public XlsDispl(DisplProp _prop, ref System.Collections.Generic.Dictionary<string, ADODB.Connection> ados, ref DataArray dataary) : base(_prop.rptType)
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

		/// <summary>
		/// One line holding the quoted DispMsg and a trailing comma.
		/// </summary>
		public override void DispNoData()
		{
			string sLine = "";

			sLine = ChrDq + DispMsg + ChrDq + ChrComma;
			_hCSV.WriteLine(sLine);
		}

		public void Close()
		{
			_hCSV.Close();
		}


		public void Open()
		{
			ReportPath = System.IO.Directory.GetParent(fName).ToString();
			// The name is ReportName, an underscore, then AddLeadingZero2 of year and month, in
			// the folder that held fName.
			fName = ReportPath + "\\" + ReportName + "_" + Callee.i.AddLeadingZero2(curDate.Year) + Callee.i.AddLeadingZero2(curDate.Month);

			// Type 1 adds the day and "_" plus shift index (shift 2 gives "...<day>_2.csv"), type
			// 2 adds the day, type 3 only the extension; any other type gets no extension.
			switch (rptType) {
			case 1:
                fName = fName + Callee.i.AddLeadingZero2(curDate.Day) + "_" + shiftIdx.ToString() + ".csv";
				break;
			case 2:
                fName = fName + Callee.i.AddLeadingZero2(curDate.Day) + ".csv";
				break;
			case 3:
				fName = fName + ".csv";
				break;
			}


            string tmpExt = Path.GetExtension(fName);
			string PathName = fName.Substring (0, fName.Length - tmpExt.Length);
			// An existing file is never overwritten; GetUniqueFilename supplies another name.
			if (File.Exists(fName))
				fName = Callee.i.GetUniqueFilename(fName);

			// A failure here is only logged; if the folder is still missing, the FileStream below
			// throws.
			try {
				Directory.CreateDirectory(ReportPath);
			} catch (Exception e) {
				WaLogger.Instance.Error("[XlsDispl] failed to create dir. " + e.Message);
			}
			_hCSV = new StreamWriter (new FileStream (fName, FileMode.Create), System.Text.Encoding.Default);
		}

		/// <summary>
		/// Copies the finished CSV into a workbook of the same name with an .xlsx extension and
		/// removes the CSV when every step succeeds.
		/// </summary>
		private void _ConverterCsvtoXls(string fileName)
		{

			string cnnStr = "";
			string cnnOutStr = "";
			string Directory = "";
			string tableName = "";
			string InsertStr = "";

			int n = 0;

			string sval = "";
			int j = 0;

			string str1 = "";
			int FCount = 0;
			int i = 0;

			// InStrRev is 1-based, so for "C:\r\a.csv" n is 5, giving folder "C:\r\" and table
			// name "a.csv".
			n = Strings.InStrRev(fileName, "\\", fileName.Length);
			Directory = fileName.Replace ("/", "\\");
			string xlsxName = fileName.Replace(".csv", ".xlsx");
			Directory = Strings.Left(fileName, n);
			tableName = Strings.Mid(fileName, n + 1);


			// The brackets let the text driver take the file name, dot included, as a table name.
			tableName = "[" + tableName + "]";
			cnnStr = "Provider=MSDASQL;Driver={Microsoft Text Driver (*.txt; *.csv)};DefaultDir=" + Directory + ";";
			cnnOutStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + xlsxName + ";Extended Properties=\"Excel 12.0 Xml;HDR=No\"";

			// Any existing workbook is deleted so CREATE TABLE starts from a new file.
			if (File.Exists(xlsxName))
				File.Delete(xlsxName);

			var cnn = new ADODB.Connection();
			var cnnOut = new ADODB.Connection();
            ADODB.Recordset rs = null;
            ADODB.Recordset rsOut = null;

            try
            {//2014.04.22 - add view error

                cnn.Open(cnnStr);
                cnnOut.Open(cnnOutStr);



                InsertStr = "";

                str1 = "SELECT * from " + tableName;

                object recordsAffected;

                rs = cnn.Execute(str1, out recordsAffected, -1);

                // Creates one TEXT column fewer than the source fields: 5 fields give FCount 3 and
                // columns A to D; the last source field is the empty one after each line's
                // trailing comma.
                FCount = rs.Fields.Count - 2;

                for (j = 0; j <= FCount; j++)
                {
                    InsertStr = InsertStr + Convert.ToString((char)('A' + j)) + " TEXT,";
                }

                // Cuts the text back to just before the final comma.
                InsertStr = Strings.Left(InsertStr, Strings.InStrRev(InsertStr, ",", Strings.Len(InsertStr)) - 1);
                str1 = "CREATE TABLE Report (" + InsertStr + ")";

                object recordsAffectedOut;

                
                rsOut = cnnOut.Execute(str1, out recordsAffectedOut, -1);
                // Opened as a table with optimistic locking so rows can be added.
                rsOut.Open("Report", cnnOut, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockOptimistic, (int)CommandTypeEnum.adCmdTable);



                if (rs.EOF != true)
                {

                    while (rs.EOF != true)
                    {
                        str1 = rs.Fields[0].Name;

                        rsOut.AddNew();
                        for (i = 0; i < rs.Fields.Count; i++)
                        {

                            // Null and DBNull become blanks, and blank values are never assigned
                            // below, which leaves the cell empty and skips the empty trailing
                            // field.
                            if (rs.Fields[i].Value == null || rs.Fields[i].Value is System.DBNull)
                            {
                                sval = "    ";
                            }
                            else {
                                sval = rs.Fields[i].Value;
                            }

                            if (sval.Trim() != "")
                            {
                                rsOut.Fields[i].Value = sval;
                            }

                        }
                        rs.MoveNext();

                    }
                }


                // ADO's AddNew saves the previous pending row, so this call saves only the last
                // one.
                rsOut.Update();

            }
            catch(Exception ex)
            {
                // The finally block still closes whatever was opened.
                WaLogger.Instance.Error(ex.Message);
                // The CSV stays as the report when the workbook could not be written.
                return;
            }
			finally {
				// Closes recordsets before their connections, each only if still open.
				if (rs != null)
					if (rs.State != (int)ObjectStateEnum.adStateClosed)
						rs.Close();
				
				if (rsOut != null)
					if (rsOut.State != (int)ObjectStateEnum.adStateClosed)
						rsOut.Close();

				if (cnn.State != (int)ObjectStateEnum.adStateClosed)
					cnn.Close();

				if (cnnOut.State != (int)ObjectStateEnum.adStateClosed)
					cnnOut.Close();
			}

            // Reached only after a successful copy.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

        }

        public void Print()
		{
			string sLine = "";

			int nbrDecimal = 0;
			double prtVal = 0.0;
			string dispVal = "";

			// Uses dispRptType, where the print file uses dispRptTypePrt.
			sLine = ChrDq + dispRptType + " (" + dispDate + ")" + ChrDq + ChrComma;
			_hCSV.WriteLine(sLine);

			if (this.nbrOfCol > 0 && _dataary.nbrDate > 0) {
				for (int i = 0; i <= 2; i++) {
					if ("" != _dataary.titleArr [i]) {
						sLine = ChrDq + _dataary.titleArr [i] + ChrDq + ChrComma;
						_hCSV.WriteLine(sLine);
					}
				}

				nbrDecimal = 0;
				prtVal = 0.0;
				dispVal = "";
				int colWidth;

				colWidth = 90 / nbrOfCol;

				sLine = "";
				// Captions come from colArr, not colArrPrt, element 2, starting with the time
				// column at index 0.
				for (int j = 0; j <= nbrOfCol; j++) {
					string[] colInfo = _dataary.colArr [j].Split (new Char[]{ ',' });
					sLine = sLine + ChrDq + colInfo [2] + ChrDq + ChrComma;
				}
				_hCSV.WriteLine(sLine);

				for (int j = 6; j <= 9; j++) {
					if (_dataary.tagTitleArr[j-6] == 1) {
						sLine = "";
						for (int k = 0; k <= nbrOfCol; k++) {
							if (k > 0) {
								string[] colInfo = _dataary.colArr [k].Split (new Char[]{ ',' });
								sLine = sLine + ChrDq + colInfo [j] + ChrDq + ChrComma;
							}
						}
						// The leading comma adds an empty cell under the time column.
						_hCSV.WriteLine("," + sLine);
					}
				}
				string ds = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
				string gs = System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
				// Same row-major indexing, decimal fallback and separator swap as the print file.
				for (int j = 1; j <= nbrTime; j++) {
					sLine = "";
					sLine = sLine + ChrDq + _dataary.timeArr [j] + ChrDq + ChrComma;
					for (int k = 1; k <= this.nbrOfCol; k++) {
						string[] colInfo = _dataary.colArr [k].Split (new Char[]{ ',' });

						nbrDecimal = 2;
						if (!int.TryParse(colInfo[10], out nbrDecimal))
							nbrDecimal = 2;

						dispVal = "";
						prtVal = _dataary.valArr [(j - 1) * nbrOfCol + k];
						if (!double.IsNaN (prtVal)) {
							dispVal = Strings.FormatNumber (prtVal, nbrDecimal);

							if (ds != ".") {
								dispVal = dispVal.Replace (ds, "\n").Replace (gs, ",").Replace ("\n", ".");
							}
						}
						sLine = sLine + ChrDq + dispVal + ChrDq + ChrComma;
					}
					_hCSV.WriteLine(sLine);
				}
				sLine = ChrDq + Callee.i.gval.TextMsg1588 + ChrDq + ChrComma;
				_hCSV.WriteLine(sLine);

				string sumType = "";
				string sumVal = "";
				for (int i = 0; i <= 4; i++) {
					if ("checked" == (_dataary.sumArr [i])) {

						GetSumMsg(i, out sumType, out sumVal);
						// Labelled with sumType, where the print file uses sumVal.
						sLine = ChrDq + sumType + ChrDq + ChrComma;
						switch (i) {
						case 0:
							foreach (string iVal in _dataary.MaxValueArr) {
								sLine = sLine + ChrDq + iVal + ChrDq + ChrComma;
							}
							break;
						case 1:
							foreach (string iVal in _dataary.MinValueArr) {
								sLine = sLine + ChrDq + iVal + ChrDq + ChrComma;
							}
							break;
						case 2:
							foreach (string iVal in _dataary.AvgValueArr) {
								sLine = sLine + ChrDq + iVal + ChrDq + ChrComma;
							}
							break;
						case 3:
							foreach (string iVal in _dataary.LastValueArr) {
								sLine = sLine + ChrDq + iVal + ChrDq + ChrComma;
							}
							break;
						case 4:
							foreach (string iVal in _dataary.TotalValueArr) {
								sLine = sLine + ChrDq + iVal + ChrDq + ChrComma;
							}
							break;
						}
						_hCSV.WriteLine(sLine);
					}
				}
				// Closing flushes the writer so the text driver reads the whole file from disk.
				_hCSV.Close();

				_ConverterCsvtoXls(fName);
			} else {
				DispNoData();
			}

		}
	}
}
