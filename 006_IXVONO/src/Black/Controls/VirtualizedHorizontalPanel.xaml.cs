/*
 * Shows a horizontally scrolling wall of thumbnails. Items are laid out in columns that fill top
 * to bottom, and an ImagePanel2 is created only for items whose column falls within the visible
 * width. UpdateMediaListPositions assigns every item's XPos/YPos and the content width maxxpos.
 * UpdateVisual then creates, moves or removes panels against the shared scroll offset xpos and
 * returns the first visible index, which UpdateTimeLine turns into the scrollbar thumb's position
 * and width. xpos changes when the canvas is dragged, when the timeline or its frame is clicked or
 * dragged, and from a background thread started by Start that keeps a released drag coasting until
 * Stop. A release that has moved less than 20 px horizontally toggles selection and raises
 * ipSelected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using IXVONO.Black.Configs;

namespace IXVONO.Black.Controls
{
    public partial class VirtualizedHorizontalPanel : UserControl
    {
        /// <summary>
        /// Raised with the clicked entry when a click selects or deselects it; SetSelectedChild and
        /// ClearSelectedChildern do not raise it.
        /// </summary>
        public delegate void ImagePanelSelected(VHPObjectInfo obj);
        public event ImagePanelSelected ipSelected;

        /// <summary>
        /// Parameterless delegate used to post work to the dispatcher, both from the animation
        /// thread and from SetMediaList.
        /// </summary>
        delegate void UpdateScreenDel();

        //The full list of media
        List<VHPObjectInfo> mediaList = new List<VHPObjectInfo>();

        /// <summary>
        /// When true, clicking an unselected item selects it only if nothing is selected, or
        /// replaces the single selected item; with two or more already selected the click changes
        /// nothing.
        /// </summary>
        public bool SelectOneOnly = true;
        /// <summary>
        /// When false the check mark is never shown, and because clicks read selection from that
        /// mark, every click then takes the select branch.
        /// </summary>
        public bool ShowSelection = true;

        /// <summary>
        /// Animation thread running AnimateTheWall, kept so Start does not launch a second one
        /// while it is alive.
        /// </summary>
        Thread atw;
        /// <summary>
        /// Scroll offset in pixels: an entry is drawn at XPos minus xpos. Each writer clamps it
        /// first to maxxpos minus the canvas width and then to at least 0.
        /// </summary>
        double xpos = 0;
        /// <summary>
        /// Content width in pixels, the number of columns times ipwidth, set by
        /// UpdateMediaListPositions.
        /// </summary>
        double maxxpos = 0;
        /// <summary>
        /// Cell size of one thumbnail; UpdateVisual's visibility margin and thumbnail size are
        /// written separately as the literal 200.
        /// </summary>
        double ipwidth = 200;
        double ipheight = 200;
        /// <summary>
        /// Pointer position at the previous canvas mouse event; each move delta is measured from
        /// it.
        /// </summary>
        Point mp = new Point(0,0);
        /// <summary>
        /// Where the press started; the release compares against it to tell a click from a drag.
        /// </summary>
        Point startpoint = new Point(0, 0);
        /// <summary>
        /// True while the canvas or the timeline frame holds a press; the animation thread leaves
        /// xpos alone while it is set.
        /// </summary>
        bool mouseDown = false;
        DateTime mouseDownAt;
        bool abort = false;
        /// <summary>
        /// Coasting speed in pixels per 16 ms tick; positive values lower xpos. Set from lastDif on
        /// release and zeroed at either scroll limit.
        /// </summary>
        double volocity = 0;
        /// <summary>
        /// Last move delta, already clamped to ±50, which becomes the coasting speed on release.
        /// </summary>
        double lastDif = 0;
        /// <summary>
        /// Number of selected entries, recounted from Selected flags in UpdateMediaListPositions
        /// and adjusted by clicks.
        /// </summary>
        Int32 totalSelected = 0;
        /// <summary>
        /// True between a press and release on the timeline; it gates timeline dragging.
        /// </summary>
        bool timelineMouseDown = false;

        public VirtualizedHorizontalPanel()
        {
            InitializeComponent();
            
            this.Loaded += new RoutedEventHandler(VirtualizedHorizontalPanel_Loaded);
        }

        void VirtualizedHorizontalPanel_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns without doing anything while the previous thread is still alive, so repeated
        /// calls never run two loops.
        /// </summary>
        public void Start()
        {
            if (atw != null && atw.IsAlive)
            {
                return;
            }

            atw = new Thread(AnimateTheWall);
            atw.SetApartmentState(ApartmentState.STA);
            atw.Start();
        }

        /// <summary>
        /// Only sets the flag the loop checks once per tick, so the thread ends within about one 16
        /// ms sleep; the caller does not wait for it.
        /// </summary>
        public void Stop()
        {
            abort = true;
        }

        /// <summary>
        /// Applies inertia after a drag. Each tick the speed drops by 0.5 toward zero and xpos
        /// moves by it, then a redraw is posted at Render priority. A release at 10 px/tick coasts
        /// 20 ticks and travels about 9.5+9+…+0.5 = 95 px.
        /// </summary>
        void AnimateTheWall()
        {
            UpdateScreenDel usd = null;

            while (!abort)
            {
                if (!mouseDown)
                {
                    if (volocity > 0 || volocity < 0)
                    {
                        if (mediaList.Count > 0)
                        {
                            if (volocity != 0)
                            {
                                // Stops at zero, so a fractional speed cannot flip sign and back.
                                if (volocity > 0)
                                {
                                    volocity = Math.Max(0, volocity - .5);
                                }

                                if (volocity < 0)
                                {
                                    volocity = Math.Min(0, volocity + .5);
                                }

                                // Floor keeps xpos on whole pixels; moving against the velocity
                                // matches the drag handler's xpos -= diff.
                                xpos = Math.Floor(xpos - volocity);

                                //positional limit
                                if (xpos > maxxpos - imageCanvas.ActualWidth)
                                {
                                    xpos = maxxpos - imageCanvas.ActualWidth;
                                    volocity = 0;
                                }

                                if (xpos < 0)
                                {
                                    xpos = 0;
                                    volocity = 0;
                                }

                                // The redraw delegate is built once and reused for every later
                                // tick.
                                if (usd == null)
                                {
                                    usd = new UpdateScreenDel(delegate()
                                        {
                                            UpdateTimeLine(UpdateVisual());
                                        });
                                }

                                try
                                {
                                    // Any exception from posting is swallowed and the loop goes
                                    // on.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, usd);
                                }
                                catch (Exception) { }
                            }
                        }
                        else
                        {
                            // With no entries there is nothing to scroll, so any leftover speed is
                            // dropped.
                            volocity = 0;
                        }
                    }
                }
                // The 16 ms sleep gives roughly 60 ticks per second.
                Thread.Sleep(16);
            }
        }

        /// <summary>
        /// On the UI thread the list is replaced at once. From another thread the same steps are
        /// queued at Send priority and run later, so the caller returns before the new list is in
        /// place.
        /// </summary>
        public void SetMediaList(List<VHPObjectInfo> ml)
        {
            if(this.CheckAccess())
            {
                for (int i = 0; i < imageCanvas.Children.Count; i++)
                {
                    var item = (ImagePanel2)imageCanvas.Children[i];
                    // Thumbnail sources are released before the panels are dropped from the
                    // canvas.
                    item.img.Source = null;
                }

                // Must run before mediaList is replaced: it clears HasTC and thumbContainer on the
                // old entries, so an entry reused in a later list gets a new panel instead of
                // being treated as already drawn.
                CleanupImageCanvas();
                
                // An empty list resets the scroll position. A non-empty list keeps the old xpos,
                // which UpdateMediaListPositions clamps to the new content.
                if (ml.Count == 0)
                {
                    xpos = 0;
                }

                imageCanvas.UpdateLayout();
                
                mediaList = ml;

                //force repositioning
                UpdateMediaListPositions();
            }
            else
            {
                // Same steps as the branch above, run on the dispatcher thread.
                UpdateScreenDel usd = new UpdateScreenDel(delegate()
                {
                    for (int i = 0; i < imageCanvas.Children.Count; i++)
                    {
                        var item = (ImagePanel2)imageCanvas.Children[i];
                        item.img.Source = null;
                    }

                    CleanupImageCanvas();

                    if (ml.Count == 0)
                    {
                        xpos = 0;
                    }

                    imageCanvas.UpdateLayout();

                    mediaList = ml;

                    //force repositioning
                    UpdateMediaListPositions();
                });

                try
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, usd);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Lays out every entry and sets maxxpos, the canvas width and the timeline visibility.
        /// Example: a control 650 px tall gives a 600 px canvas with 3 rows, and 10 entries fill
        /// ceil(10/3) = 4 columns, so maxxpos is 800. Passing false skips UpdateVisual and
        /// UpdateTimeLine.
        /// </summary>
        public void UpdateMediaListPositions(bool redraw = true)
        {
            // The selection count is rebuilt from the entries' Selected flags during the loop
            // below.
            totalSelected = 0;

            if (this.ActualHeight < 50)
            {
                imageCanvas.Height = 0;
            }
            else
            {
                // Rounds down to whole rows, for example 650 / 200 gives 3 rows and 600 px; any
                // height under 200 gives 0 rows.
                imageCanvas.Height = (Math.Floor(this.ActualHeight / ipheight)) * ipheight;
            }

            // Forces a layout pass so the sizes read below are current.
            imageCanvas.UpdateLayout();

            Double maxy = imageCanvas.Height;

            Double y = 0;
            Int32 col = 0;

            maxxpos = 0;

            // Fills each column top to bottom and starts a new column when another cell would pass
            // maxy. With maxy 600, items 0–2 get y 0, 200 and 400 in column 0, and item 3 starts
            // column 1.
            for (Int32 i = 0; i < mediaList.Count; i++)
            {
                if (mediaList[i].Selected) { totalSelected++; }

                mediaList[i].XPos = col * ipwidth;
                mediaList[i].YPos = y;

                y += ipheight;
                if (y + ipheight > maxy)
                {
                    y = 0;
                    col++;

                    if ((i + 1) < mediaList.Count)
                    {
                        maxxpos += ipwidth;
                    }
                }
            }

            // Columns are recomputed as ceil(count / rows), and this value replaces the maxxpos
            // summed in the loop.
            Double visibleCols = maxy / ipheight;
            visibleCols = Math.Ceiling(mediaList.Count / visibleCols);
            maxxpos = visibleCols * ipwidth;

            // Content narrower than the canvas shrinks the canvas to fit and hides the timeline.
            // Wider content takes the full width and shows the timeline. An empty list (maxxpos 0)
            // takes the full width with the timeline hidden.
            if (maxxpos > 0 && maxxpos < imageCanvas.ActualWidth)
            {
                imageCanvas.Width = maxxpos;
                timeLineGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (maxxpos >= imageCanvas.ActualWidth)
            {
                imageCanvas.Width = timeLineGrid.ActualWidth;
                timeLineGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                imageCanvas.Width = timeLineGrid.ActualWidth;
                timeLineGrid.Visibility = System.Windows.Visibility.Hidden;
            }

            // Brings an offset left from a longer list back within the content.
            if (xpos > maxxpos - imageCanvas.ActualWidth)
            {
                xpos = Math.Max(0, maxxpos - imageCanvas.ActualWidth);
            }

            if (redraw)
            {
                UpdateTimeLine(UpdateVisual());
            }
        }



        /// <summary>
        /// Visits entries in layout order, gives a panel to each whose column is on screen and
        /// removes the panels of the rest. Returns the index of the first visible entry, the top of
        /// the leftmost visible column, or -1 if none is visible; UpdateTimeLine uses it.
        /// </summary>
        public int UpdateVisual()
        {
            Int32 startindx = -1;
            Double maxx = imageCanvas.ActualWidth;

            for (Int32 i = 0; i < mediaList.Count; i++)
            {
                // The -200 margin keeps a column partly scrolled past the left edge on screen.
                // With xpos 350, XPos 200 lands at -150 and stays; XPos 0 lands at -350 and is
                // removed.
                if ((mediaList[i].XPos - xpos) > -200 && (mediaList[i].XPos - xpos) < maxx)
                {
                    if(startindx == -1)
                    {
                        startindx = i;
                    }

                    // HasTC marks that the entry has a panel; thumbnails are loaded only when
                    // their column first comes into view.
                    if (!mediaList[i].HasTC)
                    {
                        ImagePanel2 tc = new ImagePanel2();
                        tc.img.Source = MediaControl.MediaTools.CreateImage(MediaControl.MediaTools.LoadImageData(mediaList[i].Thumbnail), 200, 0);
                        mediaList[i].HasTC = true;
                        tc.objectinfo = mediaList[i];
                        tc.label.Text = mediaList[i].labeltext;
                        mediaList[i].thumbContainer = tc;

                        if (mediaList[i].Selected && ShowSelection)
                        {
                            tc.image_checked.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tc.image_checked.Visibility = Visibility.Hidden;
                        }

                        Canvas.SetLeft(tc, mediaList[i].XPos - xpos);
                        Canvas.SetTop(tc, mediaList[i].YPos);

                        imageCanvas.Children.Add(tc);
                    }
                    else
                    {
                        // An existing panel is only moved to the new offset.
                        Canvas.SetLeft((ImagePanel2)mediaList[i].thumbContainer, mediaList[i].XPos - xpos);
                        Canvas.SetTop((ImagePanel2)mediaList[i].thumbContainer, mediaList[i].YPos);
                    }

                }
                else
                {
                    //Remove item
                    for (Int32 j = 0; j < imageCanvas.Children.Count; j++)
                    {
                        var item = imageCanvas.Children[j] as ImagePanel2;

                        if(item != null)
                        {
                            var oi = item.objectinfo as VHPObjectInfo;
                            // An off-screen entry is matched to its panel by reference. The panel
                            // is detached and its image released, and HasTC is cleared so a later
                            // pass can rebuild it. This scans every child for each off-screen
                            // entry.
                            if(oi == mediaList[i])
                            {
                                imageCanvas.Children.Remove(item);
                                item.img.Source = null;
                                item.objectinfo = null;
                                oi.thumbContainer = null;
                                oi.HasTC = false;
                                item = null;
                            }
                        }
                    }
                }
            }

            return startindx;
        }

        /// <summary>
        /// Detaches every panel from the canvas and clears the entry–panel link on both sides for
        /// the current mediaList.
        /// </summary>
        void CleanupImageCanvas()
        {
            //force the thumbs to redraw even if they are newly loaded after the image cavas has been reset
            for (Int32 i = 0; i < mediaList.Count; i++)
            {
                mediaList[i].HasTC = false;
                mediaList[i].thumbContainer = null;
            }

            for (Int32 i = 0; i < imageCanvas.Children.Count; i++)
            {
                var item = imageCanvas.Children[i] as ImagePanel2;

                if(item != null)
                {
                    item.objectinfo = null;
                    item.img.Source = null;
                }
            }

            imageCanvas.Children.Clear();
        }

        /// <summary>
        /// Places timeLineFrame as the scrollbar thumb. Its width is the share of entries that fit
        /// on screen times the timeline width. Its left margin is startindx's share of the list
        /// times the canvas width. Example: a 1000×600 canvas shows ceil(5)×3 = 15 cells, so 60
        /// entries give a 0.25 share, and startindx 30 puts the left edge at 500.
        /// </summary>
        void UpdateTimeLine(Int32 startindx)
        {
            double mx = imageCanvas.ActualWidth;

            double cols = imageCanvas.ActualWidth / ipwidth;
            double rows = imageCanvas.ActualHeight / ipheight;
            double ratio = ((Math.Ceiling(cols) * rows) / mediaList.Count);

            ratio = (timeLine.ActualWidth * ratio);
            double wx = ((double)startindx / mediaList.Count);

            // An empty list forces the share to 0, and a startindx of -1 gives a negative one;
            // both end at the 15 px minimum below.
            if (mediaList.Count == 0)
            {
                wx = 0;
            }

            wx = mx * wx;
            
            if(wx < 15)
            {
                wx = 15;
            }

            if (wx > mx)
            {
                wx = mx;
            }

            // Trims the width so the thumb never extends past the canvas width.
            if ((ratio + wx) > mx)
            {
                ratio = mx - wx;
            }

            Thickness tf = timeLineFrame.Margin;
            tf.Left = wx;
            tf.Right = 0;
            timeLineFrame.Margin = tf;
            timeLineFrame.Width = ratio;
        }

        /// <summary>
        /// Capture keeps move and release events coming here after the pointer leaves the canvas;
        /// it is taken even when the list is empty and released on button up.
        /// </summary>
        private void imageCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imageCanvas.CaptureMouse();

            if (mediaList.Count > 0)
            {
                mp = e.GetPosition(imageCanvas);
                startpoint = mp;

                mouseDown = true;
                lastDif = 0;
                // A press stops any coasting, and velocity stays 0 through the drag until release.
                volocity = 0;
                mouseDownAt = DateTime.Now;
            }
        }

        private void imageCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseDown)
            {
                if (mediaList.Count > 0)
                {
                    mp = e.GetPosition(imageCanvas);

                    // A release within 20 px horizontally of the press counts as a click; vertical
                    // movement is ignored.
                    if ((startpoint.X >= mp.X-20 && startpoint.X <= mp.X+20) && volocity == 0)
                    {
                        //Click

                        ImagePanel2 fc = FindSelectedChild(mp);

                        if (fc != null)
                        {
                            VHPObjectInfo oi = fc.objectinfo as VHPObjectInfo;

                            // Selection state is read from the panel's check mark, not from
                            // oi.Selected.
                            if(fc.image_checked.Visibility == System.Windows.Visibility.Hidden)
                            {
                                if((SelectOneOnly == false) || (totalSelected == 0))
                                {
                                    if (ShowSelection)
                                    {
                                        fc.image_checked.Visibility = Visibility.Visible;
                                    }

                                    oi.Selected = true;
                                    totalSelected++;

                                    if (ipSelected != null)
                                    {
                                        ipSelected(oi);
                                    }
                                }
                                else
                                {
                                    // In single-select mode with one item chosen, the old choice
                                    // is cleared and this one replaces it, so totalSelected ends
                                    // at 1; with more selected nothing changes.
                                    if (SelectOneOnly && (totalSelected == 1))
                                    {
                                        //clear all the previous selections, and select current
                                        ClearSelectedChildern();

                                        if (ShowSelection)
                                        {
                                            fc.image_checked.Visibility = Visibility.Visible;
                                        }
                                        oi.Selected = true;
                                        totalSelected++;

                                        if (ipSelected != null)
                                        {
                                            ipSelected(oi);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                fc.image_checked.Visibility = Visibility.Hidden;
                                oi.Selected = false;
                                totalSelected--;

                                if (ipSelected != null)
                                {
                                    ipSelected(oi);
                                }
                            }
                        }
                    }
                    else
                    {
                        //Drag
                        volocity = lastDif;

                        // The last move delta becomes the coasting speed that AnimateTheWall then
                        // decays.
                        if(volocity > 50) { volocity = 50; }
                    }
                }
            }

            // Cleared in every case, so the animation thread can resume coasting.
            mouseDown = false;
            imageCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Each move shifts xpos by the x change since the previous event, clamped to ±50 px, and
        /// redraws on the UI thread at once.
        /// </summary>
        private void imageCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                Point p = e.GetPosition(imageCanvas);

                Double diff = (p.X - mp.X);

                if (diff > 50) { diff = 50; }
                if (diff < -50) { diff = -50; }

                lastDif = diff;

                mp = p;
                
                
                if (diff != 0)
                {
                    
                    xpos -= diff;

                    //positional limit
                    if (xpos > maxxpos-imageCanvas.ActualWidth) 
                    { 
                        xpos = maxxpos-imageCanvas.ActualWidth;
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
        /// Hit-tests the canvas children by canvas position and actual size, edges included, and
        /// returns the first panel containing the point, or null.
        /// </summary>
        private ImagePanel2 FindSelectedChild(Point p)
        {
            ImagePanel2 ret = null;

            for (Int32 i = 0; i < imageCanvas.Children.Count; i++)
            {
                ret = imageCanvas.Children[i] as ImagePanel2;

                if(ret != null)
                {
                    double cx = Canvas.GetLeft(ret);
                    double cy = Canvas.GetTop(ret);

                    if (p.X >= cx && p.X <= (cx + ret.ActualWidth))
                    {
                        if (p.Y >= cy && p.Y <= (cy + ret.ActualHeight))
                        {
                            return ret;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears Selected on every entry and hides the marks on loaded panels; ipSelected is not
        /// raised.
        /// </summary>
        public void ClearSelectedChildern()
        {
            ImagePanel2 panel = null;
            totalSelected = 0;

            //clear all the thumbs
            for (Int32 i = 0; i < mediaList.Count; i++)
            {
                mediaList[i].Selected = false;
            }
            
            for (Int32 i = 0; i < imageCanvas.Children.Count; i++)
            {                
                panel = imageCanvas.Children[i] as ImagePanel2;
                
                if (panel.image_checked.Visibility == System.Windows.Visibility.Visible)
                {
                    panel.image_checked.Visibility = Visibility.Hidden;
                    VHPObjectInfo oi = panel.objectinfo as VHPObjectInfo;
                    oi.Selected = false;
                }
            }
        }

        /// <summary>
        /// Sets xpos in proportion to the click's x on the timeline, then clamps it. Example: a
        /// 1000 px timeline with maxxpos 4000, clicked at 250, gives xpos 1000.
        /// </summary>
        private void timeLine_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timelineMouseDown = true;
            timeLine.CaptureMouse();

            Point p = e.GetPosition(timeLine);                 
            double ratio = maxxpos / timeLine.ActualWidth;
            xpos = p.X * ratio;
            
            if (xpos > maxxpos - imageCanvas.ActualWidth)
            {
                xpos = maxxpos - imageCanvas.ActualWidth;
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
        /// While the timeline holds the press, dragging keeps applying the same mapping.
        /// </summary>
        private void timeLine_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (timelineMouseDown)
            {
                Point p = e.GetPosition(timeLine);
                double ratio = maxxpos / timeLine.ActualWidth;
                xpos = p.X * ratio;

                if (xpos > maxxpos - imageCanvas.ActualWidth)
                {
                    xpos = maxxpos - imageCanvas.ActualWidth;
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

        private void timeLine_PreviewMouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (timelineMouseDown)
            {
                timelineMouseDown = false;
                timeLine.ReleaseMouseCapture();
            }
        }

        internal int GetTotalSelected()
        {
            return totalSelected;
        }

        /// <summary>
        /// The item is marked selected and counted in totalSelected even when its panel is not
        /// loaded.
        /// </summary>
        internal void SetSelectedChild(MediaItem mediaItem)
        {
            for (Int32 i = 0; i < mediaList.Count; i++)
            {
                MediaItem localmediaItem = mediaList[i].objectinfo as MediaItem;

                // Only the first entry whose objectinfo is mediaItem is used; the method returns
                // after it.
                if (localmediaItem != null && (localmediaItem == mediaItem))
                {
                    for (int j = 0; j < imageCanvas.Children.Count; j++)
                    {
                        ImagePanel2 fc = imageCanvas.Children[j] as ImagePanel2;

                        VHPObjectInfo oi = fc.objectinfo as VHPObjectInfo;
                        MediaItem childmediaItem = oi.objectinfo as MediaItem;

                        if (childmediaItem == localmediaItem)
                        {
                            if (ShowSelection)
                            {
                                fc.image_checked.Visibility = Visibility.Visible;
                            }

                            oi.Selected = true;
                            break;
                        }
                    }

                    totalSelected++;
                    mediaList[i].Selected = true;
                    return;
                }
            }
        }

        internal bool HasMediaList()
        {
            if (mediaList != null && mediaList.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the live list, not a copy; changes made through it are not laid out until
        /// UpdateMediaListPositions runs.
        /// </summary>
        internal List<VHPObjectInfo> GetMediaList()
        {
            return mediaList;
        }

        /// <summary>
        /// Builds a new list of the selected entries in display order.
        /// </summary>
        internal List<VHPObjectInfo> GetSelectedMediaList()
        {
            List<VHPObjectInfo> ml = new List<VHPObjectInfo>();

            for (int i = 0; i < mediaList.Count; i++)
			{
			    if(mediaList[i].Selected)
                {
                    ml.Add(mediaList[i]);
                }
			}

            return ml;
        }

        Double tlfXpos = 0;

        /// <summary>
        /// Pressing the thumb sets the shared mouseDown flag, which also holds off the animation
        /// thread, and marks the event handled.
        /// </summary>
        private void timeLineFrame_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            timeLineFrame.CaptureMouse();
            mouseDown = true;
            tlfXpos = e.GetPosition(this).X;
            e.Handled = true;
        }

        private void timeLineFrame_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                Point p = e.GetPosition(timeLine);

                double ratio = maxxpos / timeLine.ActualWidth;
                // The pointer's x over the whole timeline, not its offset within the thumb, sets
                // xpos, so the view jumps to the pointer.
                xpos = p.X * ratio;

                if (xpos > maxxpos - imageCanvas.ActualWidth)
                {
                    xpos = maxxpos - imageCanvas.ActualWidth;
                    volocity = 0;
                }

                if (xpos < 0)
                {
                    xpos = 0;
                    volocity = 0;
                }

                UpdateTimeLine(UpdateVisual());

                e.Handled = true;
            }
        }

        private void timeLineFrame_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            timeLineFrame.ReleaseMouseCapture();
            mouseDown = false;
            e.Handled = true;
        }
    }
}
