/*
 * Appends timestamped, level-tagged lines to a log file beside the executable, through a lazily
 * created shared instance. Each level method puts the optional namespace tag and the level in
 * front of the format string. logToFile then holds a named mutex keyed on the process name, so
 * processes sharing that executable name do not interleave writes. It rotates the file once it
 * reaches the size limit, formats the message with String.Format and appends it. Write errors go
 * to the console instead of propagating.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace ExecuteAccessSQL
{
    // Logger management class.
    public class WaLogger
    {
        private static object _lock = new object();
        private static volatile WaLogger _instance = null;

        public static WaLogger Instance
        {
            get
            {
                // Checked once without the lock and again inside it, so threads racing here still
                // create only one instance; volatile makes the finished object visible to them.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new WaLogger();
                        }
                    }
                }
                return _instance;
            }
        }

        private string _databasePath { get; set; } = "";

        private static bool useDBLog { get; set; } = false;

        private string _errLogFile;
        private string _ns;
        private string _sExeName;

        public WaLogger()
        {
            _sExeName = Process.GetCurrentProcess().ProcessName;
            _ns       = "";

            String currentPath = AppDomain.CurrentDomain.BaseDirectory;
            // The log lands beside the executable as <process name>.Log; BaseDirectory has no
            // trailing separator in every host, so the two are combined as a path.
            _errLogFile = Path.Combine(currentPath, _sExeName + ".Log");
        }

        public void SetNameSpace(String ns)
        {
            // Applies to every later message from this instance: SetNameSpace("Db") then Info("x")
            // writes "[Db] [Info]x".
            _ns = "[" + ns + "] ";
        }
        
        public void Debug(String str, params Object[] args)
        {
            errLog(_ns + "[Debug]", str, args);
        }

        public void Info(String str, params Object[] args)
        {
            errLog(_ns + "[Info]", str, args);
        }

        public void Warn(String str, params Object[] args)
        {
            errLog(_ns + "[Warn]", str, args);
        }

        public void Error(String str, params Object[] args)
        {
            errLog(_ns + "[Error]", str, args);
        }

        public void Fatal(String str, params Object[] args)
        {
            errLog(_ns + "[Fatal]", str, args);
        }


        private void errLog(String level, String fmt, params Object[] args)
        {
            // The level is joined to fmt with no separator, and args still fill its placeholders:
            // Info("n={0}", 5) yields "[Info]n=5".
            logToFile(level + fmt, args);
        }


        public void LogToFile(String fmt, params Object[] args)
        {
            logToFile(fmt, args);
        }

        /// <summary>
        /// Log to file
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="args"></param>
        private void logToFile(String fmt, params Object[] args)
        {
            using (Mutex mutex = new Mutex(false, _sExeName + "_MutexLock"))
            {
                try
                {
                    // Waits with no timeout, so a writer blocks until another holder releases the
                    // mutex.
                    if (mutex.WaitOne())
                    {
                        try
                        {
                            checkLogFile();

                            using (StreamWriter sw = File.AppendText(_errLogFile))
                            {
                                // A placeholder with no matching argument throws FormatException,
                                // which the catch below prints.
                                String str = String.Format(fmt, args);
                                // Month/day/two-digit year with a 24-hour clock.
                                sw.WriteLine("[" + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + "] " + str);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
                catch (Exception) { }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        private void checkLogFile()
        {
            if (!File.Exists(_errLogFile))
                return;
            
            // 2 × 1024 × 1024 = 2,097,152 bytes.
            const int maxLogFileSize = 1 * 2 * 1024 * 1024; // 2M
            FileInfo iFileInfo = new FileInfo(_errLogFile);
            if (iFileInfo.Length >= maxLogFileSize)
            {
                // Overwrites any earlier backup, so only one previous log is kept.
                File.Copy(_errLogFile, _errLogFile + ".Bak", true);
                // Open and close: Clear the original file.
                using (FileStream fs = new FileStream(_errLogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // Truncating in place keeps the same file, and the next append starts from
                    // empty.
                    fs.SetLength(0);
                }
            }
        }
    }
}
