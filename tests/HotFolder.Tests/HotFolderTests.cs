/*
 * Tests the printer spool, size-to-paper mapping, input manager, language tables, settings, gamma
 * step and colour-science parameters inside a temporary program folder. The static Folder field
 * builds that folder on first use, copies the Res files into it, makes it the process's current
 * directory and initializes Settings, so every relative path below ("Res/photoprinters.txt",
 * "Printed/...") resolves there. Tests that print first call Attach, which rewrites the printer
 * file and repopulates the shared PrinterSpool, so each test sees only the printers it lists. The
 * spool, InputManager and Settings are singletons whose state carries from test to test, which is
 * why the settings test puts its values back.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Hot_Folder.Classes.Media_Control;
using HotFolderPrint.Classes.ImageFilters;
using HotFolderPrint.Classes.InputManagement;
using HotFolderPrint.Commons;
using HotFolderPrints.Commons;
using TorteNia.Classes.Converters;
using TorteNia.Classes.Langs;
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Definitions;
using TorteNia.Classes.Printers.Helpers;
using Xunit;

namespace HotFolder.Tests
{
    /// <summary>
    /// The hot folder's classes that run without WPF, in a folder laid out like the program's
    /// (its Res data copied in), with the photo printers stand-in attached.
    /// </summary>
    public class HotFolderTests
    {
        /// <summary>
        /// Set once per process; KioskOrderTests runs this class constructor to share the same
        /// folder and current directory.
        /// </summary>
        private static readonly string Folder = MakeProgramFolder();

        private static string MakeProgramFolder()
        {
            // A fresh GUID per run keeps the Printed files of an earlier run from satisfying the
            // file checks.
            string folder = Path.Combine(Path.GetTempPath(), "hotfolder-" + Guid.NewGuid().ToString("N"));
            // Res comes from the test output folder, and the copy leaves those files untouched
            // when tests rewrite photoprinters.txt.
            string res = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res");
            Directory.CreateDirectory(Path.Combine(folder, "Res"));
            foreach (string file in Directory.GetFiles(res))
                File.Copy(file, Path.Combine(folder, "Res", Path.GetFileName(file)));
            // The current directory is process-wide, so it has to be set before Settings and the
            // spool resolve any relative path.
            Directory.SetCurrentDirectory(folder);
            Settings.Instance.Initialize();
            return folder;
        }

        /// <summary>
        /// Writes the stand-in's printer file, "model paper sheets [status]" per printer, and lets
        /// the spool find them.
        /// </summary>
        private static bool Attach(params string[] printers)
        {
            // Precondition for every relative path written or read below; it fails if anything has
            // moved the current directory.
            Assert.Equal(Folder, Directory.GetCurrentDirectory());
            StringBuilder sb = new StringBuilder();
            foreach (string printer in printers)
            {
                // Each entry is space-separated: f[0] model, f[1] paper code, f[2] sheet count,
                // optional f[3] status; "X 3 10 COVEROPEN" is model X, paper 3, ten sheets, cover
                // open.
                string[] f = printer.Split(' ');
                // The serial is the model plus "-1", which is the prefix of the printed file names
                // checked later; a missing status becomes OK.
                sb.AppendLine("[printer]\nmodel=" + f[0] + "\nserial=" + f[0] + "-1\npaper=" + f[1] + "\nsheets=" + f[2] +
                              "\nfirmware=1.0\ntemp=25\nstatus=" + (f.Length > 3 ? f[3] : "OK"));
            }
            // Overwriting the whole file drops the printers of the previous test.
            File.WriteAllText("Res/photoprinters.txt", sb.ToString());
            // PopulatePrinters returns false when no listed model is supported, as the first test
            // asserts.
            return PrinterSpool.Instance.PopulatePrinters();
        }

        /// <summary>
        /// Builds a job around a new bitmap of the given pixel size; the constructor gets null and
        /// Bmp is assigned afterwards.
        /// </summary>
        private static PrintJob Job(PSize size, int width, int height)
        {
            // White, with the top half red, so the page's orientation can be seen.
            PrintJob pj = new PrintJob(null);
            pj.Bmp = new Bitmap(width, height);
            // The Graphics is disposed before the job goes anywhere, so nothing still draws on the
            // bitmap.
            using (Graphics g = Graphics.FromImage(pj.Bmp))
            {
                g.Clear(Color.White);
                // Integer division: for 180 rows, rows 0 to 89 are red.
                g.FillRectangle(Brushes.Red, 0, 0, width, height / 2);
            }
            pj.PrintSize = size;
            pj.Filename = "test.jpg";
            return pj;
        }

        [Fact]
        public void PopulatePrintersFindsSupportedPrintersAndReportsAnUnsupportedModel()
        {
            int raised = 0;
            // The handler is removed in finally so later Attach calls cannot raise it into this
            // closed-over counter.
            PrinterSpool.UnsupportedPrinterFound handler = () => raised++;
            PrinterSpool.Instance.UnSupportedPrinterEvent += handler;
            try
            {
                // Three entries, the middle one an unsupported model.
                Assert.True(Attach("DS40 3 10", "XP9000 3 10", "DS80D 232 5"));
            }
            finally
            {
                PrinterSpool.Instance.UnSupportedPrinterEvent -= handler;
            }
            // One unsupported entry raises the event exactly once.
            Assert.Equal(1, raised);
            PrinterInfo[] printers = PrinterSpool.Instance.Printers;
            // The unsupported entry is left out of Printers, yet handles keep the file position:
            // the second printer listed here has handle 2, not 1.
            Assert.Equal(2, printers.Length);
            Assert.Equal(PrinterTypes.DS40, printers[0].PrinterType);
            Assert.Equal(0, printers[0].Handle);
            Assert.Equal(10, printers[0].RemainingMedia);
            Assert.Equal(PrinterStatus.STATUS_OK, printers[0].Status);
            Assert.Equal(PrinterTypes.DS80D, printers[1].PrinterType);
            Assert.Equal(2, printers[1].Handle);
            Assert.Equal(232, printers[1].PaperType);
            Assert.Equal("DS80D-1", printers[1].SerialNumber);
            Assert.Same(printers[1], PrinterSpool.Instance.GetPrinterInfo(2));

            // A file holding only an unsupported model makes PopulatePrinters return false and
            // leaves the list empty.
            Assert.False(Attach("XP9000 3 10"));
            Assert.Empty(PrinterSpool.Instance.Printers);
        }

        [Fact]
        public void HasFreePrinterPicksAReadyPrinterWithThePaperOfTheSize()
        {
            Attach("DS40 3 10 COVEROPEN", "DS40 3 10", "DS80D 232 5");
            int handle = -1;
            Assert.True(PrinterSpool.Instance.HasFreePrinter((int)PSize.s4x6, ref handle));
            // Handle 0 reports COVEROPEN, so the first ready printer with paper 3, handle 1, takes
            // the 4x6 job.
            Assert.Equal(1, handle);
            Assert.True(PrinterSpool.Instance.HasFreePrinter((int)PSize.s8x10D, ref handle));
            Assert.Equal(2, handle);
            // Neither loaded paper, 3 or 232, serves 8x10, so no printer is free for it.
            Assert.False(PrinterSpool.Instance.HasFreePrinter((int)PSize.s8x10, ref handle));
            Assert.True(PrinterSpool.Instance.IsPaperSupported(PaperTypes.CSP_PC));
            Assert.False(PrinterSpool.Instance.IsPaperSupported(PaperTypes.CSP_8X12));
        }

        /// <summary>
        /// 8x10 prints on 8x10 paper first, then on 8x12: with the 8x10 printer out of paper, the
        /// order processor's free-printer check gives the 8x12 printer, which prints the 8x10 layout.
        /// </summary>
        [Fact]
        public void HasFreePrinterFallsBackToALaterPaperOfTheSize()
        {
            // The first printer has paper 31 but no sheets; the second has paper 32 with ten.
            Attach("DS80 31 0", "DS80D 32 10");
            int handle = -1;
            Assert.True(PrinterSpool.Instance.HasFreePrinter((int)PSize.s8x10, ref handle));
            // Handle 0 is skipped for having no sheets.
            Assert.Equal(1, handle);
            PrinterSpool.Instance.Print(Job(PSize.s8x10, 240, 300), handle);
            // The name is serial, six-digit counter, then 31, the 8x10 layout's code rather than
            // the loaded 32.
            using (Bitmap page = new Bitmap("Printed/DS80D-1_000001_31.png"))
                Assert.Equal(new Size(2448, 3036), page.Size);
            // One sheet used: 10 becomes 9.
            Assert.Equal(9, PrinterSpool.Instance.Printers[1].RemainingMedia);
        }

        [Fact]
        public void PrintWritesThePageAtThePapersBufferAndCountsTheSheets()
        {
            Attach("DS40 3 10", "DS80D 232 5");
            PrintJob pj = Job(PSize.s4x6, 120, 180);
            pj.copies = 2;
            pj.overcoat = 1;
            // Print takes the job's bitmap: Bmp is null afterwards.
            PrinterSpool.Instance.Print(pj, 0);
            Assert.Null(pj.Bmp);
            // The counter reads 000002 after two copies on paper 3.
            using (Bitmap page = new Bitmap("Printed/DS40-1_000002_3.png"))
            {
                // The portrait picture was turned clockwise onto the landscape paper.
                Assert.Equal(new Size(1844, 1240), page.Size);
                // The red top of the portrait picture ends up near the right edge (x = 1800) after
                // the clockwise turn; x = 40 stays white.
                Assert.Equal(Color.Red.ToArgb(), page.GetPixel(1800, 300).ToArgb());
                Assert.Equal(Color.White.ToArgb(), page.GetPixel(40, 300).ToArgb());
            }
            PrinterInfo ds40 = PrinterSpool.Instance.Printers[0];
            // Two copies: 10 sheets become 8, and both counters below count copies.
            Assert.Equal(8, ds40.RemainingMedia);
            Assert.Equal(2, ds40.LifeCounter);
            Assert.Equal(2, ds40.CounterM);

            // A duplex page pair: the front takes a sheet, the back prints on it with the rear code.
            PrintJob front = Job(PSize.s8x10D, 300, 240);
            front.duplexFront = true;
            PrinterSpool.Instance.Print(front, 1);
            PrintJob back = Job(PSize.s8x10D, 240, 300);
            back.duplexBack = true;
            PrinterSpool.Instance.Print(back, 1);
            // The front carries code 231, the back 331.
            using (Bitmap page = new Bitmap("Printed/DS80D-1_000001_231_front.png"))
                Assert.Equal(new Size(2448, 3036), page.Size);
            Assert.True(File.Exists("Printed/DS80D-1_000001_331_back.png"));
            // Front and back share one sheet: 5 becomes 4.
            Assert.Equal(4, PrinterSpool.Instance.Printers[1].RemainingMedia);
        }

        /// <summary>
        /// A job wanting more copies than sheets are left prints on those it has and is taken, so the
        /// order processor moves on to the next file; the printer then reads as out of paper.
        /// </summary>
        [Fact]
        public void TheLastSheetsLeaveThePrinterOutOfPaper()
        {
            Attach("DS40 3 2");
            PrinterInfo ds40 = PrinterSpool.Instance.Printers[0];
            PrintJob pj = Job(PSize.s4x6, 180, 120);
            pj.copies = 3;
            PrinterSpool.Instance.Print(pj, 0);
            // Three copies are asked for but only two sheets remain: both print, the counter
            // reaches 2, not 3, and the status turns to paper out.
            Assert.Equal(0, ds40.RemainingMedia);
            Assert.Equal(2, ds40.LifeCounter);
            Assert.Equal(PrinterStatus.STATUS_PAPEROUT, ds40.Status);
            int handle = -1;
            Assert.False(PrinterSpool.Instance.HasFreePrinter((int)PSize.s4x6, ref handle));
            // Printing on the out-of-paper printer throws rather than queueing.
            Assert.Throws<InvalidOperationException>(() => PrinterSpool.Instance.Print(Job(PSize.s4x6, 180, 120), 0));

            // Paper loaded again: CheckPrinters refreshes the same PrinterInfo.
            File.WriteAllText("Res/photoprinters.txt", File.ReadAllText("Res/photoprinters.txt").Replace("sheets=0", "sheets=50"));
            // CheckPrinters rereads the file into the existing PrinterInfo objects, so references
            // already held stay valid.
            PrinterSpool.Instance.CheckPrinters();
            Assert.Same(ds40, PrinterSpool.Instance.Printers[0]);
            Assert.Equal(50, ds40.RemainingMedia);
            Assert.Equal(PrinterStatus.STATUS_OK, ds40.Status);
        }

        [Fact]
        public void MediaTypeMapsASizeToTheLoadedPaperItsBufferAndOrientation()
        {
            Attach("DS80D 232 5");
            PrintJob pj = Job(PSize.s8x10D, 10, 10);
            // With paper 232 loaded, GetPrintSize sets PaperType to 232 and mismatch to 231.
            MediaType.GetPrintSize(pj, PrinterSpool.Instance);
            Assert.Equal(232, pj.PaperType);
            Assert.Equal(231, pj.mismatch);
            Assert.Equal(new Size(2448, 3036), MediaType.GetBufferSize(pj));
            // Needs GetPrintSize first; 8x10D prints vertical, 8x6x2D horizontal with a 2448x1836
            // buffer.
            MediaType.GetPrintSizeAspect(pj);
            Assert.True(pj.printvertical);

            pj.PrintSize = PSize.s8x6x2D;
            MediaType.GetPrintSize(pj, PrinterSpool.Instance);
            MediaType.GetPrintSizeAspect(pj);
            Assert.Equal(new Size(2448, 1836), MediaType.GetBufferSize(pj));
            Assert.False(pj.printvertical);

            pj.PrintSize = PSize.s4x6;
            MediaType.GetPrintSize(pj, PrinterSpool.Instance);
            // A size whose paper is not loaded gives -1 by either overload, while GetPaperType
            // names its paper without asking the printers.
            Assert.Equal(-1, pj.PaperType);
            Assert.Equal(-1, MediaType.GetPrintSize((int)PSize.s4x6, PrinterSpool.Instance));
            Assert.Equal(PaperTypes.CSP_PC, MediaType.GetPaperType((int)PSize.s4x6));
        }

        [Fact]
        public void InputManagerWatchesTheEnabledSizesWhosePaperIsLoaded()
        {
            // Only 4x6 paper is loaded, so only 4x6 is watched.
            Attach("DS40 3 10");
            Assert.True(InputManager.Instance.Initialize());
            Assert.True(InputManager.Instance.ContainsKey(PSize.s4x6));
            Assert.False(InputManager.Instance.ContainsKey(PSize.s8x10));
            InputItem input = InputManager.Instance[PSize.s4x6];
            // TrimEnd drops the trailing separator DirectoryInfo may keep.
            Assert.Equal(Path.Combine(Folder, "Prints", "4x6"), input.HotFolder.FullName.TrimEnd('/', '\\'));
            Assert.True(Directory.Exists(input.HotFolder.FullName));
            // The mat equals the 4x6 page size the print test saw, 1844x1240.
            Assert.Equal(new SizeF(1844, 1240), input.Mat);
            Assert.Contains(".bmp", InputManager.Instance.FileTypes.SearchString);
            // The extension check ignores case; .bm_, the name kiosk pages have while still being
            // written, is refused.
            Assert.True(InputManager.Instance.FileTypes.AllowsExt(new FileInfo("print1_KID1_P1_PO2_OID3.BMP")));
            Assert.False(InputManager.Instance.FileTypes.AllowsExt(new FileInfo("print1.bm_")));
        }

        [Fact]
        public void LanguageTablesNameEveryPrinterStateAndPrintSize()
        {
            CultureInfo en = new CultureInfo("en-US");
            foreach (PrinterStatus status in Enum.GetValues(typeof(PrinterStatus)))
                Assert.NotEqual("", DeviceStatusConverter.Instance.GetString("DEVICE_STATUS", status.ToString(), en));
            foreach (PSize size in Enum.GetValues(typeof(PSize)))
                Assert.NotEqual("", UIConverter.Instance.GetString("PrintSizes", size.ToString(), en));
            // Media type 3 reads as 4x6.
            Assert.Equal("4x6", MediaTypeConverter.Instance.GetString("Media_Types_Size", "3", en));
            Assert.Equal("Delete the border \"{0}\"?", UIConverter.Instance.GetString("BORDER_MGMT", "DeleteMSG", en));
            Assert.Equal("", UIConverter.Instance.GetString("BORDER_MGMT", "NoSuchKey", en));
        }

        [Fact]
        public void SettingsSurviveASaveAndReloadUnderAnyCulture()
        {
            // A second Initialize (the program folder's was the first) keeps what was loaded.
            Settings.Instance.Initialize();
            // Originals are kept to be restored at the end.
            double gRed = Settings.Instance.GetDouble(Settings.GRed);
            int copies = Settings.Instance.GetInt(Settings.PrintCopies);
            bool archive = Settings.Instance.GetBool(Settings.AchiveImages);
            Settings.Instance.SetDouble(Settings.GRed, 1.5);
            Settings.Instance.SetInt(Settings.PrintCopies, 3);
            Settings.Instance.SetBool(Settings.AchiveImages, false);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1.5 as "1,5"; reading back 1.5 after saving under it shows the stored
            // format does not follow the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Settings.Instance.Save();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // Revert reloads the saved values, so the assertions read the file, not memory.
            Settings.Instance.Revert();
            Assert.Equal(1.5, Settings.Instance.GetDouble(Settings.GRed));
            Assert.Equal(3, Settings.Instance.GetInt(Settings.PrintCopies));
            Assert.False(Settings.Instance.GetBool(Settings.AchiveImages));
            Assert.Equal("Glossy", Settings.Instance.GetString(Settings.FinishType));
            // An unknown key reads as -1.
            Assert.Equal(-1, Settings.Instance.GetInt("NoSuchKey"));

            // The other tests print with the shipped settings.
            Settings.Instance.SetDouble(Settings.GRed, gRed);
            Settings.Instance.SetInt(Settings.PrintCopies, copies);
            Settings.Instance.SetBool(Settings.AchiveImages, archive);
            Settings.Instance.Save();
        }

        /// <summary>
        /// The packager's gamma step: 5 pixels of 3 bytes leave a padding byte at each row's end.
        /// </summary>
        [Fact]
        public void GammaCurvesEveryPixelOfEveryRow()
        {
            // 5 pixels of 3 bytes are 15 bytes per row, and the stride rounds up to 16.
            using (Bitmap bmp = new Bitmap(5, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 5; x++)
                    for (int y = 0; y < 2; y++)
                        bmp.SetPixel(x, y, Color.FromArgb(64, 128, 192));
                // Factors 2, 1, 1: red 64 becomes 128, while green and blue at factor 1 keep their
                // values.
                Utilities.ApplyGamma(bmp, 2, 1, 1);
                // Every column is checked, including the last before the padding byte.
                for (int x = 0; x < 5; x++)
                    for (int y = 0; y < 2; y++)
                        Assert.Equal(Color.FromArgb(128, 128, 192).ToArgb(), bmp.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void ColorScienceParamsSurviveASaveAndLoad()
        {
            // ColorScienceParams saves and loads relative to this directory.
            CommonsDirectory.Instance.Directory = new DirectoryInfo(Folder);
            ColorScienceParams p = ColorScienceParams.Instance;
            p.LNR_Parameters = 0.5f;
            p.Save();
            // Cleared before Load so the 0.5 asserted can only come from the saved file.
            p.LNR_Parameters = 0;
            p.Load();
            // Loading a saved file turns UseDefaults off.
            Assert.False(p.UseDefaults);
            Assert.Equal(0.5f, p.LNR_Parameters);
        }
    }
}
