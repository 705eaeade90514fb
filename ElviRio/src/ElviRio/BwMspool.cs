using System;
using System.IO;

namespace ElviRio
{
    /// <summary>
    /// The program's spool log: one line per call, prefixed with NameSpace, in BwMspool.Log
    /// beside the program.
    /// </summary>
    public static class BwMspool
    {
        public static string NameSpace = "";

        private static readonly object _lock = new object();

        public static void log_sh(string fmt, params object[] args)
        {
            try
            {
                string line = args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
                lock (_lock)
                {
                    File.AppendAllText(Util.GetCurrentPath() + "BwMspool.Log",
                        "[" + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + "]" + NameSpace + line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // The spool log never stops the report.
            }
        }
    }
}
