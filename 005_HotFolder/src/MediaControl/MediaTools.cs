using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MediaControl {
    class MediaTools {
        /// <summary>
        /// Load image data from a file
        /// </summary>
        /// <param name="filePath">The filepath to the image</param>
        public static byte[] LoadImageData(string filePath) {
            // Returns null when the file does not exist. Otherwise the whole file is read into
            // memory.
            if (File.Exists(filePath)) {
                FileStream fs = new FileStream(filePath,
                    FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                byte[] imageData = br.ReadBytes((int)fs.Length);
                br.Close(); fs.Close(); fs.Dispose(); br.Dispose();
                return imageData;

            }
            return null;
        }

        /// <summary>
        /// Save image data to a file
        /// </summary>
        /// <param name="filePath">The filen to save to</param>
        /// <param name="imageData">The image data</param>
        public static void SaveImageData(byte[] imageData, string filePath) {
            // FileMode.Create overwrites an existing file.
            FileStream fs = new FileStream(filePath,
                FileMode.Create, FileAccess.Write);
            BinaryWriter w = new BinaryWriter(fs);
            w.Write(imageData);
            w.Close(); fs.Close(); w.Dispose(); fs.Dispose();
        }

        /// <summary>
        /// Creates an bitmap image source from compressed image data
        /// (This code works for JPEG and PNG images in memory, but the
        /// same code can be easily modifed to handle a byte array of 
        /// other bitmaps.
        /// </summary>
        /// <param name="imageData">The bitmap in compressed format</param>
        /// <param name="decodePixelWidth">Zero or a valid pixel width</param>
        /// <param name="decodePixelHeight">Zero or a valid pixel height</param>
        /// <returns>A decompressed image usable for binding with WPF.</returns>
        public static ImageSource CreateImage(byte[] imageData, int decodePixelWidth, int decodePixelHeight) {
            if (imageData == null)
                return null;

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            // When only one of the two is set, WPF keeps the aspect ratio. A 4000x3000 image with
            // width 800 decodes to 800x600.
            if (decodePixelWidth > 0)
                bmp.DecodePixelWidth = decodePixelWidth;
            if (decodePixelHeight > 0)
                bmp.DecodePixelHeight = decodePixelHeight;
            // Save the image into a memory stream to avoid 
            // locking the file on disk
            bmp.StreamSource = new MemoryStream(imageData);
            bmp.CreateOptions = BitmapCreateOptions.None;
            bmp.CacheOption = BitmapCacheOption.Default;
            bmp.EndInit();
            // Clear the in-memory data as
            // it is no longer needed
            imageData = null;
            return bmp;
        }

        /// <summary>
        /// Returns an in-memory compressed formatted image
        /// This code is used to create an in-memory image format 
        /// similar to other loaded or captured media.
        /// </summary>
        /// <param name="image">The bitmap image to convert</param>
        /// <param name="preferredFormat">The image format to use</param>
        /// <returns>A byte array containing the image data</returns>
        public static byte[] GetEncodedImageData(ImageSource image, string preferredFormat) {
            byte[] data = null;
            BitmapEncoder encoder = null;

            // Expects an extension with its leading dot, for example ".PNG" or ".jpeg". Case is
            // ignored, and any other value leaves encoder null, so nothing is encoded and null is
            // returned.
            switch (preferredFormat.ToLower()) {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".wmp":
                    encoder = new WmpBitmapEncoder();
                    break;
            }

            // Returns null for an ImageSource that is not a BitmapSource.
            if (image is BitmapSource && encoder != null) {
                MemoryStream ms = new MemoryStream();
                encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                encoder.Save(ms);
                // Rewinds the stream, since after Save it sits at the end and the read would get
                // nothing.
                ms.Seek(0, SeekOrigin.Begin);
                data = new byte[ms.Length];
                BinaryReader r = new BinaryReader(ms);
                r.Read(data, 0, (int)ms.Length);
                r.Close();
                ms.Close();
                encoder = null;
            }
            return data;
        }

        public static void GetImageSizeFromDisk(string filename, ref double x, ref double y) {
            // Reads the pixel size of the first frame only. Any other frames are ignored.
            var frame = BitmapDecoder.Create(new Uri(filename, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.None).Frames[0];

            x = frame.PixelWidth;
            y = frame.PixelHeight;
            frame = null;
        }
    }
}
