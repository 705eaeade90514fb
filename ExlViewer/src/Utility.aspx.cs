/*
 * Shared helpers for the viewer pages: JSON output that drops null members, reading the web root
 * from an INI file, a path containment test, running a hidden process to completion, appending
 * timestamped log lines, OS-version and Thai-culture checks with Gregorian/Thai year conversions,
 * a registry probe for Excel, and localized string lookup from .resx files. runSilentProcess and
 * IsInstallExcel catch their exceptions and record them through writeLog, which maps the log path
 * with Server.MapPath. convToThaiDatetime and thaiToUs are meant to be used as a pair: the first
 * raises the year by 543 and the second lowers it by the same amount.
 */
using System;
using System.Collections.Generic;

using System.IO;
using Microsoft.Win32;
using System.Diagnostics;    // using Process();
using System.Text;
using System.Runtime.InteropServices;
using System.Web.UI;

// using List<>
using System.Globalization;

using ExelClass;

namespace ExlViewer
{
    public class Utility : System.Web.UI.Page
    {
        /// <summary>
        /// Win32 INI reader; it copies at most size-1 characters of the value into retVal and falls
        /// back to def when the section or key is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Serializes with Json.NET, leaving out members whose value is null rather than writing
        /// them as null.
        /// </summary>
        public string getJsonSerializerObj(Object obj)
        {
            Newtonsoft.Json.JsonSerializerSettings config = new Newtonsoft.Json.JsonSerializerSettings();
            config.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, config);
        }

        /// <summary>
        /// Reads the root entry of the [www] section in bwserver.ini under waPath; an empty or
        /// missing entry yields null instead of an empty string.
        /// </summary>
        public string getIISRootPath(String waPath)
        {
            String retIISRootPath;
            String strExeFilePath = Path.Combine(waPath, "bwserver.ini");
            StringBuilder strTempRoot = new StringBuilder(255);
            GetPrivateProfileString("www", "root", "", strTempRoot, 255, strExeFilePath);
            if (strTempRoot.ToString().Length > 0)
                retIISRootPath = strTempRoot.ToString();
            else
                retIISRootPath = null;

            return retIISRootPath;
        }

