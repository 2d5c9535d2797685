/*
 * Turns a media item's bitmap into the final printable image for one input. Package first makes a
 * working copy, auto-colour-adjusted when that setting is on. It then applies the stored colour,
 * saturation, sharpen and gamma values, and finally fits the photo into a matching border or crops
 * it to the input's mat size on white. Each layout step replaces _mediaItem.Bmp with a new bitmap
 * and disposes the one it replaces, so the steps must run in this order on the item's current
 * image.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

using Hot_Folder.Classes.Color_Settings;

using HotFolderPrint.Classes.InputManagement;
using HotFolderPrint.Classes.ImageFilters;

using Hot_Folder.Classes.Media_Control;
using HotFolderPrints.Commons;

namespace TorteNia.Classes.Packaging
{
    public class Packager
    {
        private TorteNia.Classes.MediaItems.MediaItem _mediaItem;
        private InputItem _input;
        private Border border;
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        internal Packager(TorteNia.Classes.MediaItems.MediaItem mItem, InputItem input)
        {
            this._mediaItem = mItem;
            this._input = input;
        }

        public void Package()
        {
            Bitmap newBit = null;

            if ( Settings.Instance.GetBool("EnableColorScience") )
            {
                // auto-color adjust
                newBit = BitmapFilter.AutoColorAdjust(_mediaItem.Bmp, ColorAdjustSource.Camera);
                // Without a working colour-science library the picture goes on unadjusted.
                if (newBit == null)
                {
                    newBit = _mediaItem.Bmp;
                }
            }
            else
            {
                // The original is cloned and then disposed, so newBit becomes the only copy and
                // the filters below work on it.
                newBit = (Bitmap)_mediaItem.Bmp.Clone();
                _mediaItem.Bmp.Dispose();
                _mediaItem.Bmp = null;
            }

            ColorMods cMods = new ColorMods();
            cMods.Load();

            // other manipulations
            Utilities.ApplyColorEnhancements(newBit, cMods.red, cMods.green, cMods.blue,
             cMods.cred, cMods.cgreen, cMods.cblue, cMods.bred, cMods.bgreen, cMods.bblue);

            Utilities.ApplySaturation(newBit, cMods.saturation);

            Utilities.ApplySharpen(newBit, cMods.sharpen);

            Utilities.ApplyGamma(newBit, cMods.gred, cMods.ggreen, cMods.gblue);

            // Hands the filtered pixels back to the item as a fresh clone and disposes the working
            // copy. When AutoColorAdjust returned null, newBit is the item's earlier bitmap, so
            // this releases that bitmap too.
            if (newBit != null)
            {
                this._mediaItem.Bmp = (Bitmap)newBit.Clone();
                newBit.Dispose();
            }

            BorderManager bm = BorderManager.Instance;

            // A null result means no border matches this input and rotation. The Help.png check is
            // an exact, case-sensitive comparison of the file name.
            border = bm.FindBorder(_input, _mediaItem.ExifRotation);

            if (border != null && !_mediaItem.ImgPath.Name.Equals("Help.png")) /* Border is not applied to the Help Graphic*/
            {
                this.Border();
            }
            else
            {
                this.StandardPackage();
            }
        }

        private void StandardPackage()
        {
            
            
            // Starts at the mat's size and swaps width and height when photo and mat differ in
            // orientation. For example, a 1000x1500 portrait on an 1800x1200 mat gives a 1200x1800
            // target. A square photo or mat never swaps.
            RectangleF rect = new RectangleF(0, 0, _input.Mat.Width, _input.Mat.Height);
            // swap
            if (_mediaItem.Bmp.Height > _mediaItem.Bmp.Width && _input.Mat.Width > _input.Mat.Height)
            {
                rect = new RectangleF(0, 0, rect.Height, rect.Width);
            }
            if (_mediaItem.Bmp.Width > _mediaItem.Bmp.Height && _input.Mat.Height > _input.Mat.Width)
            {
                rect = new RectangleF(0, 0, rect.Height, rect.Width);
            }
            // This is a hack to stop excess padding in the Help Screen.
            if (!_mediaItem.ImgPath.Name.Equals("Help.png"))
            {
                CenterCrop(rect);
            }
            // The 24-bit white background flattens any transparency onto white. The help graphic
            // is drawn at its own pixel size from the top-left corner, leaving white where it is
            // smaller than rect and clipped where it is larger.
            Bitmap padding = new Bitmap((int)rect.Width, (int)rect.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(padding);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.Clear(Color.White);

            if (!_mediaItem.ImgPath.Name.Equals("Help.png"))
            {
                g.DrawImage(_mediaItem.Bmp, new Point(0, 0));
            }
            else
            {
                g.DrawImage(_mediaItem.Bmp, new Rectangle(0, 0, _mediaItem.Bmp.Width, _mediaItem.Bmp.Height));
            }

            _mediaItem.Bmp.Dispose();
            _mediaItem.Bmp = (Bitmap)padding.Clone();

            g.Dispose();
            padding.Dispose();
        }

        /// <summary>
        /// Crops the photo to fill the border's Alpha window on a shell the size of the border,
        /// then draws the border file over it. Exceptions are logged here, so Package returns
        /// normally either way.
        /// </summary>
        private void Border()
        {
            Bitmap shell = null;
            Graphics g = null;
            try
            {
                // resize
                CenterCrop(border.Alpha);
                // After CenterCrop the photo is exactly the size of the Alpha window, while the
                // shell is the full border size.
                shell = new Bitmap(border.width, border.height);
                g = Graphics.FromImage(shell);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PageUnit = GraphicsUnit.Pixel;
                g.Clear(Color.White);
                // DrawImage with three points maps the photo's upper-left, upper-right and
                // lower-left corners, so rotating those corners about the window centre rotates
                // the whole photo. For Alpha 400x300 at (100,50), hW is 200, hH is 150 and the
                // origin moves to (300,200).
                if (border.Rotation != 0)
                {
                    // Points are defined relative to center point,
                    // then added to it during the draw
                    int hW = border.Alpha.Width / 2;
                    int hH = border.Alpha.Height / 2;
                    Point p0 = new Point(-hW, -hH);
                    Point p1 = new Point(hW, -hH);
                    Point p2 = new Point(-hW, hH);
                    Point[] points = { p0, p1, p2 };
                    points = RotatePointsAroundAngle(points, border.Rotation);

                    g.TranslateTransform(border.Alpha.X + hW, border.Alpha.Y + hH);
                    g.DrawImage(_mediaItem.Bmp, points);
                    _mediaItem.Bmp.Dispose();
                    _mediaItem.Bmp = (Bitmap)shell.Clone();
                    g.ResetTransform();
                }
                else
                {
                    g.DrawImage(_mediaItem.Bmp, border.Alpha);
                }


                
                // add canvas
                using (Bitmap canvas = new Bitmap(border.File.FullName))
                {
                    // The border file is drawn over the photo at full shell size, so the photo
                    // shows only where the border image is transparent.
                    g.DrawImage(canvas, new Rectangle(0, 0, border.width, border.height));
                }
                g.Dispose();

                _mediaItem.Bmp.Dispose();
                _mediaItem.Bmp = (Bitmap)shell.Clone();
                shell.Dispose();
            }
            catch(Exception e)
            {
                // On failure the item keeps whatever bitmap it had reached by then, for example
                // the cropped photo without its border.
                log.Warn("Border {0} not applied: {1}", border.File.FullName, e.Message);
                if (g != null) g.Dispose();
                if (shell != null) shell.Dispose();
            }
        }

        /// <summary>
        /// Cover-style fit: the larger of the two scale factors makes the photo fill dest, and the
        /// overflow is trimmed equally on both sides. The scale is worked out from OriginalWidth
        /// and OriginalHeight, not from the current bitmap's size. For example, a 3000x2000
        /// original into 1800x1800 gives factors 0.6 and 0.9, so 0.9 is used. The photo becomes
        /// 2700x1800 at x = -450, losing 450 pixels on each side.
        /// </summary>
        private void CenterCrop(RectangleF dest) 
        {
            // With scale 1 and offset 0, destinationRect equals scaledSize; other values zoom or
            // shift the photo by a fraction of its scaled size.
            float scaleX = 1.0f;  //<-- user change this
            float scaleY = 1.0f;  //<-- user change this
            float scaleFactor;
            float offsetX = 0.0f;  //<-- user change this
            float offsetY = 0.0f;  //<-- user change this

            float scaleX1 = dest.Width / _mediaItem.OriginalWidth;
            float scaleY1 = dest.Height / _mediaItem.OriginalHeight;

            if (scaleY1 > scaleX1)
                scaleFactor = scaleY1;
            else
                scaleFactor = scaleX1;

            RectangleF scaledSize = new RectangleF((dest.Width - _mediaItem.OriginalWidth * scaleFactor) * 0.5f,
                                                  (dest.Height - _mediaItem.OriginalHeight * scaleFactor) * 0.5f,
                                                  _mediaItem.OriginalWidth * scaleFactor,
                                                  _mediaItem.OriginalHeight * scaleFactor);

            RectangleF sizeWithScaleApplied = new RectangleF(scaledSize.X, scaledSize.Y, scaledSize.Width * scaleX, scaledSize.Height * scaleY);

            RectangleF destinationRect = new RectangleF((dest.Width - sizeWithScaleApplied.Width) * 0.5f + offsetX * sizeWithScaleApplied.Width,
                                                       (dest.Height - sizeWithScaleApplied.Height) * 0.5f + offsetY * sizeWithScaleApplied.Height,
                                                       sizeWithScaleApplied.Width,
                                                       sizeWithScaleApplied.Height);

            // The output is dest's size truncated to whole pixels, on a white background.
            Bitmap newBit = new Bitmap((int)dest.Width, (int)dest.Height);
            Graphics canvas = Graphics.FromImage(newBit);
            

            canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
            canvas.SmoothingMode = SmoothingMode.AntiAlias;
            canvas.PageUnit = GraphicsUnit.Pixel;
            
            canvas.Clear(System.Drawing.Color.White);

            canvas.DrawImage(_mediaItem.Bmp, destinationRect);
            

            // dispose and reset
            canvas.Dispose();
            _mediaItem.Bmp.Dispose();
            _mediaItem.Bmp = (Bitmap)newBit.Clone();
            newBit.Dispose();            
        }

        /// <summary>
        /// Rotates points around the origin
        /// </summary>
        /// <param name="incomingPoints">The points to rotate.</param>
        /// <param name="incomingAngle">The rotation angle in degrees.</param>
        /// <returns>Rotated points</returns>
        private Point[] RotatePointsAroundAngle(Point[] incomingPoints, double incomingAngle)
        {
            // After the sign flip the formulas give x' = x*cos a - y*sin a and y' = x*sin a +
            // y*cos a. That rotates by +a, which turns clockwise on screen because y points down.
            // At 90 degrees, (200,-150) becomes (150,200). The int cast truncates results toward
            // zero.
            incomingAngle *= -1;
            //Convert the angle of rotation from degrees to radians
            double angleInRadians = incomingAngle * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);

            Point[] returnPoints = new Point[incomingPoints.Length];

            for(int i=0; i < incomingPoints.Length; i++)
            {
                double xToUse = incomingPoints[i].X;
                double yToUse = incomingPoints[i].Y;
                returnPoints[i].X = (int)((xToUse * cosTheta) + (yToUse * sinTheta));
                returnPoints[i].Y = (int)((-xToUse * sinTheta) + (yToUse * cosTheta));
            }
            return returnPoints;
        }
    }
}
