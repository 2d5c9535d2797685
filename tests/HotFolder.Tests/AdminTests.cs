/*
 * Builds borders the way the admin window does, saves them to a per-size borders.xml, and checks
 * that the printing side's BorderManager finds them after a reload. It also checks that a border
 * entry that can't be read is skipped, and that the entries after it survive a save. A last test
 * enables colour science and checks that packaging then only scales the picture to its mat. All
 * paths are relative to the working folder set up before each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using HotFolderPrint.Classes.InputManagement;
using HotFolderPrints.Commons;
using TorteNia.Classes.MediaItems;
using TorteNia.Classes.Packaging;
using TorteNia.Classes.Printers.Definitions;
using Xunit;
using AdminBorder = HotFolderPrint.Classes.InputManagement.Admin.Border;
using AdminBorderManager = HotFolderPrint.Classes.InputManagement.Admin.AdminBorderManager;
using AdminBorderParent = HotFolderPrint.Classes.InputManagement.Admin.BorderParent;

namespace HotFolder.Tests
{
    /// <summary>
    /// What the admin window's tabs do without WPF, in the program folder HotFolderTests lays out.
    /// </summary>
    public class AdminTests
    {
        public AdminTests()
        {
            // A class constructor runs at most once, so every test gets the same folder setup
            // whichever test class xUnit starts first.
            RuntimeHelpers.RunClassConstructor(typeof(HotFolderTests).TypeHandle);
        }

        /// <summary>
        /// Only creates the folder and FileInfo objects, not the PNGs. The two overlays get swapped
        /// sizes and mirrored Alpha rectangles, so an assertion can tell which overlay was
        /// returned.
        /// </summary>
        private static AdminBorderParent Imported(string folder, string name)
        {
            // What the import dialog hands back: both overlays copied into the border's folder.
            AdminBorderParent bp = new AdminBorderParent { name = name, enabled = true };
            bp.RootDir = Directory.CreateDirectory("Borders/" + folder + "/" + name);
            bp.Horizontal = new AdminBorder { File = new FileInfo(bp.RootDir.FullName + "/border-h.png"), width = 600, height = 400, Alpha = new Rectangle(5, 6, 70, 80) };
            bp.Vertical = new AdminBorder { File = new FileInfo(bp.RootDir.FullName + "/border-v.png"), width = 400, height = 600, Alpha = new Rectangle(6, 5, 80, 70) };
            return bp;
        }

        [Fact]
        public void BordersSavedByTheAdminAreFoundForPrintingUnderTheirSize()
        {
            Directory.CreateDirectory("Borders/8x8");
            AdminBorderManager borders = new AdminBorderManager();
            borders.Load(new FileInfo("Borders/8x8/borders.xml"), PSize.s8x8);
            borders.Add(Imported("8x8", "Gold"));
            borders.Add(Imported("8x8", "Plain"));
            // Index 1 is Plain, the second one added, so the first save records Gold enabled and
            // Plain disabled.
            borders[1].enabled = false;
            borders.Save();

            // Enabling another border: loaded back, switched and saved.
            borders.Load(new FileInfo("Borders/8x8/borders.xml"), PSize.s8x8);
            Assert.Equal(2, borders.Count);
            Assert.Equal(Path.GetFullPath("Borders/8x8/Gold"), borders[0].RootDir.FullName);
            // Swapping which border is enabled lets the later FindBorder assertion show that the
            // disabled Gold is passed over and the enabled Plain is chosen.
            borders[0].enabled = false;
            borders[1].enabled = true;
            borders.Save();

            // A size with no borders.xml yet, after one with borders: the import keeps its own size.
            borders.Load(new FileInfo("Borders/8x10/borders.xml"), PSize.s8x10);
            Assert.Empty(borders);
            borders.Add(Imported("8x10", "Frame"));
            borders.Save();

            BorderManager.Instance.Reload();
            // Rotation 0 must yield the horizontal overlay, and rotation 90 below must yield the
            // vertical one; its Alpha (6,5,80,70) confirms this.
            Border plain = BorderManager.Instance.FindBorder(new InputItem { PrintSize = PSize.s8x8 }, 0);
            Assert.Equal(Path.GetFullPath("Borders/8x8/Plain/border-h.png"), plain.File.FullName);
            Border frame = BorderManager.Instance.FindBorder(new InputItem { PrintSize = PSize.s8x10 }, 90);
            Assert.Equal(Path.GetFullPath("Borders/8x10/Frame/border-v.png"), frame.File.FullName);
            Assert.Equal(new Rectangle(6, 5, 80, 70), frame.Alpha);
            // No borders were saved for 5x7, so the lookup must find nothing.
            Assert.Null(BorderManager.Instance.FindBorder(new InputItem { PrintSize = PSize.s5x7 }, 0));
        }

        /// <summary>
        /// A border that can't be read back (its vertical overlay gone from the file) is passed
        /// over: the borders after it load, and saving the list keeps them.
        /// </summary>
        [Fact]
        public void BordersAfterAnUnreadableOneLoadAndSurviveASave()
        {
            Directory.CreateDirectory("Borders/6x8");
            AdminBorderManager borders = new AdminBorderManager();
            borders.Load(new FileInfo("Borders/6x8/borders.xml"), PSize.s6x8);
            borders.Add(Imported("6x8", "Broken"));
            borders.Add(Imported("6x8", "Plain"));
            borders.Save();
            XElement file = XElement.Load("Borders/6x8/borders.xml");
            // Gold isn't involved here: the first border element is Broken, since it was added
            // first, and only its vertical overlay is removed.
            file.Element("border").Element("vertical").Remove();
            file.Save("Borders/6x8/borders.xml");

            borders.Load(new FileInfo("Borders/6x8/borders.xml"), PSize.s6x8);
            // Saving right after a load that skipped Broken is what the next load checks: Plain
            // alone comes back.
            borders.Save();
            borders.Load(new FileInfo("Borders/6x8/borders.xml"), PSize.s6x8);
            Assert.Equal("Plain", Assert.Single(borders).name);
        }

        [Fact]
        public void AutoColourWithoutTheColourLibraryPrintsThePictureUnadjusted()
        {
            using (Bitmap picture = new Bitmap(120, 80))
            {
                using (Graphics g = Graphics.FromImage(picture))
                    g.Clear(Color.FromArgb(200, 100, 50));
                picture.Save("autocolour.png");
            }
            MediaItem item = new MediaItem(new FileInfo("autocolour.png"));
            // Its metadata reader needs WPF: what it reads on Windows is set here.
            item.Bmp = item.Bmp ?? new Bitmap("autocolour.png");
            // Set through reflection to 120x80, matching the saved picture.
            typeof(MediaItem).GetProperty("OriginalWidth").SetValue(item, 120);
            typeof(MediaItem).GetProperty("OriginalHeight").SetValue(item, 80);
            // The 60x40 mat has the same 3:2 shape as the 120x80 picture, so the packaged image
            // should be exactly 60x40.
            InputItem input = new InputItem { PrintSize = PSize.s3x5, Mat = new SizeF(60, 40) };

            // The colour library's settings key goes into this folder's stand-in registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetFullPath("registry"));
            Settings.Instance.SetBool(Settings.EnableColorScience, true);
            try
            {
                new Packager(item, input).Package();
            }
            finally
            {
                // Turning the setting back off in finally keeps later tests from packaging with
                // colour science, even when Package throws.
                Settings.Instance.SetBool(Settings.EnableColorScience, false);
            }
            Assert.Equal(new Size(60, 40), item.Bmp.Size);
            Color c = item.Bmp.GetPixel(30, 20);
            // Each channel may differ by 1 from the filled colour (200,100,50) to allow for
            // rounding in the resize. Any real colour adjustment would fall outside that range.
            Assert.InRange(c.R, 199, 201);
            Assert.InRange(c.G, 99, 101);
            Assert.InRange(c.B, 49, 51);
        }
    }
}
