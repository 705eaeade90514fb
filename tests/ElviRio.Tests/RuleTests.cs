/*
 * Calls the program's argument parser and its time-slot and summary builders directly in the test
 * process, without starting the executable. Parse wraps ChkCommandFormat, so a test gets the
 * parsed fields as out values plus the result code. That code is 0 on success, and the theory
 * below expects a negative code for each wrong field. Make runs the builders for report 1 against
 * the fixture's database.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace ElviRio.Tests
{
    // The rules that the runs rest on, through the program's own classes in this process.
    public class RuleTests : IClassFixture<ElviRioHost>
    {
        private readonly ElviRioHost _host;

        public RuleTests(ElviRioHost host)
        {
            _host = host;
        }

        private static int Parse(string cmd, out int rptid, out string fName, out DateTime curDate, out int rptType,
            out int shiftIdx, out string fPrtName, out int orient, out int nbrOfPrt)
        {
            // The fields go in by ref, so each needs a value first; a field the parser leaves
            // alone keeps these values.
            rptid = rptType = shiftIdx = orient = nbrOfPrt = 0;
            fName = fPrtName = "";
            curDate = DateTime.MinValue;
            return Callee.i.ChkCommandFormat(cmd, ref rptid, ref fName, ref curDate, ref rptType, ref shiftIdx, ref fPrtName, ref orient, ref nbrOfPrt);
        }

        [Fact]
        public void TheArgumentsFields()
        {
            int rptid, rptType, shiftIdx, orient, nbrOfPrt;
            string fName, fPrtName;
            DateTime curDate;

            // The whole argument may be wrapped in double quotes, types are matched regardless of
            // case and stored upper-case, and 20240229 is accepted as a leap day.
            int rc = Parse("\"7:1,html,CSV,PRT_LOCAL:20240229:2:/tmp/r.prt:1:3:C:\\out\\rpt\"", out rptid, out fName, out curDate,
                out rptType, out shiftIdx, out fPrtName, out orient, out nbrOfPrt);

            Assert.Equal(0, rc);
            Assert.Equal(7, rptid);
            Assert.Equal(1, rptType);
            Assert.Equal(new DateTime(2024, 2, 29), curDate);
            Assert.Equal(2, shiftIdx);
            Assert.Equal("/tmp/r.prt", fPrtName);
            Assert.Equal(1, orient);
            Assert.Equal(3, nbrOfPrt);
            // The file is the rest of the argument, colons and all.
            Assert.Equal("C:\\out\\rpt", fName);
            Assert.Equal(3, Callee.i.gval.nbrCmdType);
            Assert.Equal(new[] { "HTML", "CSV", "PRT_LOCAL" }, new List<string>(Callee.i.gval.cmdTypeArr).GetRange(0, 3));
        }

        /// <summary>
        /// Each case breaks one field of an otherwise good argument: no file field, report 0, type
        /// 4, 30 February, shift 0 for a shift report, a non-numeric orientation and a blank file,
        /// expecting -1 to -7 in that order.
        /// </summary>
        [Theory]
        [InlineData("1:1,HTML:20240503:1::0:1", -1)]
        [InlineData("0:1,HTML:20240503:1::0:1:f", -2)]
        [InlineData("1:4,HTML:20240503:1::0:1:f", -3)]
        [InlineData("1:1,HTML:20240230:1::0:1:f", -4)]
        [InlineData("1:1,HTML:20240503:0::0:1:f", -5)]
        [InlineData("1:1,HTML:20240503:1::x:1:f", -6)]
        [InlineData("1:1,HTML:20240503:1::0:1: ", -7)]
        public void AWrongFieldGivesItsNegativeCode(string cmd, int code)
        {
            int rptid, rptType, shiftIdx, orient, nbrOfPrt;
            string fName, fPrtName;
            DateTime curDate;

            Assert.Equal(code, Parse(cmd, out rptid, out fName, out curDate, out rptType, out shiftIdx, out fPrtName, out orient, out nbrOfPrt));
        }

        private DataArray Make(int rptType, int shiftIdx, DateTime curDate)
        {
            var conn = new ADODB.Connection();
            conn.Open(_host.ConnectionString);
            // One connection serves under both keys, since the fixture's two data sources point at
            // the same file.
            var ados = new Dictionary<string, ADODB.Connection> { { ADOKey.BwCfg, conn }, { ADOKey.BwPData, conn } };
            var rsRec = new ADODB.Recordset();
            var rsData = new ADODB.Recordset();
            var d = new DataArray();
            DataArrayMaker.i.Init(ref ados, ref rsRec, ref rsData);
            // MakeTimeArr takes the shift, report and start times that MakeSumArr fills in, so the
            // two must be called in this order.
            DataArrayMaker.i.MakeSumArr(1, rptType, shiftIdx, ref d.titleArr, ref d.sumArr, ref d.startHour, ref d.startMin,
                ref d.rptHour, ref d.rptMin, ref d.shiftHour, ref d.shiftMin);
            DataArrayMaker.i.MakeTimeArr(rptType, curDate, d.shiftHour, d.shiftMin, d.rptHour, d.rptMin, d.startHour, d.startMin,
                ref d.nbrTime, ref d.timeArr);
            conn.Close();
            return d;
        }

        [Fact]
        public void TheTimeSlotsOfEachReportType()
        {
            // Shifts of 8 hours from 06:00 in 60-minute slots: the second runs 14:00-21:59.
            var shift = Make(1, 2, new DateTime(2024, 5, 3));
            // timeArr starts at index 1: slot 1 of the second shift is 14:00 and slot 8 is 21:00,
            // just as index 10 of a day is 09:00 and index 29 of February 2024 is its last day.
            Assert.Equal(8, shift.nbrTime);
            Assert.Equal("14:00-14:59", shift.timeArr[1]);
            Assert.Equal("21:00-21:59", shift.timeArr[8]);

            var day = Make(2, 0, new DateTime(2024, 5, 3));
            Assert.Equal(24, day.nbrTime);
            Assert.Equal("09:00-09:59", day.timeArr[10]);
            Assert.Equal("10:00-10:59", day.timeArr[11]);

            var month = Make(3, 0, new DateTime(2024, 2, 10));
            Assert.Equal(29, month.nbrTime);
            Assert.Equal("29", month.timeArr[29]);
        }

        [Fact]
        public void TheSummaryRowsFollowTheReportTypesByte()
        {
            // ReportSummary of report 1: shift 31 (all), daily 7 (max, min, avg), monthly 17
            // (max, total).
            Assert.Equal(new[] { "checked", "checked", "checked", "checked", "checked" }, Make(1, 1, new DateTime(2024, 5, 3)).sumArr);
            Assert.Equal(new[] { "checked", "checked", "checked", "", "" }, Make(2, 0, new DateTime(2024, 5, 3)).sumArr);
            Assert.Equal(new[] { "checked", "", "", "", "checked" }, Make(3, 0, new DateTime(2024, 5, 3)).sumArr);
        }
    }
}
