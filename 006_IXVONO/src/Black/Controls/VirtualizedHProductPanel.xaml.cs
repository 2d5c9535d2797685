/*
 * Shows a horizontally scrolling grid of product tiles and creates tile controls only for items
 * inside the visible window. SetMediaList swaps in a new list. UpdateMediaListPositions then
 * places items down each column and computes the content width, and UpdateVisual adds or removes
 * productItem children around the scroll offset. UpdateTimeLine sizes an indicator frame from the
 * first visible index. Dragging the canvas scrolls directly; on release the last move delta
 * becomes a speed that a background thread (Start/Stop) decays every 16 ms, posting redraws to the
 * dispatcher. xpos, volocity and mouseDown are read and written by both the UI thread and that
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;


namespace IXVONO.Black.Controls
{
    /// <summary>
    /// Interaction logic for VirtualizedHProductPanel.xaml
    /// </summary>
    public partial class VirtualizedHProductPanel : UserControl
    {
        public delegate void ImagePanelSelected(VHPProductInfo obj);
        /// <summary>
        /// Raised with the item under a press-and-release whose horizontal movement stayed within
        /// 20 px.
        /// </summary>
        public event ImagePanelSelected ipSelected;
        private delegate void UpdateScreenDel();

        /// <summary>
        /// Each item's XPos/YPos are content coordinates; HasTC and thumbContainer record whether a
        /// productItem currently exists for it.
        /// </summary>
        private List<VHPProductInfo> mediaList = new List<VHPProductInfo>();

        /// <summary>
        /// Tile cell size; layout, the visible-window test and the timeline math all derive from
        /// these two values.
        /// </summary>
        private double ipwidth = 320;
        private double ipheight = 345;

        private Thread atw;
        /// <summary>
        /// Horizontal scroll offset in content pixels, subtracted from each XPos to get the
        /// on-screen left; every writer clamps it to between 0 and maxxpos minus the canvas width.
        /// </summary>
        private double xpos = 0;
        private double maxxpos = 0;
        /// <summary>
        /// mp is the previous pointer position during a drag; startpoint is the press position used
        /// to tell a click from a drag.
        /// </summary>
        System.Windows.Point mp = new System.Windows.Point(0, 0);
        System.Windows.Point startpoint = new System.Windows.Point(0, 0);
        private bool CanDrag = true;

        private bool mouseDown = false;
        private DateTime mouseDownAt = DateTime.Now;

        private bool abort = false;
        /// <summary>
        /// Pixels subtracted from xpos on each animation tick; a positive value (from dragging
        /// right) moves the offset back toward zero.
        /// </summary>
        private double volocity = 0;
        /// <summary>
        /// Last per-move delta, already clamped to ±50; it becomes the fling speed on release.
        /// </summary>
        private double lastDif = 0;

        private bool timelineMouseDown = false;
        private double tlfXpos = 0;


        public VirtualizedHProductPanel()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(VirtualizedHProductPanel_Loaded);
        }

        void VirtualizedHProductPanel_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void Stop()
        {
            // Only sets the flag; the thread finishes its current sleep and loop check, so it
            // exits up to about 16 ms later.
            this.abort = true;
        }

        public void Start()
        {
            // Clearing abort before the liveness check means a thread still winding down after
            // Stop keeps running, instead of a second thread being started.
            abort = false;
            if (atw == null || !atw.IsAlive)
            {
                atw = new Thread(new ThreadStart(AnimateTheWall));
                atw.SetApartmentState(ApartmentState.STA);
                atw.Start();
            }
        }

        private void AnimateTheWall()
        {
            UpdateScreenDel s;
            // Each pass sleeps 16 ms. While the canvas or frame is held, the loop idles, so a
            // fling never fights a drag.
            while (abort == false)
            {
                if (!mouseDown)
                {
                    if (volocity != 0 && (volocity > 0 || volocity < 0))
                    {
                        if (mediaList.Count > 0)
                        {
                            if (volocity != 0)
                            {
                                // Stops at zero, so a fractional speed cannot flip sign and back.
                                if (volocity > 0)
                                {
                                    // Speed drops by 0.5 per tick. A 50 px fling therefore runs
                                    // 100 ticks, about 1.6 s, and moves roughly 0.5+1+…+49.5 =
                                    // 2475 px.
                                    volocity = Math.Max(0, volocity - .5);
                                }

                                if (volocity < 0)
                                {
                                    volocity = Math.Min(0, volocity + .5);
                                }
                                // Floor keeps the offset in whole pixels; for example, xpos 100
                                // with speed 3.5 becomes 96.
                                this.xpos = Math.Floor(this.xpos - volocity);

                                // If the content is narrower than the canvas this bound is
                                // negative, and the next check then pins xpos to 0.
                                if (xpos > (this.maxxpos - this.imageCanvas.ActualWidth))
                                {
                                    xpos = this.maxxpos - this.imageCanvas.ActualWidth;
                                    volocity = 0;
                                }

                                if (xpos < 0)
                                {
                                    xpos = 0;
                                    volocity = 0;
                                }

                                // The canvas can only be changed on the UI thread, so the redraw
                                // is posted there. BeginInvoke does not wait, so xpos may move
                                // again before it runs.
                                s = delegate()
                                {
                                    UpdateTimeLine(UpdateVisual());
                                };
                                try
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Render, s);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            // With an empty list the speed is dropped so the loop just idles.
                            volocity = 0;
                        }
                    }
                }
                System.Threading.Thread.Sleep(16);
            }
        }

        public void SetMediaList(List<VHPProductInfo> ml)
        {
            UpdateScreenDel dg;

            // On the UI thread the swap runs at once; otherwise the same steps are posted at Send
            // priority and run later.
            if (this.CheckAccess() == true)
            {
                this.CanDrag = true;

                for (int a = 0; a < this.imageCanvas.Children.Count; a++)
                {
                    productItem tvp = this.imageCanvas.Children[a] as productItem;
                    tvp.img.Source = null;
                }

                // This must run while mediaList still holds the old items, so their HasTC and
                // thumbContainer are reset; swapping the list first would leave old items claiming
                // removed containers.
                CleanupImageCanvas();

                // The offset is kept for a non-empty list; UpdateMediaListPositions clamps it to
                // the new end.
                if (ml.Count == 0)
                {
                    xpos = 0;
                }

                this.imageCanvas.UpdateLayout();
                this.mediaList = ml;
                // Lays out the new list and, by default, redraws both the tiles and the timeline.
                this.UpdateMediaListPositions();
            }
            else
            {
                dg = delegate()
                {
                    for (int a = 0; a < this.imageCanvas.Children.Count; a++)
                    {
                        productItem tvp = this.imageCanvas.Children[a] as productItem;
                        tvp.img.Source = null;
                    }

                    CleanupImageCanvas();

                    if (ml.Count == 0)
                    {
                        xpos = 0;
                    }

                    this.imageCanvas.UpdateLayout();

                    mediaList = ml;

                    UpdateMediaListPositions(true);
                };
                try
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Send, dg);
                }
                catch (Exception)
                {
                }
            }

        }

        public void UpdateMediaListPositions(bool redraw = true)
        {
            // Not below zero, as before the control is laid out its height is zero.
            this.imageCanvas.Height = Math.Max(0, Math.Floor((this.ActualHeight - 50) / ipheight) * ipheight);
            this.imageCanvas.UpdateLayout();
            double pageheight = this.imageCanvas.Height;

            double yp = 0;
            int column = 0;

            // Fills each column top to bottom before moving right. With 690 px, item 0 sits at y 0
            // and item 1 at y 345; then 690+345 exceeds 690, so item 2 starts column 1.
            for (int a = 0; a < mediaList.Count; a++)
            {
                mediaList[a].XPos = column * ipwidth;
                mediaList[a].YPos = yp;

                yp += ipheight;

                if ((yp + ipheight) > pageheight)
                {
                    yp = 0;
                    column += 1;
                }

            }

            // Worked example: 2 rows per column and 7 items give ceil(7/2)=4 columns, so maxxpos
            // is 1280. With zero height, the floating-point division gives infinity, or NaN for an
            // empty list, instead of throwing.
            double t = pageheight / ipheight;
            t = Math.Ceiling(mediaList.Count / t);
            maxxpos = (t) * ipwidth;


            // Content narrower than the canvas shrinks the canvas to fit and hides the timeline.
            // Wider content spans the timeline grid and shows it. An empty list, or a NaN width,
            // falls to the last branch because every comparison with NaN is false.
            if (maxxpos > 0 && maxxpos < this.imageCanvas.ActualWidth)
            {
                imageCanvas.Width = maxxpos;
                this.timeLineGrid.Visibility = Visibility.Hidden;
            }
            else if (maxxpos >= this.imageCanvas.ActualWidth)
            {
                this.imageCanvas.Width = this.timeLineGrid.ActualWidth;
                this.timeLineGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.imageCanvas.Width = this.timeLineGrid.ActualWidth;
                this.timeLineGrid.Visibility = Visibility.Hidden;
            }

            // Brings an offset left from a longer list back within the content.
            if (xpos > (this.maxxpos - this.imageCanvas.ActualWidth))
            {
                xpos = Math.Max(0, this.maxxpos - this.imageCanvas.ActualWidth);
            }

            if (redraw == true)
            {
                UpdateTimeLine(UpdateVisual());
            }
        }

        /// <summary>
        /// An item counts as visible if any part of its cell overlaps [0, w) after shifting by
        /// xpos. For example, with xpos 500, XPos 320 gives -180 (visible) and XPos 0 gives -500
        /// (not). Returns the first visible index, or -1 if none.
        /// </summary>
        public int UpdateVisual()
        {
            int startindex = -1;
            double h = imageCanvas.Height;
            double w = imageCanvas.ActualWidth;

            for (int a = 0; a < this.mediaList.Count; a++)
            {
                if ((mediaList[a].XPos - this.xpos > -ipwidth) && (mediaList[a].XPos - this.xpos < w))
                {
                    if (startindex == -1)
                    {
                        startindex = a;
                    }

                    if (mediaList[a].HasTC == false)
                    {
                        productItem tm = new productItem();
                        
                        // A container is discarded whenever its item leaves the window, so the
                        // thumbnail is loaded and decoded again on the UI thread each time the
                        // item scrolls back in.
                        tm.img.Source = MediaControl.MediaTools.CreateImage(MediaControl.MediaTools.LoadImageData(this.mediaList[a].Thumbnail), 200, 0);
                        mediaList[a].HasTC = true;
                        tm.objectinfo = mediaList[a];
                        tm.label.Text = this.mediaList[a].labeltext;
                        mediaList[a].thumbContainer = tm;

                        Canvas.SetLeft(tm, mediaList[a].XPos - xpos);
                        Canvas.SetTop(tm, mediaList[a].YPos);
                        this.imageCanvas.Children.Add(tm);
                    }
                    else
                    {
                        Canvas.SetLeft((productItem)this.mediaList[a].thumbContainer, (this.mediaList[a].XPos - xpos));
                        Canvas.SetTop((productItem)this.mediaList[a].thumbContainer, (this.mediaList[a].YPos));
                    }
                }
                else
                {
                    // Each invisible item scans every canvas child to find its own container, so a
                    // pass costs about items × children.
                    for (int b = 0; b < this.imageCanvas.Children.Count; b++)
                    {
                        productItem tc = this.imageCanvas.Children[b] as productItem;
                        if (tc != null)
                        {
                            VHPProductInfo p = (tc.objectinfo as VHPProductInfo);
                            if (p == this.mediaList[a])
                            {
                                this.imageCanvas.Children.Remove(tc);
                                tc.img.Source = null;
                                tc.objectinfo = null;
                                p.thumbContainer = null;
                                p.HasTC = false;

                                tc = null;
                            }
                        }
                    }
                }
            }

            return startindex;
        }

        /// <summary>
        /// Resets the bookkeeping of the current list and detaches every child. It must run before
        /// mediaList is replaced, or the old items keep stale flags.
        /// </summary>
        private void CleanupImageCanvas()
        {
            for (int a = 0; a < this.mediaList.Count; a++)
            {
                this.mediaList[a].HasTC = false;
                this.mediaList[a].thumbContainer = null;
            }

            for (int a = 0; a < this.imageCanvas.Children.Count; a++)
            {
                productItem tc = this.imageCanvas.Children[a] as productItem;
                if (tc != null)
                {
                    tc.objectinfo = null;
                    tc.img.Source = null;
                }
            }

            this.imageCanvas.Children.Clear();
        }

        /// <summary>
        /// Width is the share of items one screen holds times the timeline width; the left margin
        /// is the start index's share times the canvas width. For example, a 1280×690 canvas holds
        /// ceil(4)×2=8 items; with 40 items, w = 0.2×1280 = 256, and start index 10 gives xp = 320.
        /// </summary>
        private void UpdateTimeLine(int startindx)
        {
            double cw = this.imageCanvas.ActualWidth;
            double pagesPerWidth = this.imageCanvas.ActualWidth / ipwidth;
            double pagesPerHeight = this.imageCanvas.ActualHeight / ipheight;
            double pgpt = Math.Ceiling(pagesPerWidth) * pagesPerHeight;
            double perc = (pgpt) / this.mediaList.Count;
            double twidth = this.timeLine.ActualWidth;
            double w = twidth * perc;

            double xs = (double)startindx / mediaList.Count;
            double xp = cw * xs;
            // A start index of -1 gives a negative share, and this floor pins the frame at 15.
            if (xp < 15)
            {
                xp = 15;
            }

            if (xp > cw)
            {
                xp = cw;
            }

            // Shrinks the frame so its right edge never passes the canvas width.
            if (w + xp > cw)
            {
                w = cw - xp;
            }

            Thickness t = this.timeLineFrame.Margin;

            t.Left = xp;
            t.Right = 0;
            this.timeLineFrame.Margin = t;
            this.timeLineFrame.Width = w;
        }

        private void imageCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (mediaList.Count > 0)
            {
                mp = e.GetPosition(this.imageCanvas);
                startpoint = mp;
                this.mouseDown = true;
                lastDif = 0;
                // Zeroing the speed lets a tap stop a running fling; an empty list ignores presses
                // entirely.
                volocity = 0;
                mouseDownAt = DateTime.Now;
            }
        }

        private void imageCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((this.mouseDown == true) && (mediaList.Count > 0))
            {
                mp = e.GetPosition(this.imageCanvas);
                // Only horizontal distance is checked, so a vertical swipe within 20 px still
                // counts as a click on the tile under the release point.
                if ((startpoint.X >= (mp.X - 20)) && (startpoint.X <= (mp.X + 20)) && volocity == 0)
                {
                    productItem tc = FindSelectedChild(mp);
                    if (tc != null)
                    {
                        VHPProductInfo p = tc.objectinfo as VHPProductInfo;
                        if (ipSelected != null)
                        {
                            ipSelected(p);
                        }
                    }
                }
                else
                {
                    // Dragging right gives a positive delta, so the content keeps moving in the
                    // drag direction; the move handler has already limited it to ±50.
                    volocity = lastDif;

                    if (volocity > 50)
                    {
                        volocity = 50;
                    }
                }
            }
            // Cleared in all cases so the animation loop resumes.
            mouseDown = false;
        }

        private void imageCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if ((this.mouseDown == true) && (CanDrag == true))
            {
                System.Windows.Point newmp = e.GetPosition(this.imageCanvas);
                double dif = newmp.X - mp.X;
                // Caps each step at 50 px per move event, so a fast jerk scrolls at most 50 px at
                // a time; a 30 px drag right lowers xpos by 30.
                if (dif > 50)
                {
                    dif = 50;
                }

                if (dif < -50)
                {
                    dif = -50;
                }

                lastDif = dif;

                mp = newmp;

                if (dif != 0)
                {
                    xpos -= dif;
                    if (xpos > (this.maxxpos - imageCanvas.ActualWidth))
                    {
                        xpos = this.maxxpos - imageCanvas.ActualWidth;
                        volocity = 0;
                    }

                    if (xpos < 0)
                    {
                        xpos = 0;
                        volocity = 0;
                    }

                    UpdateTimeLine(UpdateVisual());
                }

            }
        }

        /// <summary>
        /// Maps the click proportionally onto the content. For example, maxxpos 2560 on a 1280 px
        /// timeline puts a click at 640 at xpos 1280, which is then clamped to maxxpos minus the
        /// canvas width. The capture keeps move events coming when the pointer leaves the timeline.
        /// </summary>
        private void timeLine_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.timelineMouseDown = true;
            timeLine.CaptureMouse();
            System.Windows.Point p = e.GetPosition(this.timeLine);
            double perc = this.maxxpos / this.timeLine.ActualWidth;
            xpos = p.X * perc;
            if (xpos > (this.maxxpos - imageCanvas.ActualWidth))
            {
                xpos = this.maxxpos - imageCanvas.ActualWidth;
                volocity = 0;
            }

            if (xpos < 0)
            {
                xpos = 0;
                volocity = 0;
            }

            UpdateTimeLine(UpdateVisual());


        }

        /// <summary>
        /// Uses the same proportional mapping as the press, so the content tracks the pointer while
        /// the timeline button is held.
        /// </summary>
        private void timeLine_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.timelineMouseDown == true)
            {
                System.Windows.Point p = e.GetPosition(this.timeLine);
                double perc = this.maxxpos / this.timeLine.ActualWidth;
                xpos = p.X * perc;
                if (xpos > (this.maxxpos - imageCanvas.ActualWidth))
                {
                    xpos = this.maxxpos - imageCanvas.ActualWidth;
                    volocity = 0;
                }

                if (xpos < 0)
                {
                    xpos = 0;
                    volocity = 0;
                }

                UpdateTimeLine(UpdateVisual());

            }

            
        }

        private void timeLine_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.timelineMouseDown == true)
            {
                this.timelineMouseDown = false;
                this.timeLine.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Hit-tests in canvas coordinates using each child's Canvas Left/Top and actual size; the
        /// first child in order that contains the point wins.
        /// </summary>
        private productItem FindSelectedChild(System.Windows.Point p)
        {
            productItem tc = null;
            double left = 0;
            double top = 0;

            for (int z = 0; z < this.imageCanvas.Children.Count; z++)
            {
                tc = this.imageCanvas.Children[z] as productItem;
                left = Canvas.GetLeft(tc);
                top = Canvas.GetTop(tc);

                if ((p.X >= left) && (p.X <= (left + tc.ActualWidth)) && (p.Y >= top) && (p.Y <= (top + tc.ActualHeight)))
                {
                    return tc;
                }
            }
            return null;
        }

        private void timeLineFrame_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Shares mouseDown with the canvas drag, so dragging the frame also pauses the fling
            // loop. It positions the content from the pointer's place on the timeline, not from
            // movement deltas.
            if (this.mouseDown == true)
            {
                System.Windows.Point p = e.GetPosition(this.timeLine);
                double perc = this.maxxpos / timeLine.ActualWidth;
                xpos = p.X * perc;
                if (xpos > (this.maxxpos - imageCanvas.ActualWidth))
                {
                    xpos = this.maxxpos - imageCanvas.ActualWidth;
                    volocity = 0;
                }

                if (xpos < 0)
                {
                    xpos = 0;
                    volocity = 0;
                }

                UpdateTimeLine(UpdateVisual());
                // Marking the event handled stops the timeline's own handlers further along the
                // route from also repositioning.
                e.Handled = true;
            }
        }

        private void timeLineFrame_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps the frame receiving moves and the release even when the pointer leaves
            // it.
            this.timeLineFrame.CaptureMouse();
            this.mouseDown = true;
            Point p = e.GetPosition(this);
            
            tlfXpos = p.X;
            e.Handled = true;
        }

        private void timeLineFrame_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.timeLineFrame.ReleaseMouseCapture();
            // Releasing the frame clears the shared flag, which also lets the fling loop resume.
            this.mouseDown = false;
            e.Handled = true;
        }
    }
}
