/*
 * Drives the WPD class the way the kiosk's device screen does. DetectDevices lists the devices,
 * OpenDevice selects one, GetFileList walks from the top level (null) into folders, and GetThumb
 * and GetImage write files under WPD\<friendly name> in the working directory. A device must be
 * opened before its files can be listed. The tests share the StandInDevices fixture through the
 * "Devices" collection.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using VALSATIX.Classes;
using Xunit;

namespace VALSATIX.Tests
{
    /// <summary>
    /// The kiosk's device screen: VALSATIX.Classes.WPD against the stand-in devices.
    /// </summary>
    [Collection("Devices")]
    public class WpdTests
    {
        private readonly StandInDevices devices;

        public WpdTests(StandInDevices devices)
        {
            this.devices = devices;
        }

        /// <summary>
        /// Opens the device, lists its top level, then lists the named folder and returns the named
        /// file from it, so that GetThumb and GetImage receive a file with its Parent set.
        /// </summary>
        private PortableDeviceFile Picture(WPD wpd, string device, string folder, string name)
        {
            wpd.OpenDevice(devices.DeviceId(device));
            // Passing null lists the device's top level.
            PortableDeviceFolder root = (PortableDeviceFolder)wpd.GetFileList(null);
            PortableDeviceFolder parent = (PortableDeviceFolder)wpd.GetFileList(root.Files.First(f => f.Name == folder));
            return (PortableDeviceFile)parent.Files.First(f => f.Name == name);
        }

        /// <summary>
        /// A device's top level holds only folders: Empty's picture beside them is not listed, so it
        /// counts as empty, and detecting raises no indexing event (the kiosk's handler wants an
        /// open object).
        /// </summary>
        [Fact]
        public void DetectDevices_ListsDevicesWithPictureFoldersByNameAndVendor()
        {
            WPD wpd = new WPD();
            int indexed = 0;
            // The handler only counts events. The test needs detecting to raise none.
            wpd.indexingobjectevent += (sender, count, total) => indexed++;
            var found = wpd.DetectDevices();

            Assert.Equal(0, indexed);
            // Both devices are reported as WPD_CAMERA, in folder order Camera then Phone.
            Assert.Equal(new[] { "Holiday Camera/Canon/WPD_CAMERA", "Galaxy/Samsung/WPD_CAMERA" },
                found.Select(d => d.Name + "/" + d.Vendor + "/" + d.DevType));
            Assert.Equal(devices.DeviceId("Camera"), found[0].DeviceID);
        }

        /// <summary>
        /// A device whose properties can't be read (its type is no number) is left out; the
        /// devices after it are still listed.
        /// </summary>
        [Fact]
        public void DetectDevices_SkipsADeviceThatFailsAndListsTheRest()
        {
            // Broken's device.txt gives a type that is not a number. The folder is deleted in
            // finally so that later tests in the shared collection never see it.
            string broken = Directory.CreateDirectory(Path.Combine(devices.Root, "Broken")).FullName;
            File.WriteAllText(Path.Combine(broken, "device.txt"), "type=camera\n");
            try
            {
                Assert.Equal(new[] { "Holiday Camera", "Galaxy" }, new WPD().DetectDevices().Select(d => d.Name));
                // WinPortableDeviceHelper leaves Broken out of its list as well, but, unlike WPD,
                // it still includes Empty.
                Assert.Equal(new[] { devices.DeviceId("Camera"), devices.DeviceId("Empty"), devices.DeviceId("Phone") }, WinPortableDeviceHelper.DetectDevices());
            }
            finally
            {
                Directory.Delete(broken, true);
            }
        }

        [Fact]
        public void GetFileList_ListsFoldersFirstThenPictureFilesOnly()
        {
            WPD wpd = new WPD();
            wpd.OpenDevice(devices.DeviceId("Camera"));

            PortableDeviceFolder root = (PortableDeviceFolder)wpd.GetFileList(null);
            // The top level shows only DCIM and Trip. The .thumbs folder is not listed.
            Assert.All(root.Files, f => Assert.IsType<PortableDeviceFolder>(f));
            Assert.Equal(new[] { "DCIM", "Trip" }, root.Files.Select(f => f.Name).OrderBy(n => n));

            PortableDeviceFolder dcim = (PortableDeviceFolder)wpd.GetFileList(root.Files.First(f => f.Name == "DCIM"));
            // DCIM lists the 100CANON folder first, then its two .jpg and .png pictures. anim.gif
            // is left out.
            Assert.Equal(3, dcim.Files.Count);
            Assert.Equal("100CANON", Assert.IsType<PortableDeviceFolder>(dcim.Files[0]).Name);
            Assert.Equal(new[] { "IMG_0001.JPG", "IMG_0002.png" }, dcim.Files.Skip(1).Select(f => f.Name).OrderBy(n => n));
            // Every entry's Parent is the very folder object that listed it.
            Assert.All(dcim.Files, f => Assert.Same(dcim, f.Parent));
            wpd.CloseCurrentDevice();
        }

        [Fact]
        public void GetThumb_WithoutThumbnailResource_ScalesThePictureTo200()
        {
            WPD wpd = new WPD();
            PortableDeviceFile file = Picture(wpd, "Camera", "DCIM", "IMG_0001.JPG");

            string thumb = wpd.GetThumb(file);

            // The thumbnail goes into a folder named after the device's friendly name, not its
            // folder name, and ThumbPath is set to the same relative path.
            Assert.Equal(Path.Combine("WPD", "Holiday Camera", "IMG_0001_thumb.JPG"), thumb);
            Assert.Equal(thumb, file.ThumbPath);
            using (Image image = Image.FromFile(thumb))
            {
                // Scaling keeps the aspect ratio. A 640x480 picture is scaled by 200/640 = 0.3125,
                // which gives 200x150.
                Assert.Equal(new Size(200, 150), image.Size);
            }
        }

        [Fact]
        public void GetThumb_OnSamsung_ScalesTheFullPictureEvenWithAThumbnailResource()
        {
            WPD wpd = new WPD();
            PortableDeviceFile file = Picture(wpd, "Phone", "DCIM", "IMG_0001.JPG");

            // The Phone device has no thumbnails=no line, yet its thumbnail is still the full
            // picture scaled down to 200x150.
            using (Image image = Image.FromFile(wpd.GetThumb(file)))
            {
                Assert.Equal(new Size(200, 150), image.Size);
            }
        }

        [Fact]
        public void GetImage_WritesTheFullPicture()
        {
            WPD wpd = new WPD();
            PortableDeviceFile file = Picture(wpd, "Camera", "DCIM", "IMG_0001.JPG");

            string full = wpd.GetImage(file);

            // The full picture keeps its own name without the _thumb suffix and stays 640x480.
            // FullPath records the same relative path.
            Assert.Equal(Path.Combine("WPD", "Holiday Camera", "IMG_0001.JPG"), full);
            Assert.Equal(full, file.FullPath);
            using (Image image = Image.FromFile(full))
            {
                Assert.Equal(new Size(640, 480), image.Size);
            }
        }
    }
}
