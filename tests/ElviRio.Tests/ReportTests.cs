using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ElviRio.Tests
{
    // The program run as the host's scheduler starts it, on the sample data (report 1 'Boiler',
    // node 1, May 2024) and the tests' own rows.
    public class ReportTests : IClassFixture<ElviRioHost>
    {
        private readonly ElviRioHost _host;

        public ReportTests(ElviRioHost host)
        {
            _host = host;
        }

        private string Out(string name)
        {
            return Path.Combine(_host.Dir, name);
        }

        private static string[] CsvLines(string file)
        {
            return File.ReadAllLines(file).Select(l => l.TrimStart('\uFEFF')).ToArray();
        }

        [Fact]
        public void HtmlReportOfAShift()
        {
            _host.Run("1:1,HTML:20240503:3::0:1:" + Out("shift"));

            var bytes = File.ReadAllBytes(Out("shift.HTM"));
            // Decoding with throwOnInvalidBytes set makes the test fail on any byte sequence that
            // isn't valid UTF-8, backing the charset the page declares.
            var html = new UTF8Encoding(false, true).GetString(bytes);
            Assert.Contains("charset=utf-8'", html);
            Assert.Contains("<b>Msg1561 (2024/5/3)</b>", html);
            Assert.Contains("<b>Plant A</b>", html);
            Assert.Contains("<b>TT101</b>", html);
            Assert.Contains("<font class=e5>degC</font>", html);
            // The third shift runs from 22:00 on the 3rd into the 4th.
            Assert.Contains("<b>22:00-22:59</b>", html);
            Assert.Contains("<b>05:00-05:59</b>", html);
            Assert.Contains("<font class=e6>60.3</font>", html);
            // All five summary rows of a shift report, maximum first.
            Assert.Contains("<b>Msg890 </b></font></td>\r\n<td nowrap align=right> <font class=e6>71.7</font></td>", html.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            Assert.Contains("<b>Msg1737 </b>", html);
        }

        [Fact]
        public void CsvReportOfADay()
        {
            _host.Run("1:2,CSV:20240503:0::0:1:" + Out("day.txt"));

            var lines = CsvLines(Out("day.CSV"));
            Assert.Equal("\"Msg1569 (2024/5/3)\",", lines[0]);
            Assert.Equal("\"Msg456\",\"TT101\",\"FT201\",", lines[3]);
            Assert.Equal(",\"Temperature\",\"Flow\",", lines[4]);
            Assert.Equal("\"00:00-00:59\",\"62.2\",\"109.00\",", lines[6]);
            Assert.Equal("\"23:00-23:59\",\"73.7\",\"101.50\",", lines[29]);
            // The daily byte of ReportSummary asks for maximum, minimum and average only.
            Assert.Equal(new[] { "\"Msg1588\",", "\"Msg890\",\"73.7\",\"109.00\",", "\"Msg892\",\"62.2\",\"100.00\",", "\"Msg893\",\"68.0\",\"104.38\"," },
                lines.Skip(30));
        }

        [Fact]
        public void EachTypeRunsInTurnAndAFailingOneStopsNoOther()
        {
            // The spool file's folder doesn't exist, so PRT fails at Open.
            var log = _host.Run("1:3,PRT,HTML,CSV:20240503:0:" + Out("none/r.prt") + ":0:1:" + Out("month"));

            // The PRT failure shows only in the log; HTML and CSV, listed after it, are still
            // written.
            Assert.Contains("(display failed)", log);
            Assert.Contains("Msg1571 (2024/5/3)", File.ReadAllText(Out("month.HTM")));
            var lines = CsvLines(Out("month.CSV"));
            Assert.Equal("\"1\",\"65.8\",\"2,499\",", lines[6]);
            Assert.Equal("\"31\",\"68.8\",\"2,505\",", lines[36]);
        }

        [Theory]
        [InlineData(null, "wrong arguments")]
        [InlineData("1:1,HTML:2024-05-03:1::0:1:{0}", "Wrong SReport format")]
        [InlineData("1:1,HTML:20240503:4::0:1:{0}", "Err shift index(index=4, report count=3)")]
        public void NoReportForABadArgumentOrShift(string arg, string logged)
        {
            var file = Out("bad");
            // A null argument starts the program with none; otherwise {0} takes the output path,
            // so the check below sees whether any HTM came out.
            var log = _host.Run(arg == null ? null : string.Format(arg, file));

            Assert.Contains(logged, log);
            Assert.False(File.Exists(file + ".HTM"));
        }

        [Fact]
        public void AProgramWhosePathHasASpaceReadsItsArgument()
        {
            var link = Out("elvi rio");
            // A symbolic link whose name holds a space points at the program folder, and the
            // program is started through it; Run quotes the path.
            using (var ln = Process.Start("ln", "-s " + _host.ExeDir + " \"" + link + "\"")) ln.WaitForExit();
            _host.Run("1:1,HTML:20240503:3::0:1:" + Out("space"), Path.Combine(link, "ElviRio.exe"));

            Assert.Contains("<b>22:00-22:59</b>", File.ReadAllText(Out("space.HTM")));
        }

        [Fact]
        public void AReportWithoutTagsWritesTheNoDataOutput()
        {
            _host.Run("901:1,HTML,CSV:20240503:1::0:1:" + Out("notags"));

            Assert.Contains("<font class=e3 color=red><b>Msg1661</b>", File.ReadAllText(Out("notags.HTM")));
            Assert.Equal(new[] { "\"Msg1561 (2024/5/3)\",", "\"Msg1661\"," }, CsvLines(Out("notags.CSV")));
        }

        [Fact]
        public void ValuesLandInTheRowsOfTheirTimesAndATagWithoutATimeLeavesItsCellEmpty()
        {
            // The fixture's rows for report 902 start at 08:00, with GAPA at h and GAPB at 100+h.
            // Slots before 08:00 are empty for both tags, and at 10:00 only GAPB is empty, since
            // it has no row then.
            _host.Run("902:2,CSV:20240601:0::0:1:" + Out("gap"));

            var lines = CsvLines(Out("gap.CSV"));
            Assert.Equal("\"00:00-00:59\",\"\",\"\",", lines[3]);
            Assert.Equal("\"08:00-08:59\",\"8.0\",\"108.0\",", lines[11]);
            Assert.Equal("\"10:00-10:59\",\"10.0\",\"\",", lines[13]);
            Assert.Equal("\"11:00-11:59\",\"11.0\",\"111.0\",", lines[14]);
        }
    }
}
