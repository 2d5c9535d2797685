/*
 * Runs a background loop that polls each configured hot folder, turns each unlocked image into a
 * packaged print job on a free printer, and then archives or deletes the source file. Files whose
 * input uses a duplex print size and whose names carry kiosk, page, page-count and order tags are
 * diverted by CheckForDuplex into DuplexJobs, renamed with a .dp suffix, and held until every page
 * of the order has arrived. A complete job is padded with blank backsheets and reordered by
 * SortDuplexJob for its layout. It is then printed one page per loop pass through HandleDuplexJobs
 * and ProcessJob, except 4x4x2x3D jobs, which are merged two pages to a sheet and written out as
 * new image files. Initialize starts the loop thread, Pause and Start toggle a flag the loop
 * checks between steps, and Shutdown clears the flag that ends it. Duplex state lives only in
 * DuplexJobs, which the code here reads and changes only on the watcher thread.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HotFolderPrint.Classes.InputManagement;
using System.Drawing.Drawing2D;
using HotFolderPrint.Classes.ImageFilters;
using HotFolderPrints.Commons;
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Definitions;
using TorteNia.Classes.MediaItems;
using TorteNia.Classes.Packaging;
using TorteNia.Classes.Printers.Helpers;
using Hot_Folder.Classes.MySQL;
using System.Windows.Forms;

namespace TorteNia.Classes.OrderProcessing
{
    /// <summary>
    /// Holds one watcher thread per instance; the constructor prepares inputs, borders and color
    /// science, but polling begins only after Initialize.
    /// </summary>
    public class OrderProcessor
    {
        readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read once in the constructor from the UseOnlineLogging setting; LogPrintJob sends job
        /// records only when this is true and mySql has been assigned.
        /// </summary>
        private bool useOnlineLogging;
        /// <summary>
        /// Assigned from outside; while it stays null, LogPrintJob skips online logging even when
        /// it is enabled.
        /// </summary>
        public PrinterStatusMySql mySql;

        //Thread
        Thread thrWatcher;
        /// <summary>
        /// Cleared only by Shutdown; the loop tests it at the top of each pass and inside the pause
        /// waits in FileWatcherThread and ProcessJob, so a print already in progress finishes
        /// before the thread ends.
        /// </summary>
        bool _keepGoing = true;
        /// <summary>
        /// Set by Pause and cleared by Start; the watcher checks it between folders, between files
        /// and just before sending a job, and waits in 100 ms steps while it is set.
        /// </summary>
        private bool _isPaused;
        //File Watcher
        string _archivePath = "./Prints/Archive/" + DateTime.Now.ToString("yyyy.MM.dd") + "/";

        /// <summary>
        /// Duplex orders still collecting pages or waiting to print. List indexes are passed
        /// between HandleDuplexJobs, ProcessJob, SortDuplexJob and MakeBacksheet, so a removal
        /// shifts every later job down by one.
        /// </summary>
        public List<DuplexPrintJob> DuplexJobs = new List<DuplexPrintJob>();

        /// <summary>
        /// Sets up the shared input list, color science and borders before any thread runs; no
        /// printing begins here.
        /// </summary>
        public OrderProcessor()
        {
            log.Info("OrderProcessor()");
            // Inputs must be loaded first because the loop below reads
            // InputManager.Instance.Values.
            InputManager.Instance.Initialize();
            // Color science is started only when the EnableColorScience setting is on; a failed
            // start is logged as a warning and construction continues.
            if (Settings.Instance.GetBool("EnableColorScience"))
            {
                if (BitmapFilter.InitializeColorScience())
                {
                    log.Info("ColorScience Initialized");
                }
                else
                {
                    log.Warn("ColorScience Failed to Initialize");
                }
            }

            List<InputItem> invalidated = new List<InputItem>();
            foreach (var item in InputManager.Instance.Values)
            {
                // A PrintJob with no bitmap is used only to ask MediaType.GetPrintSize whether the
                // spool can map this input's print size; a PaperType or mismatch of -1 puts the
                // input in the local list.
                PrintJob pj = new PrintJob(null);
                pj.PrintSize = item.PrintSize;
                MediaType.GetPrintSize(pj, PrinterSpool.Instance);
                if (pj.PaperType == -1 || pj.mismatch == -1)
                {
                    invalidated.Add(item);
                }
            }

            // Borders are loaded once here; Reload loads them again later.
            BorderManager.Instance.Reload();

            this.useOnlineLogging = Settings.Instance.GetBool("UseOnlineLogging");
            log.Info("UseOnlineLogging = " + this.useOnlineLogging);
        }

        /// <summary>
        /// A second call while the watcher thread is alive does nothing. A call after that thread
        /// has ended starts a new one, but nothing here sets _keepGoing back to true, so a thread
        /// started after Shutdown ends at once.
        /// </summary>
        public void Initialize()
        {
            if (thrWatcher == null || !thrWatcher.IsAlive)
            {
                thrWatcher = new Thread(FileWatcherThread);
                thrWatcher.Start();
            }
        }

        /// <summary>
        /// Only clears the flag and does not join the thread; the loop ends at its next check of
        /// _keepGoing.
        /// </summary>
        public void Shutdown()
        {
            log.Info("OrderProcessor shutting down");
            _keepGoing = false;
            if (Settings.Instance.GetBool("EnableColorScience"))
            {
                BitmapFilter.ExitColorScience();
            }
        }

        /// <summary>
        /// Takes effect at the watcher's next pause check rather than at once; a job already handed
        /// to PrinterSpool is not recalled.
        /// </summary>
        public void Pause()
        {
            this._isPaused = true;
            log.Info("OrderProcessor Pausing");
        }

        /// <summary>
        /// Clears the pause flag so the waiting loops in FileWatcherThread and ProcessJob carry on.
        /// </summary>
        public void Start()
        {
            this._isPaused = false;
            log.Info("OrderProcessor Resumed");
        }


        /// <summary>
        /// Each pass prints at most one pending duplex page, then walks every input's hot folder
        /// and prints single images while a printer of that size is free, then sleeps about half a
        /// second and polls printer state.
        /// </summary>
        private void FileWatcherThread()
        {
            // Counts passes so the standard print queue is checked only after at least 20 passes
            // and only on a pass that found no files.
            int qscounter = 0;
            log.Info("OrderProcessor Started");
            while (_keepGoing)
            {
                // DoEvents keeps Windows Forms messages flowing on this thread while it waits;
                // returning here lets Shutdown end the thread even while paused.
                while (_isPaused)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    if (!_keepGoing) return;
                }
                // Duplex work runs before the scan, so a completed order advances by one page each
                // pass even while the hot folders stay busy.
                HandleDuplexJobs();
                bool foundone = false;
                foreach (InputItem input in InputManager.Instance.Values)
                {
                    if (_isPaused) break;
                    // Files are listed once per folder per pass; a file added during the pass is
                    // picked up on the next one.
                    List<FileInfo> images = GetDirectoryFiles(input.HotFolder, InputManager.Instance.FileTypes.SearchString);
                    foreach (FileInfo jpeg in images)
                    {
                        if (this._isPaused) break;
                        // A file another process holds open is skipped and tried again on a later
                        // pass.
                        if (IsFileLocked(jpeg)) continue;
                        // Any unlocked file counts as activity, even one later diverted to duplex
                        // or left waiting for a printer; this holds back the queue check below.
                        foundone = true;
                        // Duplex files are taken into DuplexJobs by CheckForDuplex and not printed
                        // here; a false result, including a name that fails to parse, sends the
                        // file down the single-print path.
                        if (!CheckForDuplex(jpeg, input))
                        {
                            PrintJob pj = null;
                            int phandle = 0;
                            // phandle receives the handle of a free printer for this size. With
                            // none free, the rest of this folder waits for a later pass, but the
                            // next input's folder is still scanned.
                            if (!PrinterSpool.Instance.HasFreePrinter((int)input.PrintSize, ref phandle))
                            {
                                break;
                            }
                            try
                            {
                               // The MediaItem is disposed when this block ends; only the PrintJob
                               // built from its Bmp is used after that.
                               using(MediaItem media = new MediaItem(jpeg))
                               {
                                    // A bad image is archived under its print size even when
                                    // AchiveImages is off, so it does not stay in the hot folder
                                    // to be read again; continue moves on to the next file.
                                    if (media.IsBadImage)
                                    {
                                        media.Dispose();
                                        MoveToNextFile(jpeg, new FileInfo(_archivePath + input.PrintSize + "/" + jpeg.Name));
                                        log.Info("Bad Image Found: {0}", jpeg.FullName);
                                        continue;
                                    }else
                                    {
                                        // Packager works on the media for this input before its
                                        // bitmap is taken for the PrintJob.
                                        Packager packager = new Packager(media, input);
                                        packager.Package();
                                        pj = new PrintJob(media.Bmp);
                                    }
                                } // media -----------

                                pj.Filename = jpeg.FullName;
                                pj.applyICM = true;
                                pj.overcoat = (Settings.Instance.GetString("FinishType").ToLower() == "glossy") ? 0 : 1; //0 = Glossy, 1 = Matte
                                pj.PrintSize = input.PrintSize;
                                pj.copies = Settings.Instance.GetInt("PrintCopies");
                                pj.resolution = Settings.Instance.GetInt("Resolution");

                                // A pause that arrives after the bitmap is built drops the job:
                                // the bitmap is freed, a full collection reclaims the memory, and
                                // the source file stays in the hot folder to be printed after
                                // Start.
                                if (this._isPaused)
                                {
                                    pj.Bmp.Dispose();
                                    pj.Bmp = null;
                                    GC.Collect(2);
                                    break;
                                }
                                // The job is logged online before it goes to the spool, using the
                                // printer chosen by HasFreePrinter.
                                LogPrintJob(pj, phandle);
                                PrinterSpool.Instance.Print(pj, phandle);

                                //move original to archive folder
                                if (Settings.Instance.GetBool("AchiveImages") && jpeg.Name.Equals("Help.png") == false)
                                {
                                    // The archive path carries the date taken when this object was
                                    // constructed, so a processor left running keeps using that
                                    // day's folder; the print size names a subfolder.
                                    MoveToNextFile(jpeg, new FileInfo(_archivePath + input.PrintSize + "/" + jpeg.Name));
                                }
                                else
                                {
                                    // Reached when AchiveImages is off or the file is Help.png;
                                    // either way the source is removed so it is not printed again.
                                    jpeg.Delete();
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception before the file is moved or deleted leaves it in
                                // the hot folder, so it is tried again on the next pass.
                                log.Error("OrderProcessor Thread: {0}", ex.Message);
                                // pj is still null if the failure came while reading or packaging
                                // the image.
                                if (pj != null && pj.Bmp != null)
                                {
                                    pj.Bmp.Dispose();
                                    pj.Bmp = null;
                                    GC.Collect(2);
                                }
                            }
                        }//if (!CheckForDuplex(jpeg, input))
                    }//foreach jpeg in images
                }
                // Five 100 ms sleeps give about half a second between passes.
                for(int i = 0; i < 5; i++)
                {
                    Thread.Sleep(100);
                }
                // Printer status is polled once per pass, after the scan.
                PrinterSpool.Instance.CheckPrinters();

                // Example: after 20 passes with no file found, the check runs on the 21st and the
                // counter restarts at 0. Busy passes also count, so the first idle pass after 20
                // or more of them checks at once.
                if (!foundone && qscounter >= 20)
                {
                    PrinterSpool.Instance.CheckStandardPrintQueue();
                    qscounter = 0;
                }
                qscounter++;

                // Reset to 0 once it passes 100, after which another 20 passes are needed before
                // an idle pass checks the queue.
                if (qscounter > 100) qscounter = 0;
            }//while keep going
        }

        /// <summary>
        /// Sends the job and its printer's details to the MySQL status store; nothing is sent when
        /// online logging is off, mySql is unset, or the spool has no info for phandle.
        /// </summary>
        void LogPrintJob(PrintJob pj, int phandle)
        {
            if (this.useOnlineLogging && this.mySql != null)
            {
                PrinterInfo pi = PrinterSpool.Instance.GetPrinterInfo(phandle);
                if (pi != null) 
                {
                    mySql.UpdatePrintJob(pj, pi);
                }
                pi = null;
            }
        }

        /// <summary>
        /// Picks at most one duplex job per pass. A ready job already marked working wins, so a
        /// started order keeps printing before another begins; otherwise the first ready job
        /// starts. Example: with job 0 ready and job 1 ready and working, job 1 is processed.
        /// </summary>
        private void HandleDuplexJobs()
        {
            int workingJob = -1;
            int readyJob = -1;
            if (DuplexJobs.Count > 0)
            {
                for (int i = 0; i < DuplexJobs.Count; i++)
                {
                    if (DuplexJobs[i].ready && readyJob == -1) readyJob = i;
                    if (DuplexJobs[i].ready && DuplexJobs[i].working)
                    {
                        workingJob = i;
                        break;
                    }
                }
                if (workingJob != -1)
                {
                    ProcessJob(workingJob);
                }else if (readyJob != -1)
                {
                    ProcessJob(readyJob);
                }
            }
        }

        /// <summary>
        /// Prints the next page of DuplexJobs[jindx], advances onpage and removes the job once
        /// onpage reaches maxpages; onpage counts the pages already handled.
        /// </summary>
        private void ProcessJob(int jindx)
        {
            // Waits out a pause before touching the job, returning without change if Shutdown
            // comes meanwhile.
            while (this._isPaused)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
                if (!_keepGoing) return;
            }
            // Page numbers start at 1 while onpage starts at zero, so with onpage 2 the page
            // sought is 3.
            int findpage = this.DuplexJobs[jindx].onpage + 1;
            int itemindx = -1;

            // Jobs not rearranged by SortDuplexJob are searched by page number; multicut jobs are
            // already in print order, so onpage is used directly as the list index.
            if (!DuplexJobs[jindx].multicut)
            {
                for (int fi = 0; fi < DuplexJobs[jindx].files.Count; fi++)
                {
                    if (DuplexJobs[jindx].files[fi].page == findpage)
                    {
                        itemindx = fi;
                        break;
                    }
                }
            }else
            {
                this.log.Info(" -- Setting indx to " + this.DuplexJobs[jindx].onpage);
                itemindx = this.DuplexJobs[jindx].onpage;
            }

            // A missing page ends the whole job: each file's input is cleared and the job is
            // dropped, leaving its .dp files where they are.
            if (itemindx == -1)
            {
                this.log.Error("-- Removing Job " + jindx + " indx == -1 Page Count = " + DuplexJobs[jindx].files.Count + " Looking for page " + findpage + " ");
                for (int fi = 0; fi < DuplexJobs[jindx].files.Count; fi++)
                {
                    DuplexJobs[jindx].files[fi].input = null;
                }
                DuplexJobs.RemoveAt(jindx);
                return;
            }

            // Marked working before the printer check, so if no printer is free HandleDuplexJobs
            // picks this same job again on the next pass and the page is tried again with onpage
            // unchanged.
            DuplexJobs[jindx].working = true;
            int phandle = 0;
            if (!PrinterSpool.Instance.HasFreePrinter((int)DuplexJobs[jindx].files[itemindx].input.PrintSize, ref phandle))
            {
                return;
            }
            log.Info("-- ProcessJob jindx = " + jindx + " page number " + itemindx);
            FileInfo jpeg = new FileInfo(DuplexJobs[jindx].files[itemindx].file);
            PrintJob pj = null;

            try
            {
                using (MediaItem media = new MediaItem(jpeg))
                {
                    // A bad page is archived under its print size and the method returns before
                    // onpage is advanced.
                    if (media.IsBadImage)
                    {
                        media.Dispose();
                        MoveToNextFile(jpeg, new FileInfo(_archivePath + DuplexJobs[jindx].files[itemindx].input.PrintSize + "/" + jpeg.Name));
                        log.Info("Bad Image Found: {0}", jpeg.FullName);
                        return;
                    }
                    Packager packager = new Packager(media, DuplexJobs[jindx].files[itemindx].input);
                    packager.Package();
                    pj = new PrintJob(media.Bmp);
                }// media------------

                pj.Filename = jpeg.FullName;
                pj.applyICM = true;
                pj.overcoat = (Settings.Instance.GetString("FinishType").ToLower() == "glossy") ? 0 : 1; //0 = Glossy, 1 = Matte
                pj.PrintSize = DuplexJobs[jindx].files[itemindx].input.PrintSize;
                // duplexpage and duplexmaxpage pass the page's own number and the job's total,
                // which may include added blank backsheets.
                pj.duplexpage = DuplexJobs[jindx].files[itemindx].page;
                pj.duplexmaxpage = DuplexJobs[jindx].maxpages;
                // Each duplex page prints once, regardless of the PrintCopies setting.
                pj.copies = 1;
                // Even pages are backs and odd pages fronts; a front of a job not rearranged by
                // SortDuplexJob is rotated 180 degrees in place before printing, while multicut
                // fronts are sent as they are.
                if (DuplexJobs[jindx].files[itemindx].page % 2 == 0)
                {
                    pj.duplexBack = true;
                }
                else
                {
                    pj.duplexFront = true;
                    if(DuplexJobs[jindx].multicut == false) pj.Bmp.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                }
                LogPrintJob(pj, phandle);
                PrinterSpool.Instance.Print(pj, phandle);
                //move original to archive folder
                if (Settings.Instance.GetBool("AchiveImages") && jpeg.Name.Equals("Help.png") == false) {
                    // As in the single-print path, a Help.png page, or any page when AchiveImages
                    // is off, is deleted instead; MoveToNextFile drops the .dp suffix from the
                    // archived name.
                    MoveToNextFile(jpeg, new FileInfo(_archivePath + DuplexJobs[jindx].files[itemindx].input.PrintSize + "/" + jpeg.Name));
                    log.Info("Archiving: {0}", jpeg.FullName);
                }
                else{
                    jpeg.Delete();
                }
            }
            catch (Exception ex)
            {
                // A failure here still falls through to the onpage increment below, so the job
                // moves past a page that could not be printed.
                log.Error("OrderProcessor Thread: {0}", ex.Message);
                if (pj != null && pj.Bmp != null)
                {
                    pj.Bmp.Dispose();
                    pj.Bmp = null;
                    GC.Collect(2);
                }
            }

            // Example: a 4-page job with onpage 3 prints its last page, onpage becomes 4, equal to
            // maxpages, and the job is removed, shifting later jobs down one index.
            DuplexJobs[jindx].onpage++;
            if (DuplexJobs[jindx].onpage == DuplexJobs[jindx].maxpages)
            {
                for (int fi = 0; fi < DuplexJobs[jindx].files.Count; fi++)
                {
                    DuplexJobs[jindx].files[fi].input = null;
                }
                DuplexJobs.RemoveAt(jindx);
                log.Info(" Completed Job " + jindx + ", removing from DuplexJob Que");
            }
        }

        /// <summary>
        /// Returns True if a duplex job and handles duplex setup
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool CheckForDuplex(FileInfo file, InputItem input)
        {
            // Only the listed duplex sizes are considered, and only names holding all four tags;
            // anything else, or any exception while parsing or moving, returns false and the file
            // is printed as a single image.
            try
            {
                if (input.PrintSize == PSize.s8x10D
                    || input.PrintSize == PSize.s8x10_50D
                    || input.PrintSize == PSize.s8x10_75D
                    || input.PrintSize == PSize.s8x12D
                    || input.PrintSize == PSize.s8x4x3D
                    || input.PrintSize == PSize.s8x6x2D
                    || input.PrintSize == PSize.s4x4x2x3D)
                {
                    //AnnualOffering_60023931_P3_PO20_OID2_KID72.dp
                    // Each number ends at the next '_' or '.', so the tags may come in either
                    // order, as in the kiosk's print45296_KID72_P3_PO20_OID2.bmp.
                    if (file.Name.Contains("_KID") && file.Name.Contains("_P") && file.Name.Contains("_PO") && file.Name.Contains("_OID"))
                    {
                        int kioskid = 0;
                        int pagenum = 0;
                        int pagecount = 0;
                        int orderid = 0;
                        // Each tag's number is cut from just after the tag up to the next '_' or
                        // '.'. For the name in the comment above this gives kioskid 72, pagenum 3,
                        // pagecount 20 and orderid 2. A tag with no '_' or '.' after it makes
                        // IndexOfAny return -1, Substring throws, and the catch returns false.
                        int alindex = file.Name.IndexOf("_KID");
                        string altemp = file.Name.Substring(alindex + 4);
                        altemp = altemp.Substring(0, altemp.IndexOfAny(new[] { '_', '.' }));
                        kioskid = Convert.ToInt32(altemp);
                        alindex = file.Name.IndexOf("_P");
                        altemp = file.Name.Substring(alindex + 2);
                        altemp = altemp.Substring(0, altemp.IndexOfAny(new[] { '_', '.' }));
                        pagenum = Convert.ToInt32(altemp);
                        alindex = file.Name.IndexOf("_PO");
                        altemp = file.Name.Substring(alindex + 3);
                        altemp = altemp.Substring(0, altemp.IndexOfAny(new[] { '_', '.' }));
                        pagecount = Convert.ToInt32(altemp);

                        alindex = file.Name.IndexOf("_OID");
                        altemp = file.Name.Substring(alindex + 4);
                        altemp = altemp.Substring(0, altemp.IndexOfAny(new[] { '_', '.' }));
                        orderid = Convert.ToInt32(altemp);

                        // A file joins an existing job when both kiosk and order ids match; the
                        // job's page count comes from the first file of the order only.
                        bool foundmatch = false;
                        if (DuplexJobs.Count > 0)
                        {
                            for (int i = 0; i < DuplexJobs.Count; i++)
                            {
                                if (DuplexJobs[i].kioskid == kioskid && DuplexJobs[i].orderid == orderid)
                                {
                                    foundmatch = true;

                                    // A page number the job already holds is not added again: the
                                    // file stays in the hot folder under its own name, yet the
                                    // method still returns true so it is not printed as a single
                                    // image.
                                    bool pageHeld = false;
                                    for (int fi = 0; fi < DuplexJobs[i].files.Count; fi++)
                                    {
                                        if (DuplexJobs[i].files[fi].page == pagenum)
                                        {
                                            pageHeld = true;
                                            break;
                                        }
                                    }
                                    if (pageHeld) break;

                                    DuplexFileData dpff = new DuplexFileData();
                                    dpff.page = pagenum;
                                    // Appending .dp renames the file in place, so the held page
                                    // keeps its folder and gains a new extension until ProcessJob
                                    // or the bundler uses it.
                                    dpff.file = file.FullName + ".dp";
                                    dpff.input = input;
                                    File.Move(file.FullName, dpff.file);
                                    DuplexJobs[i].files.Add(dpff);
                                    // The job is complete when the held file count reaches the
                                    // tagged page count. Example: a PO3 order gets a blank page 4
                                    // from MakeBacksheet, maxpages becomes 4, and the job is
                                    // marked ready and sorted.
                                    if (DuplexJobs[i].files.Count == DuplexJobs[i].maxpages)
                                    {
                                        if (DuplexJobs[i].maxpages % 2 != 0) //if page count is not even then make a blank page
                                        {
                                            this.MakeBacksheet(i, input);
                                        }

                                        log.Info("-- Duplex Job " + i + " marked as ready.");
                                        DuplexJobs[i].ready = true;
                                        SortDuplexJob(i, input.PrintSize);
                                    }
                                    break;
                                }
                            }
                        }
                        if (!foundmatch)
                        {
                            // The first file of a new order starts a job whose maxpages comes from
                            // this file's _PO tag.
                            DuplexPrintJob dpr = new DuplexPrintJob();
                            dpr.kioskid = kioskid;
                            dpr.orderid = orderid;
                            dpr.maxpages = pagecount;
                            DuplexFileData dpff = new DuplexFileData();
                            dpff.page = pagenum;
                            dpff.file = file.FullName + ".dp";
                            dpff.input = input;
                            File.Move(file.FullName, dpff.file);
                            dpr.files.Add(dpff);
                            DuplexJobs.Add(dpr);

                            // The new job is the last element, so number is its index. Example: a
                            // PO1 order is complete on its first file and gets a blank page 2.
                            int number = DuplexJobs.Count;
                            if(number > 0) number--;
                            if (DuplexJobs[number].files.Count == DuplexJobs[number].maxpages)
                            {
                                if (DuplexJobs[number].maxpages % 2 != 0) //if page count is not even then make a blank page
                                {
                                    this.MakeBacksheet(number, input);
                                }
                                log.Info("-- Duplex Job " + number + " marked as ready.");
                                DuplexJobs[number].ready = true;
                                SortDuplexJob(number, input.PrintSize);
                            }
                        }

                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Orders a complete job's files by page number and, for the three multi-up sizes, pads and
        /// rearranges them; other duplex sizes keep plain page order and ProcessJob finds each page
        /// by number.
        /// </summary>
        private void SortDuplexJob(int p, PSize ps)
        {
            log.Info("-- Sortting duplex job");
            DuplexJobs[p].files.Sort(
                delegate(DuplexFileData p1, DuplexFileData p2)
                {
                    return p1.page.CompareTo(p2.page);
                }
            );
            //8x6x2D  8x4x3D 4x4x2x3D
            if (ps == PSize.s8x6x2D)
            {
                // 8x6x2D pages go in groups of four, so the count is padded with blank backsheets
                // to the next multiple of 4. Example: maxpages 6 needs 8, so two blanks are added
                // as pages 7 and 8.
                if (DuplexJobs[p].maxpages % 4 != 0)
                {
                    int neededpages = DuplexJobs[p].maxpages;
                    while (neededpages % 4 != 0)
                        neededpages++;

                    int makenum = neededpages - DuplexJobs[p].maxpages;
                    for (int i = 0; i < makenum; i++)
                    {
                        MakeBacksheet(p, null);
                    }
                }

                // The rearranged list goes into a copy flagged multicut, so ProcessJob reads it by
                // position instead of by page number.
                DuplexPrintJob newJob = new DuplexPrintJob(DuplexJobs[p]);
                newJob.multicut = true;
                int bi = 2;
                int fc = 0;
                // Odd pages (fronts) are laid down first in page order, then even pages are
                // inserted two at a time after each pair of fronts. Example with 8 pages: 1,3,5,7
                // becomes 1,3,2,4,5,7,6,8, so two fronts are followed by their two backs.
                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    if (DuplexJobs[p].files[i].page % 2 != 0)
                    {
                        DuplexFileData dpff = new DuplexFileData(DuplexJobs[p].files[i]);
                        newJob.files.Add(dpff);
                    }
                }
                // With fewer than two fronts, the first back goes right after them rather than at
                // index 2, which the list would not yet reach.
                if (newJob.files.Count < 2) bi = newJob.files.Count; //less than two odd pages

                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    if (DuplexJobs[p].files[i].page % 2 == 0)
                    {
                        DuplexFileData dpff = new DuplexFileData(DuplexJobs[p].files[i]);
                        newJob.files.Insert(bi + fc, dpff);
                        fc++;
                        if (fc == 2)
                        {
                            bi += 4;
                            fc = 0;
                            // Keeps the insert point within the list; with 4 pages bi would become
                            // 6 after the last pair and is pulled back to 3.
                            if (bi > DuplexJobs[p].files.Count) bi = DuplexJobs[p].files.Count - 1;
                        }
                    }
                }
                // The old job's files drop their input references before the job is replaced at
                // the same index, so HandleDuplexJobs and ProcessJob then see the rearranged job.
                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    DuplexJobs[p].files[i].input = null;
                }

                DuplexJobs.RemoveAt(p);
                DuplexJobs.Insert(p, newJob);

            }else if (ps == PSize.s8x4x3D)
            { 
                // 8x4x3D works the same way in threes: pad to a multiple of 6, then three fronts
                // followed by their three backs. Example with 6 pages: 1,3,5,2,4,6; with 12, the
                // second group 7,9,11,8,10,12 follows.
                if (DuplexJobs[p].maxpages % 6 != 0)
                {
                    int neededpages = DuplexJobs[p].maxpages;
                    while (neededpages % 6 != 0)
                        neededpages++;

                    int makenum = neededpages - DuplexJobs[p].maxpages;
                    for (int i = 0; i < makenum; i++)
                    {
                        MakeBacksheet(p, null);
                    }
                }

                DuplexPrintJob newJob = new DuplexPrintJob(DuplexJobs[p]);
                newJob.multicut = true;
                int bi = 3;
                int fc = 0;
                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    if (DuplexJobs[p].files[i].page % 2 != 0)
                    {
                        DuplexFileData dpff = new DuplexFileData(DuplexJobs[p].files[i]);
                        newJob.files.Add(dpff);
                    }
                }
                // Fewer than three fronts moves the first insert point back to the end of the
                // fronts.
                if (newJob.files.Count < 3) bi = newJob.files.Count; //less than three odd pages

                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    if (DuplexJobs[p].files[i].page % 2 == 0)
                    {
                        DuplexFileData dpff = new DuplexFileData(DuplexJobs[p].files[i]);
                        newJob.files.Insert(bi + fc, dpff);
                        fc++;
                        if (fc == 3)
                        {
                            bi += 6;
                            fc = 0;
                            if (bi > DuplexJobs[p].files.Count) bi = DuplexJobs[p].files.Count - 1;
                        }
                    }
                }
                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    DuplexJobs[p].files[i].input = null;
                }

                DuplexJobs.RemoveAt(p);
                DuplexJobs.Insert(p, newJob);
            }else if (ps == PSize.s4x4x2x3D)
            {
                // 4x4x2x3D orders are padded to a multiple of 12, copied in page order and passed
                // to Bundle4x4x2x3DuplexJob, which writes combined sheet images and deletes the
                // page files; the job is then removed and nothing takes its place.
                if (DuplexJobs[p].maxpages % 12 != 0)
                {
                    int neededpages = DuplexJobs[p].maxpages;
                    while (neededpages % 12 != 0)
                        neededpages++;

                    int makenum = neededpages - DuplexJobs[p].maxpages;
                    for (int i = 0; i < makenum; i++)
                    {
                        MakeBacksheet(p, null);
                    }
                }

                DuplexPrintJob newJob = new DuplexPrintJob(DuplexJobs[p]);
                newJob.multicut = true;
                //Step 1 sort independantly
                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    DuplexFileData dpff = new DuplexFileData(DuplexJobs[p].files[i]);
                    newJob.files.Add(dpff);
                    log.Info(" -- > " + dpff.file);
                }
                // Step 2 BUNDLE!!!!!!!!
                Bundle4x4x2x3DuplexJob(newJob);

                //Step 3 Cleanup
                for (int i = 0; i < DuplexJobs[p].files.Count; i++)
                {
                    DuplexJobs[p].files[i].input = null;
                }
                DuplexJobs.RemoveAt(p);
            }

        }

        /// <summary>
        /// Merges each group of 12 pages into six side-by-side sheets, each twice the width of a
        /// page, and saves them as new bitmap files tagged with the job's kiosk and order ids; each
        /// page file is deleted once its sheet is saved.
        /// </summary>
        private void Bundle4x4x2x3DuplexJob(DuplexPrintJob dj)
        {
            int width = 0;
            int height = 0;
            // Seconds since midnight give every sheet from this call the same number in its file
            // name.
            int seconds = (int)DateTime.Now.TimeOfDay.TotalSeconds;
            int bundlePage = 1;
            int startIndx = 0;

            int curOut = 1;

            log.Info("-- Bundle 4x4x2x3 duplex job");

            // One sheet is made per two pages, so curOut runs from 1 to maxpages/2 and becomes the
            // _P tag, while _PO is maxpages/2. Example: 24 pages give sheets P1 to P12, each PO12,
            // in two groups of six.
            for (int i = 0; i < dj.maxpages; i += 2, bundlePage++, curOut++)
            {
                // After six sheets the next group of 12 pages begins at startIndx + 12; index
                // startIndx + n - 1 picks page n of the current group because the files are in
                // page order.
                if(bundlePage > 6)
                {
                    bundlePage = 1;
                    startIndx += 12;
                }
                switch (bundlePage)
                {
                    //Pages								Press Setup														   Output File (.bmp)				Hot Folder (*.dp)			
                    //------------						------------													   ---------------------------      --------------------------------    
                    //the first page (9&2) contains	  1,9,8,2   Page 1 of 4pg New!!!!									   dp_42_CAR16_AP_KID45_P1_PO10_OID85.bmp      dp_42_CAR16_AP_KID45_P1_PO10_OID85.dp	
                    //the second page (3&16) contains 5,3,4,16                            Page 3 of 4pg					   dp_78_DSC757_KID26_P3_PO2_OID1736.bmp 	   dp_78_DSC757_KID26_P3_PO2_OID1736.dp		
                    //the third page (13&4) contains  9,13,12,4                           Page 5 of 4pg					   dp_2494167_P5_OID2345374_KID55.bmp		   dp_2494167_P5_OID2345374_KID55.dp		
                    //the last page (7&17) contains   13,7,6,17                           Page 2 of 4pg					   dp_8452896_KID20_P2_PO2_OID111.bmp		   dp_8452896_KID20_P2_PO2_OID111.dp		
                    //																	  Page 4 of 4pg                  
                    //																	  Page 6 of 4pg                  
                    //build the first page
                    case 1:
                        // Within a group, sheet 1 puts page 8 on the left and page 1 on the right;
                        // sheets 2 to 6 pair 2 with 7, 10 with 3, 4 with 9, 12 with 5, and 6 with
                        // 11.
                        log.Info("-- [ building page 1 ");
                        log.Info("-- > " + dj.files[startIndx + 8 - 1].file);
                        log.Info("-- > " + dj.files[startIndx + 1 - 1].file);
                        Bitmap backpage = new Bitmap(dj.files[startIndx + 8 - 1].file);
                        // The sheet's size comes from the left page; the right page is drawn at an
                        // x offset equal to its own width.
                        width = backpage.Width * 2; height = backpage.Height;
                        Bitmap newSheet = new Bitmap(width, height);
                        Graphics g = Graphics.FromImage(newSheet);
                        g.DrawImage(backpage, new Point(0, 0));
                        backpage.Dispose();
                        backpage = new Bitmap(dj.files[startIndx + 1 - 1].file);
                        g.DrawImage(backpage, new Point(backpage.Width, 0));
                        backpage.Dispose();
                        backpage = null;
                        g.Dispose();
                        g = null;
                        // Sheets are written to .\Prints\8x4x3D relative to the working directory,
                        // with a dp_ prefix and the _KID, _P, _PO and _OID tags in the form
                        // CheckForDuplex reads.
                        string filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + (curOut) + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                        newSheet.Save(filename);
                        newSheet.Dispose();
                        newSheet = null;

                        // Both page files are deleted only after the sheet has been saved.
                        File.Delete(dj.files[startIndx + 8 - 1].file);
                        File.Delete(dj.files[startIndx + 1 - 1].file);
                        break;
                    // Same steps as sheet 1, with group pages 10 on the left and 3 on the right.
                    case 3:
                        log.Info("-- [ building page 3 ");
                        log.Info("-- > " + dj.files[startIndx + 10 - 1].file);
                        log.Info("-- > " + dj.files[startIndx + 3 - 1].file);
                        backpage = new Bitmap(dj.files[startIndx + 10 - 1].file);
                        width = backpage.Width * 2; height = backpage.Height;
                        newSheet = new Bitmap(width, height);
                        g = Graphics.FromImage(newSheet);
                        g.DrawImage(backpage, new Point(0, 0));
                        backpage.Dispose();
                        backpage = new Bitmap(dj.files[startIndx + 3 - 1].file);
                        g.DrawImage(backpage, new Point(backpage.Width, 0));
                        backpage.Dispose();
                        backpage = null;
                        g.Dispose();
                        g = null;
                        filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + (curOut) + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                        newSheet.Save(filename);
                        newSheet.Dispose();
                        newSheet = null;

                        File.Delete(dj.files[startIndx + 10 - 1].file);
                        File.Delete(dj.files[startIndx + 3 - 1].file);

                        break;
                    // Same steps, with group pages 12 on the left and 5 on the right.
                    case 5:
                        log.Info("-- [ building page 5 ");
                        log.Info("-- > " + dj.files[startIndx + 12 - 1].file);
                        log.Info("-- > " + dj.files[startIndx + 5 - 1].file);
                        backpage = new Bitmap(dj.files[startIndx + 12 - 1].file);
                        width = backpage.Width * 2; height = backpage.Height;
                        newSheet = new Bitmap(width, height);
                        g = Graphics.FromImage(newSheet);
                        g.DrawImage(backpage, new Point(0, 0));
                        backpage.Dispose();
                        backpage = new Bitmap(dj.files[startIndx + 5 - 1].file);
                        g.DrawImage(backpage, new Point(backpage.Width, 0));
                        backpage.Dispose();
                        backpage = null;
                        g.Dispose();
                        g = null;
                        filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + (curOut) + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                        newSheet.Save(filename);
                        newSheet.Dispose();
                        newSheet = null;

                        File.Delete(dj.files[startIndx + 12 - 1].file);
                        File.Delete(dj.files[startIndx + 5 - 1].file);
                        break;
                    // Same steps, with group pages 2 on the left and 7 on the right.
                    case 2:
                        log.Info("-- [ building page 2 ");
                        log.Info("-- > " + dj.files[startIndx + 2 - 1].file);
                        log.Info("-- > " + dj.files[startIndx + 7 - 1].file);
                        backpage = new Bitmap(dj.files[startIndx + 2 - 1].file);
                        width = backpage.Width * 2; height = backpage.Height;
                        newSheet = new Bitmap(width, height);
                        g = Graphics.FromImage(newSheet);
                        g.DrawImage(backpage, new Point(0, 0));
                        backpage.Dispose();
                        backpage = new Bitmap(dj.files[startIndx + 7 - 1].file);
                        g.DrawImage(backpage, new Point(backpage.Width, 0));
                        backpage.Dispose();
                        backpage = null;
                        g.Dispose();
                        g = null;
                        filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + (curOut) + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                        newSheet.Save(filename);
                        newSheet.Dispose();
                        newSheet = null;

                        File.Delete(dj.files[startIndx + 7 - 1].file);
                        File.Delete(dj.files[startIndx + 2 - 1].file);

                        break;
                    // Same steps, with group pages 4 on the left and 9 on the right.
                    case 4:
                        log.Info("-- [ building page 4 ");
                        log.Info("-- > " + dj.files[startIndx + 4 - 1].file);
                        log.Info("-- > " + dj.files[startIndx + 9 - 1].file);
                        backpage = new Bitmap(dj.files[startIndx + 4 - 1].file);
                        width = backpage.Width * 2; height = backpage.Height;
                        newSheet = new Bitmap(width, height);
                        g = Graphics.FromImage(newSheet);
                        g.DrawImage(backpage, new Point(0, 0));
                        backpage.Dispose();
                        backpage = new Bitmap(dj.files[startIndx + 9 - 1].file);
                        g.DrawImage(backpage, new Point(backpage.Width, 0));
                        backpage.Dispose();
                        backpage = null;
                        g.Dispose();
                        g = null;
                        filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + (curOut) + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                        newSheet.Save(filename);
                        newSheet.Dispose();
                        newSheet = null;

                        File.Delete(dj.files[startIndx + 4 - 1].file);
                        File.Delete(dj.files[startIndx + 9 - 1].file);
                        break;
                    // Same steps, with group pages 6 on the left and 11 on the right.
                    case 6:
                        log.Info("-- [ building page 6 ");
                        log.Info("-- > " + dj.files[startIndx + 6 - 1].file);
                        log.Info("-- > " + dj.files[startIndx + 11 - 1].file);
                        backpage = new Bitmap(dj.files[startIndx + 6 - 1].file);
                        width = backpage.Width * 2; height = backpage.Height;
                        newSheet = new Bitmap(width, height);
                        g = Graphics.FromImage(newSheet);
                        g.DrawImage(backpage, new Point(0, 0));
                        backpage.Dispose();
                        backpage = new Bitmap(dj.files[startIndx + 11 - 1].file);
                        g.DrawImage(backpage, new Point(backpage.Width, 0));
                        backpage.Dispose();
                        backpage = null;
                        g.Dispose();
                        g = null;
                        filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + (curOut) + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                        newSheet.Save(filename);
                        newSheet.Dispose();
                        newSheet = null;
                        File.Delete(dj.files[startIndx + 6 - 1].file);
                        File.Delete(dj.files[startIndx + 11 - 1].file);

                        break;
                }
            }
        }

        /// <summary>
        /// Pairs files i and i+1 side by side in list order, with no regrouping, and writes and
        /// deletes files the same way as Bundle4x4x2x3DuplexJob.
        /// </summary>
        private void Bundle4x4x2x3DuplexJobOld(DuplexPrintJob dj)
        {
            int width = 0;
            int height = 0;
            int seconds = (int)DateTime.Now.TimeOfDay.TotalSeconds;
            int curOut = 1;

            for (int i = 0; i < dj.maxpages; i += 2)
            {
                Bitmap backpage = new Bitmap(dj.files[i].file);
                width = backpage.Width * 2; height = backpage.Height;
                Bitmap newSheet = new Bitmap(width, height);
                Graphics g = Graphics.FromImage(newSheet);
                g.DrawImage(backpage, new Point(0, 0));
                backpage.Dispose();
                backpage = new Bitmap(dj.files[i + 1].file);
                g.DrawImage(backpage, new Point(backpage.Width, 0));
                backpage.Dispose();
                backpage = null;
                g.Dispose();
                g = null;
                string filename = ".\\Prints\\8x4x3D\\dp_" + seconds + "_KID" + dj.kioskid + "_P" + curOut + "_PO" + (dj.maxpages / 2) + "_OID" + dj.orderid + ".bmp";
                newSheet.Save(filename);
                newSheet.Dispose();
                newSheet = null;

                File.Delete(dj.files[i].file);
                File.Delete(dj.files[i + 1].file);
                curOut++;
            }
        }

        /// <summary>
        /// Makes an extra single page to ensure all pages are accounted for
        /// </summary>
        /// <param name="jobindx"></param>
        private void MakeBacksheet(int jobindx, InputItem input)
        {
            log.Info("-- MakeBacksheet");
            // maxpages grows first, so the blank page takes the new last page number. Example: a
            // 5-page job becomes 6 and the file is tagged _P6_PO6.
            DuplexJobs[jobindx].maxpages++;
            // The first file is loaded only to get a bitmap of the same size, which is then
            // painted solid white; the blank page also takes its input from that first file.
            Bitmap newpage = new Bitmap(DuplexJobs[jobindx].files[0].file);
            Graphics g = Graphics.FromImage(newpage);
            g.FillRectangle(Brushes.White, 0, 0, newpage.Width, newpage.Height);
            g.Dispose();
            g = null;
            string filepath = DuplexJobs[jobindx].files[0].file;
            // The blank page is saved beside the first file, ending in .bmp.dp like the held
            // pages, and is added to the job directly rather than through the hot folder.
            filepath = filepath.Substring(0, filepath.LastIndexOf("\\"));
            filepath = filepath + "\\BlankBacksheet_KID" + DuplexJobs[jobindx].kioskid + "_P" + DuplexJobs[jobindx].maxpages + "_PO" + DuplexJobs[jobindx].maxpages + "_OID" + DuplexJobs[jobindx].orderid + ".bmp.dp";

            newpage.Save(filepath);
            newpage.Dispose();
            newpage = null;
            //stick it in the job
            DuplexFileData dpff = new DuplexFileData();
            dpff.page = DuplexJobs[jobindx].maxpages;
            dpff.file = filepath;
            dpff.input = DuplexJobs[jobindx].files[0].input;
            DuplexJobs[jobindx].files.Add(dpff);
        }

        /// <summary>
        /// Lists the files directly in dir whose extension, compared without regard to case,
        /// appears anywhere in allowedext; a null allowedext accepts every file.
        /// </summary>
        List<FileInfo> GetDirectoryFiles(DirectoryInfo dir, string allowedext)
        {
             List<FileInfo> jpegs = new List<FileInfo>();
             // Names containing a backslash followed by a dot are excluded, both for the directory
             // itself and for each file.
             if (dir.Name.Contains("\\.")) return jpegs;
             foreach (FileInfo file in dir.GetFiles())
             {
                try
                {
                    if (!file.Name.Contains("\\."))
                    {
                          // Contains is a substring test, so a file with no extension passes,
                          // because Path.GetExtension returns an empty string. Example: with
                          // ".JPG" in the string, both a.jpg and b.JPG are kept.
                          if (allowedext == null || allowedext.ToUpper().Contains(Path.GetExtension(file.Name).ToUpper()))
                            jpegs.Add(file);
                    }
                }
                catch(Exception ex)
                {
                    log.Warn("GetDirectoryFiles Error: {0}",ex.Message);
                    continue;
                } 
             }
             return jpegs;
        }
        /// <summary>
        /// This tells if the file is locked by OS or an external app
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        bool IsFileLocked(FileInfo file)
        {
            // Opening with FileShare.None fails with IOException while any other handle to the
            // file is open, and that counts as locked; other errors, such as access denied, are
            // logged and treated as unlocked, so the file goes on to be read.
            try
            {
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException )
            {
                return true;
            }
            catch (Exception ex)
            {
                log.Warn("IsFileLocked: {0}, Unknown Error: {1}", file.FullName, ex.Message);
                return false;
            }
        }

        private void MoveToNextFile(FileInfo file, FileInfo dest)
        {
            // Drops a trailing .dp (any case) so held duplex pages are archived under their
            // original name, and picks a numbered name when the target exists. Example: a.jpg.dp
            // becomes a.jpg, or a-0.jpg if a.jpg is already there.
            string finalname = dest.FullName;
            try
            {
                if (dest.FullName.ToLower().EndsWith(".dp"))
                {
                    finalname = dest.FullName.Remove(dest.FullName.ToLower().LastIndexOf(".dp"));
                }
                if (File.Exists(finalname))
                {
                    finalname = FindNextFileName(finalname);
                }
                log.Debug("Moving: {0}, To: {1}", file.FullName, finalname);
                // Refresh makes each FileInfo read the disk again so the directory check and
                // Exists test are current; a source that is already gone is skipped without error.
                dest.Refresh();
                if (!dest.Directory.Exists) dest.Directory.Create();
                file.Refresh();
                if (file.Exists) 
                {
                    file.MoveTo(finalname);
                }
            }
            catch (Exception ex)
            {
                // A file left in the hot folder would be printed again on the next scan.
                log.Error("MoveToNextFile: {0}, {1}", file.FullName, ex.Message);
                file.Delete();
            }
        }

        /// <summary>
        /// Inserts -times before the last dot and recurses with times + 1 until no such file
        /// exists. Example: for a.jpg with a-0.jpg present, the result is a-1.jpg. A name without a
        /// dot makes Insert throw.
        /// </summary>
        public static string FindNextFileName(string orig, int times = 0)
        {
            string shiftd = orig.Insert(orig.LastIndexOf("."), "-" + times);
            if (File.Exists(shiftd))
            {
                return FindNextFileName(orig, times = times + 1);
            }
            return shiftd;
        }

        /// <summary>
        /// Reloads borders and restarts color science; it is shut down and started again only when
        /// EnableColorScience is on, as the setting reads at this call.
        /// </summary>
        public void Reload()
        {
            BorderManager.Instance.Reload();
            if (Settings.Instance.GetBool("EnableColorScience"))
            {
                BitmapFilter.ExitColorScience();
            }
            if (Settings.Instance.GetBool("EnableColorScience"))
            {
                if (BitmapFilter.InitializeColorScience())
                {
                    log.Info("ColorScience Initialized");
                }
                else
                {
                    log.Warn("ColorScience Failed to Initialize");
                }
            }

        }
    }
}
