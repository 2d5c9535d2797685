/*
 * A one-way WPF converter that turns a FileInfo into a small BitmapImage thumbnail, and yields
 * null when the file can't be read or decoded.
 */
using System;
using System.Windows.Data;
using System.IO;
using System.Windows.Media.Imaging;

namespace TorteNia.Classes.Converters
{
    [ValueConversion(typeof(String), typeof(BitmapImage))]
    public class FileImageConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The value must be a FileInfo. Any other type, including a string path, fails the
                // cast, and null is returned.
                FileInfo file = (FileInfo)value;

                BitmapImage biImg = new BitmapImage();
                biImg.BeginInit();
                // Only the width is set, so the decoder scales the height to keep the aspect
                // ratio.
                biImg.DecodePixelWidth = 150;
                // The bytes are read into memory first, so the image holds no open handle on the
                // file after loading.
                biImg.StreamSource = new MemoryStream(File.ReadAllBytes(file.FullName));
                biImg.EndInit();
                return biImg;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must be one-way, since converting back always throws.
            throw new NotImplementedException();
        }
        #endregion
    }
}
