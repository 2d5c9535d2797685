using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using HotFolderPrint.Classes.InputManagement;
using TorteNia.Classes.MediaItems;
using TorteNia.Classes.OrderProcessing;
using TorteNia.Classes.Packaging;
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Definitions;
using Xunit;

namespace HotFolder.Tests
{
    /// <summary>
    /// The kiosk's orders where they meet the hot folder, through files: in the program folder
    /// HotFolderTests lays out, with the shipped Input.xml and the shipped printers attached.
    /// </summary>
    public class KioskOrderTests : IDisposable
    {
        public KioskOrderTests()
        {
            RuntimeHelpers.RunClassConstructor(typeof(HotFolderTests).TypeHandle);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res", "photoprinters.txt"), "Res/photoprinters.txt", true);
            Assert.True(PrinterSpool.Instance.PopulatePrinters());
            InputManager.Instance.Clear();
            Assert.True(InputManager.Instance.Initialize());
        }

        public void Dispose()
        {
            InputManager.Instance.Clear();
        }

        /// <summary>
        /// Every print size of the kiosk's shipped products is a folder the hot folder watches and
        /// has made, for which a shipped printer has the paper.
        /// </summary>
        [Fact]
        public void EveryShippedKioskProductHasAWatchedFolderAndAPrinter()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "006_IXVONO")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            XmlDocument products = new XmlDocument();
            products.Load(Path.Combine(root, "006_IXVONO", "Configs", "XMLs", "Products.xml"));
            XmlNodeList sizes = products.SelectNodes("/Products/Product/PrintSize");
            Assert.NotEqual(0, sizes.Count);
            foreach (XmlNode size in sizes)
            {
                InputItem input = Input(size.InnerText);
                Assert.True(input != null && input.HotFolder.Exists, size.InnerText + " is not watched");
                int handle = -1;
                Assert.True(PrinterSpool.Instance.HasFreePrinter((int)input.PrintSize, ref handle), size.InnerText);
            }
        }

        /// <summary>
        /// A print and a two-page book as SubmitOrder writes them, one OID per cart item: the print
        /// goes on its own, the book's pages make one duplex job in page order, and each page,
        /// packaged to its mat as ProcessJob does, prints whole at the paper's size on its side.
        /// </summary>
        [Fact]
        public void AKioskOrdersPagesReachThePrintersWhole()
        {
            string print = KioskPage("4x6", "print100_KID7_P1_PO1_OID1", 1800, 1200, Color.Green);
            string back = KioskPage("8x10D", "print101_KID7_P2_PO2_OID2", 2400, 3000, Color.Blue);
            string front = KioskPage("8x10D", "print102_KID7_P1_PO2_OID2", 2400, 3000, Color.Red);
            OrderProcessor op = new OrderProcessor();
            MethodInfo check = typeof(OrderProcessor).GetMethod("CheckForDuplex", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False((bool)check.Invoke(op, new object[] { new FileInfo(print), Input("4x6") }));
            Assert.True((bool)check.Invoke(op, new object[] { new FileInfo(back), Input("8x10D") }));
            Assert.False(op.DuplexJobs[0].ready);
            Assert.True((bool)check.Invoke(op, new object[] { new FileInfo(front), Input("8x10D") }));
            DuplexPrintJob job = Assert.Single(op.DuplexJobs);
            Assert.True(job.ready);
            Assert.Equal(7, job.kioskid);
            Assert.Equal(2, job.orderid);
            Assert.Equal(new[] { front + ".dp", back + ".dp" }, job.files.Select(f => f.file));

            Print(job, 2400, 3000);
            using (Bitmap sheet = new Bitmap("Printed/DS80D-0001_000001_231_front.png"))
            {
                Assert.Equal(new Size(2448, 3036), sheet.Size);
                Assert.Equal(Color.Red.ToArgb(), sheet.GetPixel(1224, 1518).ToArgb());
            }
            using (Bitmap sheet = new Bitmap("Printed/DS80D-0001_000001_331_back.png"))
            {
                Assert.Equal(Color.Blue.ToArgb(), sheet.GetPixel(1224, 1518).ToArgb());
            }
        }

        /// <summary>
        /// A duplex page named with its kiosk tag last is taken into its order's job too.
        /// </summary>
        [Fact]
        public void ADuplexPageWithItsKioskTagLastJoinsItsJob()
        {
            string page = KioskPage("8x10D", "AnnualOffering_60023931_P1_PO2_OID9_KID72", 60, 75, Color.Red);
            OrderProcessor op = new OrderProcessor();
            MethodInfo check = typeof(OrderProcessor).GetMethod("CheckForDuplex", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)check.Invoke(op, new object[] { new FileInfo(page), Input("8x10D") }));
            DuplexPrintJob job = Assert.Single(op.DuplexJobs);
            Assert.Equal(72, job.kioskid);
            Assert.Equal(9, job.orderid);
        }

        /// <summary>
        /// A two-up 8x6 duplex order of four pages prints both fronts, then both backs (pages 1, 3,
        /// 2, 4), and each page leaves a file of its own: each back on its front's sheet.
        /// </summary>
        [Fact]
        public void ATwoUpDuplexOrderLeavesEveryPageOnItsSheet()
        {
            OrderProcessor op = new OrderProcessor();
            MethodInfo check = typeof(OrderProcessor).GetMethod("CheckForDuplex", BindingFlags.NonPublic | BindingFlags.Instance);
            Color[] colors = { Color.Red, Color.Green, Color.Blue, Color.Yellow };
            for (int p = 1; p <= 4; p++)
            {
                string page = KioskPage("8x6x2D", "print20" + p + "_KID7_P" + p + "_PO4_OID3", 600, 450, colors[p - 1]);
                Assert.True((bool)check.Invoke(op, new object[] { new FileInfo(page), Input("8x6x2D") }));
            }
            DuplexPrintJob job = Assert.Single(op.DuplexJobs);
            Assert.Equal(new[] { 1, 3, 2, 4 }, job.files.Select(f => f.page));

            Print(job, 600, 450);
            string[] sheets = { "000001_239_front", "000002_239_front", "000001_339_back", "000002_339_back" };
            for (int i = 0; i < 4; i++)
            {
                Assert.True(File.Exists("Printed/DS80D-0001_" + sheets[i] + ".png"), sheets[i]);
                using (Bitmap sheet = new Bitmap("Printed/DS80D-0001_" + sheets[i] + ".png"))
                    Assert.Equal(colors[job.files[i].page - 1].ToArgb(), sheet.GetPixel(sheet.Width / 2, sheet.Height / 2).ToArgb());
            }
        }

        /// <summary>
        /// A printed page whose move to the archive fails (a file stands where its folder goes)
        /// still leaves the hot folder, so the next scan does not print it again.
        /// </summary>
        [Fact]
        public void APrintedPageLeavesTheHotFolderWhenItsArchiveFails()
        {
            string page = KioskPage("4x6", "print300_KID7_P1_PO1_OID5", 60, 40, Color.Green);
            Directory.CreateDirectory("Prints/Archive");
            File.WriteAllText("Prints/Archive/blocked", "");
            MethodInfo move = typeof(OrderProcessor).GetMethod("MoveToNextFile", BindingFlags.NonPublic | BindingFlags.Instance);
            move.Invoke(new OrderProcessor(), new object[] { new FileInfo(page), new FileInfo("Prints/Archive/blocked/4x6/" + Path.GetFileName(page)) });
            Assert.False(File.Exists(page));
        }

        /// <summary>
        /// Prints the job's pages in its order as ProcessJob does: each packaged to its mat, odd
        /// pages on the front, even ones on the back.
        /// </summary>
        private static void Print(DuplexPrintJob job, int width, int height)
        {
            int handle = -1;
            Assert.True(PrinterSpool.Instance.HasFreePrinter((int)job.files[0].input.PrintSize, ref handle));
            foreach (DuplexFileData page in job.files)
            {
                MediaItem media = new MediaItem(new FileInfo(page.file));
                // Its metadata reader needs WPF: what it reads on Windows is set here.
                media.Bmp = media.Bmp ?? new Bitmap(page.file);
                typeof(MediaItem).GetProperty("OriginalWidth").SetValue(media, width);
                typeof(MediaItem).GetProperty("OriginalHeight").SetValue(media, height);
                new Packager(media, page.input).Package();
                PrintJob pj = new PrintJob(media.Bmp);
                media.Dispose();
                pj.PrintSize = page.input.PrintSize;
                pj.duplexFront = page.page % 2 == 1;
                pj.duplexBack = page.page % 2 == 0;
                PrinterSpool.Instance.Print(pj, handle);
            }
        }

        private static InputItem Input(string size)
        {
            return InputManager.Instance.Values.FirstOrDefault(i => i.HotFolder.Name == size);
        }

        /// <summary>
        /// Saves a page as SubmitOrder.SaveBitmap does: Bitmap.Save without a format (PNG data)
        /// under a .bm_ name, then renamed to .bmp, in the print size's folder.
        /// </summary>
        private static string KioskPage(string size, string name, int width, int height, Color color)
        {
            string file = Path.GetFullPath("Prints/" + size + "/" + name);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                }
                bmp.Save(file + ".bm_");
            }
            File.Move(file + ".bm_", file + ".bmp");
            return file + ".bmp";
        }
    }
}
