/*
 * Lets the user pan and zoom an image inside the current template panel by dragging a crop window,
 * drawn as the borders of cropMask over a preview, and then writes the result back to the panel.
 * Setup adds the control to a host grid, loads the preview through the template engine
 * (ReloadImage) and turns the panel's stored CropCenterX/Y and CropScale into the working fields
 * imgXpos/imgYpos and panelScale (SetupCrop). ReloadImage has to run first because the crop math
 * reads preview.Width/Height and origSize. The middle handle pans the window and the four corner
 * handles scale it; each proposed change is checked against cropBounds before UpdateCropBox
 * redraws the borders. All panel data is reached through the shared Globals.CurrentTemplate,
 * CurrentTemplatePage and CurrentItemContainer.panelid, and btnDone_Click converts the working
 * fields back, detaches the control and hands control to the parent window.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;
using Point = System.Windows.Point;
using WPF = System.Windows;
using WPFU = System.Windows.Controls;
using Drawing = System.Drawing;
using DrawingColor = System.Drawing.Color;
using DrawingImage = System.Drawing.Image;
using IXVONO.Black.Template_Engine;
using Hot_Folder.Classes.Media_Control;

#endregion

namespace IXVONO.Black
{
    /// <summary>
    /// Interaction logic for EditImageControl.xaml
    /// </summary>
    public partial class EditImageControl : WPFU.UserControl, IBlackContent
    {
        #region Properties/Vars

        /// <summary>
        /// Host grid passed to Setup; btnDone_Click removes the control from it again.
        /// </summary>
        private WPFU.Grid pGrid;
        public TemplateEngine tEngine;
        public Canvas workspace;
        public MainWindow wndParent;

        private double pageWidth;
        private double pageHeight;

        private double panelWidth;
        private double panelHeight;

        /// <summary>
        /// Crop centre offsets kept as 1 - CropCenterX/Y, so 0.5 means the window is centred on the
        /// preview, and a change of 0.1 moves the window by a tenth of the preview width or height.
        /// </summary>
        private double imgXpos;
        private double imgYpos;

        /// <summary>
        /// Size of the crop window relative to the largest window the image can hold. It is the
        /// inverse of the panel's CropScale, so a CropScale of 2 gives 0.5, and the corner handles
        /// clamp it to the range 0.1 to 1.
        /// </summary>
        private double panelScale = 1.0;

        /// <summary>
        /// While true, the corner handles resize the window; while false, they pan it like the
        /// middle handle.
        /// </summary>
        private bool fixedRatio = true;
        private bool panelHasBorder;

        /// <summary>
        /// Last mouse position in cropMask coordinates; each move handler takes its delta from here
        /// and then overwrites it.
        /// </summary>
        private Point lastPoint = new Point(0, 0);

        private bool leftMouseDown;

        private double mdeltax;
        private double mdeltay;

        /// <summary>
        /// Gap between the cropMask edge and the preview image on each side. The mask borders may
        /// not shrink below these values, which keeps the crop window over the image.
        /// </summary>
        private Thickness cropBounds = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// Bitmap returned by LoadImageAndSized; it is disposed before each reload and when the
        /// user finishes.
        /// </summary>
        public Drawing.Bitmap Orig;
        /// <summary>
        /// Image dimensions written by the loaders through ref; Resize uses them to work out how
        /// the image covers the panel.
        /// </summary>
        private Point origSize = new Point(0, 0);

        #endregion Properties/Vars

        #region Init

        /// <summary>
        /// Hides each tool whose Commands flag is off, then wires up the colour panel.
        /// </summary>
        public EditImageControl()
        {
            InitializeComponent();

            if (!Commands.AllowEditImageContolColorTools)
                btnColorPanel.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolCropRemoveCrop)
                spRemoveCrop.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolCropResetCrop)
                spResetCrop.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolCropRotateCrop)
                spRotateCrop.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolCropRotatePhotoRight)
                spRotatePhoto.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolCropRotatePhotoLeft)
                spRotatePhotoLeft.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolCropFreeformCrop)
                spFreeformCrop.Visibility = Visibility.Collapsed;
            if (!Commands.AllowEditImageContolOtherSizes)
                otherSizes.Visibility = Visibility.Collapsed;

            // The colour panel's Done button swaps back to the crop tools, and eiParent gives that
            // panel access to this control.
            colorPanel.btnDone.Click += btnColorDone_Click;
            colorPanel.eiParent = this;
        }
        #endregion Init

        #region Setup
        /// <summary>
        /// Shows the crop tools again and hides the colour panel, undoing btnColorPanel_Click.
        /// </summary>
        private void btnColorDone_Click(object sender, RoutedEventArgs e)
        {
            cropPanel.Visibility = Visibility.Visible;
            colorPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Must be called after tEngine and the Globals selection are set, since both ReloadImage
        /// and SetupCrop read them straight away.
        /// </summary>
        public void Setup(WPFU.Grid contentGrid)
        {
            pGrid = contentGrid;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;

            // The control is added to the grid before loading so that the layout pass in
            // ReloadImage can measure its rows and columns.
            pGrid.Children.Add(this);
            ReloadImage();
            SetupCrop();

            magBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds the preview for the current panel. It sizes the image to fit the first layout
        /// column and row, less a 50 px margin.
        /// </summary>
        public void ReloadImage()
        {
            // Forces a layout pass so that ActualWidth/ActualHeight hold real values and are not
            // zero before the first render.
            UpdateLayout();

            var maxWidth = LayoutRoot.ColumnDefinitions[0].ActualWidth - 50;
            var maxHeight = LayoutRoot.RowDefinitions[0].ActualHeight - 50;

            // Disposes the previous bitmap before replacing it, so repeated rotations do not keep
            // old images alive.
            if (Orig != null)
            {
                Orig.Dispose();
                Orig = null;
            }

            // Both loaders get the same limits and the same origSize ref, so the second call
            // leaves the final value in origSize.
            Orig = tEngine.LoadImageAndSized(Globals.CurrentTemplate, Globals.CurrentTemplatePage,
                Globals.CurrentItemContainer.panelid, (int)maxWidth, (int)maxHeight, ref origSize);

            var colorImage = tEngine.LoadImageColorAndSized(Globals.CurrentTemplate, Globals.CurrentTemplatePage,
                Globals.CurrentItemContainer.panelid, (int)maxWidth, (int)maxHeight, ref origSize);

            // The colour version is converted to an image source for display and then disposed;
            // only Orig is kept.
            preview.Source = Utilities.ConvertToSource(colorImage);
            colorImage.Dispose();
            colorImage = null;


            // The preview takes the pixel size of the loaded source, and all later crop arithmetic
            // uses these dimensions.
            preview.Width = preview.Source.Width;
            preview.Height = preview.Source.Height;
        }

        /// <summary>
        /// Reads the stored crop of the current panel into the working fields and redraws the crop
        /// window. It is called again after each tool changes the panel.
        /// </summary>
        public void SetupCrop()
        {
            // Refreshes layout so that cropMask.ActualWidth/ActualHeight match the preview that
            // was just loaded.
            UpdateLayout();

            panelHasBorder = false;

            pageWidth = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width;
            pageHeight = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height;

            panelWidth = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer
                .panelid].Width;
            panelHeight =
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid]
                    .Height;

            // Stored CropScale is inverted, e.g. CropScale 2 gives panelScale 0.5, a window half
            // the maximum size; btnDone_Click applies the same inversion on the way back.
            panelScale =
                1/
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[
                    Globals.CurrentItemContainer.panelid].CropScale;

            // Example: a CropCenterX of 0.5 gives imgXpos 0.5, which UpdateCropBox turns into a
            // horizontal offset of zero.
            imgXpos = 1 -
                      Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[
                          Globals.CurrentItemContainer.panelid].CropCenterX;
            imgYpos = 1 -
                      Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[
                          Globals.CurrentItemContainer.panelid].CropCenterY;

            GetCropBounds();
            UpdateCropBox();
        }

        /// <summary>
        /// Centres the preview inside cropMask. For example, a 700x500 mask around a 600x400
        /// preview gives bounds of 50 on every side. If no item is selected, the earlier bounds are
        /// kept.
        /// </summary>
        private void GetCropBounds()
        {
            var item = Globals.CurrentItemContainer;

            if (item == null)
                return;

            var sizeLeftRight = (cropMask.ActualWidth - preview.Width)*0.5;
            var sizeTopBottom = (cropMask.ActualHeight - preview.Height)*0.5;

            cropBounds = new Thickness(sizeLeftRight,
                sizeTopBottom,
                sizeLeftRight,
                sizeTopBottom);
        }

        /// <summary>
        /// Turns the working crop fields into cropMask border thicknesses, so that the unbordered
        /// middle of the mask is the crop window.
        /// </summary>
        private void UpdateCropBox()
        {
            var item = Globals.CurrentItemContainer;

            if (item == null)
                return;

            var panel =
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid];

            // Panel size in output pixels, the panel's units times the page's OutputDPI.
            var dpiWidth = panel.Width * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].OutputDPI;
            var dpiHeight = panel.Height * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].OutputDPI;

            // Offset of the window centre from the preview centre, in preview pixels; it is zero
            // when imgXpos is 0.5.
            var imgLeft = preview.Width*0.5 - imgXpos*preview.Width;
            var imgTop = preview.Height*0.5 - imgYpos*preview.Height;

            // Image size scaled so that it just covers the panel. For example, a 3000x2000 image
            // and a 1500x900 panel give 1500x1000.
            var bounds = Resize(origSize.X, origSize.Y, dpiWidth, dpiHeight);

            // Factor from output pixels to preview pixels, shrunk by panelScale. With a 600x400
            // preview, 1500x1000 bounds and scale 1, both factors are 0.4, so the panel becomes a
            // 600x360 window.
            var imgScaleX = preview.Width*panelScale/bounds.X;
            var imgScaleY = preview.Height*panelScale/bounds.Y;

            dpiHeight *= imgScaleY;
            dpiWidth *= imgScaleX;

            // Space left around the window inside the mask. A 700x500 mask around a 600x360 window
            // leaves 100x140, which is split evenly as 50 and 70 per side.
            var w = cropMask.ActualWidth - dpiWidth;
            var h = cropMask.ActualHeight - dpiHeight;

            var sizeLeftRight = w*0.5;
            var sizeTopBottom = h*0.5;

            // The offset widens one border and narrows the opposite one by the same amount, so the
            // window moves without changing size.
            cropMask.BorderThickness = new Thickness(sizeLeftRight + imgLeft,
                sizeTopBottom + imgTop,
                sizeLeftRight - imgLeft,
                sizeTopBottom - imgTop);
        }

        #region Helpers

        /// <summary>
        /// Scales an original size so that one side matches its target exactly and the other side
        /// reaches at least its target, or at most its target with ForceFit. It does this by
        /// stepping the matched side one unit at a time, so the loop count grows with the gap to
        /// cover.
        /// </summary>
        public static Point Resize(double origwidth, double origheight, double newwidth, double newheight,
            bool ForceFit = false)
        {
            double aspect = 1;
            double h;
            double w;

            // Landscape images start from the target width; square and portrait images take the
            // else branch and start from the target height.
            if (origwidth > origheight)
            {
                aspect = origheight/origwidth;
                w = newwidth;
                h = w*aspect;

                // ForceFit shrinks the width one unit at a time until both sides fit inside the
                // target box.
                if (ForceFit)
                {
                    while (h > newheight)
                    {
                        h = (w--)*aspect;
                    }

                    while (w > newwidth)
                    {
                        h = (w--)*aspect;
                    }
                }
                else
                {
                    // Without ForceFit, the width grows until the height reaches newheight.
                    // Because of the post-increment, the returned width ends one unit past the
                    // width that produced the final height.
                    while (h < newheight)
                    {
                        h = (w++)*aspect;
                    }
                }
            }
            else
            {
                // Mirror of the landscape case with the roles of width and height swapped.
                aspect = origwidth/origheight;
                h = newheight;
                w = h*aspect;

                if (ForceFit)
                {
                    while (h > newheight)
                    {
                        w = (h--)*aspect;
                    }

                    while (w > newwidth)
                    {
                        w = (h--)*aspect;
                    }
                }
                else
                {
                    while (w < newwidth)
                    {
                        w = (h++)*aspect;
                    }
                }
            }

            // X holds the width and Y holds the height.
            return new Point(w, h);
        }

        #endregion Helpers
        #endregion Setup

        #region Interaction

        /// <summary>
        /// Starts a pan. It stores the mouse position in cropMask coordinates and captures the
        /// mouse, so moves are still received when the pointer leaves the small handle.
        /// </summary>
        private void cropMidButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var offsetLoc = e.GetPosition(cropMidButton);
            mdeltax = offsetLoc.X;
            mdeltay = offsetLoc.Y;

            var mouseLoc = e.GetPosition(cropMask);
            lastPoint.X = mouseLoc.X;
            lastPoint.Y = mouseLoc.Y;
            leftMouseDown = true;

            cropMidButton.CaptureMouse();
        }

        /// <summary>
        /// Ends the drag. The move handlers do nothing once leftMouseDown is false.
        /// </summary>
        private void cropMidButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cropMidButton.ReleaseMouseCapture();

            leftMouseDown = false;
        }

        /// <summary>
        /// Pans the crop window by the mouse delta, expressed as a fraction of the preview size.
        /// </summary>
        private void cropMidButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (leftMouseDown)
            {
                // Get the current mouse location
                var mouseLoc = e.GetPosition(cropMask);

                // The sign is last minus current, so dragging 60 px right on a 600 px preview
                // gives -0.1. That lowers imgXpos, raises the offset and moves the window right.
                var mdifX = (lastPoint.X - mouseLoc.X)/preview.Width;
                var mdifY = (lastPoint.Y - mouseLoc.Y)/preview.Height;

                // Grab our global item container 
                // We need this to determine which panel is being edited
                var item = Globals.CurrentItemContainer;

                if (item != null)
                {
                    // Each axis is checked and applied on its own, so a diagonal drag that hits
                    // one edge still slides along the other axis.
                    if (CheckLeftRight(mdifX))
                        imgXpos += mdifX;
                    if (CheckTopBottom(mdifY))
                        imgYpos += mdifY;
                }

                UpdateCropBox();

                lastPoint.X = mouseLoc.X;
                lastPoint.Y = mouseLoc.Y;
            }
        }

        /// <summary>
        /// Runs the same calculation as UpdateCropBox without applying it, and reports whether
        /// every border would stay at or above cropBounds. The corner handlers use it to undo a
        /// scale change that would push the window off the image. It returns true when no item is
        /// selected.
        /// </summary>
        private bool CheckUpdateCropBox()
        {
            var check = true;

            // Grab our global item container 
            // We need this to determine which panel is being edited
            var item = Globals.CurrentItemContainer;

            if (item != null)
            {
                var panel =
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage]
                        .Panels[Globals.CurrentItemContainer.panelid];

                var dpiWidth = panel.Width*Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].OutputDPI;
                var dpiHeight = panel.Height*Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].OutputDPI;

                var imgLeft = preview.Width*0.5 - imgXpos*preview.Width;
                var imgTop = preview.Height*0.5 - imgYpos*preview.Height;

                var bounds = Resize(origSize.X, origSize.Y, dpiWidth, dpiHeight);

                var imgScaleX = preview.Width*panelScale/bounds.X;
                var imgScaleY = preview.Height*panelScale/bounds.Y;

                dpiHeight *= imgScaleY;
                dpiWidth *= imgScaleX;

                var w = cropMask.ActualWidth - dpiWidth;
                var h = cropMask.ActualHeight - dpiHeight;

                var sizeLeftRight = w*0.5;
                var sizeTopBottom = h*0.5;

                // A border below its bound means the window would extend past that edge of the
                // preview image.
                if (sizeLeftRight + imgLeft < cropBounds.Left)
                    check = false;
                if (sizeLeftRight - imgLeft < cropBounds.Right)
                    check = false;
                if (sizeTopBottom + imgTop < cropBounds.Top)
                    check = false;
                if (sizeTopBottom - imgTop < cropBounds.Bottom)
                    check = false;
            }

            return check;
        }

        /// <summary>
        /// Predicts the left and right borders after a horizontal move of xdif. Moving shifts px
        /// pixels from the left border to the right one, so the new values are Left - px and Right
        /// + px. The prediction reads the current BorderThickness, so UpdateCropBox must have run
        /// since the last change.
        /// </summary>
        private bool CheckLeftRight(double xdif)
        {
            var leftPastBound = false;
            var rightPastBound = false;

            // Converts the fractional delta to preview pixels; -0.1 on a 600 px preview gives -60.
            var px = preview.Width*xdif;

            if (xdif != 0)
            {
                var b = cropMask.BorderThickness;
                // A zero delta skips both tests, so a purely vertical drag always passes here.
                if (b.Left - px < cropBounds.Left)
                    leftPastBound = true;
            }

            if (xdif != 0)
            {
                if (cropMask.BorderThickness.Right + px < cropBounds.Right)
                    rightPastBound = true;
            }

            return !leftPastBound && !rightPastBound;
        }

        /// <summary>
        /// Vertical counterpart of CheckLeftRight, predicting Top - py and Bottom + py.
        /// </summary>
        private bool CheckTopBottom(double ydif)
        {
            var topPastBound = false;
            var bottomPastBound = false;

            var py = preview.Height*ydif;

            if (ydif != 0)
            {
                var b = cropMask.BorderThickness;
                if (b.Top - py < cropBounds.Top)
                    topPastBound = true;
            }

            if (ydif != 0)
            {
                if (cropMask.BorderThickness.Bottom + py < cropBounds.Bottom)
                    bottomPastBound = true;
            }

            return !topPastBound && !bottomPastBound;
        }

        /// <summary>
        /// Starts a resize from this corner; the setup is the same as for the middle handle.
        /// </summary>
        private void cropBottomRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var offsetLoc = e.GetPosition(cropMidButton);
            mdeltax = offsetLoc.X;
            mdeltay = offsetLoc.Y;

            var mouseLoc = e.GetPosition(cropMask);
            lastPoint.X = mouseLoc.X;
            lastPoint.Y = mouseLoc.Y;
            leftMouseDown = true;

            cropBottomRight.CaptureMouse();
        }

        private void cropBottomRight_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cropBottomRight.ReleaseMouseCapture();

            leftMouseDown = false;
        }

        /// <summary>
        /// With a fixed ratio this resizes the window about its centre; otherwise it pans.
        /// </summary>
        private void cropBottomRight_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (leftMouseDown)
            {
                // Get the current mouse location
                var mouseLoc = e.GetPosition(cropMask);
                var previousScale = panelScale;

                if (fixedRatio)
                {
                    // Mouse deltas as fractions of the preview size. Positive values point outward
                    // for this corner, so right or down enlarges the window.
                    var xms = (mouseLoc.X - lastPoint.X)/preview.Width;
                    var yms = (mouseLoc.Y - lastPoint.Y)/preview.Height;
                    double ms = 0;

                    // Only the dominant axis is used, with ties going to the vertical. It is
                    // doubled because the centred window grows on both sides: 30 px right on a 600
                    // px preview gives 0.05, then 0.1, so panelScale goes from 0.5 to 0.6.
                    if (Math.Abs(xms) > Math.Abs(yms))
                        ms = xms*2.0;
                    else
                        ms = yms*2.0;

                    if (ms != 0)
                    {
                        panelScale += ms;

                        // Keeps the scale between 0.1 and 1, where 1 is the largest window the
                        // image can cover.
                        if (panelScale > 1)
                            panelScale = 1;

                        if (panelScale < 0.1)
                            panelScale = 0.1;

                        // A scale that would push any border past cropBounds is rolled back to the
                        // value from before this move.
                        if (!CheckUpdateCropBox())
                            panelScale = previousScale;
                    }
                }
                else
                {
                    // Pan fallback used when fixedRatio is false; it matches the middle handle.
                    var mdifX = (lastPoint.X - mouseLoc.X)/preview.Width;
                    var mdifY = (lastPoint.Y - mouseLoc.Y)/preview.Height;

                    if (CheckLeftRight(mdifX))
                        imgXpos += mdifX;
                    if (CheckTopBottom(mdifY))
                        imgYpos += mdifY;
                }

                UpdateCropBox();

                lastPoint.X = mouseLoc.X;
                lastPoint.Y = mouseLoc.Y;
            }
        }

        /// <summary>
        /// Starts a resize from the top-right corner.
        /// </summary>
        private void cropTopRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var offsetLoc = e.GetPosition(cropMidButton);
            mdeltax = offsetLoc.X;
            mdeltay = offsetLoc.Y;

            var mouseLoc = e.GetPosition(cropMask);
            lastPoint.X = mouseLoc.X;
            lastPoint.Y = mouseLoc.Y;
            leftMouseDown = true;

            cropTopRight.CaptureMouse();
        }

        private void cropTopRight_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cropTopRight.ReleaseMouseCapture();

            leftMouseDown = false;
        }

        /// <summary>
        /// Same as the bottom-right handler, with signs chosen so that dragging right or up
        /// enlarges the window.
        /// </summary>
        private void cropTopRight_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (leftMouseDown)
            {
                // Get the current mouse location
                var mouseLoc = e.GetPosition(cropMask);
                var previousScale = panelScale;

                if (fixedRatio)
                {
                    // X is negated and the total is subtracted, which cancels out for horizontal
                    // moves; upward moves give a negative yms, which also raises panelScale.
                    var xms = -((mouseLoc.X - lastPoint.X)/preview.Width);
                    var yms = (mouseLoc.Y - lastPoint.Y)/preview.Height;
                    double ms = 0;

                    if (Math.Abs(xms) > Math.Abs(yms))
                        ms = xms*2.0;
                    else
                        ms = yms*2.0;

                    if (ms != 0)
                    {
                        panelScale -= ms;

                        if (panelScale > 1)
                            panelScale = 1;

                        if (panelScale < 0.1)
                            panelScale = 0.1;

                        if (!CheckUpdateCropBox())
                            panelScale = previousScale;
                    }
                }
                else
                {
                    var mdifX = (lastPoint.X - mouseLoc.X)/preview.Width;
                    var mdifY = (lastPoint.Y - mouseLoc.Y)/preview.Height;

                    if (CheckLeftRight(mdifX))
                        imgXpos += mdifX;
                    if (CheckTopBottom(mdifY))
                        imgYpos += mdifY;
                }

                UpdateCropBox();

                lastPoint.X = mouseLoc.X;
                lastPoint.Y = mouseLoc.Y;
            }
        }

        /// <summary>
        /// Starts a resize from the bottom-left corner.
        /// </summary>
        private void cropButtomLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var offsetLoc = e.GetPosition(cropMidButton);
            mdeltax = offsetLoc.X;
            mdeltay = offsetLoc.Y;

            var mouseLoc = e.GetPosition(cropMask);
            lastPoint.X = mouseLoc.X;
            lastPoint.Y = mouseLoc.Y;
            leftMouseDown = true;

            cropButtomLeft.CaptureMouse();
        }


        private void cropButtomLeft_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cropButtomLeft.ReleaseMouseCapture();

            leftMouseDown = false;
        }

        /// <summary>
        /// Same resize logic, with dragging left or down enlarging the window.
        /// </summary>
        private void cropButtomLeft_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (leftMouseDown)
            {
                // Get the current mouse location
                var mouseLoc = e.GetPosition(cropMask);
                var previousScale = panelScale;

                if (fixedRatio)
                {
                    // Negating X makes a leftward drag positive, so adding ms grows the window.
                    var xms = -((mouseLoc.X - lastPoint.X)/preview.Width);
                    var yms = (mouseLoc.Y - lastPoint.Y)/preview.Height;
                    double ms = 0;

                    if (Math.Abs(xms) > Math.Abs(yms))
                        ms = xms*2.0;
                    else
                        ms = yms*2.0;

                    if (ms != 0)
                    {
                        panelScale += ms;

                        if (panelScale > 1)
                            panelScale = 1;

                        if (panelScale < 0.1)
                            panelScale = 0.1;

                        if (!CheckUpdateCropBox())
                            panelScale = previousScale;
                    }
                }
                else
                {
                    var mdifX = (lastPoint.X - mouseLoc.X)/preview.Width;
                    var mdifY = (lastPoint.Y - mouseLoc.Y)/preview.Height;

                    if (CheckLeftRight(mdifX))
                        imgXpos += mdifX;
                    if (CheckTopBottom(mdifY))
                        imgYpos += mdifY;
                }

                UpdateCropBox();

                lastPoint.X = mouseLoc.X;
                lastPoint.Y = mouseLoc.Y;
            }
        }

        /// <summary>
        /// Starts a resize from the top-left corner.
        /// </summary>
        private void cropTopLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var offsetLoc = e.GetPosition(cropMidButton);
            mdeltax = offsetLoc.X;
            mdeltay = offsetLoc.Y;

            var mouseLoc = e.GetPosition(cropMask);
            lastPoint.X = mouseLoc.X;
            lastPoint.Y = mouseLoc.Y;
            leftMouseDown = true;

            cropTopLeft.CaptureMouse();
        }

        private void cropTopLeft_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cropTopLeft.ReleaseMouseCapture();

            leftMouseDown = false;
        }

        /// <summary>
        /// Same resize logic, with dragging left or up enlarging the window.
        /// </summary>
        private void cropTopLeft_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (leftMouseDown)
            {
                // Get the current mouse location
                var mouseLoc = e.GetPosition(cropMask);
                var previousScale = panelScale;

                if (fixedRatio)
                {
                    // Both deltas are negative for an outward drag here, and subtracting them
                    // raises panelScale.
                    var xms = (mouseLoc.X - lastPoint.X)/preview.Width;
                    var yms = (mouseLoc.Y - lastPoint.Y)/preview.Height;
                    double ms = 0;

                    if (Math.Abs(xms) > Math.Abs(yms))
                        ms = xms*2.0;
                    else
                        ms = yms*2.0;

                    if (ms != 0)
                    {
                        panelScale -= ms;

                        if (panelScale > 1)
                            panelScale = 1;

                        if (panelScale < 0.1)
                            panelScale = 0.1;

                        if (!CheckUpdateCropBox())
                            panelScale = previousScale;
                    }
                }
                else
                {
                    var mdifX = (lastPoint.X - mouseLoc.X)/preview.Width;
                    var mdifY = (lastPoint.Y - mouseLoc.Y)/preview.Height;

                    if (CheckLeftRight(mdifX))
                        imgXpos += mdifX;
                    if (CheckTopBottom(mdifY))
                        imgYpos += mdifY;
                }

                UpdateCropBox();

                lastPoint.X = mouseLoc.X;
                lastPoint.Y = mouseLoc.Y;
            }
        }

        /// <summary>
        /// Writes the working crop back to the panel, detaches the control and returns the parent
        /// window to its workspace.
        /// </summary>
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            var item = Globals.CurrentItemContainer;

            if (item != null)
            {
                var panel =
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid];

                // SetupCrop sets panelHasBorder to false, so this branch reverses the inversion
                // there, e.g. panelScale 0.5 is stored as CropScale 2.
                if (!panelHasBorder)
                    panel.CropScale = 1/panelScale;
                else
                    panel.CropScale = panelScale;

                // Undoes the 1 - x mapping from SetupCrop, so an unchanged window stores its
                // original centre.
                panel.CropCenterX = 1 - imgXpos;
                panel.CropCenterY = 1 - imgYpos;
            }

            // The panel values are written before the parent's workspace setup is called.
            pGrid.Children.Remove(this);

            wndParent.SetupWorkspace();
            wndParent.EnableActionBar(true);

            // Releases the loaded bitmap now that the editor is closing.
            if (Orig != null)
            {
                Orig.Dispose();
                Orig = null;
            }
        }

        #region Crop Tools
        /// <summary>
        /// Restores a centred, unscaled crop while keeping the panel's size, then reloads the
        /// working fields from it.
        /// </summary>
        private void btnResetCrop_Click(object sender, RoutedEventArgs e)
        {
            var item = Globals.CurrentItemContainer;
            if (item != null)
            {
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterX = 0.5;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterY = 0.5;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropScale = 1.0;
                SetupCrop();
            }
        }

        /// <summary>
        /// Resets the crop and then resizes one panel dimension to match the image's aspect ratio,
        /// so the whole image fits the panel.
        /// </summary>
        private void btnRemoveCrop_Click(object sender, RoutedEventArgs e)
        {
            var item = Globals.CurrentItemContainer;

            if (item != null)
            {
                // Panel size captured before SetupCrop runs; it is used below to derive the new
                // dimension.
                var w = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width;
                var h = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height;

                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropScale = 1.0;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterX = 0.5;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterY = 0.5;

                SetupCrop();

                // When the preview fills the space between the width bounds, the height is
                // derived. For example, a 600x400 preview and a panel width of 6 give a scale of
                // 100 and a height of 4.
                if (preview.Width == cropMask.ActualWidth - (cropBounds.Left + cropBounds.Right))
                {
                    var s = preview.Width/w;
                    var sh = preview.Height/s;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height = sh;
                }
                else
                {
                    var s = preview.Height/h;
                    var sw = preview.Width/s;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width = sw;
                }

                // Runs SetupCrop again so the window is recomputed for the changed panel
                // dimension.
                SetupCrop();
            }
        }

        private void cbFreeFormCrop_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void cbFreeFormCrop_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Swaps panel width and height to switch between portrait and landscape, and resets the
        /// crop because the old centre and scale no longer apply.
        /// </summary>
        private void btnRotateCrop_Click(object sender, RoutedEventArgs e)
        {
            var item = Globals.CurrentItemContainer;
            if (item != null)
            {
                var w = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width;
                var h = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height;

                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width = h;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height = w;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropScale = 1.0;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterX = 0.5;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterY = 0.5;

                SetupCrop();
            }
        }

        /// <summary>
        /// Turns the image content 90 degrees anticlockwise, wrapping 0 to 270.
        /// </summary>
        private void btnRotatePhotoLeft_Click(object sender, RoutedEventArgs e)
        {
            var item = Globals.CurrentItemContainer;
            if (item != null)
            {
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].RotateContent -= 90;
                // Only negative results are wrapped, so values stay in 0, 90, 180 and 270 when
                // they start as multiples of 90.
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].RotateContent < 0)
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].RotateContent = 270;

                // The image is reloaded before SetupCrop because rotation changes the preview size
                // and origSize, which the crop math depends on.
                ReloadImage();
                SetupCrop();
            }
        }

        /// <summary>
        /// Turns the image content 90 degrees clockwise, wrapping 270 back to 0.
        /// </summary>
        private void btnRotatePhotoRight_Click(object sender, RoutedEventArgs e)
        {
            var item = Globals.CurrentItemContainer;
            if (item != null)
            {
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].RotateContent += 90;
                // Only an exact 360 is wrapped, so the stored angle needs to be a multiple of 90
                // to stay in range.
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].RotateContent == 360)
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].RotateContent = 0;

                ReloadImage();
                SetupCrop();
            }
        }
        #endregion Crop Tools

        /// <summary>
        /// Switches from the crop tools to the colour tools and prepares that panel's controls;
        /// btnColorDone_Click switches back.
        /// </summary>
        private void btnColorPanel_Click(object sender, RoutedEventArgs e)
        {
            colorPanel.Visibility = Visibility.Visible;
            cropPanel.Visibility = Visibility.Hidden;
            colorPanel.SetupControls();
        }
        #endregion

    }
}
