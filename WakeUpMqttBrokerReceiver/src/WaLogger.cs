/*
 * Process-wide file logger. A lazily created singleton adds an optional namespace tag and a level
 * prefix to each message, then appends it with a timestamp to a .Log file next to the executable.
 * A named mutex built from the process name serializes writes across threads and same-named
 * processes. Before each write the file is rotated to a single .Bak copy once it reaches 2 MB.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WakeUpMqttBrokerReceiver
{
    public class WaLogger
    {
        private static object _lock = new object();
        /// <summary>
        /// This is volatile so that the double-checked read in Instance sees a fully constructed
        /// logger.
        /// </summary>
        private static volatile WaLogger _instance = null;
        private string _errLogFile;
        private string _ns;
        private string _sExeName;

        private string _databasePath { get; set; } = "";

        /// <summary>
        /// The log path is the base directory plus the process name, so a process named Foo writes
        /// Foo.Log.
        /// </summary>
        public WaLogger()
        {
            _sExeName = Process.GetCurrentProcess().ProcessName;
            _ns = "";
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            _errLogFile = Path.Combine(dir, _sExeName + ".Log");
        }

        private static bool useDBLog { get; set; } = false;

        public static WaLogger Instance
        {
            get
            {
                // The outer check skips the lock once the logger exists. The inner check stops two
                // threads that both saw null from each creating a logger.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new WaLogger();
                    }
                }

                return _instance;
            }
        }

        public void SetNameSpace(string ns)
        {
            // The tag goes in front of every level prefix, with no space after the level:
            // SetNameSpace("Net") then Error("x") writes "[Net] [Error]x".
            _ns = "[" + ns + "] ";
        }

        public void Debug(string str, params object[] args)
        {
            errLog(_ns + "[Debug]", str, args);
        }

        public void Info(string str, params object[] args)
        {
            errLog(_ns + "[Info]", str, args);
        }

        public void Warn(string str, params object[] args)
        {
            errLog(_ns + "[Warn]", str, args);
        }

        public void Error(string str, params object[] args)
        {
            errLog(_ns + "[Error]", str, args);
        }

        public void Fatal(string str, params object[] args)
        {
            errLog(_ns + "[Fatal]", str, args);
        }

        private void errLog(string level, string fmt, params object[] args)
        {
            // The prefix is joined to fmt before formatting, so braces in the namespace would also
            // count as placeholders when args are given.
            logToFile(level + fmt, args);
        }

        public void LogToFile(string fmt, params object[] args)
        {
            logToFile(fmt, args);
        }

        private void logToFile(string fmt, params object[] args)
        {
            // Each call opens the named mutex again, and WaitOne blocks with no timeout until no
            // other writer holds it.
            using (Mutex mtx = new Mutex(false, _sExeName + "_MutexLock"))
            {
                try
                {
                    if (mtx.WaitOne())
                    {
                        try
                        {
                            checkLogFile();

                            using (var textW = File.AppendText(_errLogFile))
                            {
                                // Braces in fmt are format placeholders only when args are
                                // given; a message without args is written as it is.
                                var msg = args.Length == 0 ? fmt : string.Format(fmt, args);
                                textW.WriteLine("[" + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + "] " + msg);
                            }
                        }
                        catch (Exception excp)
                        {
                            Console.WriteLine(excp.Message);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    mtx.ReleaseMutex();
                }
            }
        }

        private void checkLogFile()
        {
            // When there is no file yet there is nothing to rotate; AppendText creates the file.
            if (!File.Exists(_errLogFile))
                return;

            var fi = new FileInfo(_errLogFile);
            //2*1024*1024
            if (fi.Length >= 2097152)
            {
                File.Copy(_errLogFile, _errLogFile + ".Bak", true);
                using (FileStream fs = new FileStream(_errLogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    fs.SetLength(0);
                }
            }
        }
    }
}
