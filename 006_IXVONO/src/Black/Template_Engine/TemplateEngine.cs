/*
 * Renders pages of a ProductTemplate into GDI+ bitmaps. BuildTemplate fills the page color, lays a
 * cover-fitted, center-cropped background image over it, then has BuildTemplatePart build each
 * drawable panel, scales and optionally rotates it, and pastes it centered on its fractional page
 * position. BuildTemplatePart stacks several layers on one panel bitmap: panel color, border art,
 * the user's photo, an outline, a calendar and text. Resize, Trim, Combine and Combineold dispose
 * bitmaps handed to them, so a bitmap passed in must not be used afterwards except through the
 * return value. The remaining methods convert to WPF BitmapImage, blend channels byte by byte, and
 * load panel photos at fitted sizes.
 */
using IXVONO.Black.Configs;
using IXVONO.Black.MathHelper;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Hot_Folder.Classes.Media_Control;



namespace IXVONO.Black.Template_Engine
{
    /// <summary>
    /// Holds no fields. Every method works only on its arguments and the bitmaps it creates, so one
    /// instance can serve any number of calls.
    /// </summary>
    public class TemplateEngine
    {
        public TemplateEngine()
        {
        }
        /// <summary>
        /// Returns a new page bitmap sized at dpi pixels per page unit, owned by the caller.
        /// pagenum indexes pt.Pages directly and must be in range. Layers go down in order: fill
        /// color, background image, then panels in list order.
        /// </summary>
        public Bitmap BuildTemplate(ProductTemplate pt, int pagenum, int dpi = 150)
        {
            Bitmap bmpTemplate = null;
            // Page size in pixels is the page Width and Height times dpi, truncated when the
            // bitmap is allocated; a Width of 10 at the default 150 dpi gives 1500 pixels.
            double imgw = (pt.Pages[pagenum].Width) * dpi;
            double imgh = (pt.Pages[pagenum].Height) * dpi;
            // The solid fill goes down first so that transparent parts of the background image,
            // and any page area no panel covers, show the page color.
            SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(pt.Pages[pagenum].BackgroundColor.Alpha, pt.Pages[pagenum].BackgroundColor.Red, pt.Pages[pagenum].BackgroundColor.Green, pt.Pages[pagenum].BackgroundColor.Blue));
            bmpTemplate = new Bitmap((int)imgw, (int)imgh);
            Graphics g = Graphics.FromImage(bmpTemplate);
            g.FillRectangle(brush, 0, 0, (int)imgw, (int)imgh);
            if (pt.Pages[pagenum].Background != null)
            {
                Bitmap bmpSource = null;

                // At 150 dpi or less the smaller Preview asset is used, and above it the Fullsize
                // one. The asset is copied because Resize disposes whatever bitmap it is given,
                // and the shared asset must survive.
                if (dpi <= 150)
                {
                    //create a new bitmap that's a copy of the passed in bitmap
                    bmpSource = new Bitmap(pt.Pages[pagenum].Background.Preview);
                }
                else
                {
                    bmpSource = new Bitmap(pt.Pages[pagenum].Background.Fullsize);
                }

                int pageWidth = (int)(pt.Pages[pagenum].Width * dpi);
                int pageHeight = (int)(pt.Pages[pagenum].Height * dpi);



                // Without ForceFit, Resize keeps the source aspect and grows until both sides
                // reach the page size, so the image covers the page. A 3000x1500 background on a
                // 1500x1200 page starts at 1500x750 and grows one pixel of width at a time until
                // the height reaches 1200, ending at 2401x1200.
                bmpSource = Resize(bmpSource, pageWidth, pageHeight, PixelFormat.Format32bppArgb);
                // These offsets center the page-sized window on the oversized image: for 2401x1200
                // on 1500x1200, px = 1200.5 - 750 = 450.5, cast to 450, and py = 0.
                double px = (bmpSource.Width * 0.5f) - (pageWidth * 0.5f);
                double py = (bmpSource.Height * 0.5f) - (pageHeight * 0.5f);

                // Trim cuts out the page-sized window and disposes the resized image, leaving
                // bmpSource at the page size, or smaller where the window ran past an edge.
                bmpSource = Trim(bmpSource, (int)px, (int)py, pageWidth, pageHeight);

                // Combineold paints onto bmpTemplate in place and disposes bmpSource; the bitmap
                // it returns is bmpTemplate itself, so ignoring the return value loses nothing.
                Combineold(bmpSource, new Rectangle(0, 0, bmpSource.Width, bmpSource.Height), bmpTemplate, new Rectangle(0, 0, bmpTemplate.Width, bmpTemplate.Height));
                bmpSource.Dispose();
                bmpSource = null;
            }
            g.Dispose();
            g = null;
            brush.Dispose();
            brush = null;
            // Panels are composited in list order, so a later panel overlaps an earlier one where
            // they meet.
            for (int i = 0; i < pt.Pages[pagenum].Panels.Count; i++)
            {
                // Only panels with a photo (mi), a calendar or text are drawn. A panel that sets
                // only a color, border art or outline is skipped here, even though
                // BuildTemplatePart would render those layers.
                if (pt.Pages[pagenum].Panels[i].mi != null || pt.Pages[pagenum].Panels[i].Calendar != null || pt.Pages[pagenum].Panels[i].Text != null)
                {
                    Bitmap panel = BuildTemplatePart(pt, pagenum, i, dpi);
                    // Scale resizes the finished panel with cover fitting around its own aspect. A
                    // 600x300 panel at Scale 0.5 asks for 300x150 and, with a matching aspect,
                    // gets exactly that. Resize disposes the unscaled panel.
                    panel = Resize(panel, (int)(panel.Width * pt.Pages[pagenum].Panels[i].Scale), (int)(panel.Height * pt.Pages[pagenum].Panels[i].Scale), panel.PixelFormat);

                    // A non-zero Rotate routes the panel through WPF. It becomes a Pbgra32
                    // WriteableBitmap, is rotated by Utilities.RotateFree and comes back as a new
                    // Bitmap, whose size is read afterwards for placement.
                    if (pt.Pages[pagenum].Panels[i].Rotate != 0)
                    {
                        WriteableBitmap wb = new WriteableBitmap(BitmapFactory.ConvertToPbgra32Format(Utilities.ConvertToSource(panel)));
                        wb = Utilities.RotateFree(wb, pt.Pages[pagenum].Panels[i].Rotate, false);
                        panel = Utilities.ConvertToBitmap(wb);
                    }
                    int bmw = panel.Width;
                    int bmh = panel.Height;
                    // XPos and YPos give the panel center as a fraction of the page, so half the
                    // panel size is subtracted. A 1500-pixel-wide page, XPos 0.25 and a 300-pixel
                    // panel give a left edge of 375 - 150 = 225. Edges past the page are allowed
                    // and get clipped by the draw.
                    int panelLeft = (int)(pt.Pages[pagenum].Width * dpi * pt.Pages[pagenum].Panels[i].XPos - (panel.Width * 0.5f));
                    int panelTop = (int)(pt.Pages[pagenum].Height * dpi * pt.Pages[pagenum].Panels[i].YPos - (panel.Height * 0.5f));

                    // The panel is drawn at its own pixel size over what is already on the page,
                    // with no stretching because the destination rectangle matches it; Combineold
                    // disposes the panel.
                    bmpTemplate = Combineold(panel, new Rectangle(0, 0, panel.Width, panel.Height), bmpTemplate, new Rectangle(panelLeft, panelTop, panel.Width, panel.Height));
                    
                }
            }
            // The caller must dispose the returned page bitmap.
            return bmpTemplate;
        }

