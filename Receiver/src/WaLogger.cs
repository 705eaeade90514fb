/*
 * Appends timestamped, level-tagged lines to a log file named after the running process. Each
 * level method builds a prefix from the namespace tag and the level, then goes through logToFile.
 * logToFile takes a named system mutex so that writers with the same process name write one at a
 * time. Before each write, checkLogFile rotates the file once it reaches 2 MB by copying it to a
 * .Bak file and truncating it.
 */
using System;
using System.Threading;
using System.IO;
using ElviRio;

namespace Receiver
{
    public class WaLogger
    {
        private static object _lock = new Object();
        /// <summary>
        /// Volatile so the double-checked lock in Instance does not hand another thread a reference
        /// before construction completes.
        /// </summary>
        private static volatile WaLogger _instance = null;

        private string _errLogFile;
        private string _ns;
        private static bool useDBLog { get; set; } = false;
        private string _databasePath { get; set; } = "";

        private string _sExeName;

        public static WaLogger Instance
        {
            get
            {
                if( _instance == null)
                {
                    lock( _lock )
                    {
                        // Checked again because another thread may have created the instance
                        // between the first check and taking the lock.
                        if ( _instance == null)
                        {
                            _instance = new WaLogger();
                        }
                    }
                }
                return _instance;
            }
        }

        public WaLogger()
        {
            _sExeName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            _ns = "";

            // The current path and the process name are joined with no separator, so a process
            // named Receiver logs to that path plus Receiver.Log.
            _errLogFile = Util.GetCurrentPath() + _sExeName + ".Log";
        }

        public void SetNameSpace(string ns)
        {
            // For example, SetNameSpace("Net") makes Info("x") write "[Net] [Info]x", with no
            // space before the message.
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

        private  void errLog(string level, string fmt, params object[] args)
        {
            // The prefix becomes part of the format string, so any braces in the namespace text
            // count as placeholders when args are given.
            logToFile(level + fmt, args);
        }

        public void LogToFile(string fmt, params object[] args)
        {
            logToFile(fmt, args);
        }

        private void logToFile(string fmt, params object[] args)
        {
            // The mutex name comes from the process name, so the lock spans separate processes
            // with the same executable name, not just threads of this one.
            using (Mutex mutex = new Mutex(false, _sExeName + "_MutexLock"))
            {
                try
                {
                    bool owned;
                    // A mutex left by a process that died is still acquired by this wait.
                    try { owned = mutex.WaitOne(); } catch (AbandonedMutexException) { owned = true; }
                    if (owned)
                    {
                        try
                        {
                            checkLogFile();

                            using (StreamWriter sw = File.AppendText(_errLogFile))
                            {
                                // Braces are format placeholders only when arguments are given;
                                // a message without arguments is written as it is.
                                string log = args.Length == 0 ? fmt : string.Format(fmt, args);
                                // The timestamp uses a two-digit month, day and year and a 24-hour
                                // clock.
                                sw.WriteLine("[" + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + "] " + log);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failed write is reported on the console and not rethrown, so the
                            // caller carries on.
                            System.Console.WriteLine(exception.Message);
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
            // With no file there is nothing to rotate, and File.AppendText then creates it.
            if (!File.Exists(_errLogFile)) return;

            long fileSize = new FileInfo(_errLogFile).Length;

            // The threshold is 2,097,152 bytes.
            if (fileSize >= (1024 * 1024 * 2)) // 이전 로그는 붙여넣고 새로운 로그 파일을 생성 한다.
            {
                // Overwriting replaces the previous .Bak, so only one backup generation is kept.
                File.Copy(_errLogFile, _errLogFile + ".Bak", true);

                using (FileStream fs = new FileStream(_errLogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // The file is truncated in place rather than deleted, so the following append
                    // starts from an empty file.
                    fs.SetLength(0);
                }
            }
        }
    }
}       
