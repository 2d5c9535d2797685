/*
 * Prints the cart. Submit lays a progress overlay across MainGrid and starts a BackgroundWorker;
 * bgw_DoWork renders every page of each Globals.CartItems entry through the TemplateEngine and
 * hands each bitmap to SaveBitmap, which drops it in the hot folder. The overlay is updated from
 * the worker only through Dispatcher.BeginInvoke. bgw_RunWorkerCompleted removes the overlay,
 * shows a result window, and only on success clears the cart and, if configured, ends the session.
 * Globals.OrderCount rises once per cart item and goes into every file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Drawing;
using System.IO;
using IXVONO.Black.Template_Engine;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;



namespace IXVONO.Black.Classess
{
    class SubmitOrder
    {
        private Grid MainGrid;
        private delegate void UpdateScreenDel();
        private MsgBox mb = new MsgBox();
        private MainWindow mwParent;
        private TemplateEngine tEngine;
        private bool SuppressThankYou;

        public SubmitOrder(MainWindow mw, Grid mgrid, TemplateEngine te, bool nothankyou = false)
        {
            mwParent = mw;
            MainGrid = mgrid;
            tEngine = te;
            SuppressThankYou = nothankyou;
        }


        public void Submit()
        {
            // Touches controls directly, so it runs on the UI thread: the overlay is sized to the
            // grid, spans three rows, and its outer bar counts cart items from 0 to
            // CartItems.Count.
            mb.txtMsg.Text = mwParent.FindResource("SubmitPleaseWait") as string;
            mb.Visibility = Visibility.Visible;
            mb.Width = MainGrid.ActualWidth;
            mb.Height = MainGrid.ActualHeight;
            mb.opbar.Maximum = Globals.CartItems.Count;
            mb.opbar.Minimum = 0;
            mb.opbar.Value = 0;
            MainGrid.Children.Add(mb);
            Grid.SetRow(mb, 0);
            Grid.SetColumn(mb, 0);
            Grid.SetRowSpan(mb, 3);
            // Lays the overlay out before the worker is started.
            MainGrid.UpdateLayout();

            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            bgw.WorkerReportsProgress = true;
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// When Submit was called on the UI thread, this runs there too. ShowDialog blocks until
        /// the window closes, so the cart is cleared and EndSession called only afterwards.
        /// </summary>
        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MainGrid.Children.Remove(mb);
            MsgBoxWnd wnd = new MsgBoxWnd();
            wnd.buttonPanel.Visibility = Visibility.Hidden;
            // A page that failed to render or save stops the worker; the cart is then kept.
            wnd.txtMsg.Text = e.Error == null ? mwParent.FindResource("OrderSubmitted") as string : mwParent.FindResource("Print") + " " + mwParent.FindResource("Failed");
            wnd.KillInXSeconds = 10;
            wnd.Width = mwParent.ActualWidth;
            wnd.Height = mwParent.ActualHeight;
            wnd.Top = 0;
            wnd.Left = 0;
            wnd.ShowDialog();
            if (e.Error != null)
            {
                return;
            }
            Globals.CartItems.Clear();
            if (Commands.StartOverOnPrint && mwParent  != null)
            {
                mwParent.EndSession();
            }
        }

        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Format string taking the page index and page count, fetched once before the loops.
            string pageOfPagesFormat = mwParent.FindResource("WorkingOnPageOfPage") as string;
            if (Globals.CartItems.Count > 0)
            {
                UpdateScreenDel del = null;
                for (int x = 0; x < Globals.CartItems.Count; x++)
                {
                    int TotalPages = 0;
                    int FileNum = 1;
                    // Each item gets its own delegate and copy of x, as the dispatcher may run it
                    // after the loop has moved on.
                    int item = x;
                    del = delegate()
                    {
                        // With a single item the outer bar has nothing to show, so it is hidden.
                        if (Globals.CartItems.Count < 2)
                        {
                            mb.opbar.Visibility = Visibility.Collapsed;
                        }
                        mb.txtOrder.Text = Globals.CartItems[item].pc.Name + " : " + Globals.CartItems[item].p.Name;
                        mb.opbar.Value = item;
                        mb.pbar.Maximum = Globals.CartItems[item].pt.Pages.Count;
                        mb.pbar.Minimum = 0;
                        mb.pbar.Value = 0;
                    };
                    // BeginInvoke queues the update without waiting for it; an exception from the
                    // call is swallowed so rendering goes on.
                    try
                    {
                        mwParent.Dispatcher.BeginInvoke(DispatcherPriority.Render, del);
                    }
                    catch (Exception ex)
                    { }

                    // Counts output files for the _PO part of each name, a split page counting as
                    // two. Example: pages normal, split, normal give TotalPages 4, and FileNum
                    // then runs 1 to 4.
                    for (int n = 0; n < Globals.CartItems[x].pt.Pages.Count; n++)
                    {
                        if (!Globals.CartItems[x].pt.Pages[n].SplitPage)
                        {
                            TotalPages++;
                        }
                        else
                        {
                            TotalPages += 2;
                        }
                    }

                    UpdateScreenDel del2 = null;
                    for (int p = 0; p < Globals.CartItems[x].pt.Pages.Count; p++)
                    {
                        // So does each page, and the page shown starts at 0.
                        int page = p;
                        del2 = delegate()
                        {
                            mb.txtWorkingOn.Text = string.Format(pageOfPagesFormat, page, Globals.CartItems[item].pt.Pages.Count);
                            mb.pbar.Value = page;
                        }; 
                        try
                        {
                            mwParent.Dispatcher.BeginInvoke(DispatcherPriority.Render, del2);
                        }
                        catch (Exception ex)
                        { }

                        // Renders page p at that page's own OutputDPI.
                        Bitmap bmp = tEngine.BuildTemplate(Globals.CartItems[x].pt, p, (int)Globals.CartItems[x].pt.Pages[p].OutputDPI);

                        if (Globals.CartItems[x].pt.Pages[p].SplitPage)
                        {
                            Bitmap splitbmp = null;
                            Graphics g;
                            // A vertical split cuts the page into halves of floor(width/2) pixels,
                            // e.g. 3000 wide gives two 1500-pixel files from columns 0 to 1499 and
                            // 1500 to 2999. One half-width bitmap is reused: the left half is
                            // drawn and saved, then the right half is drawn over it and saved.
                            if (Globals.CartItems[x].pt.Pages[p].SplitMode == SplitModeEnum.Vertical)
                            {
                                int newwidth = (int)(bmp.Width * 0.5);
                                splitbmp = new Bitmap(newwidth, bmp.Height, bmp.PixelFormat);
                                g = Graphics.FromImage(splitbmp);
                                g.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, splitbmp.Width, splitbmp.Height), new System.Drawing.Rectangle(0, 0, splitbmp.Width, splitbmp.Height), GraphicsUnit.Pixel);
                                SaveBitmap(splitbmp, FileNum++, TotalPages, Globals.CartItems[x].p.PrintSize);
                                g.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, splitbmp.Width, splitbmp.Height), new System.Drawing.Rectangle(splitbmp.Width, 0, splitbmp.Width, splitbmp.Height), GraphicsUnit.Pixel);
                                SaveBitmap(splitbmp, FileNum++, TotalPages, Globals.CartItems[x].p.PrintSize);
                                g.Dispose();
                                g = null;
                                bmp.Dispose();
                                bmp = null;
                                splitbmp.Dispose();
                                splitbmp = null;
                            }
                            else if (Globals.CartItems[x].pt.Pages[p].SplitMode == SplitModeEnum.Horizontal)
                            {
                                // we cant!! not without rebuilding the entire page to a new height. and we dont want that.
                            }
                        }
                        else
                        {
                            SaveBitmap(bmp, FileNum++, TotalPages, Globals.CartItems[x].p.PrintSize);
                            bmp.Dispose();
                            bmp = null;
                        }
                    }
                    // Each cart item gets its own OID: the hot folder keeps a duplex job by kiosk
                    // and OID, and two items' pages saved in the same second differ only by it.
                    Globals.OrderCount++;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the hot folder is on. A failure goes on to the worker, so the order
        /// is not reported as sent.
        /// </summary>
        private void SaveBitmap(Bitmap bmp, int pagenum, int totalpages, string printsize)
        {
            if (Settings.UseHotFolder)
            {
                // Whole seconds since midnight, so a save at 14:30:05 gives 52205.
                int t = (int)DateTime.Now.TimeOfDay.TotalSeconds;
                string fileName;
                string tmpFileName;
                try
                {
                    fileName = "";
                    tmpFileName = "";
                    if (!Settings.RunLocal)
                    {
                        // Names each file print<seconds>_KID<kiosk>_P<page>_PO<total>_OID<order>,
                        // e.g. print52205_KID3_P2_PO4_OID7 for page 2 of 4; PrintServer is joined
                        // to printsize with no separator, so it must end in one.
                        fileName = Settings.PrintServer + printsize + "\\print" + t + "_KID" + Settings.KiokID + "_P" + pagenum + "_PO" + totalpages + "_OID" + (Globals.OrderCount) + ".bmp";
                        tmpFileName = Settings.PrintServer + printsize + "\\print" + t + "_KID" + Settings.KiokID + "_P" + pagenum + "_PO" + totalpages + "_OID" + (Globals.OrderCount) + ".bm_";
                    }
                    else
                    {
                        fileName = @"C:\IXVONO\Hot Folder\Prints\" + printsize + "\\print" + t + "_KID" + Settings.KiokID + "_P" + pagenum + "_PO" + totalpages + "_OID" + (Globals.OrderCount) + ".bmp";
                        tmpFileName = @"C:\IXVONO\Hot Folder\Prints\" + printsize + "\\print" + t + "_KID" + Settings.KiokID + "_P" + pagenum + "_PO" + totalpages + "_OID" + (Globals.OrderCount) + ".bm_";
                    }
                    // Saved under the .bm_ name first and then renamed, so anything watching for
                    // .bmp only sees finished files.
                    bmp.Save(tmpFileName);
                    File.Move(tmpFileName, fileName);
                }
                catch (Exception e)
                { throw; }
            }
        }
    }
}