        /// <summary>
        /// Produces only the first stage of BuildTemplate: page color plus the cover-fitted,
        /// center-cropped background, with the same dpi threshold and crop math. The two copies
        /// must be changed together to keep their backgrounds identical.
        /// </summary>
        internal Bitmap BuildBackground(ProductTemplate pt, int pagenum, int dpi)
        {
            Bitmap bmpTemplate = null;
            double imgw = (pt.Pages[pagenum].Width) * dpi;
            double imgh = (pt.Pages[pagenum].Height) * dpi;
            SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(pt.Pages[pagenum].BackgroundColor.Alpha, pt.Pages[pagenum].BackgroundColor.Red, pt.Pages[pagenum].BackgroundColor.Green, pt.Pages[pagenum].BackgroundColor.Blue));
            bmpTemplate = new Bitmap((int)imgw, (int)imgh);
            Graphics g = Graphics.FromImage(bmpTemplate);
            g.FillRectangle(brush, 0, 0, (int)imgw, (int)imgh);
            if (pt.Pages[pagenum].Background != null)
            {
                Bitmap bmpSource = null;

                if (dpi <= 150)
                {
                    //create a new bitmap that's a copy of the passed in bitmap
                    bmpSource = new Bitmap(pt.Pages[pagenum].Background.Preview);
                }
                else
                {
                    bmpSource = new Bitmap(pt.Pages[pagenum].Background.Fullsize);
                }

                int pageWidth = (int)(pt.Pages[pagenum].Width * dpi);
                int pageHeight = (int)(pt.Pages[pagenum].Height * dpi);



                bmpSource = Resize(bmpSource, pageWidth, pageHeight, PixelFormat.Format32bppArgb);
                double px = (bmpSource.Width * 0.5f) - (pageWidth * 0.5f);
                double py = (bmpSource.Height * 0.5f) - (pageHeight * 0.5f);

                bmpSource = Trim(bmpSource, (int)px, (int)py, pageWidth, pageHeight);

                Combineold(bmpSource, new Rectangle(0, 0, bmpSource.Width, bmpSource.Height), bmpTemplate, new Rectangle(0, 0, bmpTemplate.Width, bmpTemplate.Height));
                bmpSource.Dispose();
                bmpSource = null;
            }
            g.Dispose();
            g = null;
            brush.Dispose();
            brush = null;

