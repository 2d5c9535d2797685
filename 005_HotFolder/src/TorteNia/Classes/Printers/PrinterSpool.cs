using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml.XPath;
using HotFolderPrints.Commons;
using NLog;
using PhotoPrinters;
using TorteNia.Classes.Printers.Definitions;
using TorteNia.Classes.Printers.Helpers;

namespace TorteNia.Classes.Printers
{
    /// <summary>
    /// The printer layer: finds the attached photo printers and keeps one PrinterInfo for each,
    /// tells which papers are loaded and which printer is free for a print size, and prints jobs.
    /// A printer's handle is its port on the printer device.
    /// </summary>
    public class PrinterSpool
    {
        #region singleton

        private static volatile PrinterSpool instance;
        private static object syncRoot = new Object();

        public static PrinterSpool Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PrinterSpool();
                    }
                }
                return instance;
            }
        }

        #endregion

        public delegate void UnsupportedPrinterFound();

        /// <summary>
        /// Raised by PopulatePrinters when an attached printer is of a model this program does not
        /// support.
        /// </summary>
        public event UnsupportedPrinterFound UnSupportedPrinterEvent;

        private readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly PhotoPrinterPort port = new PhotoPrinterPort();
        private readonly object printLock = new object();

        private PrinterSpool()
        {
            Printers = new PrinterInfo[0];
        }

        public PrinterInfo[] Printers { get; private set; }

        /// <summary>
        /// Looks for the attached printers and builds the list anew. Printers of an unsupported
        /// model are left out. Returns true when at least one supported printer was found.
        /// </summary>
        public bool PopulatePrinters()
        {
            List<PrinterInfo> found = new List<PrinterInfo>();
            bool unsupported = false;
            try
            {
                int count = port.Count;
                for (int handle = 0; handle < count; handle++)
                {
                    PrinterState state = port.GetState(handle);
                    if (state == null) continue;
                    if (state.Model == null || !Enum.IsDefined(typeof(PrinterTypes), state.Model) || state.Model == PrinterTypes.None.ToString())
                    {
                        log.Warn("Unsupported printer found: {0} {1}", state.Model, state.Serial);
                        unsupported = true;
                        continue;
                    }
                    PrinterInfo pi = new PrinterInfo();
                    pi.Handle = handle;
                    pi.Name = state.Model;
                    pi.PrinterType = (PrinterTypes)Enum.Parse(typeof(PrinterTypes), state.Model);
                    pi.LastPrinterStatusChange = DateTime.Now;
                    Update(pi, state);
                    found.Add(pi);
                    log.Info("Printer found: {0} {1}, paper {2}, {3} sheets", pi.Name, pi.SerialNumber, pi.PaperType, pi.RemainingMedia);
                }
            }
            catch (Exception ex)
            {
                log.Error("PopulatePrinters: {0}", ex.Message);
            }
            Printers = found.ToArray();
            if (unsupported && UnSupportedPrinterEvent != null)
                UnSupportedPrinterEvent();
            return Printers.Length > 0;
        }

        /// <summary>
        /// True when an attached printer has this paper loaded.
        /// </summary>
        public bool IsPaperSupported(int cspPaperType)
        {
            foreach (PrinterInfo pi in Printers)
            {
                if (pi.PaperType == cspPaperType) return true;
            }
            return false;
        }

        /// <summary>
        /// Finds a ready printer with sheets left that has a paper this print size is mapped to,
        /// walking the size's papers in the order of PrintSizeMapping.xml.
        /// </summary>
        public bool HasFreePrinter(int printSize, ref int phandle)
        {
            XPathNavigator nav = new XPathDocument("./Res/PrintSizeMapping.xml").CreateNavigator();
            foreach (XPathNavigator paper in nav.Select(String.Format("//PrintSizeMapping/size[@id='{0}']/paper", printSize)))
            {
                int id = Convert.ToInt16(paper.GetAttribute("id", ""));
                foreach (PrinterInfo pi in Printers)
                {
                    if (pi.PaperType == id && pi.Status == PrinterStatus.STATUS_OK && pi.RemainingMedia > 0)
                    {
                        phandle = pi.Handle;
                        return true;
                    }
                }
            }
            return false;
        }

        public PrinterInfo GetPrinterInfo(int phandle)
        {
            foreach (PrinterInfo pi in Printers)
            {
                if (pi.Handle == phandle) return pi;
            }
            return null;
        }

        /// <summary>
        /// Prints the job on the printer: turns the page to the paper's orientation, fits it to the
        /// paper's buffer, applies the ICM profiles when asked to, and sends it with its copies,
        /// resolution, finish, cutter and duplex side. The job's bitmap is disposed. Throws when the
        /// printer does not take the page, so the caller keeps the file.
        /// </summary>
        public void Print(PrintJob pj, int phandle)
        {
            lock (printLock)
            {
                try
                {
                    pj.Printer = GetPrinterInfo(phandle);
                    if (pj.Printer == null)
                        throw new InvalidOperationException("No printer with handle " + phandle);
                    MediaType.GetPrintSize(pj, this);
                    if (pj.PaperType == -1)
                        throw new InvalidOperationException("No paper loaded for " + pj.PrintSize);
                    MediaType.GetPrintSizeAspect(pj);
                    Size buffer = MediaType.GetBufferSize(pj);
                    if (buffer.Width == 0 || buffer.Height == 0)
                        throw new InvalidOperationException("No buffer for paper " + pj.PaperType);

                    if (pj.Bmp.Width != pj.Bmp.Height && (pj.Bmp.Height > pj.Bmp.Width) != pj.printvertical)
                        pj.Bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    if (pj.Bmp.Size != buffer || pj.Bmp.PixelFormat != PixelFormat.Format24bppRgb)
                    {
                        Bitmap page = new Bitmap(buffer.Width, buffer.Height, PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(page))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.Clear(Color.White);
                            g.DrawImage(pj.Bmp, new Rectangle(0, 0, buffer.Width, buffer.Height));
                        }
                        pj.Bmp.Dispose();
                        pj.Bmp = page;
                    }
                    pj.width = buffer.Width;
                    pj.height = buffer.Height;
                    pj.Bmp.SetResolution(pj.resolution, pj.resolution);

                    if (pj.applyICM && Settings.Instance.GetBool("UseICM"))
                        new ICMHelper().ApplyICM(pj);

                    // The layout printed is the mismatch paper when there is one; a duplex back
                    // takes the rear code of its front (2xx becomes 3xx).
                    int paper = (pj.mismatch == 0) ? pj.PaperType : pj.mismatch;
                    if (pj.duplexBack && paper >= 200 && paper < 300) paper += 100;
                    uint cutter = (pj.cutterMode > 0) ? (uint)pj.cutterMode : CutterMode.CUTTER_MODE_STANDARD;

                    if (!port.Print(phandle, pj.Bmp, paper, pj.copies, pj.resolution, pj.overcoat, cutter, pj.duplexFront, pj.duplexBack))
                    {
                        Update(pj.Printer, port.GetState(phandle));
                        throw new InvalidOperationException(pj.Printer.Name + " " + pj.Printer.SerialNumber + " did not take the page: " + pj.Printer.Status);
                    }
                    log.Info("Printed {0} on {1} {2}, paper {3}, {4} copies", pj.Filename, pj.Printer.Name, pj.Printer.SerialNumber, paper, pj.copies);
                    Update(pj.Printer, port.GetState(phandle));
                }
                finally
                {
                    if (pj.Bmp != null)
                    {
                        pj.Bmp.Dispose();
                        pj.Bmp = null;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes each printer's PrinterInfo in place from the device.
        /// </summary>
        public void CheckPrinters()
        {
            foreach (PrinterInfo pi in Printers)
            {
                try
                {
                    Update(pi, port.GetState(pi.Handle));
                }
                catch (Exception ex)
                {
                    log.Error("CheckPrinters: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Jobs left in the standard queue of an idle printer are stuck: they are removed.
        /// </summary>
        public void CheckStandardPrintQueue()
        {
            foreach (PrinterInfo pi in Printers)
            {
                try
                {
                    PrinterState state = port.GetState(pi.Handle);
                    pi.StuckJob = (state == null) ? 0 : state.Queued;
                    if (pi.StuckJob > 0 && pi.Status == PrinterStatus.STATUS_OK)
                    {
                        log.Warn("{0} stuck jobs in the queue of {1} {2}, removing them", pi.StuckJob, pi.Name, pi.SerialNumber);
                        port.ClearQueue(pi.Handle);
                        pi.StuckJob = 0;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("CheckStandardPrintQueue: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the device's state into the PrinterInfo; a printer no longer there is offline.
        /// </summary>
        private void Update(PrinterInfo pi, PrinterState state)
        {
            PrinterStatus status = PrinterStatus.STATUS_OFFLINE;
            if (state != null)
            {
                if (!Enum.TryParse("STATUS_" + state.Status, true, out status) || !Enum.IsDefined(typeof(PrinterStatus), status))
                    status = PrinterStatus.STATUS_UNKNOWN;
                pi.SerialNumber = state.Serial;
                pi.PaperType = state.Paper;
                pi.RemainingMedia = state.Sheets;
                pi.LifeCounter = state.LifeCounter;
                pi.CounterL = state.LifeCounter;
                pi.CounterA = state.CounterA;
                pi.CounterB = state.CounterB;
                pi.CounterM = state.CounterM;
                pi.FirmwareVer = state.Firmware;
                pi.ColorDataVer = state.ColorData;
                pi.MediaLotNo = state.MediaLot;
                pi.temp = state.Temp;
                pi.humidity = state.Humidity;
            }
            if (pi.Status != status)
            {
                pi.Status = status;
                pi.LastPrinterStatusChange = DateTime.Now;
            }
            pi.RawStatus = (uint)status;
        }
    }
}
