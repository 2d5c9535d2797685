/*
 * Static helpers for image bytes. They read a whole file into a byte array, write one back, decode
 * bytes into a BitmapImage that can be scaled while decoding, encode a BitmapSource in a format
 * picked by file extension, and read the pixel size of a file's first frame. The methods share no
 * state and can be called in any order.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MediaControl
{
    class MediaTools
    {
        /// <summary>
        /// Loads the raw image data from the given file
        /// </summary>
        public static byte[] LoadImageData(string filePath)
        {
            // A missing file returns null rather than throwing; the stream length is cast to int
            // for the read.
            if (File.Exists(filePath))
            {
                FileStream uploadedFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                BinaryReader binStream = new BinaryReader(uploadedFileStream);
                byte[] imageData = binStream.ReadBytes((int)uploadedFileStream.Length);
                binStream.Close();
                binStream.Dispose();
                uploadedFileStream.Close();
                uploadedFileStream.Dispose();

                return imageData;
            }
            return null;
        }

        /// <summary>
        /// Saves image data to the given file
        /// </summary>
        public static void SaveImageData(byte[] imageData, string filePath)
        {
            // FileMode.Create replaces any existing file at the path.
            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            BinaryWriter binStream = new BinaryWriter(fs);
            binStream.Write(imageData);
            binStream.Close();
            fs.Close();
            binStream.Dispose();
            fs.Dispose();
        }

        /// <summary>
        /// Creates an imagesource from an array of bytes with the given dimmensions
        /// </summary>
        public static ImageSource CreateImage(byte[] imageData, int decodePixelWidth, int decodePixelHeight)
        {
            if (imageData == null)
            {
                return null;
            }
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            // A size of zero or less leaves that dimension unset; when only one is set, WPF scales
            // the other to keep the aspect ratio.
            if (decodePixelWidth > 0)
            {
                img.DecodePixelWidth = decodePixelWidth;
            }
            if (decodePixelHeight > 0)
            {
                img.DecodePixelHeight = decodePixelHeight;
            }
            // The MemoryStream wraps imageData directly and is left open for the bitmap to read.
            img.StreamSource = new MemoryStream(imageData);
            img.CreateOptions = BitmapCreateOptions.None;
            img.CacheOption = BitmapCacheOption.Default;
            img.EndInit();
            imageData = null;
            return img;
        }

        /// <summary>
        /// Encodes the image with the given format and returns it as an array of bytes
        /// </summary>
        public static byte[] GetEncodedImageData(ImageSource image, string preferredFormat)
        {
            byte[] imageData = null;

            BitmapEncoder encoder = null;
            // Matched case-insensitively against an extension that includes the dot, so ".JPG"
            // selects JPEG; an unlisted value leaves encoder null.
            switch (preferredFormat.ToLower())
            {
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
                default:
                    break;
            }
            // Only a BitmapSource is encoded, in a listed format. Any other ImageSource, such as a
            // DrawingImage, or format gives null.
            if (image is BitmapSource && encoder != null)
            {
                MemoryStream ms = new MemoryStream();
                encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                encoder.Save(ms);
                // Rewound so the reader copies the encoded bytes from the start.
                ms.Seek(0, SeekOrigin.Begin);
                imageData = new byte[ms.Length];
                BinaryReader binStream = new BinaryReader(ms);
                binStream.Read(imageData, 0, (int)ms.Length);
                binStream.Close();
                ms.Close();
                encoder = null;
            }
            return imageData;
        }

        /// <summary>
        /// Returns the first frame's size in pixels, not device-independent units; the path may be
        /// relative or absolute.
        /// </summary>
        public static void GetImageSizeFromDisk(string filename, ref double x, ref double y)
        {
            BitmapDecoder d = BitmapDecoder.Create(new System.Uri(filename, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.None);
            BitmapFrame bf = d.Frames[0];
            x = bf.PixelWidth;
            y = bf.PixelHeight;
            bf = null;
            d = null;
        }
    }
}
