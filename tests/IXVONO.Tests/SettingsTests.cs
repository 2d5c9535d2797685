/*
 * Checks that the kiosk's static settings come from an XML file: one test writes a throwaway file,
 * points SettingsFile.FileName at it and reads Settings and Commands fields back, and the other
 * checks by reflection that every entry in the shipped Configs/Settings.xml names a public static
 * field of the matching class.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using IXVONO.Black.Configs;
using Xunit;

namespace IXVONO.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// A kiosk is set up by its settings file: what the file says is what the kiosk does, and
        /// what it leaves out keeps its default.
        /// </summary>
        [Fact]
        public void KioskTakesItsSettingsFromTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "ixvono-settings-" + Guid.NewGuid().ToString("N") + ".xml");
            // The XML comment and the capitalised False check that loading skips non-element nodes
            // and accepts either case for booleans; UseHotFolder, AllowLayoutRotateRight90 and
            // AllowLocalDrives are left out so the asserts below see their defaults.
            File.WriteAllText(file, "<kiosk><settings><KiokID>7</KiokID><RunLocal>false</RunLocal><PrintServer>\\\\server\\prints\\</PrintServer></settings>"
                + "<commands><UseCart>false</UseCart><!-- off --><AllowLayoutRotateLeft90>False</AllowLayoutRotateLeft90></commands></kiosk>");
            try
            {
                SettingsFile.FileName = file;
                Assert.Equal("7", Settings.KiokID);
                Assert.False(Settings.RunLocal);
                Assert.Equal("\\\\server\\prints\\", Settings.PrintServer);
                Assert.True(Settings.UseHotFolder);
                Assert.False(Commands.UseCart);
                Assert.False(Commands.AllowLayoutRotateLeft90);
                Assert.True(Commands.AllowLayoutRotateRight90);
                Assert.False(Commands.AllowLocalDrives);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A misspelt name in the shipped file would be skipped without a word.
        /// </summary>
        [Fact]
        public void ShippedSettingsFileNamesOnlyKnownSettings()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "Settings.xml"));
            int count = 0;
            foreach (XmlNode item in doc.DocumentElement.SelectNodes("settings/*|commands/*"))
            {
                // The XPath picks only children of settings or commands, so anything not under
                // settings belongs to Commands.
                Type target = item.ParentNode.Name == "settings" ? typeof(Settings) : typeof(Commands);
                Assert.True(target.GetField(item.Name, BindingFlags.Public | BindingFlags.Static) != null, item.Name);
                count++;
            }
            // GetFields returns public fields only; with every name already matched, an equal
            // count means no field is missing from the file, unless another name is repeated.
            Assert.Equal(typeof(Settings).GetFields().Length + typeof(Commands).GetFields().Length, count);
        }
    }
}
