/*
 * Reads typed values from an XML settings file by XPath below /settings. Every getter first calls
 * Load, which parses the file into the shared xDoc on first use only. Each getter then runs its
 * own query and converts the first matching node, or falls back to a default when nothing matches.
 * GetBool goes through GetString, while the numeric, date and matrix getters convert the node text
 * themselves.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Black
{
	/// <summary>
	/// Read-only access to Res\ixvono_imaging.xml. The file is parsed once on first use and cached for
	/// the life of the process, so later edits to it are not seen. Each key is an XPath below
	/// /settings, and the first matching node wins.
	/// </summary>
	public static class ColorSettings
	{
        public const String FILENAME = "ixvono_imaging.xml";
        static FileInfo file;
        /// <summary>
        /// A null here means nothing has been loaded yet; Load returns at once whenever this field
        /// is set.
        /// </summary>
        static XmlDocument xDoc = null;


        /// <summary>
        /// With no match this returns an empty string, so a missing key and an empty element look
        /// the same. The key is appended as-is after "/settings/", so it may be a deeper path such
        /// as "a/b".
        /// </summary>
        public static String GetString(string key)
        {
            Load();
            string answer = "";
            XPathNavigator xNav = xDoc.CreateNavigator();
            XPathNodeIterator xIter = xNav.Select("/settings/" + key);
            if ( xIter.MoveNext() )
                answer = xIter.Current.Value;            
            return answer;
        }
        /// <summary>
        /// The default is used only when no node matches; a present but empty element still returns
        /// "".
        /// </summary>
        public static String GetString(string key, string dValue)
        {
            Load();
            string answer = dValue;
            XPathNavigator xNav = xDoc.CreateNavigator();
            XPathNodeIterator xIter = xNav.Select("/settings/" + key);
            if (xIter.MoveNext())
                answer = xIter.Current.Value;
            return answer;
        }

        /// <summary>
        /// Only "true" in any letter case, or "1", gives true. A missing key reads as "", which
        /// gives false.
        /// </summary>
        public static bool GetBool(string key)
        {
            Load();
            string value = GetString(key);
            if (value == null)
                return false;
            if (value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (value.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// The default travels as text: true.ToString() is "True", which the case-insensitive
        /// compare turns back into true. So a missing key returns dValue, while a present key is
        /// judged by its own text.
        /// </summary>
        public static bool GetBool(string key, bool dValue)
        {
            Load();
            string value = GetString(key, dValue.ToString());
            if (value == null)
                return false;
            if (value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (value.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, -1);
        }

        /// <summary>
        /// The default applies only to a missing node. A node whose text is not an integer makes
        /// ValueAsInt throw to the caller. GetInt(key) passes -1.
        /// </summary>
        public static int GetInt(string key, int dValue)
        {
            Load();
            int answer = dValue;
            XPathNavigator xNav = xDoc.CreateNavigator();
            XPathNodeIterator xIter = xNav.Select("/settings/" + key);
            if (xIter.MoveNext())
                answer = xIter.Current.ValueAsInt;
            return answer;
        }

        /// <summary>
        /// A missing key yields the clock time at the moment of the call, not a fixed value; text
        /// that can't be read as a date throws.
        /// </summary>
        public static DateTime GetDateTime(string key)
        {
            Load();
            DateTime answer = DateTime.Now;
            XPathNavigator xNav = xDoc.CreateNavigator();
            XPathNodeIterator xIter = xNav.Select("/settings/" + key);
            if (xIter.MoveNext())
                answer = xIter.Current.ValueAsDateTime;
            return answer;
        }

        public static double GetDouble(string key)
        {
            return GetDouble(key, -1);
        }

        /// <summary>
        /// ValueAsDouble reads the text with XML number rules, so "1.5" parses the same under any
        /// culture. GetDouble(key) passes -1.
        /// </summary>
        public static double GetDouble(string key, double dValue)
        {
            Load();
            double answer = dValue;
            XPathNavigator xNav = xDoc.CreateNavigator();
            XPathNodeIterator xIter = xNav.Select("/settings/" + key);
            if (xIter.MoveNext())
                answer = xIter.Current.ValueAsDouble;
            return answer;
        }

        /// <summary>
        /// Each of the 25 cells is read from its own element, /settings/{key}/m{i}_{j}, so row 2,
        /// column 3 comes from m2_3. A missing cell stays 0 because a new float array starts
        /// zeroed.
        /// </summary>
        public static float[][] Get5x5Matrix(string key)
        {
            Load();
            float[][] answer = new float[5][];

            XPathNavigator xNav = xDoc.CreateNavigator();
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    // Each row array is created on its first column, before any cell in that row
                    // is written.
                    if (j == 0)
                        answer[i] = new float[5];
                    XPathNodeIterator xIter = xNav.Select(String.Format("/settings/{0}/m{1}_{2}", key, i, j));
                    if (xIter.MoveNext())
                        answer[i][j] = (float)xIter.Current.ValueAsDouble;
                }
            }

            return answer;
        }


        #region Private Methods
        /// <summary>
        /// The path is relative to the current working directory. xDoc is set before Load runs, so
        /// if loading throws, that call fails and later calls query an empty document and get their
        /// defaults.
        /// </summary>
        static void Load()
        {
            if (xDoc != null)
                return;

            file = new FileInfo("Res\\ixvono_imaging.xml");
            xDoc = new XmlDocument();
            xDoc.Load(file.FullName);

        }
        #endregion
    }
}
