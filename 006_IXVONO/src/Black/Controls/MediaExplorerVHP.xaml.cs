/*
 * Shows a horizontally scrolling wall of thumbnails laid out in columns, and keeps panels only for
 * items near the visible range, removing them as they scroll out. Dragging the canvas moves the
 * offset xpos directly. On release, the last drag step becomes a velocity that a background
 * thread, started on Loaded, decays every 16 ms and applies by posting redraws to the dispatcher
 * until Close sets abort. A timeline strip maps clicks and drags along its width onto xpos and
 * shows a frame for the visible share. SetMediaList and AddToMediaList hand their work to the UI
 * thread when called from elsewhere; UpdateMediaListPositions places items, then UpdateVisual and
 * UpdateTimeLine repaint.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using IXVONO.Black.Configs;
using MediaControl;

namespace IXVONO.Black.Controls
{
    public partial class MediaExplorerVHP : System.Windows.Controls.UserControl
    {
        public MediaExplorerVHP()
        {
            this.InitializeComponent();
            base.Loaded += this.VirtualizedHorizontalPanel_Loaded;
        }

        /// <summary>
        /// Same compare-and-swap accessor pattern as a field-like event: retry until the delegate
        /// read is still the one stored.
        /// </summary>
        public event MediaExplorerVHP.ImagePanelSelected ipSelected
        {
            add
            {
                MediaExplorerVHP.ImagePanelSelected imagePanelSelected = this.ipSelectedEvent;
                MediaExplorerVHP.ImagePanelSelected imagePanelSelected2;
                MediaExplorerVHP.ImagePanelSelected value2;
                do
                {
                    imagePanelSelected2 = imagePanelSelected;
                    value2 = (MediaExplorerVHP.ImagePanelSelected)Delegate.Combine(imagePanelSelected2, value);
                    imagePanelSelected = Interlocked.CompareExchange<MediaExplorerVHP.ImagePanelSelected>(ref this.ipSelectedEvent, value2, imagePanelSelected2);
                }
                while ((object)imagePanelSelected != (object)imagePanelSelected2);
            }
            remove
            {
                MediaExplorerVHP.ImagePanelSelected imagePanelSelected = this.ipSelectedEvent;
                MediaExplorerVHP.ImagePanelSelected imagePanelSelected2;
                MediaExplorerVHP.ImagePanelSelected value2;
                do
                {
                    imagePanelSelected2 = imagePanelSelected;
                    value2 = (MediaExplorerVHP.ImagePanelSelected)Delegate.Remove(imagePanelSelected2, value);
                    imagePanelSelected = Interlocked.CompareExchange<MediaExplorerVHP.ImagePanelSelected>(ref this.ipSelectedEvent, value2, imagePanelSelected2);
                }
                while ((object)imagePanelSelected != (object)imagePanelSelected2);
            }
        }

        private void VirtualizedHorizontalPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The thread loops in AnimateTheWall until abort is set, sleeping 16 ms per pass.
            this.atw = new Thread(delegate ()
            {
                this.AnimateTheWall();
            });
            this.atw.SetApartmentState(ApartmentState.STA);
            this.atw.Start();
            // The canvas has no height until UpdateMediaListPositions derives one from the
            // control's ActualHeight.
            this.imageCanvas.Height = 0.0;
        }

        /// <summary>
        /// Only sets the flag; the animation loop sees it at its next check, at most one 16 ms
        /// sleep later.
        /// </summary>
        public void Close()
        {
            this.abort = true;
        }

        /// <summary>
        /// About sixty passes a second. When no drag is in progress and the velocity is nonzero,
        /// each pass cuts the velocity's size by 0.5, moves xpos by it with flooring, clamps, and
        /// queues a redraw at Render priority. Example: velocity 3 and xpos 100 give 97.5→97, 95,
        /// 93.5→93, 92, 91.5→91, then velocity 0 and xpos stays 91, after six passes (about 96 ms).
        /// </summary>
        private void AnimateTheWall()
        {
            // Built once on first use and reused for every redraw posted by this loop.
            MediaExplorerVHP.UpdateScreenDel updatescreendel = null;
            while (!this.abort)
            {
                // While the button is held, the drag handler moves xpos itself, so the momentum
                // waits.
                if (!this.mouseDown && (this.volocity > 0.0 || this.volocity < 0.0))
                {
                    if (this.mediaList.Count > 0)
                    {
                        if (this.volocity != 0.0)
                        {
                            // Stops at zero, so a fractional speed cannot flip sign and back.
                            if (this.volocity > 0.0)
                            {
                                this.volocity = Math.Max(0.0, this.volocity - 0.5);
                            }
                            if (this.volocity < 0.0)
                            {
                                this.volocity = Math.Min(0.0, this.volocity + 0.5);
                            }
                            this.xpos = Math.Floor(this.xpos - this.volocity);
                            // Right bound: xpos may not pass the content width minus the visible
                            // width, and hitting either end stops the momentum. When the content
                            // is narrower than the canvas this bound is negative, and the next
                            // check lifts xpos back to 0.
                            if (this.xpos > this.maxxpos - this.imageCanvas.ActualWidth)
                            {
                                this.xpos = this.maxxpos - this.imageCanvas.ActualWidth;
                                this.volocity = 0.0;
                            }
                            if (this.xpos < 0.0)
                            {
                                this.xpos = 0.0;
                                this.volocity = 0.0;
                            }
                            if (updatescreendel == null)
                            {
                                updatescreendel = delegate ()
                                {
                                    this.UpdateTimeLine(this.UpdateVisual());
                                };
                            }
                            try
                            {
                                // BeginInvoke only queues the redraw, so this thread does not wait
                                // for it. Any exception from posting is ignored and the loop
                                // carries on.
                                base.Dispatcher.BeginInvoke(DispatcherPriority.Render, updatescreendel);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        // An empty list cannot scroll, so leftover momentum is dropped.
                        this.volocity = 0.0;
                    }
                }
                Thread.Sleep(16);
            }
        }

        /// <summary>
        /// Replaces the whole list. On the UI thread the steps run at once. From any other thread
        /// the same steps are queued at Send priority and the method returns before they run, so
        /// the caller cannot rely on the new list being in place yet.
        /// </summary>
        public void SetMediaList(List<VHPObjectInfo> ml)
        {
            if (this.CheckAccess())
            {
                // Drops each panel's image source before the canvas is emptied.
                for (int i = 0; i < this.imageCanvas.Children.Count; i++)
                {
                    ImagePanel2 imagePanel = this.imageCanvas.Children[i] as ImagePanel2;
                    imagePanel.img.Source = null;
                }
                // Runs while mediaList still holds the old items, because it resets their HasTC
                // and thumbContainer. Otherwise the old items would keep links to panels no longer
                // on the canvas.
                this.CleanupImageCanvas();
                // xpos resets only for an empty list. A nonempty list keeps the current offset,
                // which UpdateMediaListPositions clamps to the new content width.
                if (ml.Count == 0)
                {
                    this.xpos = 0.0;
                }
                this.imageCanvas.UpdateLayout();
                // The caller's list object itself is stored, so the caller and this control share
                // it from here on.
                this.mediaList = ml;
                this.UpdateMediaListPositions(true);
                return;
            }
            MediaExplorerVHP.UpdateScreenDel update_screen_del = delegate ()
            {
                for (int j = 0; j < this.imageCanvas.Children.Count; j++)
                {
                    ImagePanel2 imagePanel2 = this.imageCanvas.Children[j] as ImagePanel2;
                    imagePanel2.img.Source = null;
                }
                this.CleanupImageCanvas();
                if (ml.Count == 0)
                {
                    this.xpos = 0.0;
                }
                this.imageCanvas.UpdateLayout();
                this.mediaList = ml;
                this.UpdateMediaListPositions(true);
            };
            try
            {
                base.Dispatcher.BeginInvoke(DispatcherPriority.Send, update_screen_del);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends one item and re-lays out every item. Panels already on the canvas are kept and
        /// moved, not rebuilt. The threading behaviour is the same as SetMediaList.
        /// </summary>
        public void AddToMediaList(VHPObjectInfo ml)
        {
            if (this.CheckAccess())
            {
                this.mediaList.Add(ml);
                this.UpdateMediaListPositions(true);
                return;
            }
            MediaExplorerVHP.UpdateScreenDel update_screen_del = delegate ()
            {
                this.mediaList.Add(ml);
                this.UpdateMediaListPositions(true);
            };
            try
            {
                base.Dispatcher.BeginInvoke(DispatcherPriority.Send, update_screen_del);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The canvas height is the largest multiple of ipheight that fits in the control's height
        /// less 50. Items then fill each column top to bottom before moving to the next, with XPos
        /// = column × ipwidth. Example: ActualHeight 500 gives floor(450/200)×200 = 400, so two
        /// rows. Five items land at (0,0), (0,200), (200,0), (200,200) and (400,0), and maxxpos
        /// ends at 600. totalSelected is recounted from the Selected flags.
        /// </summary>
        public void UpdateMediaListPositions(bool redraw = true)
        {
            this.totalSelected = 0;
            // Below 50 px the canvas height is 0, so the wrap test fires after every item and each
            // item gets a column of its own at YPos 0.
            if (base.ActualHeight < 50.0)
            {
                this.imageCanvas.Height = 0.0;
            }
            else
            {
                this.imageCanvas.Height = Math.Floor((base.ActualHeight - 50.0) / this.ipheight) * this.ipheight;
            }
            // Forces a layout pass so the canvas's ActualWidth and ActualHeight, read later in
            // this call and in UpdateTimeLine, reflect the new height.
            this.imageCanvas.UpdateLayout();
            double height = this.imageCanvas.Height;
            double y = 0.0;
            int column = 0;
            this.maxxpos = 0.0;
            for (int i = 0; i < this.mediaList.Count; i++)
            {
                if (this.mediaList[i].Selected)
                {
                    this.totalSelected++;
                }
                this.mediaList[i].XPos = column * this.ipwidth;
                this.mediaList[i].YPos = y;
                y += this.ipheight;
                // Wraps when the next slot would not fit below the current one.
                if (y + this.ipheight > height)
                {
                    y = 0.0;
                    column++;
                    // Adds a column's width only when another item follows. The line after the
                    // loop then counts the last column, which may be only partly filled.
                    if (i + 1 < this.mediaList.Count)
                    {
                        this.maxxpos += this.ipwidth;
                    }
                }
            }
            this.maxxpos += this.ipwidth;
            // Brings an offset left from a longer list back within the content.
            if (this.xpos > this.maxxpos - this.imageCanvas.ActualWidth)
            {
                this.xpos = Math.Max(0.0, this.maxxpos - this.imageCanvas.ActualWidth);
            }
            if (redraw)
            {
                this.UpdateTimeLine(this.UpdateVisual());
            }
        }

        /// <summary>
        /// An item counts as in range when its XPos minus xpos is above -200 and below the canvas
        /// width. The -200 matches ipwidth, so a panel partly off the left edge is still kept.
        /// Items in range get a panel, created the first time and moved afterwards. Items out of
        /// range lose theirs, so the thumbnail is loaded again when they scroll back. The method
        /// returns the list index of the first item in range, or -1, and UpdateTimeLine uses it to
        /// place the frame.
        /// </summary>
        public int UpdateVisual()
        {
            int result = -1;
            double actualWidth = this.imageCanvas.ActualWidth;
            for (int i = 0; i < this.mediaList.Count; i++)
            {
                // Example: with xpos 450 and a canvas 800 wide, XPos 400 gives -50 (in range), 200
                // gives -250 (out), 1200 gives 750 (in) and 1400 gives 950 (out).
                if (this.mediaList[i].XPos - this.xpos > -200.0 && this.mediaList[i].XPos - this.xpos < actualWidth)
                {
                    if (result == -1)
                    {
                        result = i;
                    }
                    // HasTC is true while the item has a panel on the canvas, reachable through
                    // thumbContainer.
                    if (!this.mediaList[i].HasTC)
                    {
                        ImagePanel2 imagePanel = new ImagePanel2();
                        // The thumbnail is decoded here, on the UI thread, each time the item
                        // comes into range.
                        imagePanel.img.Source = MediaTools.CreateImage(MediaTools.LoadImageData(this.mediaList[i].Thumbnail), 0, 0);
                        this.mediaList[i].HasTC = true;
                        imagePanel.objectinfo = this.mediaList[i];
                        imagePanel.label.Text = this.mediaList[i].labeltext;
                        imagePanel.label.Foreground = Brushes.White;
                        this.mediaList[i].thumbContainer = imagePanel;
                        // The checkmark shows only when the item is selected and ShowSelection is
                        // on.
                        if (this.mediaList[i].Selected && this.ShowSelection)
                        {
                            imagePanel.image_checked.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            imagePanel.image_checked.Visibility = Visibility.Hidden;
                        }
                        Canvas.SetLeft(imagePanel, this.mediaList[i].XPos - this.xpos);
                        Canvas.SetTop(imagePanel, this.mediaList[i].YPos);
                        this.imageCanvas.Children.Add(imagePanel);
                    }
                    else
                    {
                        Canvas.SetLeft((ImagePanel2)this.mediaList[i].thumbContainer, this.mediaList[i].XPos - this.xpos);
                        Canvas.SetTop((ImagePanel2)this.mediaList[i].thumbContainer, this.mediaList[i].YPos);
                    }
                }
                else
                {
                    // Looks up this item's panel by reference among the canvas children.
                    for (int j = 0; j < this.imageCanvas.Children.Count; j++)
                    {
                        ImagePanel2 imagePanel2 = this.imageCanvas.Children[j] as ImagePanel2;
                        if (imagePanel2 != null)
                        {
                            VHPObjectInfo vhpobjectInfo = imagePanel2.objectinfo as VHPObjectInfo;
                            if (vhpobjectInfo == this.mediaList[i])
                            {
                                // Clears both directions of the item–panel link and the image, so
                                // the item is treated as panel-less and rebuilt when it returns.
                                this.imageCanvas.Children.Remove(imagePanel2);
                                imagePanel2.img.Source = null;
                                imagePanel2.objectinfo = null;
                                vhpobjectInfo.thumbContainer = null;
                                vhpobjectInfo.HasTC = false;
                                imagePanel2 = null;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlinks every item in the current list from its panel, clears each panel's item and
        /// image, then empties the canvas.
        /// </summary>
        private void CleanupImageCanvas()
        {
            for (int i = 0; i < this.mediaList.Count; i++)
            {
                this.mediaList[i].HasTC = false;
                this.mediaList[i].thumbContainer = null;
            }
            for (int j = 0; j < this.imageCanvas.Children.Count; j++)
            {
                ImagePanel2 imagePanel = this.imageCanvas.Children[j] as ImagePanel2;
                if (imagePanel != null)
                {
                    imagePanel.objectinfo = null;
                    imagePanel.img.Source = null;
                }
            }
            this.imageCanvas.Children.Clear();
        }

        /// <summary>
        /// Places the timeline frame. Its width is the timeline's width times the share of items
        /// that fit on screen, ceil(cols) × rows / count. Its left edge is the canvas width times
        /// startindx / count, clamped to the range 15 up to the canvas width. Example: a canvas
        /// 800×400, 40 items and a timeline 800 wide give 4×2/40 = 0.2, so width 160. With
        /// startindx 10 the left edge is 200, and the final width is 150.
        /// </summary>
        private void UpdateTimeLine(int startindx)
        {
            double actualWidth = this.imageCanvas.ActualWidth;
            double cols = this.imageCanvas.ActualWidth / this.ipwidth;
            double rows = this.imageCanvas.ActualHeight / this.ipheight;
            double frameWidth = Math.Ceiling(cols) * rows / this.mediaList.Count;
            frameWidth = this.timeLine.ActualWidth * frameWidth;
            double startShare = (double)startindx / this.mediaList.Count;
            // For an empty list the start share is replaced by 0, so the left edge clamps to 15.
            if (this.mediaList.Count == 0)
            {
                startShare = 0.0;
            }
            double frameLeft = actualWidth * startShare;
            if (frameLeft < 15.0)
            {
                frameLeft = 15.0;
            }
            if (frameLeft > actualWidth)
            {
                frameLeft = actualWidth;
            }
            if (frameWidth + frameLeft > actualWidth)
            {
                frameWidth = actualWidth - frameLeft;
            }
            // Takes 10 px off so the frame stays clear of the right edge. On narrow content this
            // can make the width negative, so the width set is at least zero.
            frameWidth -= 10.0;
            Thickness margin = this.timeLineFrame.Margin;
            margin.Left = frameLeft;
            margin.Right = 0.0;
            this.timeLineFrame.Margin = margin;
            this.timeLineFrame.Width = Math.Max(0.0, frameWidth);
        }

        /// <summary>
        /// Capturing the mouse keeps move and release events coming when the pointer leaves the
        /// canvas. Zeroing the velocity here means a press on a moving wall stops it at once.
        /// </summary>
        private void imageCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.imageCanvas.CaptureMouse();
            if (this.mediaList.Count > 0)
            {
                this.mp = e.GetPosition(this.imageCanvas);
                this.startpoint = this.mp;
                this.mouseDown = true;
                this.lastDif = 0.0;
                this.volocity = 0.0;
                this.mouseDownAt = DateTime.Now;
            }
        }

        private void imageCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.mouseDown && this.mediaList.Count > 0)
            {
                this.mp = e.GetPosition(this.imageCanvas);
                // A release within 20 px horizontally of the press point, with no momentum, counts
                // as a click; vertical movement is ignored. Anything else becomes a fling.
                if (this.startpoint.X >= this.mp.X - 20.0 && this.startpoint.X <= this.mp.X + 20.0 && this.volocity == 0.0)
                {
                    ImagePanel2 imagePanel = this.FindSelectedChild(this.mp);
                    if (imagePanel != null)
                    {
                        VHPObjectInfo vhpobjectInfo = imagePanel.objectinfo as VHPObjectInfo;
                        if (imagePanel.image_checked.Visibility == Visibility.Hidden)
                        {
                            // With SelectOneOnly off, or nothing selected yet, the item is simply
                            // ticked. In single-select mode with one item already selected, the
                            // next branch swaps the selection. With SelectOneOnly on and a count
                            // above one, neither branch runs and the click does nothing.
                            if (!this.SelectOneOnly || this.totalSelected == 0)
                            {
                                if (this.ShowSelection)
                                {
                                    imagePanel.image_checked.Visibility = Visibility.Visible;
                                }
                                vhpobjectInfo.Selected = true;
                                this.totalSelected++;

                                if (this.ipSelectedEvent != null)
                                {
                                    this.ipSelectedEvent(vhpobjectInfo);
                                }
                            }
                            else if (this.SelectOneOnly && this.totalSelected == 1)
                            {
                                // ClearSelectedChildern sets totalSelected to 0, so the increment
                                // below leaves it at 1.
                                this.ClearSelectedChildern();
                                if (this.ShowSelection)
                                {
                                    imagePanel.image_checked.Visibility = Visibility.Visible;
                                }
                                vhpobjectInfo.Selected = true;
                                this.totalSelected++;
                                if (this.ipSelectedEvent != null)
                                {
                                    this.ipSelectedEvent(vhpobjectInfo);
                                }
                            }
                        }
                        else
                        {
                            // Unticking raises the same event as ticking, so handlers must read
                            // obj.Selected to tell the two apart.
                            imagePanel.image_checked.Visibility = Visibility.Hidden;
                            vhpobjectInfo.Selected = false;
                            this.totalSelected--;
                            if (this.ipSelectedEvent != null)
                            {
                                this.ipSelectedEvent(vhpobjectInfo);
                            }
                        }
                    }
                }
                else
                {
                    // The fling speed is the last move step, which the move handler already limits
                    // to ±50. Example: a last step of 30 decays by 0.5 per pass and stops after 60
                    // passes, about one second.
                    this.volocity = this.lastDif;
                    if (this.volocity > 50.0)
                    {
                        this.volocity = 50.0;
                    }
                }
            }
            // Runs on every release, even one that did not start on the canvas, and ends the drag
            // state and capture.
            this.mouseDown = false;
            this.imageCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Each move shifts xpos by the pointer's horizontal step since the last event, capped at
        /// ±50, and repaints at once. Dragging right gives a positive step, lowers xpos and brings
        /// earlier columns into view. The clamps match the animation loop.
        /// </summary>
        private void imageCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                Point position = e.GetPosition(this.imageCanvas);
                double diff = position.X - this.mp.X;
                if (diff > 50.0)
                {
                    diff = 50.0;
                }
                if (diff < -50.0)
                {
                    diff = -50.0;
                }
                this.lastDif = diff;
                this.mp = position;
                if (diff != 0.0)
                {
                    this.xpos -= diff;
                    if (this.xpos > this.maxxpos - this.imageCanvas.ActualWidth)
                    {
                        this.xpos = this.maxxpos - this.imageCanvas.ActualWidth;
                        this.volocity = 0.0;
                    }
                    if (this.xpos < 0.0)
                    {
                        this.xpos = 0.0;
                        this.volocity = 0.0;
                    }
                    this.UpdateTimeLine(this.UpdateVisual());
                }
            }
        }

        /// <summary>
        /// Hit-tests the point against each child's Left/Top box, edges included, and returns the
        /// first match in child order, or null.
        /// </summary>
        private ImagePanel2 FindSelectedChild(Point p)
        {
            ImagePanel2 imagePanel = null;
            for (int i = 0; i < this.imageCanvas.Children.Count; i++)
            {
                imagePanel = (this.imageCanvas.Children[i] as ImagePanel2);
                double left = Canvas.GetLeft(imagePanel);
                double top = Canvas.GetTop(imagePanel);
                if (p.X >= left && p.X <= left + imagePanel.ActualWidth && p.Y >= top && p.Y <= top + imagePanel.ActualHeight)
                {
                    return imagePanel;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the flag on every item, including ones off screen with no panel, and hides
        /// visible checkmarks. It does not raise ipSelected.
        /// </summary>
        public void ClearSelectedChildern()
        {
            ImagePanel2 imagePanel = null;
            this.totalSelected = 0;
            for (int i = 0; i < this.mediaList.Count; i++)
            {
                this.mediaList[i].Selected = false;
            }
            for (int j = 0; j < this.imageCanvas.Children.Count; j++)
            {
                imagePanel = (this.imageCanvas.Children[j] as ImagePanel2);
                if (imagePanel.image_checked.Visibility == Visibility.Visible)
                {
                    imagePanel.image_checked.Visibility = Visibility.Hidden;
                    VHPObjectInfo vhpobjectInfo = imagePanel.objectinfo as VHPObjectInfo;
                    vhpobjectInfo.Selected = false;
                }
            }
        }

        /// <summary>
        /// Maps the click linearly from timeline width to content width. Example: with maxxpos
        /// 2000, a timeline 800 wide and a click at x 200, the ratio is 2.5 and xpos is 500, which
        /// is then clamped to maxxpos minus the canvas width. Capture keeps the drag going outside
        /// the strip.
        /// </summary>
        private void timeLine_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.timelineMouseDown = true;
            this.timeLine.CaptureMouse();
            Point position = e.GetPosition(this.timeLine);
            double ratio = this.maxxpos / this.timeLine.ActualWidth;
            this.xpos = position.X * ratio;
            if (this.xpos > this.maxxpos - this.imageCanvas.ActualWidth)
            {
                this.xpos = this.maxxpos - this.imageCanvas.ActualWidth;
                this.volocity = 0.0;
            }
            if (this.xpos < 0.0)
            {
                this.xpos = 0.0;
                this.volocity = 0.0;
            }
            this.UpdateTimeLine(this.UpdateVisual());
        }

        /// <summary>
        /// Repeats the same mapping for each move while the timeline button is held.
        /// </summary>
        private void timeLine_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.timelineMouseDown)
            {
                Point position = e.GetPosition(this.timeLine);
                double ratio = this.maxxpos / this.timeLine.ActualWidth;
                this.xpos = position.X * ratio;
                if (this.xpos > this.maxxpos - this.imageCanvas.ActualWidth)
                {
                    this.xpos = this.maxxpos - this.imageCanvas.ActualWidth;
                    this.volocity = 0.0;
                }
                if (this.xpos < 0.0)
                {
                    this.xpos = 0.0;
                    this.volocity = 0.0;
                }
                this.UpdateTimeLine(this.UpdateVisual());
            }
        }

        private void timeLine_PreviewMouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (this.timelineMouseDown)
            {
                this.timelineMouseDown = false;
                this.timeLine.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Marks the item whose objectinfo is this same MediaItem instance as selected, and ticks
        /// its panel if it is on screen. totalSelected goes up whether or not a panel is found.
        /// </summary>
        internal void SetSelectedChild(MediaItem mediaItem)
        {
            for (int i = 0; i < this.mediaList.Count; i++)
            {
                MediaItem localmediaItem = this.mediaList[i].objectinfo as MediaItem;
                if (localmediaItem != null && localmediaItem == mediaItem)
                {
                    for (int j = 0; j < this.imageCanvas.Children.Count; j++)
                    {
                        ImagePanel2 imagePanel = this.imageCanvas.Children[j] as ImagePanel2;
                        VHPObjectInfo vhpobjectInfo = imagePanel.objectinfo as VHPObjectInfo;
                        MediaItem childmediaItem = vhpobjectInfo.objectinfo as MediaItem;
                        if (childmediaItem == localmediaItem)
                        {
                            if (this.ShowSelection)
                            {
                                imagePanel.image_checked.Visibility = Visibility.Visible;
                            }
                            vhpobjectInfo.Selected = true;
                            break;
                        }
                    }
                    this.totalSelected++;
                    this.mediaList[i].Selected = true;
                    return;
                }
            }
        }

        internal bool HasMediaList()
        {
            if (this.mediaList != null && this.mediaList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the same mouseDown flag the canvas drag uses, so the momentum loop pauses while the
        /// frame is dragged. Marking the event handled stops it from reaching elements later on its
        /// route.
        /// </summary>
        private void timeLineFrame_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.timeLineFrame.CaptureMouse();
            this.mouseDown = true;
            this.tlfXpos = e.GetPosition(this).X;
            e.Handled = true;
        }

        /// <summary>
        /// Reads the pointer relative to the timeline, not the frame, and applies the same linear
        /// mapping as a timeline click.
        /// </summary>
        private void timeLineFrame_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                Point position = e.GetPosition(this.timeLine);
                double ratio = this.maxxpos / this.timeLine.ActualWidth;
                this.xpos = position.X * ratio;
                if (this.xpos > this.maxxpos - this.imageCanvas.ActualWidth)
                {
                    this.xpos = this.maxxpos - this.imageCanvas.ActualWidth;
                    this.volocity = 0.0;
                }
                if (this.xpos < 0.0)
                {
                    this.xpos = 0.0;
                    this.volocity = 0.0;
                }
                this.UpdateTimeLine(this.UpdateVisual());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clearing the shared mouseDown lets any remaining momentum resume.
        /// </summary>
        private void timeLineFrame_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.timeLineFrame.ReleaseMouseCapture();
            this.mouseDown = false;
            e.Handled = true;
        }

        private MediaExplorerVHP.ImagePanelSelected ipSelectedEvent;

        /// <summary>
        /// Starts empty, so Count can be read before any list is set.
        /// </summary>
        private List<VHPObjectInfo> mediaList = new List<VHPObjectInfo>();

        private Thread atw;

        /// <summary>
        /// Horizontal scroll offset in canvas pixels, where 0 shows the first column. The handlers
        /// keep it within 0 and maxxpos minus the canvas width.
        /// </summary>
        private double xpos;

        /// <summary>
        /// Total content width, the number of columns times ipwidth, set by
        /// UpdateMediaListPositions.
        /// </summary>
        private double maxxpos;

        /// <summary>
        /// Shared by the canvas drag and the frame drag. While it is true the animation loop leaves
        /// xpos alone.
        /// </summary>
        private bool mouseDown;

        /// <summary>
        /// Cell width. It also sets column spacing and the total content width.
        /// </summary>
        private double ipwidth = 200.0;

        private double ipheight = 200.0;

        /// <summary>
        /// Last pointer position, used to take per-move steps; startpoint keeps the press position
        /// for the click test.
        /// </summary>
        private Point mp = new Point(0.0, 0.0);

        private Point startpoint = new Point(0.0, 0.0);

        private DateTime mouseDownAt;

        /// <summary>
        /// Written by Close on the caller's thread and read by the animation thread.
        /// </summary>
        private bool abort;

        /// <summary>
        /// Pixels moved per 16 ms pass. Positive values lower xpos, that is, scroll toward the
        /// first column.
        /// </summary>
        private double volocity;

        /// <summary>
        /// The step from the latest move event, which becomes the fling velocity on release.
        /// </summary>
        private double lastDif;

        public bool SelectOneOnly = true;

        public bool ShowSelection = true;

        /// <summary>
        /// Recounted by UpdateMediaListPositions and adjusted by clicks, SetSelectedChild and
        /// ClearSelectedChildern.
        /// </summary>
        private int totalSelected;

        private bool timelineMouseDown;

        private double tlfXpos;

        /// <summary>
        /// Raised for both selecting and deselecting an item by click.
        /// </summary>
        public delegate void ImagePanelSelected(VHPObjectInfo obj);

        /// <summary>
        /// Parameterless delegate used to post work to the dispatcher.
        /// </summary>
        private delegate void UpdateScreenDel();
    }
}
