using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IXVONO.I18N
{
    /// <summary>
    /// Texts of one language table in a folder: the file &lt;table&gt;.&lt;culture&gt;.txt (for
    /// example i18n.de-DE.txt), else &lt;table&gt;.txt for every culture. A table has [SECTION]
    /// lines, each followed by key=value lines; lines starting with # are comments. A text the
    /// table lacks is returned as an empty string.
    /// </summary>
    public class I18NConverter
    {
        private readonly DirectoryInfo folder;
        private readonly string table;
        private readonly Dictionary<string, Dictionary<string, string>> cultures = new Dictionary<string, Dictionary<string, string>>();
        private readonly object syncRoot = new object();

        public I18NConverter(DirectoryInfo folder, string table)
        {
            this.folder = folder;
            this.table = table;
        }

        public string GetString(string section, string key, CultureInfo culture)
        {
            string text;
            if (Load(culture == null ? "" : culture.Name).TryGetValue(section + "\n" + key, out text))
                return text;
            return "";
        }

        /// <summary>
        /// Each culture's table is read once and kept.
        /// </summary>
        private Dictionary<string, string> Load(string culture)
        {
            lock (syncRoot)
            {
                Dictionary<string, string> texts;
                if (cultures.TryGetValue(culture, out texts))
                    return texts;

                texts = new Dictionary<string, string>();
                FileInfo file = new FileInfo(Path.Combine(folder.FullName, table + "." + culture + ".txt"));
                if (culture.Length == 0 || !file.Exists)
                    file = new FileInfo(Path.Combine(folder.FullName, table + ".txt"));
                if (file.Exists)
                {
                    string section = "";
                    foreach (string raw in File.ReadAllLines(file.FullName))
                    {
                        string line = raw.Trim();
                        if (line.Length == 0 || line.StartsWith("#"))
                            continue;
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            section = line.Substring(1, line.Length - 2).Trim();
                            continue;
                        }
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            texts[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
                cultures.Add(culture, texts);
                return texts;
            }
        }
    }
}
