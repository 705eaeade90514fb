// Stand-in for the host's report agent WaRptAgent.exe, which only the host installs and which
// fills Excel reports from the node's data. Plain: it writes the files that its callers then
// look for, from the files that it is given. Setup builds it into <host folder>/WaRptAgent/.
//   WaRptAgent "<report file>" "<sheet>"       the _ex workbook beside the report's file under
//                                              report/ (yesterday's _MMdd_ex for *_DLY*, last
//                                              month's _yyyyMM_ex for *_MLY*), a copy of it
//   WaRptAgent "<project>" "<node>" "<report>"   a new <report>_<time>.xlsx in the report's
//                                              folder, from templates/blank.xlsx
//   WaRptAgent "<path of a report file>"         the .pdf of that file beside it
using System;
using System.IO;
using System.Linq;

class WaRptAgent
{
    static int Main(string[] args)
    {
        string host = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(typeof(WaRptAgent).Assembly.Location)));
        string site = Path.Combine(WwwRoot(Path.Combine(host, "bwserver.ini")), "broadweb", "WaExlViewer");
        string report = Path.Combine(site, "report");
        if (args.Length == 1)
        {
            string file = args[0].Replace('\\', '/');
            string pdf = Path.ChangeExtension(file, ".pdf");
            string text = "BT /F1 12 Tf 72 720 Td (" + Path.GetFileName(file) + ") Tj ET";
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
                + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>endobj\n"
                + "4 0 obj<</Length " + text.Length + ">>stream\n" + text + "\nendstream endobj\n"
                + "5 0 obj<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            return 0;
        }
        if (args.Length == 2)
        {
            string file = Directory.Exists(report) ? Directory.GetFiles(report, args[0], SearchOption.AllDirectories).FirstOrDefault() : null;
            if (file == null) return 1;
            string name = Path.GetFileNameWithoutExtension(file), tail = "_ex";
            string kind = name.Substring(name.LastIndexOf('_') + 1);
            if (kind.StartsWith("DLY", StringComparison.OrdinalIgnoreCase)) tail = DateTime.Now.AddDays(-1).ToString("_MMdd") + tail;
            else if (kind.StartsWith("MLY", StringComparison.OrdinalIgnoreCase)) tail = DateTime.Now.AddMonths(-1).ToString("_yyyyMM") + tail;
            Write(file, Path.Combine(Path.GetDirectoryName(file), name + tail + Path.GetExtension(file)));
            return 0;
        }
        if (args.Length == 3)
        {
            string dir = Path.Combine(report, args[0] + "_" + args[1], args[2]);
            Directory.CreateDirectory(dir);
            Write(Path.Combine(site, "templates", "blank.xlsx"), Path.Combine(dir, args[2] + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx"));
            return 0;
        }
        Console.Error.WriteLine("usage: WaRptAgent <file> <sheet> | <project> <node> <report> | <report path>");
        return 2;
    }

    // A new file (written now, as a filled report is) with the workbook of the source.
    static void Write(string source, string target)
    {
        File.WriteAllBytes(target, File.ReadAllBytes(source));
    }

    // [www] root of bwserver.ini.
    static string WwwRoot(string ini)
    {
        bool www = false;
        foreach (string line in File.ReadAllLines(ini))
        {
            string l = line.Trim();
            if (l.StartsWith("[")) www = l.Equals("[www]", StringComparison.OrdinalIgnoreCase);
            else if (www && l.StartsWith("root=", StringComparison.OrdinalIgnoreCase)) return l.Substring(5).Trim();
        }
        return "";
    }
}
