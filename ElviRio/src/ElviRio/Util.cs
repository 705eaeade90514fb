/*
 * Static helpers for the rest of the program. They reshape month/day/year date strings, convert
 * Unix timestamps, resolve install and application paths, and build fixed-length byte buffers from
 * strings and shorts. They also start processes through Kernel32, detect a second running instance
 * with a named Mutex, deep-copy objects with BinaryFormatter, and choose which ODBC table name
 * exists in the database opened through DatabaseManager.AccessSqlManager. The methods stand alone,
 * except that GetODBCTableName calls IsBwCfgHasTable and both IsAlreadyRunning overloads write the
 * static _mutex field.
 */
using System;
using System.IO;
using System.Globalization;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Receiver;


namespace ElviRio
{
    public class Util
    {
        public static readonly string BWODBC_SQLFAILED_MUTEX = "BWODBC_SQLFAILED_MUTEX";
        public static readonly string BWODBC_SQLFAILED_BUF_MUTEX = "BWODBC_SQLFAILED_BUF_MUTEX";
        /// <summary>
        /// Holds the Mutex from the latest IsAlreadyRunning call. Each call replaces it, so only
        /// the newest Mutex stays referenced.
        /// </summary>
        private static Mutex _mutex = null;
        /// <summary>
        /// The Unix epoch in UTC. Both timestamp conversions count seconds from this value.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// cult_tw is used to parse the two-digit year in BwDateToYM, and cult_df (invariant) is
        /// used to parse numeric timestamps.
        /// </summary>
        public static CultureInfo cult_tw = new CultureInfo("zh-TW");
        public static CultureInfo cult_df = CultureInfo.InvariantCulture;


        /// <summary>
        /// 日期字串 (月/日/年) 取出年、月
        /// </summary>
        /// <param name="date"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public static bool BwDateToYM(String date, out int year, out int month)
        {
            bool rc = true;
            year = month = -1;
            try
            {
                // Expects month/day/year. For "3/15/24", date_ary is ["3","15","24"]; the "yy"
                // parse turns "24" into 2024 and month becomes 3. The day part is never read, and
                // a four-digit year such as "2024" fails the "yy" parse and returns false.
                String[] date_ary = date.Split('/');
                if (date_ary.Length >= 3)
                {
                    DateTime dt = DateTime.ParseExact(date_ary[2], "yy", cult_tw);
                    year = dt.Year;
                    month = Int32.Parse(date_ary[0]);
                }
                else
                {
                    // With fewer than three parts, both outputs stay at -1 from the reset above.
                    rc = false;
                }
            }
            catch (Exception)
            {
                // Any failure resets both outputs to -1 and returns false. This includes a null
                // date, whose Split throws.
                year = month = -1;
                rc = false;
            }
            return rc;
        }

        /// <summary>
        /// 時間戳記轉為 C# DateTime
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static DateTime UnixTimeToDateTime(String text)
        {
            // Parsing with the invariant culture makes a fractional value like "1.5" read the same
            // on every machine. For example, "86400" gives 1970-01-02 00:00:00 UTC; bad text
            // throws and is not caught here.
            double seconds = Double.Parse(text, cult_df);
            return Epoch.AddSeconds(seconds);
        }

        public static long TimestampUtcNow()
        {
            return ConvertToTimestamp(DateTime.UtcNow);
        }

        /// <summary>
        /// DateTime 轉為時間戳記
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long ConvertToTimestamp(DateTime value)
        {
            // DateTime subtraction ignores Kind, so a Local or Unspecified value is counted as if
            // it were UTC. The cast truncates toward zero, so 90.9 seconds gives 90.
            return (long)((value - Epoch).TotalSeconds);
        }

        /// <summary>
        /// 日期格式化
        /// </summary>
        /// <param name="dateFmt"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static String DateFormat(int dateFmt,String date)
        {
            // For "03/15/2024", dateFmt 1 gives "15/03/2024" and dateFmt 2 gives "2024/03/15". Any
            // other dateFmt, or fewer than three parts, returns the input unchanged, and parts
            // after the third are dropped.
            String[] date_ary = date.Split('/');
            if (date_ary.Length >= 3)
            {
                if (dateFmt == 1)
                {
                    return date_ary[1] + "/" + date_ary[0] + "/" + date_ary[2];
                }
                else if (dateFmt == 2)
                {
                    return date_ary[2] + "/" + date_ary[0] + "/" + date_ary[1];
                }
            }
            return date;
        }

