/*
 * Runs the program through the shared ElviRioHost fixture with the XLS, PRT and PRT_LOCAL output
 * types and checks what it leaves on disk. Workbooks are read back as cell strings, CSV files with
 * the byte order mark stripped, and spool files line by line. Each test writes into its own folder
 * under the fixture's directory, so a folder listing shows only that test's output. The PRT tests
 * also look for the file left beside the spool, which comes from a separate print program.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace ElviRio.Tests
{
    // The XLS and PRT outputs, run as the scheduler starts the program.
    public class OutputTests : IClassFixture<ElviRioHost>
    {
        private readonly ElviRioHost _host;

        public OutputTests(ElviRioHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Creates the folder if needed and gives its path; tests assert on a folder's whole
        /// listing, so each one passes its own name.
        /// </summary>
        private string Folder(string name)
        {
            var dir = Path.Combine(_host.Dir, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Reads the sheet called name, which must occur exactly once (Single throws otherwise),
        /// and turns each written row into its cells as "A7=text" strings. Index k of the result is
        /// row k+1 only while every earlier row is written, as the assertions expect; an unwritten
        /// cell is left out, so row 5 can start at B5.
        /// </summary>
        private static string[][] Sheet(string xlsx, string name)
        {
            using (var doc = SpreadsheetDocument.Open(xlsx, false))
            {
                var book = doc.WorkbookPart;
                var sheet = book.Workbook.Descendants<Sheet>().Single(s => s.Name == name);
                var data = ((WorksheetPart)book.GetPartById(sheet.Id)).Worksheet.Descendants<Row>();
                return data.Select(r => r.Elements<Cell>().Select(c => c.CellReference.Value + "=" + c.InnerText).ToArray()).ToArray();
            }
        }

        [Fact]
        public void XlsWritesTheWorkbookAndDropsTheCsv()
        {
            var dir = Folder("xls");
            // The file part's own name is not used: the workbook is named from the report name,
            // date and shift index, and the folder must hold nothing else, so no CSV is left
            // behind.
            _host.Run("1:1,XLS:20240503:3::0:1:" + Path.Combine(dir, "ignored.name"));

            Assert.Equal(new[] { "Boiler_20240503_3.xlsx" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            var rows = Sheet(Path.Combine(dir, "Boiler_20240503_3.xlsx"), "Report");
            Assert.Equal(new[] { "A1=Msg1561 (2024/5/3)" }, rows[0]);
            Assert.Equal(new[] { "A4=Msg456", "B4=TT101", "C4=FT201" }, rows[3]);
            Assert.Equal(new[] { "B5=Temperature", "C5=Flow" }, rows[4]);
            Assert.Equal(new[] { "A7=22:00-22:59", "B7=71.2", "C7=100.50" }, rows[6]);
            Assert.Equal(new[] { "A20=Msg1737", "B20=512.2", "C20=835.50" }, rows[19]);
            Assert.Equal(20, rows.Length);
        }

        [Fact]
        public void XlsWithoutDataLeavesTheNoDataCsv()
        {
            var dir = Folder("xlsnodata");
            _host.Run("901:1,XLS:20240503:1::0:1:" + Path.Combine(dir, "r"));

            Assert.Equal(new[] { "NoTags_20240503_1.csv" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            Assert.Equal(new[] { "\"Msg1561 (2024/5/3)\",", "\"Msg1661\"," },
                File.ReadAllLines(Path.Combine(dir, "NoTags_20240503_1.csv")).Select(l => l.TrimStart('\uFEFF')));
        }

        [Theory]
        [InlineData(2, "Boiler_20240503.xlsx")]
        [InlineData(3, "Boiler_202405.xlsx")]
        public void TheXlsNameFollowsTheReportTypeAndKeepsAnExistingCsv(int type, string name)
        {
            var dir = Folder("xlsname" + type);
            // A CSV with the workbook's base name is there before the run; the workbook then gets
            // "_1" added, e.g. Boiler_202405_1.xlsx, and the CSV keeps its content.
            var existing = Path.Combine(dir, Path.ChangeExtension(name, ".csv"));
            File.WriteAllText(existing, "kept");
            _host.Run("1:" + type + ",XLS:20240503:0::0:1:" + Path.Combine(dir, "r"));

            Assert.Equal("kept", File.ReadAllText(existing));
            Assert.True(File.Exists(Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + "_1.xlsx")));
        }

        [Fact]
        public void UnderACommaDecimalLocaleEveryOutputWritesTheNumbersAsUnderADotOne()
        {
            var dir = Folder("comma");
            var spool = Path.Combine(dir, "m.prt");
            // A monthly report with all four types at once under a German locale; the expected
            // values match those of runs without LC_ALL, such as "2,499" in ReportTests.
            _host.Run("1:3,HTML,CSV,XLS,PRT:20240503:0:" + spool + ":0:1:" + Path.Combine(dir, "m"), lang: "de_DE.UTF-8");

            Assert.Contains("<font class=e6>2,499</font>", File.ReadAllText(Path.Combine(dir, "m.HTM")));
            Assert.Contains("\"1\",\"65.8\",\"2,499\",", File.ReadAllLines(Path.Combine(dir, "m.CSV")));
            Assert.Equal(new[] { "A7=1", "B7=65.8", "C7=2,499" }, Sheet(Path.Combine(dir, "Boiler_202405.xlsx"), "Report")[6]);
            Assert.Contains("I;3;1;9;0\t1\t65.8\t2,499\t", File.ReadAllLines(spool));
        }

        [Fact]
        public void PrtWritesTheSpoolAndStartsThePrintProgram()
        {
            var spool = Path.Combine(Folder("prt"), "boiler.prt");
            _host.Run("1:1,PRT:20240503:3:" + spool + ":1:2:" + spool + ".out");

            var lines = File.ReadAllLines(spool).Select(l => l.TrimStart('\uFEFF')).ToArray();
            // The attribute line of pSchReportPrt for a shift report, the report's header.
            Assert.Equal("A;A4;0;10;1", lines[0]);
            Assert.Equal("H;1;3;9;1\t\u00051561 (2024/5/3)\t", lines[1]);
            Assert.Equal("D;;;;", lines[2]);
            Assert.Equal("T;1;1;10;1\tPlant A\t", lines[3]);
            Assert.Contains("I;3;0;0;0\t\u00050456\tTT101\tFT201\t", lines);
            Assert.Contains("I;3;9;1;0\t \tTemperature\tFlow\t", lines);
            Assert.Contains("I;3;1;9;0\t22:00-22:59\t71.2\t100.50\t", lines);
            Assert.Contains("I;3;1;9;0\t\u00051737\t512.2\t835.50\t", lines);

            var printed = spool + ".printed";
            // The print program runs on its own, so wait up to 50 × 100 ms for its file to appear,
            // then a little longer so its first line is written.
            for (int i = 0; i < 50 && !File.Exists(printed); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            Assert.Equal("BwVBPrt " + spool + ",1,1,0,1,2", File.ReadLines(printed).First());
        }

        [Fact]
        public void PrtLocalAloneWritesTheSpoolAndStartsNothing()
        {
            var spool = Path.Combine(Folder("prtlocal"), "boiler.prt");
            _host.Run("1:1,PRT_LOCAL:20240503:3:" + spool + ":0:1:" + spool + ".out");

            Assert.Contains("I;3;1;9;0\t22:00-22:59\t71.2\t100.50\t", File.ReadAllLines(spool));
            // Gives a started print program time to leave its file before the check that none did.
            Thread.Sleep(1500);
            Assert.False(File.Exists(spool + ".printed"));
        }
    }
}