            return bmpTemplate;
        }


        /// <summary>
        /// Builds one panel at Width and Height times dpi, in this stacking order: fill color,
        /// border art, user photo placed under those two, colored outline, calendar, then text. The
        /// returned bitmap replaces the one created here, takes the border art's dimensions when
        /// border art is present, and is owned by the caller.
        /// </summary>
        public Bitmap BuildTemplatePart(ProductTemplate pt, int pagenum, int panelnum, int dpi)
        {

            int panelWidth = (int)(pt.Pages[pagenum].Panels[panelnum].Width * dpi);
            int panelHeight = (int)(pt.Pages[pagenum].Panels[panelnum].Height * dpi);
            // The panel starts fully transparent, so absent layers leave see-through pixels for
            // the page underneath in BuildTemplate.
            Bitmap panel = new Bitmap(panelWidth, panelHeight, PixelFormat.Format32bppArgb);            
            if (pt.Pages[pagenum].Panels[panelnum].PanelColor != null)
            {
                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(pt.Pages[pagenum].Panels[panelnum].PanelColor.Alpha, pt.Pages[pagenum].Panels[panelnum].PanelColor.Red, pt.Pages[pagenum].Panels[panelnum].PanelColor.Green, pt.Pages[pagenum].Panels[panelnum].PanelColor.Blue));
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(panel);
                g.FillRectangle(brush, 0, 0, panel.Width, panel.Height);
                g.Dispose();
                g = null;
            }
            if (pt.Pages[pagenum].Panels[panelnum].Border != null)
            {
                // Border art picks Preview or Fullsize by the same 150 dpi threshold as the page
                // background; the two branches are otherwise identical.
                if (dpi <= 150)
                {
                    Bitmap border = new Bitmap(pt.Pages[pagenum].Panels[panelnum].Border.Preview);
                    // The copy is cover-resized to the panel size. Combine then draws the current
                    // panel first and the border over it, returns a new bitmap sized like the
                    // resized border, and disposes both inputs.
                    border = Resize(border, panelWidth, panelHeight, PixelFormat.Format32bppArgb);
                    panel = Combine(panel, new Rectangle(0, 0, panel.Width, panel.Height), border, new Rectangle(0, 0, border.Width, border.Height));
                    border.Dispose();
                    border = null;
                }
                else
                {
                    Bitmap border = new Bitmap(pt.Pages[pagenum].Panels[panelnum].Border.Fullsize);
                    border = Resize(border, panelWidth, panelHeight, PixelFormat.Format32bppArgb);
                    panel = Combine(panel, new Rectangle(0, 0, panel.Width, panel.Height), border, new Rectangle(0, 0, border.Width, border.Height));
                    border.Dispose();
                    border = null;
                }
                
            }
            if (pt.Pages[pagenum].Panels[panelnum].mi != null)
            {                
                // Loading by file name keeps the file open in GDI+ while this bitmap lives; the
                // first Resize below disposes it and so releases the file.
                Bitmap imgUser = new Bitmap(pt.Pages[pagenum].Panels[panelnum].mi.Filename);
                // FlipOrientation applies a 270-degree turn before the RotateContent turn and in
                // addition to it, so both settings combine.
                if (pt.Pages[pagenum].Panels[panelnum].FlipOrientation)
                {
                    imgUser.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                }

                // RotateContent is honoured only for exactly 90, 180 and 270; any other non-zero
                // value leaves the image as it is.
                if (pt.Pages[pagenum].Panels[panelnum].RotateContent != 0)
                {
                    switch (pt.Pages[pagenum].Panels[panelnum].RotateContent)
                    {
                        case 90:
                            {
                                imgUser.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                break;
                            }
                        case 180:
                            {
                                imgUser.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                break;
                            }
                        case 270:
                            {
                                imgUser.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                break;
                            }
                    }
                }

               
                // Black-and-white takes precedence: when both BlackAndWhite and SepiaTone are set,
                // only grayscale is applied.
                if (pt.Pages[pagenum].Panels[panelnum].Color != null)
                {
                    if (pt.Pages[pagenum].Panels[panelnum].Color.BlackAndWhite)
                    {
                        Utilities.ApplyGrayscale(imgUser);
                    }
                    else if (pt.Pages[pagenum].Panels[panelnum].Color.SepiaTone)
                    {
                        Utilities.ApplySepia(imgUser);
                    }
                }
                // Channel, contrast and brightness values are applied after the tone filter
                // whenever a Color block exists, even when no tone is chosen.
                if (pt.Pages[pagenum].Panels[panelnum].Color != null)
                {
                    Utilities.ApplyColorEnhancements(imgUser, pt.Pages[pagenum].Panels[panelnum].Color.Red, pt.Pages[pagenum].Panels[panelnum].Color.Green, pt.Pages[pagenum].Panels[panelnum].Color.Blue, pt.Pages[pagenum].Panels[panelnum].Color.Contrast, pt.Pages[pagenum].Panels[panelnum].Color.Brightness);
                }
                
                // CropScale values that the helper treats as equal to 1 stay at exactly 1.0, which
                // lets the second resize below be skipped.
                double CropScale = 1.0f;                
                if (!DoubleExt.Equals3DigitPrecision(pt.Pages[pagenum].Panels[panelnum].CropScale, CropScale))
                {
                    //its approximately different than 1.00, use aspect fit, then zoom
                    CropScale = pt.Pages[pagenum].Panels[panelnum].CropScale;
                }


                // The photo is cover-fitted to the panel first, then zoomed by CropScale. A
                // 2000x1000 photo in a 600x300 panel becomes 600x300, and a CropScale of 1.5 takes
                // it to 900x450.
                imgUser = Resize(imgUser, panelWidth, panelHeight, PixelFormat.Format32bppArgb);

                if(CropScale != 1.0f)
                {
                    imgUser = Resize(imgUser, (int)(imgUser.Width * CropScale), (int)(imgUser.Height * CropScale), PixelFormat.Format32bppArgb);
                }

                // CropCenterX and CropCenterY are the fractions of the zoomed photo that sit at
                // the panel center. With the 900x450 photo, a 600x300 panel and centers of 0.5, x
                // = 300 - 450 = -150 and y = 150 - 225 = -75, which shifts the photo up and left.
                double x = panel.Width * 0.5f - (pt.Pages[pagenum].Panels[panelnum].CropCenterX) * imgUser.Width;
                double y = panel.Height * 0.5f - (pt.Pages[pagenum].Panels[panelnum].CropCenterY) * imgUser.Height;
                // Combine draws the photo first at (x, y) at its own size, then draws the existing
                // panel (fill and border) over it. Those earlier layers therefore cover the photo
                // wherever they are not transparent. The result has the panel's size, and both
                // inputs are disposed.
                panel = Combine(imgUser, new Rectangle(0, 0, imgUser.Width, imgUser.Height), panel, new Rectangle((int)x,(int)y, panel.Width, panel.Height));
                imgUser.Dispose();
                imgUser = null;
            }
            if (pt.Pages[pagenum].Panels[panelnum].ColorBorder != null)
            {
                ProductColoredBorder cb = pt.Pages[pagenum].Panels[panelnum].ColorBorder;
                // Outline thickness is a fraction of the panel width, truncated to whole pixels:
                // panelWidth 600 and Width 0.1 give 60.
                int border = (int)(panelWidth * cb.Width);

                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(cb.BorderColor.Alpha, cb.BorderColor.Red, cb.BorderColor.Green, cb.BorderColor.Blue));

                //Create a pen so we can create an outine border around image.
                System.Drawing.Pen myPen = new System.Drawing.Pen(brush, (float)border);

                //Just for center aligning the border line
                int calc = (int)(border * 0.5f);


                // A pen stroke is centered on its path, so the rectangle is inset by half the
                // thickness to keep the whole stroke inside the panel. With a thickness of 60, the
                // path runs from 30 to 570 horizontally and the stroke covers 0 to 600.
                System.Drawing.Rectangle rectBorder = new System.Drawing.Rectangle(calc, calc, panelWidth - border, panelHeight - border);

                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(panel);

                g.DrawRectangle(myPen, rectBorder);
                g.Dispose();
                g = null;
                myPen.Dispose();
                myPen = null;
                brush.Dispose();
                brush = null;
            }
            if (pt.Pages[pagenum].Panels[panelnum].Calendar != null)
            {
                CalendarGrid cg = new CalendarGrid();

                // CalendarGrid draws the calendar onto this panel bitmap after the outline, with
                // the page and panel indexes passed along.
                cg.BuildCalendarGrid(panel, pt.Pages[pagenum].Panels[panelnum].Calendar, pagenum, panelnum, dpi);
                
            }
            if (pt.Pages[pagenum].Panels[panelnum].Text != null)
            {                
                // Bold and Italic are OR-ed into one FontStyle, so both can apply together.
                System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;

                if (pt.Pages[pagenum].Panels[panelnum].Text.Bold)
                {
                    fs = fs | System.Drawing.FontStyle.Bold;
                    
                }
                if (pt.Pages[pagenum].Panels[panelnum].Text.Italic)
                {
                    fs = fs | System.Drawing.FontStyle.Italic;
                }
                // The shadow uses fixed black at alpha 180 out of 255, whatever the text color is.
                var dropShadowBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(180, 0, 0, 0));
                var dropShadowFont = new System.Drawing.Font(pt.Pages[pagenum].Panels[panelnum].Text.FontFace, (float)pt.Pages[pagenum].Panels[panelnum].Text.FontSize, fs);
                
                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(pt.Pages[pagenum].Panels[panelnum].Text.Color.Alpha, pt.Pages[pagenum].Panels[panelnum].Text.Color.Red, pt.Pages[pagenum].Panels[panelnum].Text.Color.Green, pt.Pages[pagenum].Panels[panelnum].Text.Color.Blue));


                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(panel);
                System.Drawing.SizeF mSize;
                // The configured face, size and style form the base font handed to
                // CalendarGrid.AppropriateFont. The font it returns is used for both draws, and
                // the measured size comes back in mSize. The base font is disposed right after.
                System.Drawing.Font valueFont = CalendarGrid.AppropriateFont(g, 0.1f, 0.0f, new System.Drawing.Size(panel.Width, panel.Height), pt.Pages[pagenum].Panels[panelnum].Text.Text, dropShadowFont, out mSize);
                dropShadowFont.Dispose();
                dropShadowFont = null;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                System.Drawing.StringFormat sf = new System.Drawing.StringFormat();                
                sf.Alignment = System.Drawing.StringAlignment.Center;
                sf.LineAlignment = System.Drawing.StringAlignment.Center;

                // The shadow offset is 2 percent of the chosen point size and is added to pixel
                // coordinates: a 40-point font moves the shadow about 0.8 pixel right and down.
                float shadowOffset = valueFont.SizeInPoints - (valueFont.SizeInPoints * 0.98f);
                // The shadow is drawn before the main text so that the text covers it.
                if (pt.Pages[pagenum].Panels[panelnum].Text.DropShadow)
                {
                    g.DrawString(pt.Pages[pagenum].Panels[panelnum].Text.Text, valueFont, dropShadowBrush, new System.Drawing.PointF(((panel.Width * 0.5f) + shadowOffset), ((panel.Height * 0.5f) + shadowOffset)), sf);
                }
                // With both alignments centered, the given point is the middle of the text block,
                // which here is the panel center.
                g.DrawString(pt.Pages[pagenum].Panels[panelnum].Text.Text, valueFont, brush, new System.Drawing.PointF((panel.Width * 0.5f), (panel.Height * 0.5f)), sf);
                g.Dispose();
                g = null;
                sf.Dispose();
                sf = null;
                valueFont.Dispose();
                valueFont = null;
                brush.Dispose();
                brush = null;
                dropShadowBrush.Dispose();
                dropShadowBrush = null;
            }

            return panel;
        }



        /// <summary>
        /// Round-trips a GDI+ bitmap into a frozen WPF BitmapImage by saving it as BMP into memory.
        /// OnLoad caching makes EndInit decode the whole stream, which is why the using block can
        /// dispose the stream right afterwards.
        /// </summary>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memory = BitmapToMemoryStream(bitmap))
            {
                return MemoryStreamToBitmapImage(memory);
            }
        }
        /// <summary>
        /// Returns the stream positioned at its end after Save. The caller owns the stream and must
        /// rewind it before reading, as MemoryStreamToBitmapImage does.
        /// </summary>
        public static MemoryStream BitmapToMemoryStream(Bitmap image)
        {
            MemoryStream stream = new MemoryStream();

            image.Save(stream, ImageFormat.Bmp);
            return stream;
        }
        /// <summary>
        /// Rewinding is needed because streams arrive straight from Save or an encoder, positioned
        /// at their end. Freeze makes the image read-only, which lets WPF use it from threads other
        /// than the one that created it.
        /// </summary>
        public static BitmapImage MemoryStreamToBitmapImage(MemoryStream ms)
        {
            ms.Position = 0;

            BitmapImage result = new BitmapImage();
            result.BeginInit();
            result.StreamSource = ms;
            result.CacheOption = BitmapCacheOption.OnLoad;
            result.EndInit();
            result.Freeze();

            return result;
        }
        /// <summary>
        /// PNG-encodes a WriteableBitmap into a new stream, left positioned at its end; readers
        /// must reset Position first.
        /// </summary>
        static MemoryStream WriteableBitmapToMemoryStream(WriteableBitmap writeableBitmap)
        {
            MemoryStream memoryStream = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(writeableBitmap));
            encoder.Save(memoryStream);
            return memoryStream;
        }

        /// <summary>
        /// Rotates around the image center onto a canvas the same size as the input. Rotated
        /// corners that leave the canvas are cut off, and uncovered areas stay transparent. The
        /// input bitmap is not disposed.
        /// </summary>
        Bitmap RotateImage(Bitmap bmp, float angle)
        {
            //http://stackoverflow.com/a/4214605
            Bitmap returnBitmap = new Bitmap(bmp.Width, bmp.Height);

            using (Graphics graphics = Graphics.FromImage(returnBitmap))
            {
                // The halves use integer division. For an odd width of 5, the forward and back
                // shifts are both 2, since -5 / 2 truncates to -2, so the translations cancel
                // exactly.
                graphics.TranslateTransform((float)(bmp.Width / 2), (float)(bmp.Height / 2));
                graphics.RotateTransform(angle);
                graphics.TranslateTransform((float)(-bmp.Width / 2), (float)(-bmp.Height / 2));
                graphics.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
            }

            return returnBitmap;
        }
        /// <summary>
        /// Scales b to the new dimensions while keeping its aspect ratio, disposes b, and returns a
        /// new bitmap in pixel format pf. Without ForceFit the result covers the target box, with
        /// each side at least the requested size; with ForceFit it fits inside the box. Sizes are
        /// found by stepping the free side one pixel per loop iteration.
        /// </summary>
        public static Bitmap Resize(Bitmap b, int newwidth, int newheight, PixelFormat pf, bool ForceFit = false)
        {            
            double aspect = 1;
            double w, h;
            int bw = b.Width;
            int bh = b.Height;
            // A landscape source fixes the width at newwidth and derives the height; square and
            // portrait sources take the other branch, which fixes the height.
            if (bw > bh)
            {
                aspect = (double)bh / (double)bw;
                w = newwidth;
                h = (int)(w * aspect);
                // ForceFit lowers the width one pixel at a time until the height no longer exceeds
                // newheight: 2000x1000 into 800x300 starts at 800x400 and stops at 599x300.
                if (ForceFit)
                {
                    //forcefit math
                    //expand 
                    while (h > newheight)
                    {
                        h = w-- * aspect;
                    }

                    //shrink
                    while (w > newwidth)
                    {
                        h = w-- * aspect;
                    }
                }
                else
                {
                    // Cover fitting raises the width until the height reaches newheight. The
                    // post-increment leaves w one more than the width that produced h, so
                    // 3000x1500 into 1500x1200 ends at 2401x1200.
                    while (h < newheight)
                    {
                        h = w++ * aspect;
                    }
                }

            }
            else
            {
                // Square and portrait sources mirror this logic with the height fixed first. Under
                // ForceFit, 3000x4000 into 800x400 gives 300x400 at once. Cover fitting a
                // 1000x1000 photo into 600x300 raises the height until the width reaches 600 and
                // ends at 600x601.
                aspect = (double)bw / (double)bh;
                h = newheight;
                w = (int)(h * aspect);
                if (ForceFit)
                {
                    //forcefit math
                    //expand 
                    while (h > newheight)
                    {
                        w = h-- * aspect;
                    }
                    //shrink
                    while (w > newwidth)
                    {
                        w = h-- * aspect;
                    }
                }
                else
                {
                    while (w < newwidth)
                    {
                        w = h++ * aspect;
                    }
                }
            }
            // The computed doubles are truncated to whole pixels here.
            Bitmap bmp = new Bitmap((int)w, (int)h, pf);

            // Copying the source resolution carries its dpi metadata over, such as the 96 dpi that
            // LoadImageColorAndSized sets beforehand.
            bmp.SetResolution(b.HorizontalResolution, b.VerticalResolution);
            
            Graphics g = Graphics.FromImage(bmp);            
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // Explicit source and destination rectangles in pixels make the draw stretch to
            // exactly w by h, regardless of either bitmap's resolution.
            g.DrawImage(b, new Rectangle(0, 0, (int)w, (int)h), new Rectangle(0, 0, b.Width, b.Height), GraphicsUnit.Pixel);                
            g.Dispose();
            g = null;

            // The input is disposed here, so callers may use only the returned bitmap.
            b.Dispose();
            b = null;
            return bmp;
        }

        /// <summary>
        /// Copies the width-by-height rectangle at (x, y) out of b, disposes b and returns the
        /// copy. Negative offsets move to 0, and the size is cut back to what fits inside b: x 2000
        /// and width 1500 on a 2401-wide image give width 401.
        /// </summary>
        public static Bitmap Trim(Bitmap b, int x, int y, int width, int height)
        {
            if (x < 0)
            {
                x = 0;
            }
            if (y < 0)
            {
                y = 0;
            }
            if (width + x > b.Width)
            {
                width = b.Width - x;
            }
            if (height + y > b.Height)
            {
                height = b.Height - y;
            }
            // The crop is drawn into c, then copied again into a fresh bitmap before c is
            // released; the returned bitmap is that second copy.
            Bitmap c = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(c);
            g.DrawImage(b, new Rectangle(0, 0, width, height), x, y, width, height, GraphicsUnit.Pixel);
            g.Dispose();
            g = null;
            b.Dispose();
            b = null;

            b = new Bitmap(c);
            c.Dispose();
            c = null;
            return b;

        }
        /// <summary>
        /// Draws the sourceRect part of source into destRect on dest, stretching if the sizes
        /// differ and blending over existing pixels, then disposes source. dest is changed in place
        /// and returned as the same object.
        /// </summary>
        public static Bitmap Combineold(Bitmap source, Rectangle sourceRect, Bitmap dest, Rectangle destRect)
        {
            Graphics g = Graphics.FromImage(dest);

            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;            
            g.DrawImage(source, destRect, sourceRect.Left, sourceRect.Top, sourceRect.Width, sourceRect.Height, GraphicsUnit.Pixel);
            g.Dispose();
            g = null;

            source.Dispose();
            source = null;
            return dest;
        }

        /// <summary>
        /// Unlike Combineold, returns a new bitmap the size of dest and disposes both inputs.
        /// source is drawn first, at destRect's top-left and at its own pixel size. dest is then
        /// drawn over it from its own origin, cut to destRect's width and height, so dest ends on
        /// top and its opaque pixels hide source.
        /// </summary>
        public static Bitmap Combine(Bitmap source, Rectangle sourceRect, Bitmap dest, Rectangle destRect)
        {
            Bitmap dest1 = new Bitmap(dest.Width, dest.Height);
            Graphics g = Graphics.FromImage(dest1);

            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

            g.DrawImage(source, destRect.Left, destRect.Top, source.Width, source.Height);
            g.DrawImage(dest, new Rectangle(0, 0, destRect.Width, destRect.Height), 0, 0, destRect.Width, destRect.Height, GraphicsUnit.Pixel);

            g.Dispose();
            g = null;

            source.Dispose();
            source = null;

            dest.Dispose();
            dest = null;
            return dest1;
        }

        /// <summary>
        /// Master static method to blend two images, assuming destination is always alpha-enabled image
        /// </summary>
        /// <param name="source">Source must be the opaque (bottom) image when destination IS alpha-enabled</param>
        /// <param name="destination">Destination must be the alpha-enabled (top) image when destination IS alpha-enabled</param>
        /// <param name="x">horizontal location to blend destination image into source image</param>
        /// <param name="y">vertical location to blend destination image into source image</param>
        /// <param name="destIsAlpha">Specify whether destination image is transparent (32bit alpha channel)</param>
        /// <returns>32bit ARGB image blended together</returns>
        public static Bitmap AlphaBlendBitmaps(Bitmap source, Bitmap destination, int x, int y, bool destIsAlpha)
        {
            // Passes x and y on as the tack point.
            return AlphaBlendBitmaps(source, destination, new System.Drawing.Point(x, y), destIsAlpha);
        }

        /// <summary>
        /// Places source and destination on one canvas and returns it. The final conversion leaves
        /// the result as 24-bit RGB, so transparency does not survive. With destIsAlpha, the canvas
        /// has destination's size, source lies underneath with its origin at tack, and destination
        /// is drawn over the whole canvas. Otherwise a copy of destination is the canvas and source
        /// is drawn over it at tack. The caller's source ends up disposed in both branches;
        /// destination is never disposed.
        /// </summary>
        public static Bitmap AlphaBlendBitmaps(Bitmap source, Bitmap destination, System.Drawing.Point tack, bool destIsAlpha)
        {
            //compositing mode http://msdn.microsoft.com/en-us/library/system.drawing.drawing2d.compositingmode.aspx

            //variables
            Bitmap opaque; //opaque image
            Bitmap alpha; //alpha enable image
            Rectangle rec = new Rectangle(0, 0, source.Width, source.Height);

            // Converting source to 24-bit first drops its alpha, so it acts as an opaque backdrop.
            if (destIsAlpha)
            {
                //if destination is the top image, then destination bitmap must be Alpha Enable; if not convert to image
                //make a strip on the casing
                ConvertToPxf(ref source, PixelFormat.Format24bppRgb);

                //create new bitmap that is the same exact size as the destination image
                opaque = new Bitmap(destination.Width, destination.Height);
                rec = new Rectangle(0, 0, destination.Width, destination.Height);

                //create a blank graphics
                Graphics g = Graphics.FromImage(opaque);

                //set highest quality
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.CompositingMode = CompositingMode.SourceOver;

                //apply the image with offset zero
                int nx = tack.X * -1;
                int ny = tack.Y * -1;
                // Reading the source from (-tack.X, -tack.Y) puts source pixel (0, 0) at canvas
                // point tack. With tack (100, 50), the source starts 100 pixels right and 50 down,
                // and the canvas area left of or above it gets nothing from source.
                g.DrawImage(source, rec, nx, ny, rec.Width, rec.Height, GraphicsUnit.Pixel);
                g.Dispose();

                //create a new Alpha Enabled blank
                alpha = destination;
            }
            else
            {
                //if destination is the lower image, then want to create a new copy so original is not altered
                opaque = (Bitmap)destination.Clone();

                //source image is placed on top of opaque
                alpha = source;
            }



            //create a blank graphics
            Graphics gstarget = Graphics.FromImage(opaque);

            //set to high resolution
            gstarget.InterpolationMode = InterpolationMode.HighQualityBicubic;
            gstarget.CompositingMode = CompositingMode.SourceOver;

            // With destIsAlpha, destination covers the full canvas from (0, 0); otherwise source
            // is drawn at tack at its own size.
            if (destIsAlpha)
            {
                //portrait image, apply blank
                gstarget.DrawImage(alpha, rec, 0, 0, rec.Width, rec.Height, GraphicsUnit.Pixel);
            }
            else
            {
                //portrait destination, apply image as is
                gstarget.DrawImage(alpha, tack.X, tack.Y, alpha.Width, alpha.Height);
            }


            //release graphics
            gstarget.Dispose();

            //if the target was alpha enabled, and the source had an alpha, then we already created a new bitmap that was 32bit
            //we need to dispose of anything (image) that's not 24 bit.
            //if the target was not alpha enabled, then the source could have individual pixels that are transparent, so we need
            //to convert the target now to 32bit
            ConvertToPxf(ref opaque, PixelFormat.Format24bppRgb);

            //release blend
            source.Dispose();

            //don't release destination, as it could be variable coming in and that would alter source

            //retunr
            return opaque;
        }



        /// <summary>
        /// Replaces b with a copy in fmt and disposes the old bitmap, unless b already has fmt or
        /// reports DontCare; either way it returns b's original format. Graphics.FromImage rejects
        /// indexed formats, so fmt must be non-indexed.
        /// </summary>
        public static PixelFormat ConvertToPxf(ref Bitmap b, PixelFormat fmt)
        {
            PixelFormat oldfmt = b.PixelFormat;
            if (oldfmt != System.Drawing.Imaging.PixelFormat.DontCare && oldfmt != fmt)
            {
                //create "new" blank image with 24 bit rgb, if needed
                Bitmap bmpnew = new Bitmap(b.Width, b.Height, fmt);
                // The copy's resolution is set to 72 dpi regardless of the source.
                bmpnew.SetResolution(72, 72);

                //apply source image onto new image, pixel for pixel whatever its dpi
                Graphics g = Graphics.FromImage(bmpnew);
                // Width and height are given explicitly so the copy is pixel for pixel, not scaled
                // by a resolution difference.
                g.DrawImage(b, 0, 0, b.Width, b.Height);
                g.Dispose();
                b.Dispose();
                b = null;

                b = bmpnew;
            }
            return oldfmt;
        }

        /// <summary>
        /// Writes a channel-by-channel blend of baseImage and overlayImage into a new 32bpp ARGB
        /// bitmap, using the enable flags, levels and blend types in filterData. Both inputs keep
        /// their pixels and are not disposed. Pixels are paired by byte offset, so they match by
        /// (x, y) only when both images share a width. Blending stops at the end of the shorter
        /// buffer; the remaining base bytes are copied through unchanged.
        /// </summary>
        public Bitmap BlendImage(Bitmap baseImage,
                               Bitmap overlayImage,
                               BitmapFilterData filterData)
        {
            //http://www.codeproject.com/Articles/20881/Simple-C-Image-Filtering-Using-Built-in-Bitmap-Dat
            // Lock base image bits.
            BitmapData baseData = baseImage.LockBits(new Rectangle(0, 0,
                                      baseImage.Width, baseImage.Height),
                                      ImageLockMode.ReadWrite,
                                      PixelFormat.Format32bppArgb);
            // At 32 bits per pixel the stride equals the width times 4, so the buffer holds rows
            // back to back with no padding.
            Byte[] baseBytes = new Byte[baseData.Stride * baseData.Height];
            Marshal.Copy(baseData.Scan0, baseBytes, 0, baseBytes.Length);

            // Lock overlay image bits.
            BitmapData overlayData = overlayImage.LockBits(
                                              new Rectangle(0, 0,
                                              overlayImage.Width,
                                              overlayImage.Height),
                                              ImageLockMode.ReadOnly,
                                              PixelFormat.Format32bppArgb);
            Byte[] overlayBytes = new Byte[overlayData.Stride *
                                           overlayData.Height];
            Marshal.Copy(overlayData.Scan0, overlayBytes, 0,
                         overlayBytes.Length);



            // In Format32bppArgb memory each pixel is stored as blue, green, red, alpha, so i, i +
            // 1 and i + 2 are the color channels. The alpha byte at i + 3 is never touched and
            // keeps the base image's value.
            float srcBlue = 0.00f, srcGreen = 0.00f, srcRed = 0.00f;
            float ovrBlue = 0.00f, ovrGreen = 0.00f, ovrRed = 0.00f;

            // Image blending math formulas. Go through each image byte
            // array and set the new values for base image
            // add - (base + overlay)
            // subtract - (base - overlay)
            // avg - (base + overlay) / 2
            // ascend - (lower between base or overlay)
            // descend - (greater between base or overlay)

            for (int i = 0; i < baseBytes.Length &&
                 i < overlayBytes.Length;
                 i += 4)
            {
                // Careful - value must be limited to 0 - 255.
                srcBlue = (filterData.SourceBlueEnabled ?
                           (float)baseBytes[i] * filterData.SourceBlueLevel :
                           0.00f);
                srcGreen = (filterData.SourceGreenEnabled ?
                            (float)baseBytes[i + 1] * filterData.SourceGreenLevel :
                            0.00f);
                srcRed = (filterData.SourceRedEnabled ?
                          (float)baseBytes[i + 2] * filterData.SourceRedLevel :
                          0.00f);
                // A disabled channel contributes 0, and an enabled one is scaled by its level
                // before blending: a byte of 200 at level 0.5 becomes 100.
                ovrBlue = (filterData.OverlayBlueEnabled ?
                           (float)overlayBytes[i] * filterData.OverlayBlueLevel :
                           0.00f);
                ovrGreen = (filterData.OverlayGreenEnabled ?
                            (float)overlayBytes[i + 1] * filterData.OverlayGreenLevel :
                            0.00f);
                ovrRed = (filterData.OverlayRedEnabled ?
                          (float)overlayBytes[i + 2] * filterData.OverlayRedLevel :
                          0.00f);
                // Each result is clamped to 0..255 by CalculateColorComponentBlendValue before it
                // is written back into the base copy.
                baseBytes[i] = this.CalculateColorComponentBlendValue(srcBlue,
                               ovrBlue,
                               filterData.BlendTypeBlue);
                baseBytes[i + 1] = this.CalculateColorComponentBlendValue(srcGreen,
                                   ovrGreen,
                                   filterData.BlendTypeGreen);
                baseBytes[i + 2] = this.CalculateColorComponentBlendValue(srcRed,
                                   ovrRed,
                                   filterData.BlendTypeRed);
            }

            // Create new bitmap from filtered bytes and return.
            Bitmap newImage = new Bitmap(baseImage.Width, baseImage.Height,
                                         PixelFormat.Format32bppArgb);
            // The new bitmap has the base's width, height and format, so its stride matches and
            // the whole buffer goes across in one copy.
            BitmapData newData = newImage.LockBits(new Rectangle(0, 0,
                                                    newImage.Width,
                                                    newImage.Height),
                                                    ImageLockMode.WriteOnly,
                                                    PixelFormat.Format32bppArgb);
            Marshal.Copy(baseBytes, 0, newData.Scan0, baseBytes.Length);
            newImage.UnlockBits(newData);
            // The input locks are released only after the copy. Because the edits went into
            // managed arrays, baseImage itself keeps its original pixels.
            baseImage.UnlockBits(baseData);
            overlayImage.UnlockBits(overlayData);
            return newImage;
        }

        /// <summary>
        /// Combines one pair of channel values by blendType and clamps the result to a byte. Add
        /// sums the values, Subtract takes source minus overlay, Average halves the sum,
        /// AscendingOrder keeps the smaller and DescendingOrder the larger. An unlisted blend type
        /// yields 0.
        /// </summary>
        public Byte CalculateColorComponentBlendValue(float source,
                                                      float overlay,
                                                      ColorComponentBlendType blendType)
        {
            float tmpResult = 0.00f;
            Byte calcResult = 0;

            // Switch on blend type and set the formula.
            switch (blendType)
            {
                case ColorComponentBlendType.Add:
                    tmpResult = source + overlay;
                    break;
                case ColorComponentBlendType.Subtract:
                    tmpResult = source - overlay;
                    break;
                case ColorComponentBlendType.Average:
                    tmpResult = (source + overlay) / 2;
                    break;
                case ColorComponentBlendType.AscendingOrder:
                    tmpResult = (source > overlay ? overlay : source);
                    break;
                case ColorComponentBlendType.DescendingOrder:
                    tmpResult = (source < overlay ? overlay : source);
                    break;
                default:
                    break;
            }

            // Apply boundary bounding for color component calculation.
            if (tmpResult > 255)
            {
                // Out-of-range results saturate: Add of 200 and 100 gives 300, stored as 255, and
                // Subtract of 50 and 80 gives -30, stored as 0.
                calcResult = 255;
            }
            else if (tmpResult < 0)
            {
                calcResult = 0;
            }
            else
            {
                // In range, the fraction is truncated: Average of 100 and 51 is 75.5, stored as
                // 75.
                calcResult = (Byte)tmpResult;
            }

            return calcResult;
        }



        /// <summary>
        /// Reads the whole file into memory and decodes it from there, so the file itself is closed
        /// once read. When imageDimensions differ from the decoded size, or the pixel format is not
        /// 32bpp ARGB, the result is a stretched ARGB copy from GetArgbCopy. Otherwise the decoded
        /// bitmap is returned as is.
        /// </summary>
        public Bitmap LoadArgbBitmap(string filePath, System.Drawing.Size? imageDimensions = null)
        {
            //http://stackoverflow.com/questions/13023119/c-sharp-bitmap-requires-alpha-channel-to-be-32bit
            //http://social.msdn.microsoft.com/Forums/en/csharpgeneral/thread/330fcf21-22e0-4f4d-9789-91604c54c24a
            // GDI+ reads the stream for the bitmap's whole life, so it is held in memory and left open.
            Bitmap bitmap = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(filePath)));

            int width = bitmap.Width;
            int height = bitmap.Height;
            if (imageDimensions.HasValue)
            {
                width = imageDimensions.Value.Width;
                height = imageDimensions.Value.Height;
            }

            if ((bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb) || (bitmap.Width != width) || (bitmap.Height != height))
            {
                bitmap = GetArgbCopy(bitmap, width, height);
            }

            return bitmap;
        }
        /// <summary>   Creates an ARGB Format32bppArgb bitmap from an RGB bitmap</summary>
        /// <remarks>   Create a 32bpp ARGB image, no matter what the source is.
        /// </remarks>
        /// <param name="sourceImage">  Source image.</param>
        /// <returns>   The image as an rgb.</returns>

        public Bitmap GetArgbCopy(Bitmap sourceImage, int width, int height)
        {
            // Stretches the whole source onto a new width-by-height 32bpp ARGB canvas with no
            // aspect correction, so mismatched proportions distort. The source bitmap stays with
            // the caller.
            Bitmap bmpNew = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var gr = Graphics.FromImage(bmpNew))
            {
                gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                gr.DrawImage(sourceImage, new Rectangle(0, 0, bmpNew.Width, bmpNew.Height), new Rectangle(0, 0, sourceImage.Width, sourceImage.Height), System.Drawing.GraphicsUnit.Pixel);
                gr.Flush();
            }
            return bmpNew;
        }

        /// <summary>
        /// Loads the panel photo, applies FlipOrientation and a grayscale or sepia tone, and
        /// cover-fits the result to 1000x800. RotateContent and the color enhancements are not
        /// applied.
        /// </summary>
        public Bitmap LoadImage(ProductTemplate pt, int pagenum, int panelnum, int dpi)
        {
            // Resize disposes this file-backed bitmap, which releases the file that GDI+ holds
            // open while the bitmap lives.
            Bitmap imgUser = new Bitmap(pt.Pages[pagenum].Panels[panelnum].mi.Filename);


            if (pt.Pages[pagenum].Panels[panelnum].FlipOrientation)
            {
                imgUser.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
            }
            if (pt.Pages[pagenum].Panels[panelnum].Color != null)
            {
                if (pt.Pages[pagenum].Panels[panelnum].Color.BlackAndWhite)
                {
                    Utilities.ApplyGrayscale(imgUser);                    
                }
                else if (pt.Pages[pagenum].Panels[panelnum].Color.SepiaTone)
                {
                    Utilities.ApplySepia(imgUser);
                }
            }

            // Cover fitting makes the result at least 1000x800, and larger along one side when the
            // proportions differ: a 4000x2000 photo becomes 1601x800.
            imgUser = Resize(imgUser, 1000, 800, PixelFormat.Format32bppArgb);

            return imgUser;
        }

        /// <summary>
        /// Gets the resized image, Use only if the image is larger then required. 
        /// Don't use if image is smaller then required
        /// </summary>
        public Bitmap LoadImageColorAndSized(ProductTemplate pt, int pagenum, int panelnum, int maxw, int maxh, ref System.Windows.Point origSize)
        {
            // Loads the panel photo with the same orientation, rotation and color steps that
            // BuildTemplatePart applies, and reports its size at that point through origSize. It
            // then fits the photo inside maxw by maxh. ForceFit sizing starts from the target box,
            // so images smaller than the box are enlarged as well.
            Bitmap imgUser = new Bitmap(pt.Pages[pagenum].Panels[panelnum].mi.Filename);

            // Setting 96 dpi before any other step means Resize copies 96 dpi onto the returned
            // bitmap, whatever the file declared.
            imgUser.SetResolution(96, 96);

            if (pt.Pages[pagenum].Panels[panelnum].FlipOrientation)
            {
                imgUser.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
            }


            if (pt.Pages[pagenum].Panels[panelnum].RotateContent != 0)
            {
                switch (pt.Pages[pagenum].Panels[panelnum].RotateContent)
                {
                    case 90:
                        {
                            imgUser.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        }
                    case 180:
                        {
                            imgUser.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        }
                    case 270:
                        {
                            imgUser.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                        }
                }
            }


            if (pt.Pages[pagenum].Panels[panelnum].Color != null)
            {
                if (pt.Pages[pagenum].Panels[panelnum].Color.BlackAndWhite)
                {
                    Utilities.ApplyGrayscale(imgUser);

                }
                else if (pt.Pages[pagenum].Panels[panelnum].Color.SepiaTone)
                {
                    Utilities.ApplySepia(imgUser);
                }
            }
            if (pt.Pages[pagenum].Panels[panelnum].Color != null)
            {
                Utilities.ApplyColorEnhancements(imgUser, pt.Pages[pagenum].Panels[panelnum].Color.Red, pt.Pages[pagenum].Panels[panelnum].Color.Green, pt.Pages[pagenum].Panels[panelnum].Color.Blue, pt.Pages[pagenum].Panels[panelnum].Color.Contrast, pt.Pages[pagenum].Panels[panelnum].Color.Brightness);
            }
            // origSize gets the pixel dimensions after flips, rotation and color work but before
            // resizing. A 90-degree turn therefore swaps them: a 4000x3000 photo rotated 90
            // reports 3000x4000.
            origSize.X = imgUser.Width;
            origSize.Y = imgUser.Height;

            // ForceFit keeps the whole image inside the box: 4000x3000 into 800x800 gives 800x600.
            imgUser = Resize(imgUser, maxw, maxh, PixelFormat.Format32bppArgb, true);


            return imgUser;
        }

        /// <summary>
        /// Works like LoadImageColorAndSized without the grayscale, sepia and color enhancement
        /// steps. Orientation and RotateContent are applied, the size before resizing goes to
        /// origSize, and the result is fitted inside maxw by maxh.
        /// </summary>
        public Bitmap LoadImageAndSized(ProductTemplate pt, int pagenum, int panelnum, int maxw, int maxh, ref System.Windows.Point origSize)
        {
            Bitmap imgUser = new Bitmap(pt.Pages[pagenum].Panels[panelnum].mi.Filename);

            imgUser.SetResolution(96, 96);

            if (pt.Pages[pagenum].Panels[panelnum].FlipOrientation)
            {
                imgUser.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
            }


            if (pt.Pages[pagenum].Panels[panelnum].RotateContent != 0)
            {
                switch (pt.Pages[pagenum].Panels[panelnum].RotateContent)
                {
                    case 90:
                        {
                            imgUser.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        }
                    case 180:
                        {
                            imgUser.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        }
                    case 270:
                        {
                            imgUser.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                        }
                }
            }
            // The size is recorded after the quarter turns, so origSize matches the orientation of
            // the returned image.
            origSize.X = imgUser.Width;
            origSize.Y = imgUser.Height;

            imgUser = Resize(imgUser, maxw, maxh, PixelFormat.Format32bppArgb, true);

            return imgUser;
        }


    }
}
