/*
 * Process-wide key/value settings backed by an XML file whose root is settings, with one child
 * element per key. Initialize must run once before use: it fixes the file path, loads each child
 * element's text into an in-memory dictionary and records whether the OS is XP-era. Getters
 * convert from that dictionary and fall back to a default for missing keys. Setters change only
 * memory, Save rewrites the whole file from the dictionary, and Revert discards unsaved changes by
 * reloading it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Globalization;

namespace HotFolderPrints.Commons
{
    public class Settings
    {
        #region Definitions

        /// <summary>
        /// A format pattern rather than a key itself: string.Format(RFIDSub, 2) gives the key
        /// "RFIDSub_2".
        /// </summary>
        public const string RFIDSub = "RFIDSub_{0}";
        public const string MultiCutTimeout = "MultiCutTimeout";
        public const string EnableColorScience = "EnableColorScience";
        public const string StartMinimized = "StartMinimized";
        public const string AchiveImages = "AchiveImages";

        public const string Red = "Red";
        public const string Green = "Green";
        public const string Blue = "Blue";

        public const string CRed = "CRed";
        public const string CGreen = "CGreen";
        public const string CBlue = "CBlue";

        public const string BRed = "BRed";
        public const string BGreen = "BGreen";
        public const string BBlue = "BBlue";

        public const string GRed = "GRed";
        public const string GGreen = "GGreen";
        public const string GBlue = "GBlue";

        public const string Chroma = "Chroma";
        public const string Sharpness = "Sharpness";

        public const string PrintCopies = "PrintCopies";
        public const string FinishType = "FinishType";
        public const string Resolution = "Resolution";
        public const string UseICM = "UseICM";
        public const string UseRedeye = "UseRedeye";
        public const string PaperMinForError = "PaperMinForError";
        public const string PaperMinForWarning = "PaperMinForWarning";

        public const string UserKey1 = "UserKey1";
        public const string UserKey2 = "UserKey2";
        public const string UseOnlineLogging = "UseOnlineLogging";
        public const string ServerIPAddress = "ServerIPAddress";
        public const string ServerPortNumber = "ServerPortNumber";

        #endregion

        #region singleton

        private static volatile Settings instance;
        private static object syncRoot = new Object();

        public static Settings Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building one.
                if (instance == null)
                {
                    lock (syncRoot) { if (instance == null) instance = new Settings(); }
                }
                return instance;
            }
        }

        #endregion



        // variables
        Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Guards Initialize so that a second call neither reloads the file nor hits duplicate-key
        /// errors from Load.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// A fixed en-US format, so doubles are read and written with '.' as the decimal separator
        /// whatever the machine's culture.
        /// </summary>
        private readonly IFormatProvider DefaultNumFormat = new CultureInfo("en-US").NumberFormat;

        #region constructors

        private Settings()
        {
        }


        /// <summary>
        /// If Load throws, _initialized stays false and a later call tries again.
        /// </summary>
        public void Initialize()
        {
            if (!_initialized)
            {
                // A relative path, so it is resolved against the process's current working
                // directory, not the executable's folder.
                this.File = new FileInfo(@"./Res/fw_settings.xml");
                Load();
                _initialized = true;
                this.IsXP = false;
                OperatingSystem os = Environment.OSVersion;
                // Major 5 with minor above 0 matches XP (5.1) and Server 2003 (5.2) but not
                // Windows 2000 (5.0); Vista and later report 6 or above.
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor > 0)
                    this.IsXP = true;
            }
        }

        #endregion

        #region load and save

        /// <summary>
        /// Stores each child of settings under its element name, with its text content as a string.
        /// A repeated element name makes Dictionary.Add throw ArgumentException, and a missing file
        /// or malformed XML throws from the XPathDocument constructor.
        /// </summary>
        private void Load()
        {
            XPathDocument settings = new XPathDocument(this.File.FullName);
            XPathNavigator nav = settings.CreateNavigator();
            XPathNodeIterator nit = nav.Select("/settings/*");
            while (nit.MoveNext())
            {
                values.Add(nit.Current.Name, nit.Current.Value);
            }
        }

        /// <summary>
        /// Rewrites the whole file from values. Values must not contain XML markup characters.
        /// Bools are written as "True"/"False", which GetBool accepts; numbers in the en-US format
        /// the getters read.
        /// </summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.AppendLine("<settings>");
            foreach (string key in values.Keys)
            {
                // Goes through Convert.ToString with the en-US format, so a stored 0.5 is written
                // as "0.5". Values set in memory as bool or int come back from the next Load as
                // strings, which the getters also accept.
                sb.AppendLine("  <" + key + ">" + Convert.ToString(values[key], DefaultNumFormat) + "</" + key + ">");
            }
            sb.AppendLine("</settings>");
            // The false argument overwrites: the file is truncated and replaced, not appended to.
            TextWriter tw = new StreamWriter(this.File.FullName, false);
            tw.Write(sb.ToString());
            tw.Flush();
            tw.Close();
        }

        /// <summary>
        /// Clears first because Load uses Add, which would throw on every key already present; any
        /// unsaved Set calls are lost.
        /// </summary>
        public void Revert()
        {
            values.Clear();
            Load();
        }

        #endregion

        #region properties

        public FileInfo File
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns True when OS is older than Vista
        /// (XP, 2003 Server, etc)
        /// </summary>
        public bool IsXP
        {
            get;
            private set;
        }

        #endregion

        #region getters

        public string GetString(string key)
        {
            if (values.ContainsKey(key))
                return values[key].ToString();
            else
                return null;
        }

        public string GetString(string key, string dValue)
        {
            if (values.ContainsKey(key))
                return values[key].ToString();
            else
                return dValue;
        }

        /// <summary>
        /// Only "true" in any case or "1" count as true; anything else, including a missing key, is
        /// false. A bool stored by SetBool reads back through its ToString "True".
        /// </summary>
        public bool GetBool(string key)
        {
            string value = GetString(key);
            if (value == null) return false;
            if (value.Equals("true", StringComparison.InvariantCultureIgnoreCase)) return true;
            if (value.Equals("1", StringComparison.InvariantCultureIgnoreCase)) return true;

            return false;
        }
        public bool GetBool(string key, bool dValue)
        {
            // The default goes in as its string form "True" or "False", so it passes through the
            // same test as a stored value.
            string value = GetString(key, dValue.ToString());
            if (value == null) return false;
            if (value.Equals("true", StringComparison.InvariantCultureIgnoreCase)) return true;
            if (value.Equals("1", StringComparison.InvariantCultureIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// -1 marks a missing key, so a stored -1 looks the same as an absent one. Convert.ToInt32
        /// on a string uses the current culture and throws FormatException for text such as "1.5".
        /// </summary>
        public int GetInt(string key)
        {
            if (values.ContainsKey(key))
                return Convert.ToInt32(values[key]);
            else
                return -1;
        }

        public int GetInt(string key, int dValue)
        {
            if (values.ContainsKey(key))
                return Convert.ToInt32(values[key]);
            else
                return dValue;
        }

        /// <summary>
        /// A missing key yields the current time. A string value is parsed with the current
        /// culture, not the en-US format used for numbers.
        /// </summary>
        public DateTime GetDateTime(string key)
        {
            if (values.ContainsKey(key))
                return Convert.ToDateTime(values[key]);
            else
                return DateTime.Now;
        }

        public double GetDouble(string key)
        {
            if (values.ContainsKey(key))
                return Convert.ToDouble(values[key], DefaultNumFormat);
            else
                return -1;
        }

        public float GetFloat(string key)
        {
            if (values.ContainsKey(key))
                return (float)Convert.ToDouble(values[key], DefaultNumFormat);
            else
                return -1;
        }

        public double GetDouble(string key, double dValue)
        {
            if (values.ContainsKey(key))
                return Convert.ToDouble(values[key], DefaultNumFormat);
            else
                return dValue;
        }

        public FileInfo GetFileInfo(string key)
        {
            if (values.ContainsKey(key))
                return new FileInfo(values[key].ToString());
            else
                return null;
        }


        #endregion

        #region setters

        public void SetString(string key, string value)
        {
            Set(key, value);
        }

        public void SetBool(string key, bool value)
        {
            Set(key, value);
        }

        public void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public void SetDateTime(string key, DateTime value)
        {
            Set(key, value);
        }

        public void SetDouble(string key, double value)
        {
            Set(key, value);
        }

        public void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public void SetFileInfo(string key, FileInfo value)
        {
            // Stores only the full path string; a null FileInfo throws NullReferenceException.
            Set(key, value.FullName);
        }

        /// <summary>
        /// Adds or overwrites. The value keeps its runtime type until a Save followed by a Load
        /// turns it into a string.
        /// </summary>
        public void Set(string key, object value)
        {
            if (values.ContainsKey(key))
            {
                values[key] = value;
            }
            else
            {
                values.Add(key, value);
            }
        }

        #endregion
    }
}
