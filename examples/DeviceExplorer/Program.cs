using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALSATIX.Classes;

namespace DeviceExplorer
{
    /// <summary>
    /// Does what the kiosk's device screen does with VALSATIX: finds the attached devices, opens
    /// the first, lists its root and its first folder, fetches each picture's thumbnail and full
    /// image, and closes the device. The files land under WPD/ in the current folder.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            WPD wpd = new WPD();
            List<DeviceData> devices = wpd.DetectDevices();
            foreach (DeviceData device in devices)
            {
                Console.WriteLine("Device {0} by {1} ({2}): {3}", device.Name, device.Vendor, device.DevType, device.DeviceID);
            }
            if (devices.Count == 0)
            {
                Console.WriteLine("No device with pictures is attached.");
                return 1;
            }

            wpd.OpenDevice(devices[0].DeviceID);
            PortableDeviceFolder root = (PortableDeviceFolder)wpd.GetFileList(null);
            Show(wpd, root);
            PortableDeviceFolder folder = root.Files.OfType<PortableDeviceFolder>().FirstOrDefault();
            if (folder != null)
            {
                Show(wpd, (PortableDeviceFolder)wpd.GetFileList(folder));
            }
            wpd.CloseCurrentDevice();
            Console.WriteLine("Files written under {0}.", Path.Combine(Directory.GetCurrentDirectory(), "WPD"));
            return 0;
        }

        static void Show(WPD wpd, PortableDeviceFolder folder)
        {
            Console.WriteLine("{0}:", folder.Name);
            foreach (PortableDeviceObject item in folder.Files)
            {
                PortableDeviceFile file = item as PortableDeviceFile;
                if (file == null)
                {
                    Console.WriteLine("  [folder] {0}", item.Name);
                    continue;
                }
                Console.WriteLine("  {0}  {1:yyyy-MM-dd HH:mm}  thumbnail {2}  image {3}", file.Name, file.Date, wpd.GetThumb(file), wpd.GetImage(file));
            }
        }
    }
}