        /// <summary>
        /// 取得應用程式檔案所在路徑
        /// </summary>
        /// <returns></returns>
        public static String GetCurrentPath()
        {
            // Callers append a file name; BaseDirectory has no trailing separator under some Mono hosts.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 取得WebStudio.exe的檔案路徑
        /// 目前是透過機碼尋找
        /// 若無機碼，則回傳目前目錄
        /// </summary>
        /// <returns></returns>
        public static String GetRoot()
        {
            String root = "";
            String appTestPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AllaRelExe";
            // OpenSubKey returns null when the key is absent, which selects the BaseDirectory
            // fallback. The key handle is closed only on the branch that opened it.
            Microsoft.Win32.RegistryKey appTestKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(appTestPath);
            if (appTestKey != null)
            {
                // A null Path value concatenates as empty, so the result would then be just "\\".
                root = appTestKey.GetValue("Path") + "\\";
                appTestKey.Close();
            }
            else
            {
                root = AppDomain.CurrentDomain.BaseDirectory;
            }
            return root;
        }

        /// <summary>
        /// 字串複製到定長byte陣列，並重設定長byte陣列
        /// </summary>
        /// <param name="src"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static byte[] String2Bytes(String src, int n)
        {
            byte[] dst = new byte[n];
            // ASCII encoding turns each non-ASCII character into '?'. At most n bytes are copied,
            // so "ABCDE" with n 3 gives A,B,C and "AB" with n 4 gives A,B,0,0. The result is
            // always n bytes long and has no trailing zero when src fills it.
            byte[] src_n = System.Text.Encoding.ASCII.GetBytes(src);
            Array.Clear(dst, 0, dst.Length);
            if (src_n.Length < n)
                n = src_n.Length;
            Buffer.BlockCopy(src_n, 0, dst, 0, n);
            return dst;
        }

        /// <summary>
        /// 自定長byte陣列轉為字串
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static String Bytes2String(byte[] src)
        {
            if (src != null)
            {
                // Every NUL is removed wherever it sits, not only trailing ones, so A,0,B becomes
                // "AB". Decoding uses Encoding.Default.
                return Encoding.Default.GetString(src).Replace("\0", string.Empty);
            }
            else
            {
                return ""; 
            }
        }

        /// <summary>
        /// 2 bytes 轉 short
        /// </summary>
        /// <param name="bshort"></param>
        /// <returns></returns>
        public static short Bytes2Short(byte[] bshort)
        {
            // Reads the first two bytes in machine byte order and throws for null or for fewer
            // than two bytes.
            return BitConverter.ToInt16(bshort, 0);
        }

        /// <summary>
        /// short 轉 2 bytes
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static byte[] Short2Bytes(short src)
        {
            byte[] dst = new byte[2];
            byte[] src_n = BitConverter.GetBytes(src);
            // GetBytes on a short always yields two bytes, so both are copied in machine order.
            // For example, 258 on a little-endian machine gives {2,1}, and Bytes2Short reads that
            // back as 258.
            if (src_n.Length >= 2)
            {
                dst[0] = src_n[src_n.Length - 2];
                dst[1] = src_n[src_n.Length - 1];
            }
            return dst;
        }

        /// <summary>
        /// 創建程序並等待啟動完成然後回傳程序Id
        /// </summary>
        /// <param name="cmdline">執行檔名稱</param>
        /// <param name="nCmdShow">是否顯示</param>
        /// <returns>程序 Id</returns>
        public static uint CreateProcessWithId(string cmdline, int nCmdShow)
        {
            STARTUPINFO si = new STARTUPINFO();
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();

            // cb must hold the structure size before CreateProcess reads si.
            si.cb = (uint)STARTUPINFO.Sizeof();
            si.wShowWindow = (short)nCmdShow;

            // No application name and no inherited handles are used, with creation flags 0. A null
            // current directory makes the child start in this process's current directory.
            bool succ = Kernel32.CreateProcess(
                IntPtr.Zero, cmdline, IntPtr.Zero, IntPtr.Zero,
                false, 0, IntPtr.Zero, null, ref si, out pi);

            if (succ)
            {
                // uint.MaxValue is INFINITE, so this can block indefinitely. Both handles are
                // closed afterwards because only the id is returned.
                Kernel32.WaitForInputIdle(pi.hProcess, uint.MaxValue);
                Kernel32.CloseHandle(pi.hProcess);
                Kernel32.CloseHandle(pi.hThread);
                // The caller receives an id but no handle; 0 signals that CreateProcess failed.
                return pi.dwProcessId;
            }
            else
                return 0;
        }

        /// <summary>
        /// 偵測是否多重執行同一支程式
        /// </summary>
        /// <returns></returns>
        public static bool IsAlreadyRunning()
        {
            bool createdNew = false;
            try
            {
                // The mutex name is the executing assembly's file name, so copies of the same file
                // share one mutex and a renamed copy does not.
                string FileName = new FileInfo(
                    Assembly.GetExecutingAssembly().Location).Name;
                // If the mutex is new, this thread owns it and releases ownership at once. The
                // Mutex object stays in _mutex, keeping the named mutex alive so that a later
                // instance gets createdNew false.
                _mutex = new Mutex(true, FileName, out createdNew);
                if (createdNew)
                    _mutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.Message);
                // Any exception, for example when the name exists with other access rights, is
                // logged and reported as already running.
                return true;
            }
            return !createdNew;
        }

