// Stand-in for an attached camera or phone as Windows' portable-device API shows it (see
// PortableDeviceApi.cs): a folder on disk. The devices are the sub-folders of the folder named by
// the appSettings key PortableDeviceRoot (relative to the program's folder; default "Devices").
// A device's folders and the picture files in them are its objects: its top level, as a real
// device's, holds only folders (files right in its folder are not listed). device.txt in its
// folder may give name=, manufacturer=, model=, type= (WPD device type number) and thumbnails=no.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PortableDeviceTypesLib;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// One opened device: its content, properties and resources. Object IDs are paths inside the
    /// device folder with '\' between the parts, as a Windows file system gives them, matched
    /// without regard to case; "DEVICE" is the device itself.
    /// </summary>
    internal class FolderDevice : IPortableDeviceContent, IPortableDeviceProperties, IPortableDeviceResources
    {
        internal const int E_NOT_FOUND = unchecked((int)0x80070490);
        internal const int E_NOT_SUPPORTED = unchecked((int)0x80070032);
        internal const int E_ACCESSDENIED = unchecked((int)0x80070005);
        private const string DeviceObject = "DEVICE";
        private const uint OptimalBufferSize = 0x10000;
        private static readonly string[] PictureTypes = { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff", ".gif" };

        private readonly string folder;
        private readonly Dictionary<string, string> info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private FolderDevice(string folder)
        {
            this.folder = folder;
            string file = Path.Combine(folder, "device.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                {
                    info[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
        }

        internal static string[] List()
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["PortableDeviceRoot"] ?? "Devices");
            if (!Directory.Exists(root))
            {
                return new string[0];
            }
            return Directory.GetDirectories(root).Select(Path.GetFullPath).OrderBy(d => d, StringComparer.Ordinal).ToArray();
        }

        internal static FolderDevice Open(string deviceId)
        {
            if (!List().Contains(deviceId))
            {
                throw new COMException("No such device is attached.", E_NOT_FOUND);
            }
            return new FolderDevice(deviceId);
        }

        private string Info(string key, string fallback)
        {
            string value;
            return info.TryGetValue(key, out value) ? value : fallback;
        }

        private string PathOf(string objectId)
        {
            string path = folder;
            if (objectId != DeviceObject)
            {
                foreach (string part in objectId.Split('\\'))
                {
                    path = Directory.GetFileSystemEntries(path).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                    if (path == null)
                    {
                        throw new COMException("No object " + objectId + " on the device.", E_NOT_FOUND);
                    }
                }
            }
            return path;
        }

        #region IPortableDeviceContent
        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppEnum)
        {
            string path = PathOf(pszParentObjectID);
            IEnumerable<string> children = Directory.GetDirectories(path).OrderBy(p => p, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(path).Where(f => pszParentObjectID != DeviceObject && PictureTypes.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(p => p, StringComparer.Ordinal));
            string prefix = pszParentObjectID == DeviceObject ? "" : pszParentObjectID + "\\";
            ppEnum = new ObjectIDs(children.Select(c => prefix + Path.GetFileName(c)));
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void Transfer(out IPortableDeviceResources ppResources)
        {
            ppResources = this;
        }

        public void Cancel()
        {
            // Every call here completes before it returns, so there is nothing to cancel.
        }
        #endregion

        #region IPortableDeviceProperties
        public void GetSupportedProperties(string pszObjectID, out IPortableDeviceKeyCollection ppKeys)
        {
            ppKeys = new KeyCollection(ValuesOf(pszObjectID).Values.Keys);
        }

        /// <summary>
        /// A key the object lacks comes back as a VT_ERROR value.
        /// </summary>
        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            PortableDeviceValues all = ValuesOf(pszObjectID);
            if (pKeys == null)
            {
                ppValues = all;
                return;
            }
            PortableDeviceValues asked = new PortableDeviceValues();
            foreach (_tagpropertykey key in ((KeyCollection)pKeys).Keys)
            {
                object value;
                asked.Values[key] = all.Values.TryGetValue(key, out value) ? value : new ErrorWrapper(E_NOT_FOUND);
            }
            ppValues = asked;
        }

        public void SetValues(string pszObjectID, IPortableDeviceValues pValues, out IPortableDeviceValues ppResults)
        {
            throw new COMException("The device's objects are read-only.", E_ACCESSDENIED);
        }

        private PortableDeviceValues ValuesOf(string objectId)
        {
            string path = PathOf(objectId);
            PortableDeviceValues values = new PortableDeviceValues();
            Dictionary<_tagpropertykey, object> v = values.Values;
            if (objectId == DeviceObject)
            {
                v[Keys.DeviceFriendlyName] = Info("name", Path.GetFileName(folder));
                v[Keys.DeviceManufacturer] = Info("manufacturer", "Stand-in");
                v[Keys.DeviceModel] = Info("model", "Folder device");
                v[Keys.DeviceType] = uint.Parse(Info("type", "1"));
                v[Keys.ObjectName] = Path.GetFileName(folder);
                v[Keys.ObjectContentType] = Keys.FunctionalObject;
                return values;
            }
            bool isFolder = Directory.Exists(path);
            v[Keys.ObjectName] = isFolder ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            v[Keys.ObjectOriginalFileName] = Path.GetFileName(path);
            v[Keys.ObjectContentType] = isFolder ? Keys.Folder : Keys.Image;
            v[Keys.ObjectDateCreated] = File.GetCreationTime(path);
            v[Keys.ObjectDateModified] = File.GetLastWriteTime(path);
            return values;
        }
        #endregion

        #region IPortableDeviceResources
        /// <summary>
        /// The default resource is the picture file's bytes. The thumbnail resource is the
        /// picture scaled down to 160 pixels on its longer side, as JPEG, unless device.txt says
        /// thumbnails=no: then, as for any other resource, the call fails.
        /// </summary>
        public void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream)
        {
            string path = PathOf(pszObjectID);
            byte[] data;
            if (File.Exists(path) && key.Equals(Keys.ResourceDefault))
            {
                data = File.ReadAllBytes(path);
            }
            else if (File.Exists(path) && key.Equals(Keys.ResourceThumbnail) && !string.Equals(Info("thumbnails", "yes"), "no", StringComparison.OrdinalIgnoreCase))
            {
                data = Thumbnail(path);
            }
            else
            {
                throw new COMException("The object has no such resource.", E_NOT_SUPPORTED);
            }
            pdwOptimalBufferSize = OptimalBufferSize;
            ppStream = (IStream)NativeStream.Create(data);
        }

        private static byte[] Thumbnail(string path)
        {
            using (Image picture = Image.FromFile(path))
            {
                float scale = Math.Min(1f, 160f / Math.Max(picture.Width, picture.Height));
                using (Bitmap thumb = new Bitmap(picture, Math.Max(1, (int)(picture.Width * scale)), Math.Max(1, (int)(picture.Height * scale))))
                using (MemoryStream data = new MemoryStream())
                {
                    thumb.Save(data, ImageFormat.Jpeg);
                    return data.ToArray();
                }
            }
        }
        #endregion

        /// <summary>
        /// Hands out one ID a call, as the declaration in CommonTypes.cs takes; pcFetched is 0 at
        /// the end.
        /// </summary>
        private class ObjectIDs : IEnumPortableDeviceObjectIDs
        {
            private readonly Queue<string> ids;

            public ObjectIDs(IEnumerable<string> ids)
            {
                this.ids = new Queue<string>(ids);
            }

            public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
            {
                pcFetched = ids.Count > 0 && cObjects > 0 ? 1u : 0u;
                pObjIDs = pcFetched > 0 ? ids.Dequeue() : null;
            }
        }

        private class KeyCollection : IPortableDeviceKeyCollection
        {
            public readonly List<_tagpropertykey> Keys;

            public KeyCollection(IEnumerable<_tagpropertykey> keys)
            {
                Keys = new List<_tagpropertykey>(keys);
            }

            public void Add(ref _tagpropertykey key)
            {
                Keys.Add(key);
            }
        }

        /// <summary>
        /// The property keys and content types the device answers with, at the values the WPD
        /// headers publish.
        /// </summary>
        private static class Keys
        {
            private const string DeviceProperties = "26D4979A-E643-4626-9E2B-736DC0C92FDC";
            private const string ObjectProperties = "EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C";
            public static readonly _tagpropertykey DeviceManufacturer = Key(DeviceProperties, 7);
            public static readonly _tagpropertykey DeviceModel = Key(DeviceProperties, 8);
            public static readonly _tagpropertykey DeviceFriendlyName = Key(DeviceProperties, 12);
            public static readonly _tagpropertykey DeviceType = Key(DeviceProperties, 15);
            public static readonly _tagpropertykey ObjectName = Key(ObjectProperties, 4);
            public static readonly _tagpropertykey ObjectContentType = Key(ObjectProperties, 7);
            public static readonly _tagpropertykey ObjectOriginalFileName = Key(ObjectProperties, 12);
            public static readonly _tagpropertykey ObjectDateCreated = Key(ObjectProperties, 18);
            public static readonly _tagpropertykey ObjectDateModified = Key(ObjectProperties, 19);
            public static readonly _tagpropertykey ResourceDefault = Key("E81E79BE-34F0-41BF-B53F-F1A06AE87842", 0);
            public static readonly _tagpropertykey ResourceThumbnail = Key("C7C407BA-98FA-46B5-9960-23FEC124CFDE", 0);
            public static readonly Guid FunctionalObject = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
            public static readonly Guid Folder = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
            public static readonly Guid Image = new Guid("EF2107D5-A52A-4243-A26B-62D4176D7603");

            private static _tagpropertykey Key(string fmtid, uint pid)
            {
                _tagpropertykey key = new _tagpropertykey();
                key.fmtid = new Guid(fmtid);
                key.pid = pid;
                return key;
            }
        }
    }
}
