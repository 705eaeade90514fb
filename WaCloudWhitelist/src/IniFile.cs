using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WaCloudWhitelist
{
    /// <summary>
    /// A Class to manipulate INI files. It defines a class and how IniFile Class will call the dll GetPrivateProfileString functions.
    /// The functions in kernel32.dll are used for reading/writing INI files.
    /// </summary>
    public class IniFile : IDisposable
    {
        private string _FilePath = string.Empty;
        private bool bDisposed = false;
        public string FilePath
        {
            get
            {
                // A null path reads as empty.
                return (_FilePath == null) ? string.Empty : _FilePath;
            }
            set
            {
                if (_FilePath != value)
                {
                    _FilePath = value;

                }
            }
        }
        /// <summary>INIFile Constructor.</summary>
        /// <PARAM name="path"></PARAM>
        public IniFile(string path)
        {
            _FilePath = path;
        }
        ~IniFile()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool IsDisposing)
        {
            if (this.bDisposed)
                return;
            // Only the flag is set, because no handle is held between calls.
            this.bDisposed = true;
        }
        /// <summary>
        /// Writes the String Value.
        /// </summary>
        /// <PARAM name="section">The section</PARAM>
        /// <PARAM name="key">The key value</PARAM>
        /// <PARAM name="value">The new value of "key"</PARAM>
        public void setKeyValue(string IN_Section, string IN_Key, string IN_Value)
        {
            // Per Win32, a null value deletes the key and a null key deletes the whole section.
            IniFile.WritePrivateProfileString(IN_Section, IN_Key, IN_Value, this._FilePath);
        }

        /// <summary>
        /// Reads a String Value.
        /// </summary>
       /// <PARAM name="section">The section.</PARAM>
       /// <PARAM name="key">The key value.</PARAM>
       /// <returns></returns>
        public string getKeyValue(string IN_Section, string IN_Key)
        {
            StringBuilder sb = new StringBuilder(255);
            // The 255-char buffer includes the terminator, so values longer than 254 characters
            // come back truncated. A missing key returns an empty string.
            IniFile.GetPrivateProfileString(IN_Section, IN_Key, "", sb, 255, this._FilePath);
            return sb.ToString();
        }

        public string getKeyValue(string Section, string Key, string DefaultValue)
        {
            StringBuilder sb = null;
            try
            {
                sb = new StringBuilder(255);
                GetPrivateProfileString(Section, Key, "", sb, 255, this._FilePath);
                // A key that is missing or set to an empty string both yield DefaultValue, because
                // the API fills the buffer with the empty default in either case.
                return (sb.Length > 0) ? sb.ToString() : DefaultValue;
            }
            catch (Exception)
            {
                // A failed call returns an empty string rather than DefaultValue.
                return string.Empty;
            }
        }

        #region Read/Write Methods
        /// <summary>
        /// No CharSet is given, so strings marshal as ANSI and the "A" entry points are used.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion
    }
}
