using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace VALSATIX.Tests
{
    /// <summary>
    /// Three device folders in the stand-in's default root ("Devices" beside the test assembly),
    /// and a fresh working folder for what the library writes:
    /// Camera ("Holiday Camera", Canon, no thumbnail resource): DCIM/IMG_0001.JPG (640x480),
    /// DCIM/IMG_0002.png, DCIM/anim.gif, DCIM/100CANON/cover.jpg, Trip/beach.jpg, .thumbs/;
    /// Phone ("Galaxy", Samsung, with thumbnails): DCIM/IMG_0001.JPG (640x480);
    /// Empty: its device.txt and stray.jpg beside it, which a device's top level does not list.
    /// </summary>
    public class StandInDevices
    {
        public string Root { get; private set; }
        public string Work { get; private set; }

        public StandInDevices()
        {
            Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices");
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Device("Camera", "name=Holiday Camera\nmanufacturer=Canon\nthumbnails=no\n");
            Picture("Camera/DCIM/IMG_0001.JPG", 640, 480, ImageFormat.Jpeg);
            Picture("Camera/DCIM/IMG_0002.png", 300, 400, ImageFormat.Png);
            Picture("Camera/Trip/beach.jpg", 120, 80, ImageFormat.Jpeg);
            Picture("Camera/DCIM/100CANON/cover.jpg", 100, 100, ImageFormat.Jpeg);
            Picture("Camera/DCIM/anim.gif", 50, 50, ImageFormat.Gif);
            Directory.CreateDirectory(Path.Combine(Root, "Camera", ".thumbs"));
            Device("Phone", "name=Galaxy\nmanufacturer=Samsung\n");
            Picture("Phone/DCIM/IMG_0001.JPG", 640, 480, ImageFormat.Jpeg);
            Device("Empty", "name=Empty\n");
            Picture("Empty/stray.jpg", 50, 50, ImageFormat.Jpeg);

            Work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valsatix-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.CurrentDirectory = Work;
        }

        public string DeviceId(string folder)
        {
            return Path.Combine(Root, folder);
        }

        private void Device(string folder, string info)
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Root, folder)).FullName, "device.txt"), info);
        }

        private void Picture(string path, int width, int height, ImageFormat format)
        {
            string file = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Bitmap picture = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(picture))
                {
                    g.Clear(Color.SteelBlue);
                    g.FillEllipse(Brushes.Orange, 0, 0, width / 2, height / 2);
                }
                picture.Save(file, format);
            }
        }
    }

    [CollectionDefinition("Devices")]
    public class DevicesCollection : ICollectionFixture<StandInDevices>
    {
    }
}
