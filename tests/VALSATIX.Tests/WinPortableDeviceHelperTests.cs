/*
 * Calls the static WinPortableDeviceHelper's DetectDevices, IndexFiles, GetThumbs and GetFile
 * against the device folders that StandInDevices builds. The "Devices" collection shares one
 * fixture, so those folders are built once, and relative output paths such as WPD\cam land in the
 * fixture's Work folder, which is the working directory. Types admits only .jpg and .png, which is
 * why DCIM/anim.gif never appears.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace VALSATIX.Tests
{
    /// <summary>
    /// The static WinPortableDeviceHelper's public calls against the stand-in devices.
    /// </summary>
    [Collection("Devices")]
    public class WinPortableDeviceHelperTests
    {
        private static readonly List<string> Types = new List<string> { ".jpg", ".png" };
        private readonly StandInDevices devices;

        public WinPortableDeviceHelperTests(StandInDevices devices)
        {
            this.devices = devices;
        }

        [Fact]
        public void DetectDevices_GivesEveryDeviceWithItsFriendlyName()
        {
            List<string> found = WinPortableDeviceHelper.DetectDevices();

            // The names come in folder order, Camera then Empty then Phone. Empty is listed here
            // even though it holds no picture folders.
            Assert.Equal(new[] { "Holiday Camera", "Empty", "Galaxy" }, found.Select(WinPortableDeviceHelper.GetDeviceFriendlyName));
        }

        [Fact]
        public void IndexFiles_FindsThePicturesOfTheAllowedTypesInEveryFolder()
        {
            var files = WinPortableDeviceHelper.IndexFiles(devices.DeviceId("Camera"), Types);

            // Pictures in subfolders such as 100CANON and Trip are included. IMG_0001.JPG is
            // reported as img_0001.jpg, so the allowed types match regardless of case.
            Assert.Equal(new[] { "beach.jpg", "cover.jpg", "img_0001.jpg", "img_0002.png" }, files.Select(f => f.imagename).OrderBy(n => n));
        }

        [Fact]
        public void GetThumbs_WritesA200PixelPreviewOfEachPicture()
        {
            var files = WinPortableDeviceHelper.IndexFiles(devices.DeviceId("Camera"), Types);

            var thumbs = WinPortableDeviceHelper.GetThumbs(devices.DeviceId("Camera"), files, "cam");

            Assert.Equal(4, thumbs.Count);
            // An entry for a file that does not exist produces no thumbnail, while the real
            // picture in files[0] still does.
            Assert.Single(WinPortableDeviceHelper.GetThumbs(devices.DeviceId("Camera"), new List<WinPortableDeviceHelper.ObjectInfo> { new WinPortableDeviceHelper.ObjectInfo { objid = "DCIM\\gone.jpg" }, files[0] }, "cam"));
            // The path is relative to the working directory and has the form
            // WPD\<prefix>\<name>_thumb<extension>, keeping the original extension's case.
            Assert.Equal(Path.Combine("WPD", "cam", "IMG_0001_thumb.JPG"), thumbs.Single(t => t.imagename == "img_0001.jpg").thumbpath);
            foreach (var thumb in thumbs)
            {
                using (Image image = Image.FromFile(thumb.thumbpath))
                {
                    // The longer side comes out at 200 pixels, whatever the picture's orientation.
                    Assert.Equal(200, System.Math.Max(image.Width, image.Height));
                }
            }
        }

        [Fact]
        public void GetFile_CopiesTheBytesUnderAFreeName()
        {
            string source = Path.Combine(devices.Root, "Camera", "DCIM", "IMG_0002.png");
            string first, second;

            Assert.True(WinPortableDeviceHelper.GetFile(devices.DeviceId("Camera"), "DCIM\\IMG_0002.png", out first, Types));
            Assert.True(WinPortableDeviceHelper.GetFile(devices.DeviceId("Camera"), "DCIM\\IMG_0002.png", out second, Types));

            // The second copy finds IMG_0002.png already taken, so it is saved as IMG_0002(1).png
            // under WPD\Import.
            Assert.Equal(new[] { "IMG_0002.png", "IMG_0002(1).png" }, new[] { first, second });
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine("WPD", "Import", second)));
        }
    }
}
