/*
 * Converts images between GDI+ bitmaps and WPF bitmap sources, and edits, rotates and resizes
 * them. Conversions go either through a GDI bitmap handle or through a PNG encoded into a memory
 * stream and decoded on the WPF side. Most color edits build a 5x5 ColorMatrix and redraw a bitmap
 * onto its own Graphics through ImageAttributes, which changes it in place. Gamma and sharpening
 * instead copy the bitmap's locked 24bpp buffer into a byte array, rewrite it and copy it back.
 * RotateFree works directly on the 32-bit pixel pointers of WriteableBitmaps, and both resize
 * methods return a new bitmap and dispose the one passed in.
 */
namespace Hot_Folder.Classes.Media_Control {
    using Black;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public class Utilities {
        /// <summary>
        /// Used by Bitmap2BitmapImage to release its handle. The handle GetHbitmap returns is a new
        /// GDI object that the caller must delete, so without this each conversion would leak one.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
        public static BitmapSource Bitmap2BitmapImage(System.Drawing.Bitmap bitmap) {
            IntPtr ptr = bitmap.GetHbitmap();
            try {
                // IntPtr.Zero means no palette, Int32Rect.Empty takes the whole bitmap, and the
                // empty sizing options keep its size. The result holds its own copy of the pixels,
                // which is why the finally block can delete the handle right away, even when this
                // call throws.
                return Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally {
                DeleteObject(ptr);
            }
        }
        /// <summary>
        /// Encodes the bitmap as PNG into memory and decodes it with the stream overload below.
        /// When called on a thread other than the application's UI thread, the decode runs there
        /// through a synchronous Dispatcher.Invoke. Returns null when the application has no
        /// dispatcher or when any step inside the try throws; a null bitmap throws
        /// ArgumentNullException instead.
        /// </summary>
        public static WriteableBitmap CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap) {
            if (bitmap == null) {
                throw new ArgumentNullException("bitmap");
            }
            if (System.Windows.Application.Current.Dispatcher == null) {
                return null;
            }
            try {
                using (System.IO.MemoryStream s = new System.IO.MemoryStream()) {
                    bitmap.Save(s, ImageFormat.Png);
                    // Save leaves the position at the end of the stream; without rewinding, the
                    // decoder would find no data.
                    s.Seek(0L, System.IO.SeekOrigin.Begin);
                    // The stream is handed to the UI thread while it is still open. Invoke blocks
                    // until decoding finishes, so the using block cannot dispose it too early.
                    if (InvokeRequired)
                        return (WriteableBitmap)System.Windows.Application.Current.Dispatcher.Invoke(new Func<System.IO.Stream, WriteableBitmap>(CreateBitmapSourceFromBitmap), DispatcherPriority.Normal, s);
                    else {
                        WriteableBitmap bit = CreateBitmapSourceFromBitmap(s);
                        s.Dispose();
                        return bit;
                    }
                }
            } catch (Exception) {
                // Any failure in saving, marshalling or decoding comes back as null, so callers
                // must check the result.
                return null;
            }
        }
        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the calling thread's dispatcher and creates one if
        /// that thread has none. So this is true on any thread other than the one owning
        /// Application.Current.
        /// </summary>
        private static bool InvokeRequired {
            get {
                return (Dispatcher.CurrentDispatcher != Application.Current.Dispatcher);

            }
        }
        /// <summary>
        /// OnLoad makes the decoder read every pixel now, which the callers depend on because they
        /// dispose the stream as soon as this returns. Single() throws unless the image has exactly
        /// one frame; a PNG written by Bitmap.Save has one. Freezing makes the bitmap read-only and
        /// usable from other threads. The Invoke path needs this, since the result is created on
        /// the UI thread and handed back to the calling thread.
        /// </summary>
        private static WriteableBitmap CreateBitmapSourceFromBitmap(System.IO.Stream stream) {
            var bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            WriteableBitmap writable = new WriteableBitmap(bitmapDecoder.Frames.Single());
            writable.Freeze();
            bitmapDecoder = null;
            return writable;
        }

        /// <summary>
        /// Same PNG round trip as CreateBitmapSourceFromBitmap, but it runs on the calling thread
        /// with no dispatcher check or error handling. The WriteableBitmap constructor copies bi's
        /// pixels while the stream is still open, so closing the stream afterwards does not affect
        /// the returned bitmap. Unlike the other conversion, the result is left unfrozen.
        /// </summary>
        public static BitmapSource ConvertToSource(System.Drawing.Image value) {
            System.IO.MemoryStream s = new System.IO.MemoryStream();
            value.Save(s, ImageFormat.Png);
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // Rewinds after Save so BitmapImage reads the PNG from its first byte.
            s.Seek(0L, System.IO.SeekOrigin.Begin);
            bi.StreamSource = s;
            bi.EndInit();
            bi.Freeze();
            WriteableBitmap bit = new WriteableBitmap(bi);
            s.Close();
            s.Dispose();
            s = null;
            return bit;
        }
        public static System.Drawing.Bitmap ConvertToBitmap(System.Windows.Media.Imaging.BitmapSource bitmapSource) {
            // The pixels are copied as they are, so any format but Bgr24 is first converted to
            // Bgra32, the memory layout of Format32bppArgb.
            if (bitmapSource.Format != System.Windows.Media.PixelFormats.Bgr24 && bitmapSource.Format != System.Windows.Media.PixelFormats.Bgra32)
                bitmapSource = new FormatConvertedBitmap(bitmapSource, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            var width = bitmapSource.PixelWidth;
            var height = bitmapSource.PixelHeight;
            var bytesPerPixel = (bitmapSource.Format.BitsPerPixel + 7) / 8;
            // Bgra32 bytes lie in memory as blue, green, red, alpha, the same order as
            // Format32bppArgb, so this default matches the converted source.
            var pf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            // Bgr24 stores three bytes per pixel in blue, green, red order, which is the memory
            // layout of Format24bppRgb.
            if (bitmapSource.Format == System.Windows.Media.PixelFormats.Bgr24) pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            // The new bitmap is 32bpp ARGB. When pf is 24bpp, LockBits hands back a buffer in that
            // format, and GDI+ converts it into the bitmap on UnlockBits.
            var bitmap = new Bitmap(width, height);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, pf);
            var region = new System.Windows.Int32Rect(0, 0, width, height);
            // CopyPixels writes each row at the locked buffer's stride, so the padding at the end
            // of each GDI+ row stays in place.
            bitmapSource.CopyPixels(region, data.Scan0, data.Height * data.Width * 4, data.Stride);
            bitmap.UnlockBits(data);
            bitmapSource.Freeze();
            bitmapSource = null;
            data = null;
            // Whatever DPI the source had, the result is marked 72 DPI; the pixel dimensions do
            // not change.
            bitmap.SetResolution(72, 72);
            return bitmap;
        }

        /// <summary>
        /// Draws the bitmap onto itself twice, first through the matrix named "bw_matrix" and then
        /// through "sepia_matrix", both fetched from ColorSettings. The second pass works on the
        /// output of the first. Drawing the full rectangle onto itself at the same size applies
        /// each matrix in place.
        /// </summary>
        public static void ApplySepia(Bitmap img) {
            ImageAttributes ia = new ImageAttributes();
            Rectangle rect = new Rectangle(0, 0, img.Width, img.Height);
            Graphics g = Graphics.FromImage(img);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            ColorMatrix cm = new ColorMatrix(ColorSettings.Get5x5Matrix("bw_matrix"));
            ia.SetColorMatrix(cm);
            g.DrawImage(img, rect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
            cm = new ColorMatrix(ColorSettings.Get5x5Matrix("sepia_matrix"));
            ia.SetColorMatrix(cm);
            g.DrawImage(img, rect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
            ia.Dispose();
            g.Dispose();
        }
        /// <summary>
        /// One pass through the "bw_matrix" ColorMatrix, the same as the first pass of ApplySepia.
        /// </summary>
        public static void ApplyGrayscale(Bitmap img) {
            ImageAttributes ia = new ImageAttributes();
            Rectangle rect = new Rectangle(0, 0, img.Width, img.Height);
            Graphics g = Graphics.FromImage(img);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            ColorMatrix cm = new ColorMatrix(ColorSettings.Get5x5Matrix("bw_matrix"));
            ia.SetColorMatrix(cm);
            g.DrawImage(img, rect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
            ia.Dispose();
            g.Dispose();
        }
        public static void ApplyGamma(Bitmap bmp, double red, double green, double blue) {
            // Gamma 1 maps every value to itself, so when all three are 1 the bitmap is left
            // untouched and is never locked.
            if (red == 1 && green == 1 && blue == 1) return;
            byte[] redGamma = CreateGammaArray(red);
            byte[] greenGamma = CreateGammaArray(green);
            byte[] blueGamma = CreateGammaArray(blue);

            // The lock always asks for 24bpp, whatever the bitmap's own format, so the loop below
            // can count on three bytes per pixel.
            BitmapData bitmapData = bmp.LockBits(new Rectangle(0, 0,
              bmp.Width, bmp.Height), ImageLockMode.ReadWrite,
              System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // The copy covers whole rows, padding included. For example, a 5-pixel-wide row holds
            // 15 bytes of pixels but has a stride of 16, because GDI+ pads rows to a multiple of
            // four bytes.
            int length = bitmapData.Stride * bmp.Height;
            byte[] bytes = new byte[length];

            IntPtr ptr = bitmapData.Scan0;

            // The loop edits a managed copy. The changes reach the bitmap only through the copy
            // back before UnlockBits.
            Marshal.Copy(ptr, bytes, 0, length);

            // Steps one 3-byte pixel at a time through each row of the locked 24bpp buffer,
            // leaving the row's padding alone. In memory a Format24bppRgb pixel is ordered blue,
            // green, red.
            for (int y = 0; y < bmp.Height; y++)
            for (int i = y * bitmapData.Stride; i < y * bitmapData.Stride + bmp.Width * 3; i += 3) {
                byte blueByte = bytes[i];
                byte greenByte = bytes[i + 1];
                byte redByte = bytes[i + 2];

                bytes[i] = blueGamma[blueByte];
                bytes[i + 1] = greenGamma[greenByte];
                bytes[i + 2] = redGamma[redByte];
            }

            Marshal.Copy(bytes, 0, ptr, length);

            bmp.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Builds a 256-entry lookup where entry i is 255 * (i/255)^(1/gamma), rounded by adding
        /// 0.5 before truncating and capped at 255. For gamma 2, entry 64 is 255 * sqrt(0.251) =
        /// 127.75, which becomes 128. So gammas above 1 brighten mid-tones and gammas below 1
        /// darken them, while entries 0 and 255 keep their values for any positive gamma.
        /// </summary>
        private static byte[] CreateGammaArray(double color) {
            byte[] gammaArray = new byte[256];
            for (int i = 0; i < 256; ++i) {
                gammaArray[i] = (byte)Math.Min(255,
                    (int)((255.0 * Math.Pow(i / 255.0, 1.0 / color)) + 0.5));
            }
            return gammaArray;
        }

        /// <summary>
        /// GDI+ treats a color as a row vector multiplied by the matrix, so output red is input red
        /// times a, plus input green times d, plus input blue times g. The weights sum to 1, so
        /// each channel c becomes (1 - s) * L + s * c, where L is the weighted luminance. At s = 0
        /// every channel becomes L, at s = 1 the matrix is the identity, and at s = 2 a channel
        /// becomes 2c - L.
        /// </summary>
        public static void ApplySaturation(System.Drawing.Bitmap bmp, float saturation) {
            //saturation 0 = gray; <1 lower saturation; >1 greater saturation
            const float rWeight = .3086f;
            const float gWeight = .6094f;
            const float bWeight = .0820f;

            float a = (1.0f - saturation) * rWeight + saturation;
            float b = (1.0f - saturation) * rWeight;
            float c = (1.0f - saturation) * rWeight;
            float d = (1.0f - saturation) * gWeight;
            float e = (1.0f - saturation) * gWeight + saturation;
            float f = (1.0f - saturation) * gWeight;
            float g = (1.0f - saturation) * bWeight;
            float h = (1.0f - saturation) * bWeight;
            float i = (1.0f - saturation) * bWeight + saturation;

            Graphics gr = Graphics.FromImage(bmp);
            ColorMatrix matr = new ColorMatrix( new float[][]{
                new float[] {a, b, c, 0.0f, 0.0f},
                new float[] {d, e, f, 0.0f, 0.0f},
                new float[] {g, h, i, 0.0f, 0.0f},
                new float[] {0.0f, 0.0f, 0.0f, 1.0f, 0.0f},
                new float[] {0.0f, 0.0f, 0.0f, 0.0f, 1.0f}
            });
            using (ImageAttributes attrs = new ImageAttributes()) {
                attrs.SetColorMatrix(matr, ColorMatrixFlag.Default, ColorAdjustType.Default);
                Rectangle r = new Rectangle(0, 0, bmp.Width, bmp.Height);
                gr.DrawImage(bmp, r, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attrs);
                attrs.Dispose();
            }
            gr.Dispose();
            gr = null;
        }
        /// <summary>
        /// The kiosk's form: one contrast and one brightness for all three channels.
        /// </summary>
        public static bool ApplyColorEnhancements(Bitmap img, int red, int green, int blue, int contrast, int brightness) {
            return ApplyColorEnhancements(img, red, green, blue, contrast, contrast, contrast, brightness, brightness, brightness);
        }
        /// <summary>
        /// Starts from the identity and multiplies in one matrix for each group of arguments that
        /// is not all zero: a per-channel offset, a per-channel scale and a per-channel brightness
        /// offset. Values are normalized so that 1 means 255. The return value tells whether any
        /// group was nonzero, and only then is the bitmap redrawn.
        /// </summary>
        public static bool ApplyColorEnhancements(Bitmap img, int red, int green, int blue, int cred, int cgreen, int cblue, int bred, int bgreen, int bblue ) {
            bool retval = false;
            float[][] cm = new float[][]{
                new float[]{1f, 0f, 0f, 0f, 0f},
                new float[]{0f, 1f, 0f, 0f, 0f},
                new float[]{0f, 0f, 1f, 0f, 0f},
                new float[]{0f, 0f, 0f, 1f, 0f},
                new float[]{0f, 0f, 0f, 0f, 1f}};

            if (red != 0 || green != 0 || blue != 0) {
                retval = true;
                // Each value divided by 100 goes into the matrix's last row, the row multiplied by
                // the constant 1 of the color vector, so it adds a fixed amount: red 20 adds 0.2,
                // about 51 levels.
                float RGB = red / 100f;
                float GGB = green / 100f;
                float BGB = blue / 100f;
                float OGB = 0;
                float[][] CB = new float[][]{
                    new float[]{1f, 0f, 0f, 0f, 0f},
                    new float[]{0f, 1f, 0f, 0f, 0f},
                    new float[]{0f, 0f, 1f, 0f, 0f},
                    new float[]{0f, 0f, 0f, 1f, 0f},
                    new float[]{RGB, GGB, BGB, OGB, 1f}};
                cm = MultiplyColorMatrices(cm, CB);
            }
            if (cred != 0 || cgreen != 0 || cblue != 0) {
                // Negating and then subtracting from 1 makes the scale 1 + c/100. Contrast 20
                // multiplies a channel by 1.2, contrast -50 by 0.5, and -100 sets it to zero. The
                // bottom row of CC also adds 0.001 to each channel.
                cred *= -1;
                cgreen *= -1;
                cblue *= -1;
                retval = true;
                float RC = 1 - (cred / 100f);
                float GC = 1 - (cgreen / 100f);
                float BC = 1 - (cblue / 100f);
                float[][] CC = new float[][]{
                    new float[]{RC, 0f, 0f, 0f, 0f},
                    new float[]{0f, GC, 0f, 0f, 0f},
                    new float[]{0f, 0f, BC, 0f, 0f}, 
                    new float[]{0f, 0f, 0f, 1, 0f}, 
                    new float[]{.001f, .001f, .001f, 0f, 1f}};
                cm = MultiplyColorMatrices(cm, CC);
            }
            if (bred != 0 || bgreen != 0 || bblue != 0) {
                retval = true;
                float BR = bred / 100f;
                float BG = bgreen / 100f;
                float BB = bblue / 100f;
                float[][] CB = new float[][]{
                    new float[]{1f, 0f, 0f, 0f, 0f},
                    new float[]{0f, 1f, 0f, 0f, 0f},
                    new float[]{0f, 0f, 1f, 0f, 0f},
                    new float[]{0f, 0f, 0f, 1f, 0f},
                    new float[]{BR, BG, BB, 0f, 1f}};
                // Because MultiplyColorMatrices puts the newer matrix first, a color gets this
                // brightness offset first, then the scale, then the color offset. For red 0.5 with
                // brightness 10 and contrast 20: (0.5 + 0.1) * 1.2 + 0.001 = 0.721, about 184 of
                // 255.
                cm = MultiplyColorMatrices(cm, CB);
            }
            // With all nine arguments zero, the bitmap is not touched and false is returned.
            if (retval) {
                ImageAttributes ia = new ImageAttributes();
                Rectangle rect = new Rectangle(0, 0, img.Width, img.Height);
                Graphics g = Graphics.FromImage(img);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                ia.SetColorMatrix(new ColorMatrix(cm));
                g.DrawImage(img, rect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
                ia.Dispose();
                g.Dispose();
            }
            return retval;
        }

        /// <summary>
        /// Computes the product f2 × f1: cell [y][x] is row y of f2 dotted with column x of f1, and
        /// that column is copied out first. GDI+ applies a matrix to a row-vector color on its
        /// left, so a color passed through the result goes through f2 before f1. Both arguments
        /// must be 5x5.
        /// </summary>
        private static float[][] MultiplyColorMatrices(float[][] f1, float[][] f2) {
            const int len = 5;
            
            // Empty matrix for return
            var mult = new float[len][];
            for (int i = 0; i < len; ++i)
                mult[i] = new float[len];

            var column = new float[len];
            for (int x = 0; x < len; ++x) {
                for (int y = 0; y < len; ++y) column[y] = f1[y][x];

                for (int y = 0; y < len; ++y) {
                    var row = f2[y];
                    float s = 0;
                    for (int j = 0; j < len; ++j) s += row[j] * column[j];
                    mult[y][x] = s;
                }
            }
            return mult;
        }

        /// <summary>
        /// Rotates by angle degrees, clockwise on screen for positive values, by inverse mapping:
        /// each destination pixel is turned into polar coordinates around the destination center
        /// and rotated to find where it came from in the source. With crop, the result keeps the
        /// source size and the corners that fall outside it are lost. Otherwise it grows to the
        /// rotated bounding box; for example, 100x100 at 45 degrees becomes 142x142. Destination
        /// pixels whose four source neighbours are not all inside the source are left as
        /// BitmapFactory.New made them.
        /// </summary>
        public static unsafe WriteableBitmap RotateFree(WriteableBitmap bmp, double angle, bool crop = true) {
            double alpha = -(Math.PI / 180) * angle;
            int x, y, oldX, oldY;
            int width;
            int height;
            using (BitmapContext context = bmp.GetBitmapContext()) {
                var oldWidth = context.Width;
                var oldHeight = context.Height;
                if (crop) {
                    width = oldWidth;
                    height = oldHeight;
                } else {
                    double angl = angle / 180 * Math.PI;
                    width = (int)Math.Ceiling(Math.Abs(Math.Sin(angl) * oldHeight) + Math.Abs(Math.Cos(angl) * oldWidth));
                    height = (int)Math.Ceiling(Math.Abs(Math.Sin(angl) * oldWidth) + Math.Abs(Math.Cos(angl) * oldHeight));
                }
                
                var oldMidWidth = oldWidth / 2;
                var oldMidHeight = oldHeight / 2;
                var midWidth = width / 2;
                var midHeight = height / 2;
                WriteableBitmap newBitmap = BitmapFactory.New(width, height);
                using (BitmapContext newContext = newBitmap.GetBitmapContext()) {
                    int* newData = newContext.Pixels;
                    int* oldData = context.Pixels;
                    // Rows are indexed as y times the width, one int per pixel, so each row is
                    // taken to have no padding.
                    int oldStride = context.Width;
                    for (y = 0; y < height; ++y)
                        for (x = 0; x < width; ++x) {
                            int X = x - midWidth;
                            // Y grows upward here, so Atan2 gives the usual counter-clockwise
                            // angle.
                            int Y = midHeight - y;
                            double r = Math.Sqrt(X * X + Y * Y);
                            double phi;
                            // Points straight above or below the center get their angle set
                            // directly. The exact center does not move, so it is copied from the
                            // source center.
                            if (X == 0) {
                                if (Y == 0) {
                                    newData[y * width + x] = oldData[oldMidHeight * oldStride + oldMidWidth];
                                    continue;
                                } else if (Y < 0)
                                    phi = 3 * Math.PI / 2;
                                else
                                    phi = Math.PI / 2;
                            } else
                                phi = Math.Atan2(Y, X);
                            // alpha is the negated angle, so this adds the rotation. At 90
                            // degrees, a destination pixel just right of center samples the source
                            // just above center.
                            phi -= alpha;
                            double xs = r * Math.Cos(phi);
                            double ys = r * Math.Sin(phi);
                            xs = xs + oldMidWidth;
                            ys = oldMidHeight - ys;
                            // Floor and ceiling give the four neighbours for bilinear sampling,
                            // and u and v are the fractional distances. On whole coordinates,
                            // floor and ceiling name the same pixel and the blend reduces to a
                            // copy.
                            oldX = (int)Math.Floor(xs);
                            oldY = (int)Math.Floor(ys);
                            int oldX1 = (int)Math.Ceiling(xs);
                            int oldY1 = (int)Math.Ceiling(ys);
                            if (oldX >= 0 && oldX1 >= 0 && oldX < oldWidth && oldX1 < oldWidth && oldY >= 0 &&
                                oldY1 >= 0 && oldY < oldHeight && oldY1 < oldHeight) {
                                double u = xs - oldX;
                                double v = ys - oldY;
                                unchecked {
                                    int i11 = oldData[oldY * oldStride + oldX];
                                    int i12 = oldData[oldY * oldStride + oldX1];
                                    int i21 = oldData[oldY1 * oldStride + oldX];
                                    int i22 = oldData[oldY1 * oldStride + oldX1];
                                    // Each int holds alpha in bits 24-31, then red, green and
                                    // blue. The mask removes the sign bits that the arithmetic
                                    // shift brings in when alpha is above 127.
                                    double Fa1 = (1 - u) * ((i11 >> 24) & 255) + u * ((i12 >> 24) & 255);
                                    double Fr1 = (1 - u) * ((i11 >> 16) & 255) + u * ((i12 >> 16) & 255);
                                    double Fg1 = (1 - u) * ((i11 >> 8) & 255) + u * ((i12 >> 8) & 255);
                                    double Fb1 = (1 - u) * ((i11 >> 0) & 255) + u * ((i12 >> 0) & 255);
                                    double Fa2 = (1 - u) * ((i21 >> 24) & 255) + u * ((i22 >> 24) & 255);
                                    double Fr2 = (1 - u) * ((i21 >> 16) & 255) + u * ((i22 >> 16) & 255);
                                    double Fg2 = (1 - u) * ((i21 >> 8) & 255) + u * ((i22 >> 8) & 255);
                                    double Fb2 = (1 - u) * ((i21 >> 0) & 255) + u * ((i22 >> 0) & 255);
                                    // Blends the two interpolated rows by v, then rounds each
                                    // channel; the checks below clamp it to 0-255.
                                    var R = (int)Math.Round((1 - v) * Fr1 + v * Fr2);
                                    var G = (int)Math.Round((1 - v) * Fg1 + v * Fg2);
                                    var B = (int)Math.Round((1 - v) * Fb1 + v * Fb2);
                                    var A = (int)Math.Round((1 - v) * Fa1 + v * Fa2);
                                    if (R < 0)
                                        R = 0;
                                    if (R > 255)
                                        R = 255;
                                    if (G < 0)
                                        G = 0;
                                    if (G > 255)
                                        G = 255;
                                    if (B < 0)
                                        B = 0;
                                    if (B > 255)
                                        B = 255;
                                    if (A < 0)
                                        A = 0;
                                    if (A > 255)
                                        A = 255;
                                    // Red, green and blue are scaled by (A + 1) / 256 before
                                    // packing. At A = 255, a channel of 200 stays 200 (200 * 256
                                    // >> 8); at A = 128, it becomes 100 (200 * 129 >> 8, 100.78
                                    // truncated).
                                    int a4 = A + 1;
                                    newData[y * width + x] = (A << 24) | //A
                                                             (((byte)((R * a4) >> 8) << 16)) | //R
                                                             (((byte)((G * a4) >> 8) << 8)) | //G
                                                             ((byte)((B * a4) >> 8)); //B
                                }
                            }
                        }
                    // Returning from inside both using blocks still releases both bitmap contexts.
                    return newBitmap;
                }
            }
        }

        /// <summary>
        /// Blends each pixel with a 5x5 sharpening kernel: output = strength * (kernel sum / 16) +
        /// (1 - strength) * original, clamped to 0-255. The kernel weights add up to 16 (-16 on the
        /// outer ring, 16 on the inner ring, 16 at the center), so a flat area gives 16p / 16 = p
        /// and stays unchanged. Strength 0 returns the original and strength 1 the fully filtered
        /// value. Results go to a separate array, so every pixel is computed from unchanged
        /// neighbours.
        /// </summary>
        public static void ApplySharpen(Bitmap sharpenImage, double strength) {

            int width = sharpenImage.Width;
            int height = sharpenImage.Height;

            double[,] filter = new double[,] 
            { 
                {-1, -1, -1, -1, -1},
                {-1, 2, 2, 2, -1},
                {-1, 2, 16, 2, -1},
                {-1, 2, 2, 2, -1},
                {-1, -1, -1, -1, -1} 
            };

            double factor = 1.0 - strength;
            double bias = strength / 16;

            System.Drawing.Color[,] result = new System.Drawing.Color[sharpenImage.Width, sharpenImage.Height];

            if (sharpenImage != null) {
                BitmapData bmData = sharpenImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                int stride = bmData.Stride;
                IntPtr Scan0 = bmData.Scan0;

                int nVal = stride * height;

                byte[] p = new byte[nVal];
                Marshal.Copy(Scan0, p, 0, nVal);

                // Only pixels at least two from each edge are processed. The 2-pixel border keeps
                // its values, and the modulo wrapping below never actually wraps.
                for (int x = 2; x < width - 2; x++) {
                    for (int y = 2; y < height - 2; y++) {

                        double red = 0.0;
                        double green = 0.0;
                        double blue = 0.0;

                        for (int filterX = 0; filterX < 5; filterX++) {
                            for (int filterY = 0; filterY < 5; filterY++) {

                                int imageX = (x - 2 + filterX + width) % width;
                                int imageY = (y - 2 + filterY + height) % height;

                                int i = imageY * bmData.Stride + 3 * imageX;

                                // The kernel is symmetric, so indexing it as [filterX, filterY]
                                // gives the same weight either way round.
                                red += p[i + 2] * filter[filterX, filterY];
                                green += p[i + 1] * filter[filterX, filterY];
                                blue += p[i] * filter[filterX, filterY];

                            }
                            // This sits inside the filterX loop, so result[x, y] is rewritten
                            // after each kernel column. The value that remains comes from the last
                            // pass, after all 25 taps.
                            int o = y * bmData.Stride + 3 * x;

                            int RED = Math.Min(Math.Max((int)(bias * red + factor * p[o + 2]), 0), 255);
                            int GREEN = Math.Min(Math.Max((int)(bias * green + factor * p[o + 1]), 0), 255);
                            int BLUE = Math.Min(Math.Max((int)(bias * blue + factor * p[o]), 0), 255);

                            result[x, y] = System.Drawing.Color.FromArgb(RED, GREEN, BLUE);
                        }
                    }
                }
                
                // Writes back only the processed interior; the border bytes in p are still the
                // ones copied out.
                for (int x = 2; x < width - 2; x++) {
                    for (int y = 2; y < height - 2; y++) {
                        int pos = y * bmData.Stride + 3 * x;
                        p[pos + 2] = result[x, y].R;
                        p[pos + 1] = result[x, y].G;
                        p[pos + 0] = result[x, y].B;
                    }
                }

                Marshal.Copy(p, 0, Scan0, nVal);

                sharpenImage.UnlockBits(bmData);
            }

        }

        /// <summary>
        /// Scales b keeping its aspect ratio, changing the sizes one pixel of width or height at a
        /// time. The landscape case starts from newwidth and the portrait or square case from
        /// newheight. With ForceFit, the size shrinks until both sides fit inside newwidth x
        /// newheight. Without it, the shorter side grows until it reaches its target, so the result
        /// covers the box. The source bitmap is disposed, so callers must not use b afterwards.
        /// </summary>
        public static System.Drawing.Bitmap Resize(System.Drawing.Bitmap b, int newwidth, int newheight, System.Drawing.Imaging.PixelFormat pf, bool ForceFit = false) {
            double ratio = 1;
            double width, height;

            int bwidth = b.Width;
            int bheight = b.Height;

            if (bwidth > bheight) {
                ratio = (double)bheight / (double)bwidth;
                width = newwidth;
                height = (int)(width * ratio);
                // Example: 400x300 into 200x200 gives 200x150 with ForceFit. Without ForceFit it
                // gives 268x200: width climbs until 267 * 0.75 = 200.25, and the post-increment
                // leaves it at 268.
                if (ForceFit) {
                    while (height > newheight)
                        height = (width--) * ratio;
                    while (width > newwidth)
                        height = (width--) * ratio;
                } else {
                    while (height < newheight)
                        height = (width++) * ratio;
                }
            } else {
                ratio = (double)bwidth / (double)bheight;
                height = newheight;
                width = (int)(height * ratio);
                if (ForceFit) {
                    while (height > newheight)
                        width = (height--) * ratio;
                    while (width > newwidth)
                        width = (height--) * ratio;
                } else {
                    while (width < newwidth)
                        width = (height++) * ratio;
                }
            }

            // The int casts truncate fractional sizes. The resolution is copied so the result has
            // the same DPI as the source.
            System.Drawing.Bitmap newimage = new System.Drawing.Bitmap((int)width, (int)height, pf);
            newimage.SetResolution(b.HorizontalResolution, b.VerticalResolution);
            System.Drawing.Graphics gi = System.Drawing.Graphics.FromImage(newimage);
            gi.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            gi.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            gi.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            gi.DrawImage(b, new System.Drawing.Rectangle(0, 0, (int)width, (int)height), new System.Drawing.Rectangle(0, 0, b.Width, b.Height), System.Drawing.GraphicsUnit.Pixel);

            gi.Dispose();
            gi = null;
            b.Dispose();
            b = null;
            return newimage;
        }
#region resize for a folder
        /// <summary>
        /// Returns a copy of b with the same width and twice the height, stretched vertically with
        /// high-quality bicubic drawing, and disposes b. The new bitmap uses b's pixel format.
        /// </summary>
        public static System.Drawing.Bitmap Resize600(System.Drawing.Bitmap b) {
            System.Drawing.Bitmap newimage = new System.Drawing.Bitmap(b.Width, b.Height * 2, b.PixelFormat);
            System.Drawing.Graphics gi = System.Drawing.Graphics.FromImage(newimage);
            gi.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            gi.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            gi.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            gi.DrawImage(b, new System.Drawing.Rectangle(0, 0, b.Width, b.Height * 2), new System.Drawing.Rectangle(0, 0, b.Width, b.Height), System.Drawing.GraphicsUnit.Pixel);

            gi.Dispose();
            gi = null;
            b.Dispose();
            b = null;
            return newimage;
        }
#endregion resize for a folder
    }
}