        // True when path is the folder itself or lies under it, once any ".." are resolved.
        public static bool isUnderFolder(string path, string folder)
        {
            // Adding a trailing separator to both sides stops a prefix match across sibling names:
            // for folder C:\a the root is C:\a\, so C:\ab\x becomes C:\ab\x\ and is rejected,
            // while C:\a\b\..\c resolves to C:\a\c\ and is accepted.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return (Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Starts the program with no window and blocks the caller until it exits; a start failure
        /// is logged rather than thrown.
        /// </summary>
        public void runSilentProcess(String workingDir, String processName, String arguments)
        {

            try
            {
                System.Diagnostics.ProcessStartInfo p = new System.Diagnostics.ProcessStartInfo();
                p.WorkingDirectory = workingDir;
                p.FileName = processName;
                p.Arguments = arguments;
                p.CreateNoWindow = true;
                p.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                Process proc1 = Process.Start(p);
                // Process.Start can return null when no new process is created, so the wait only
                // happens when a process object came back.
                if( proc1 != null)
                {
                    proc1.WaitForExit();
                }
               
            }
            catch (Exception e1)
            {
                writeLog("RunSProcess Ex: " + e1.ToString());
            }

        }

        /// <summary>
        /// Appends one line, local time then " - " then the message, to the log file; the using
        /// block closes the file after each call.
        /// </summary>
        public void writeLog(String msg)
        {
            using (System.IO.StreamWriter sw = System.IO.File.AppendText(Server.MapPath(RptConstant.rptLog)))
            {
                sw.WriteLine(System.DateTime.Now.ToString() + " - " + msg);
            }
        }

        /// <summary>
        /// Maps the OS version to a support level: major 10 or higher and 6.1 through 6.x count as
        /// full support, while 6.0 and anything below 6 do not. For example, version 6.1 returns
        /// FullWinVer_NeedNotRegWin32OCX.
        /// </summary>
        public Int32 isFullSupportByCheckOsVersion()
        {
            OperatingSystem thisOsVer = Environment.OSVersion;
            if (thisOsVer.Version.Major >= 10)
                return (Int32)RptConstant.emFullWinVerType.FullWinVer_NeedNotRegWin32OCX;
            else if (thisOsVer.Version.Major >= 6)
            { //Windows 8 (6.2) / 7(6.1) /srvr2008(6.1) / Vista(6.0)
                if (thisOsVer.Version.Minor < 1) //only vista(os ver 6.0) is not full support.
                    return (Int32)RptConstant.emFullWinVerType.FullWinVer_NotFullSupportWin;
                else
                    return (Int32)RptConstant.emFullWinVerType.FullWinVer_NeedNotRegWin32OCX;
            }
            else
                return (Int32)RptConstant.emFullWinVerType.FullWinVer_NotFullSupportWin;
        }

        /// <summary>
        /// True only when the current culture's English name, trimmed and compared
        /// case-insensitively, is "Thai (Thailand)".
        /// </summary>
        public bool isThaiCalendar()
        {
            Boolean isThaiCalender = false;
            if (String.Compare(CultureInfo.CurrentCulture.EnglishName.Trim(), "Thai (Thailand)", true) == 0)
                isThaiCalender = true;
            return isThaiCalender;
        }

        /// <summary>
        /// Parses the text with en-US rules, so month/day order follows US format, then applies the
        /// same year shift as the DateTime overload.
        /// </summary>
        public DateTime convToThaiDatetime(String timeString)
        {
            CultureInfo myCurrentCultureForTI = new CultureInfo("en-US");
            DateTime thisUsCalTime = Convert.ToDateTime(timeString, myCurrentCultureForTI);
            
            ThaiBuddhistCalendar thaiCal = new ThaiBuddhistCalendar();
            // ThaiBuddhistCalendar reads its year argument as a Buddhist year, which is 543 ahead
            // of the Gregorian year. Passing Year + 1086 therefore produces a DateTime whose Year
            // is the Gregorian year + 543: for 2024 it passes 3110, which maps back to Gregorian
            // 2567.
            DateTime thaiCalTime = thaiCal.ToDateTime(thisUsCalTime.Year + 1086, 
                                                     thisUsCalTime.Month,
                                                     thisUsCalTime.Day, 
                                                     thisUsCalTime.Hour, 
                                                     thisUsCalTime.Minute, 
                                                     thisUsCalTime.Second, 
                                                     thisUsCalTime.Millisecond);
            return thaiCalTime;
        }

        public DateTime convToThaiDatetime(DateTime dtUs)
        {
            ThaiBuddhistCalendar thaiCal = new ThaiBuddhistCalendar();
            DateTime thaiCalTime = thaiCal.ToDateTime(dtUs.Year + 1086,
                                                     dtUs.Month,
                                                     dtUs.Day,
                                                     dtUs.Hour,
                                                     dtUs.Minute,
                                                     dtUs.Second,
                                                     dtUs.Millisecond);
            return thaiCalTime;
        }

        public DateTime thaiToUs(DateTime dtThai)
        {
            // Reverses convToThaiDatetime by lowering the year by 543, so 2567 becomes 2024, and
            // keeps every other component unchanged.
            DateTime usTime = new DateTime(dtThai.Year - 543, dtThai.Month, dtThai.Day, dtThai.Hour, dtThai.Minute, dtThai.Second, dtThai.Millisecond);
            return usTime;
        }

        public Boolean IsInstallExcel()
        {
            Boolean isSucceed = false;
            // Registry CLSID of the Excel application class; the key exists under
            // HKEY_CLASSES_ROOT\CLSID when Excel is registered.
            string excelClassSpecificKey = "{00020812-0000-0000-C000-000000000046}";
            try
            {


                // If the CLSID root cannot be opened, the next line throws, the catch logs the
                // error, and the method returns false.
                RegistryKey thisKey = Registry.ClassesRoot.OpenSubKey("CLSID");
                thisKey = thisKey.OpenSubKey(excelClassSpecificKey);

                if (thisKey != null)
                {
                    isSucceed = true;
                    thisKey.Close();

                }
                else
                {

                    thisKey = Registry.ClassesRoot.OpenSubKey("AppID");
                    if (thisKey != null)
                    {
                        isSucceed = true;
                        thisKey.Close();
                    }
                }

            }
            catch (Exception e1)
            {
                writeLog("IsInstallExcel Ex: " + e1.ToString());
            }

            return isSucceed;

        }

        /// <summary>
        /// 從resourse取得字串 
        /// </summary>
        /// <param name="key">[in]resourse key</param>
        /// <returns>resourse 的內容</returns>
        public string GetStringFromResource(MuiMsg msgOBj, string key)
        {

            string retString = "";
            string msg = "";
            if (msgOBj != null)
            {
                msg = msgOBj.getMsg((int)RptConstant.MSG.MSG_CodePage);
            }

            string fileMidName = "";
            switch (msg)
            {
                case "big5":
                    fileMidName = "_tw";
                    break;
                case "gb2312":
                    fileMidName = "_zh";
                    break;
                case "Shift_JIS":
                    fileMidName = "_jpn";
                    break;
                case "ks_c_5601":
                    fileMidName = "_kr";
                    break;
                case "ANSI_CHARSET":
                    fileMidName = "_fra";
                    break;
                default:
                    fileMidName = "";
                    break;
            }

            string resourceFileName = "LanguageResource" + fileMidName + ".resx";
            System.Resources.ResXResourceReader myReader = new System.Resources.ResXResourceReader(Server.MapPath("bin/stringresource/" + resourceFileName));
            System.Collections.IDictionaryEnumerator my_enum = myReader.GetEnumerator();
            // Linear scan of the whole .resx; the first entry whose key matches exactly and has a
            // non-null value wins.
            while (my_enum.MoveNext())
            {
                if (my_enum.Key != null &&
                    my_enum.Key.ToString() == key &&
                   my_enum.Value != null)
                {
                    retString = my_enum.Value.ToString();
                    break;
                }
            }

            // The reader is closed only on this path; an exception while reading leaves it open.
            myReader.Close();
            return retString;

        }

    }
}
