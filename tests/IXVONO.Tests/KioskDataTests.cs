using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;
using Xunit;

namespace IXVONO.Tests
{
    /// <summary>
    /// The photos a session gets, and the texts shipped beside the kiosk.
    /// </summary>
    public class KioskDataTests
    {
        /// <summary>
        /// After an import the photos in the import folder, each beside its thumbnail, become the
        /// session's photos, once each, also when a later import names them again.
        /// </summary>
        [Fact]
        public void ImportedPhotosJoinTheSessionOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixvono-import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // As the device import names a second copy, and a thumbnail whose photo failed.
                foreach (string name in new[] { "a.jpg", "a_thumb.jpg", "a(1).jpg", "a_thumb(1).jpg", "b_thumb.png" })
                {
                    File.WriteAllText(Path.Combine(dir, name), "");
                }
                List<MediaItem> mediaList = new List<MediaItem>();
                List<VHPObjectInfo> mediaContent = new List<VHPObjectInfo>();
                ImportedMedia.Add(dir, mediaList, mediaContent);
                ImportedMedia.Add(dir, mediaList, mediaContent);

                Assert.Equal(2, mediaList.Count);
                Assert.Equal(Path.Combine(dir, "a(1).jpg"), mediaList[0].Filename);
                Assert.Equal(Path.Combine(dir, "a_thumb(1).jpg"), mediaList[0].Thumbnail);
                Assert.Equal(Path.Combine(dir, "a.jpg"), mediaList[1].Filename);
                Assert.Equal(Path.Combine(dir, "a_thumb.jpg"), mediaList[1].Thumbnail);
                Assert.Equal(2, mediaContent.Count);
                Assert.Same(mediaList[1], mediaContent[1].objectinfo);
                Assert.Equal(mediaList[1].Thumbnail, mediaContent[1].Thumbnail);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A text the kiosk looks up and a language lacks stops the screen that needs it; the
        /// numbered blanks must be those of the English text.
        /// </summary>
        [Fact]
        public void EveryLanguageHoldsEveryTextTheKioskLooksUp()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "006_IXVONO", "src")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            HashSet<string> keys = new HashSet<string>();
            // The code's FindResource("X") and SetResourceReference(..., "X"), and the XAML's {DynamicResource X}.
            foreach (string file in Directory.GetFiles(Path.Combine(root, "006_IXVONO"), "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml")))
            {
                foreach (Match m in Regex.Matches(File.ReadAllText(file), "(?:FindResource\\(\"|SetResourceReference\\([\\w.]+, \"|\\{DynamicResource )(\\w+)"))
                {
                    keys.Add(m.Groups[1].Value);
                }
            }
            Assert.True(keys.Count > 20);

            Dictionary<string, string> english = null;
            foreach (string lang in new[] { "en", "es_la", "fr_ca", "pt_br" })
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "Languages", "Interface_" + lang + ".xaml"));
                Dictionary<string, string> texts = new Dictionary<string, string>();
                foreach (XmlElement s in doc.DocumentElement.ChildNodes)
                {
                    Assert.Equal("clr-namespace:System;assembly=mscorlib", s.NamespaceURI);
                    texts.Add(s.GetAttribute("Key", "http://schemas.microsoft.com/winfx/2006/xaml"), s.InnerText);
                }
                english = english ?? texts;
                foreach (string key in keys)
                {
                    Assert.True(texts.ContainsKey(key), lang + ": " + key);
                    Assert.Equal(Blanks(english[key]), Blanks(texts[key]));
                }
            }
        }

        private static string Blanks(string text)
        {
            return string.Join(",", Regex.Matches(text, "\\{\\d\\}").Cast<Match>().Select(m => m.Value).OrderBy(v => v));
        }
    }
}