        /// <summary>
        /// 偵測是否多重執行同一支程式(使用自訂 MUTEX)
        /// </summary>
        /// <returns></returns>
        public static bool IsAlreadyRunning(string sExeName)
        {
            bool createdNew = false;
            try
            {
                // Same logic as the overload above, but with a caller-chosen name. It also
                // overwrites _mutex.
                _mutex = new Mutex(true, sExeName, out createdNew);
                if (createdNew)
                    _mutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.Message);
                return true;
            }
            return !createdNew;
        }

        /// <summary>
        /// 深層複製
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepCopy<T>(T obj)
        {
            // Every object reachable from obj must be serializable, or Serialize throws.
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                // The stream must be rewound to 0; otherwise Deserialize would start at the end of
                // what was just written.
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// 檢查BW設定檔資料庫是否有指定TABLE
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool IsBwCfgHasTable(String tableName)
        {
            bool open = false;
            DatabaseManager.AccessSqlManager dbsql = new DatabaseManager.AccessSqlManager("bwdb_access");
            try
            {
                try
                {
                    dbsql.Open();
                    open = true;
                }
                catch (OleDbException ex)
                {
                    // Only this exact ErrorCode leads to one retry after UseAceConnection. Any
                    // other OleDbException is logged and open stays false.
                    if (ex.ErrorCode == -2147467259)
                    {
                        dbsql.Close();
                        dbsql.UseAceConnection();//use ACE driver
                        dbsql.Open();
                        open = true;
                    }
                    else
                    {
                        WaLogger.Instance.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the retry path (Close, UseAceConnection or the second Open) lands
                // here, is logged, and open stays false.
                WaLogger.Instance.Error(ex.ToString());
            }

            // When open, the using block disposes dbsql after IsTableExist returns; otherwise the
            // call below disposes it. Either way it is disposed once.
            if (open)
            {
                using (dbsql)
                {
                    return dbsql.IsTableExist(tableName);
                }
            }
            dbsql.Dispose();
            return false;
        }

        /// <summary>
        /// 取得ODBC TABLE 名稱
        /// </summary>
        /// <returns></returns>
        public static string GetODBCTableName()
        {
            // Prefers pODBCSrcEnc and falls back to pODBCSrc. The fallback applies both when that
            // table is missing and when the database cannot be opened, since IsBwCfgHasTable
            // returns false in both cases.
            string tableName = "pODBCSrcEnc";
            if (!Util.IsBwCfgHasTable(tableName))
            {
                tableName = "pODBCSrc";
            }
            return tableName;
        }
    }
}
