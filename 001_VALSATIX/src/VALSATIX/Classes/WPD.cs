/*
 * Talks to Windows Portable Devices through the PortableDeviceApi COM library. It lists attached
 * devices, opens one at a time and reads its identifying properties. It builds a tree of folder
 * and file objects filtered to image types and an ignore list, and copies thumbnails or full
 * images into a local WPD\<device name> folder. Every operation shares the single open device held
 * in pPortableDevice, pContent, pProperties and pPropValues, so OpenDevice must run before any
 * property, listing or transfer call. Folders load one level at a time: GetFileList(null) lists
 * the root and GetFileList(folder) fills that folder on demand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using PortableDeviceApiLib;
using _tagpropertykey = PortableDeviceApiLib._tagpropertykey;
using tag_inner_PROPVARIANT = PortableDeviceApiLib.tag_inner_PROPVARIANT;
using PortableDeviceTypesLib;

using VALSATIX.Classes;

namespace VALSATIX.Classes {
    public class WPD {
        /// <summary>
        /// Client name and version filled once in the constructor and handed to every Open call.
        /// </summary>
        IPortableDeviceValues pValues;
        PortableDevice pPortableDevice;
        IPortableDeviceContent pContent;
        IPortableDeviceProperties pProperties;
        /// <summary>
        /// Property set of the device object itself, loaded by OpenDevice; the device getters read
        /// only from it, so they describe the most recently opened device.
        /// </summary>
        IPortableDeviceValues pPropValues;
        PortableDeviceManager pdm;


        public event ThumbnailDownloadedEvent thumbdownloadevent;
        public event IndexingObjectsEvent indexingobjectevent;
        public event ObjectFoundEvent objectfoundevent;

        /// <summary>
        /// Set by OpenDevice; currentDeviceName, with any ':\' removed, becomes the local folder
        /// name under WPD for every download.
        /// </summary>
        private string currentDeviceID;
        private string currentDeviceName;
        /// <summary>
        /// Filled by DetectDevices; the same instance is cleared and refilled on each call, so a
        /// caller keeping the reference sees it change.
        /// </summary>
        public List<DeviceData> DeviceList;
        /// <summary>
        /// Decided per device in OpenDevice from the vendor string; makes WriteThumb fetch the full
        /// image and scale it instead of asking for the device thumbnail.
        /// </summary>
        private bool isSamsung = false;
        /// <summary>
        /// Initialisation method to create a new Portable Device instance
        /// </summary>
        public WPD() {
            pValues = (IPortableDeviceValues)(new PortableDeviceTypesLib.PortableDeviceValues());
            pPortableDevice = new PortableDeviceApiLib.PortableDevice();
            pdm = new PortableDeviceManager();
            pValues.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "TGWPD");
            pValues.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 2);
            pValues.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            pValues.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);
            // Only these four extensions pass the file filter in Enumerate, which compares them
            // with the lowercased file name, so entries must stay lowercase.
            allowedFileTypes.Add(".jpg");
            allowedFileTypes.Add(".bmp");
            allowedFileTypes.Add(".tif");
            allowedFileTypes.Add(".png");
            // Relies on IgnoreDirs already existing, which its field initialiser guarantees before
            // the constructor body runs.
            LoadIgnoreList();
        }
        /// <summary>
        /// Reads res\ignoredirs.txt relative to the current working directory, one folder name per
        /// line, added as is. Enumerate compares entries with the lowercased folder name, so only
        /// lowercase entries can match. A missing file leaves the list empty and lets every folder
        /// through.
        /// </summary>
        private void LoadIgnoreList() {
            if (System.IO.File.Exists("res\\ignoredirs.txt")) {
                System.IO.StreamReader file = System.IO.File.OpenText("res\\ignoredirs.txt");
                bool eof = false;
                while (!eof) {
                    string line = file.ReadLine();
                    if (line != null) {
                        IgnoreDirs.Add(line);
                    }
                    else {
                        eof = true;
                    }
                }
                file.Close();
            }
        }
        /// <summary>
        /// Resolves both paths to absolute form and accepts the path only if it equals the base or
        /// lies below it, ignoring case. Appending the separator before the prefix test stops a
        /// sibling such as WPDX from passing for WPD, and a name containing ..\ resolves outside
        /// and fails.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path) {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar);
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            return fullPath.Equals(basePath, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Method to detect any connected attached Portable Device
        /// </summary>
        /// <returns>A list of DeviceData objects containing fields about the devices</returns>
        public List<DeviceData> DetectDevices() {
            // The outer catch swallows failures of the manager itself, so the method then returns
            // whatever DeviceList holds at that point, possibly empty.
            try {
                if (DeviceList == null) {
                    DeviceList = new List<DeviceData>();
                }
                pdm.RefreshDeviceList();
                uint numDevices = 0;
                // The first call with a null array only reports the device count; the second fills
                // an array of exactly that size.
                pdm.GetDevices(null, ref numDevices);
                DeviceList.Clear();
                if (numDevices > 0) {
                    string[] deviceIds = new string[numDevices];
                    pdm.GetDevices(deviceIds, ref numDevices);
                    // Each device is opened, checked and closed again, so after detection no
                    // device is left open.
                    // A device that fails to open or to answer is left out, and the next one is
                    // still checked.
                    foreach (string id in deviceIds) {
                        try {
                            OpenDevice(id);
                            // A device is reported only when its type passes DeviceIsNotStorage
                            // and its root lists at least one image file or kept folder.
                            // IsDeviceEmpty does a shallow listing, which also replaces
                            // deviceRoot.
                            if (DeviceIsNotStorage() && !IsDeviceEmpty()) {
                                DeviceData data = new DeviceData();
                                data.DeviceID = id;
                                data.Name = GetDeviceFriendlyName();
                                data.Vendor = GetDeviceVendor();
                                data.DevType = GetDeviceType();
                                DeviceList.Add(data);

                            }
                        }
                        catch (Exception ex) {
                            Console.WriteLine("Exception: " + ex.Message);
                        }
                        finally {
                            CloseCurrentDevice();
                        }
                    }
                }
            }
            catch {

            }

            return DeviceList;
        }
        /// <summary>
        /// Method to have the current Portable Device instance open a connection to the Portable Device
        /// </summary>
        /// <param name="deviceid">String containing the ID of the device to connect to</param>
        /// <returns>Bool value indicating whether the device was successfully opened</returns>
        public bool OpenDevice(string deviceid) {
            bool result = true;
            currentDeviceID = deviceid;
            pPortableDevice.Open(currentDeviceID, pValues);
            pPortableDevice.Content(out pContent);
            pContent.Properties(out pProperties);
            pProperties.GetValues("DEVICE", null, out pPropValues);
            currentDeviceName = GetDeviceFriendlyName();
            string vendor = GetDeviceVendor();
            // The case-insensitive vendor test runs on every open, so the flag never carries over
            // from a previously opened device.
            if (vendor.ToLower().Contains("samsung")) {
                isSamsung = true;
            }
            else {
                isSamsung = false;
            }
            // Removes the two characters ':\' at their first position before the name is joined
            // into local paths; for example 'E:\' becomes 'E'.
            if (currentDeviceName.Contains(":\\")) {
                currentDeviceName = currentDeviceName.Remove(currentDeviceName.IndexOf(":\\"), 2);
            }
            return result;
        }
        /// <summary>
        /// Method to close a connection to the current Portable Device
        /// </summary>
        public void CloseCurrentDevice() {
            if (currentDeviceID != "") {
                if (pPortableDevice != null) {
                    pPortableDevice.Close();
                }
            }
            // Dropping the cached tree means the next GetFileList(null) rebuilds it from whichever
            // device is open then.
            deviceRoot = null;
        }
        /// <summary>
        /// Method to check whether the current device is a standard portable device, rather than a storage device mistaken as a portable device
        /// </summary>
        /// <returns>Bool value specifying whether the device contains a bool value stating it isn't a storage device</returns>
        private bool DeviceIsNotStorage() {
            bool result = false;
            tag_inner_PROPVARIANT pv = new tag_inner_PROPVARIANT();
            pPropValues.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_TYPE, out pv);
            PropVariant value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
            if (value.variantType == (ushort)VarEnum.VT_UI4) {
                uint type = (uint)value.longValue;
                if (type >= 0 && type <= 6) {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the raw type number cast to DeviceTypes, or 0 when the property is absent or not
        /// a VT_UI4.
        /// </summary>
        public DeviceTypes GetDeviceType() {
            uint type = 0;
            tag_inner_PROPVARIANT pv = new tag_inner_PROPVARIANT();
            pPropValues.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_TYPE, out pv);
            PropVariant value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
            if (value.variantType == (ushort)VarEnum.VT_UI4) {
                type = (uint)value.longValue;
            }
            return (DeviceTypes)type;
        }
        /// <summary>
        /// Prefers the friendly name and falls back to the object name when the first gives no
        /// text; the result is trimmed and is empty if neither holds a string.
        /// </summary>
        public string GetDeviceFriendlyName() {
            string name = "";
            tag_inner_PROPVARIANT pv = new tag_inner_PROPVARIANT();
            pPropValues.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_FRIENDLY_NAME, out pv);
            PropVariant value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
            if (value.variantType == (ushort)VarEnum.VT_LPWSTR) {
                name = Marshal.PtrToStringUni(value.pointerValue);
            }
            if (name == "") {
                pv = new tag_inner_PROPVARIANT();
                pPropValues.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_NAME, out pv);
                value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                if (value.variantType == (ushort)VarEnum.VT_LPWSTR) {
                    name = Marshal.PtrToStringUni(value.pointerValue);
                }
            }
            return name.Trim();
        }
        /// <summary>
        /// Prefers the manufacturer and falls back to the model, trimmed; OpenDevice uses this
        /// string to spot Samsung devices.
        /// </summary>
        public string GetDeviceVendor() {
            string name = "";
            tag_inner_PROPVARIANT pv = new tag_inner_PROPVARIANT();
            pPropValues.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_MANUFACTURER, out pv);
            PropVariant value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
            if (value.variantType == (ushort)VarEnum.VT_LPWSTR) {
                name = Marshal.PtrToStringUni(value.pointerValue);
            }
            if (name == "") {
                pv = new tag_inner_PROPVARIANT();
                pPropValues.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_MODEL, out pv);
                value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                if (value.variantType == (ushort)VarEnum.VT_LPWSTR) {
                    name = Marshal.PtrToStringUni(value.pointerValue);
                }
            }
            return name.Trim();
        }

        /// <summary>
        /// Lists the root one level deep. The device counts as empty when no tree comes back or the
        /// root holds no image file and no folder kept by the filters.
        /// </summary>
        public bool IsDeviceEmpty() {
            bool result = false;
            var root = GetFileList(null);
            if (root == null) {
                result = true;
            }
            else if (root is PortableDeviceFolder) {
                PortableDeviceFolder folder = root as PortableDeviceFolder;
                if (folder.Files.Count == 0) {
                    result = true;
                }
            }
            return result;
        }
        PortableDeviceFolder deviceRoot;
        private bool bNaviagate = true;
        List<string> allowedFileTypes = new List<string>();
        List<string> IgnoreDirs = new List<string>();
        /// <summary>
        /// With null it rebuilds the root and returns it, and with a folder it appends that
        /// folder's direct children and returns the same folder. A file argument is returned
        /// untouched. Listing is always shallow, so deeper folders stay empty until they are passed
        /// in themselves.
        /// </summary>
        public PortableDeviceObject GetFileList(PortableDeviceObject parent) {
            PortableDeviceFolder parentFolder = parent as PortableDeviceFolder;
            if (parent == null) {
                StartEnumerate(true);
            }
            else {
                if (parentFolder != null) {
                    Enumerate(ref pContent, parentFolder, true);
                }
            }
            if (parentFolder != null) {
                // DateTime.CompareTo yields -1, 0 or 1 and swapping -1 with 1 reverses it, giving
                // newest first. Folders carry DateTime.Now from WrapObject, so their dates reflect
                // listing time.
                parentFolder.Files.Sort(
                   delegate(PortableDeviceObject s1, PortableDeviceObject s2) {
                       int retval = s1.Date.CompareTo(s2.Date);
                       if (retval == -1) {
                           retval = 1;
                       }
                       else if (retval == 1) {
                           retval = -1;
                       }
                       return retval;
                   }
                   );
                // Same-type pairs compare equal; otherwise a folder in s1 gives 1, flipped to -1,
                // so folders sort ahead of files.
                parentFolder.Files.Sort(
                   delegate(PortableDeviceObject s1, PortableDeviceObject s2) {
                       int retval = -1;
                       if (s1.GetType() == s2.GetType()) {
                           retval = 0;
                       }
                       else if (s1 is PortableDeviceFolder) {
                           retval = 1;
                       }
                       if (retval == -1) {
                           retval = 1;
                       }
                       else if (retval == 1) {
                           retval = -1;
                       }
                       return retval;
                   }
                );
            }
            if (parent == null) {
                return deviceRoot;
            }
            return parent;
        }
        /// <summary>
        /// Method to initiate the enumeration of all the objects within the device to create a tree of portabledeviceobjects values
        /// </summary>
        private void StartEnumerate(bool shallow = false) {
            // DEVICE is the WPD device object ID, so enumerating its children yields the top-level
            // storages and folders.
            deviceRoot = new PortableDeviceFolder("DEVICE", "DEVICE", DateTime.Now);
            Enumerate(ref pContent, deviceRoot, shallow);

        }
        /// <summary>
        /// Walks the children of parent.ID one ID at a time until Next returns none, wraps each,
        /// and appends accepted items to parent.Files with Parent set. Files need a name ending in
        /// an allowed extension. Folders are dropped if their name starts with '.' or appears in
        /// IgnoreDirs, and objects WrapObject cannot read come back null and are skipped.
        /// </summary>
        private void Enumerate(ref IPortableDeviceContent content, PortableDeviceFolder parent, bool shallow = false) {
            IEnumPortableDeviceObjectIDs objectIds;
            content.EnumObjects(0, parent.ID, null, out objectIds);
            uint numFetched = 0;
            do {
                string objectID;
                objectIds.Next(1, out objectID, ref numFetched);
                if (numFetched > 0) {
                    PortableDeviceObject current = WrapObject(pProperties, objectID);
                    if (current != null) {
                        if (current is PortableDeviceFile) {
                            for (int y = 0; y < allowedFileTypes.Count; y++) {
                                if (current.Name.ToLower().EndsWith(allowedFileTypes[y])) {
                                    parent.Files.Add(current);
                                    current.Parent = parent;
                                    if (indexingobjectevent != null) {
                                        // Both counts passed are the running number of accepted
                                        // items in this folder.
                                        indexingobjectevent(null, parent.Files.Count, parent.Files.Count);
                                    }
                                    break;
                                }
                            }
                        }
                        else if (current is PortableDeviceFolder) {
                            // A folder named .thumbnails, for example, is skipped together with
                            // everything below it.
                            if (current.Name[0] != '.') {
                                bool ignore = false;
                                if (IgnoreDirs.Count > 0) {
                                    ignore = IgnoreDirs.Contains(current.Name.ToLower());
                                }
                                if (!ignore) {
                                    parent.Files.Add(current);
                                    current.Parent = parent;
                                    // Recursion happens only on a deep walk; a shallow call leaves
                                    // the subfolder's Files empty.
                                    if (!shallow) {
                                        Enumerate(ref content, (PortableDeviceFolder)current, shallow);
                                    }
                                }
                            }
                        }
                    }
                }
            } while (numFetched > 0);
        }
        /// <summary>
        /// Method to fetch an object and its details, from the device
        /// </summary>
        /// <param name="properties">IPortableDeviceProperties interface supplied by the current Portable Device Content</param>
        /// <param name="objectId">ID of the object to enumerate</param>
        /// <returns>A portabledeviceobject value containing all the associated details retrieved from the device</returns>
        static PortableDeviceObject WrapObject(IPortableDeviceProperties properties, string objectId) {
            try {
                DateTime date = DateTime.Now;
                string name = "";
                IPortableDeviceKeyCollection keys;
                properties.GetSupportedProperties(objectId, out keys);
                // The name and date keys are added to the supported set so GetValues returns them
                // wherever the device has them.
                keys.Add(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME);
                keys.Add(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_NAME);
                keys.Add(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_CREATED);
                keys.Add(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_MODIFIED);
                IPortableDeviceValues values;
                properties.GetValues(objectId, keys, out values);
                _tagpropertykey tPKEY = new _tagpropertykey();
                // The content type is read through this fixed property key and compared with the
                // two named GUIDs below; any other value makes the object a file.
                tPKEY.fmtid = new Guid(4016785677, 23768, 17274, 175, 252, 218, 139, 96, 238, 74, 60);
                tPKEY.pid = 7;
                Guid contentType;
                values.GetGuidValue(ref tPKEY, out contentType);
                Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid(669180818, 41233, 18656, 171, 12, 225, 119, 5, 160, 95, 133);
                Guid WPD_CONTENT_TYPE_FOLDER = new Guid(2582446432, 6143, 19524, 157, 152, 29, 122, 111, 148, 25, 33);
                if (contentType == WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT || contentType == WPD_CONTENT_TYPE_FOLDER) {
                    tag_inner_PROPVARIANT pv = new tag_inner_PROPVARIANT();
                    values.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_NAME, out pv);
                    PropVariant value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                    // A missing object name comes back as VT_ERROR, so the original file name is
                    // tried instead.
                    if (value.variantType == (ushort)VarEnum.VT_ERROR) {
                        values.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out pv);
                        value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                    }
                    if (value.variantType == (ushort)VarEnum.VT_LPWSTR) {
                        name = Marshal.PtrToStringUni(value.pointerValue);
                    }
                    // IDs that are drive paths take their last segment: E:\DCIM\Camera gives
                    // Camera, overriding any name read above.
                    if (objectId.Contains(":\\")) {
                        name = objectId.Substring(objectId.LastIndexOf('\\') + 1);
                    }
                    // An object with no usable name is labelled by its ID, so a folder name is
                    // empty only when its ID is.
                    if (name == null || name == "") {
                        name = objectId;
                    }
                    // Folders carry the current time rather than a date from the device.
                    return new PortableDeviceFolder(objectId, name, DateTime.Now);
                }
                else {
                    tag_inner_PROPVARIANT pv = new tag_inner_PROPVARIANT();
                    values.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out pv);
                    PropVariant value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                    if (value.variantType == (ushort)VarEnum.VT_LPWSTR) {
                        name = Marshal.PtrToStringUni(value.pointerValue);
                    }
                    pv = new tag_inner_PROPVARIANT();
                    values.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_CREATED, out pv);
                    value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                    // Creation date is preferred, then modification date, both OLE automation
                    // values converted with FromOADate; if neither is VT_DATE the file keeps the
                    // DateTime.Now set at the start.
                    if (value.variantType == (ushort)VarEnum.VT_DATE) {
                        date = DateTime.FromOADate(value.dateValue);
                    }
                    else {
                        pv = new tag_inner_PROPVARIANT();
                        values.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_MODIFIED, out pv);
                        value = PropVariantHelper.GetPropVariantFromTagPropVariant(pv);
                        if (value.variantType == (ushort)VarEnum.VT_DATE) {
                            date = DateTime.FromOADate(value.dateValue);
                        }
                    }
                    if (objectId.Contains(":\\")) {
                        name = objectId.Substring(objectId.LastIndexOf('\\') + 1);
                    }
                    // A file with no original name and no path-like ID gets an empty name, which
                    // the extension filter in Enumerate then rejects.
                    return new PortableDeviceFile(objectId, name, date);
                }
            }
            catch (Exception) {
            }
            return null;
        }
        /// <summary>
        /// Method to write the thumbnail from the device to the local storage
        /// </summary>
        /// <param name="content">PortableDeviceFile object containing all the details about the image that is to be thumb wrote</param>
        /// <returns>A string specifiying the full path to the thumbnail on the local storage</returns>
        public string GetThumb(PortableDeviceFile content) {
            string deviceFolder = Path.Combine("WPD", currentDeviceName);
            // A device name that resolves outside WPD, for example one containing ..\, makes the
            // method return null before any folder is created.
            if (!IsWithinFolder("WPD", deviceFolder)) {
                return null;
            }
            if (!Directory.Exists("WPD")) {
                Directory.CreateDirectory("WPD");
            }
            if (!Directory.Exists(Path.Combine("WPD", currentDeviceName))) {
                Directory.CreateDirectory(Path.Combine("WPD", currentDeviceName));
            }
            string result = null;
            bool invert = false;
            if (content.ID.ToLower().Contains("dcim") || content.ID.ToLower().Contains("pictures")) {
                invert = true;
            }
            // An ID containing a dot is treated as a file path and named from its last segment or
            // content.Name; other IDs go to the else branch.
            if (content.ID.Contains('.')) {
                string currentid = "";
                string path = "";
                if ((!invert) || (invert && (content.ID.ToLower().Contains("dcim") || content.ID.ToLower().Contains("pictures")))) {
                    if (content.ID.Contains('\\')) { //create a thumb name from an id path, not just a relative file name
                        currentid = content.ID.Substring(content.ID.LastIndexOf('\\') + 1);
                        // The split is at the first dot: IMG_0001.jpg becomes IMG_0001_thumb.jpg,
                        // and a.b.jpg becomes a_thumb.b.jpg.
                        path = currentid.Substring(0, currentid.IndexOf('.')) + "_thumb." + currentid.Substring(currentid.IndexOf('.') + 1);

                    }
                    else {
                        path = content.Name.Substring(0, content.Name.IndexOf('.')) + "_thumb." + content.Name.Substring(content.Name.IndexOf('.') + 1);
                    }
                    string newpath = Path.Combine("WPD", currentDeviceName, path);
                    if (!IsWithinFolder(deviceFolder, newpath)) {
                        return null;
                    }
                    // ThumbPath is assigned before the transfer, so it stays set even when writing
                    // fails and the method returns null.
                    content.ThumbPath = newpath;
                    IPortableDeviceResources resources;
                    pContent.Transfer(out resources);
                    if (WriteThumb(resources, content, newpath)) {
                        result = newpath;
                    }
                    resources = null;
                }
            }
            else {
                try {
                    // A name with no dot makes IndexOf return -1, so Substring throws; the catch
                    // below logs it and the method returns null.
                    string name = content.Name.Substring(0, content.Name.IndexOf('.')) + "_thumb." + content.Name.Substring(content.Name.IndexOf('.') + 1);
                    string newpath = Path.Combine("WPD", currentDeviceName, name);
                    if (!IsWithinFolder(deviceFolder, newpath)) {
                        return null;
                    }
                    content.ThumbPath = newpath;
                    IPortableDeviceResources resources;
                    pContent.Transfer(out resources);
                    if (WriteThumb(resources, content, newpath)) {
                        result = newpath;
                    }
                    resources = null;
                }
                catch (Exception ex) {
                    //sometimes if there is no filename and just a folder (MTP Protocol) this will almost certainly throw exception
                    Console.WriteLine("Exception: " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a stream on the device's thumbnail resource, copies it into memory and saves it as
        /// a bitmap at path. The full image is used instead for Samsung devices or when the
        /// thumbnail request throws, and such images are scaled so the longer side is 200 pixels.
        /// Returns false only when the stream is not a COM IStream; other failures throw to the
        /// caller.
        /// </summary>
        private bool WriteThumb(IPortableDeviceResources presources, PortableDeviceFile content, string path) {
            bool result = true;
            bool istb = true;
            PortableDeviceApiLib.IStream pIStream = null;
            uint optimalBuffer = 0;
            try {
                if (isSamsung) {
                    istb = false;
                    presources.GetStream(content.ID, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_DEFAULT, 0, ref optimalBuffer, out pIStream);
                }
                else {
                    presources.GetStream(content.ID, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_THUMBNAIL, 0, ref optimalBuffer, out pIStream);
                }
            }
            catch (Exception ex) {
                //for some return the getstream function returns an unsupported exception
                //use this as an indicator to choose luckier using the default resource option
                istb = false;
                // If this second request also fails, the exception leaves the method.
                presources.GetStream(content.ID, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_DEFAULT, 0, ref optimalBuffer, out pIStream);
            }
            MemoryStream fileData = new MemoryStream();
            // The library's stream is cast to the framework's ComTypes.IStream to use its Read
            // signature with a byte array and a pointer for the read count.
            System.Runtime.InteropServices.ComTypes.IStream comPtr = pIStream as System.Runtime.InteropServices.ComTypes.IStream;
            if (comPtr != null) {
                bool fetchdata = true;
                // Each Read asks for up to optimalBuffer bytes, the size the device suggested; the
                // count lands in a 4-byte unmanaged block freed after the loop, and a read of 0
                // bytes ends it.
                byte[] buffer = new byte[optimalBuffer + 1];
                IntPtr bytesRead = Marshal.AllocHGlobal(4);
                do {
                    comPtr.Read(buffer, (int)optimalBuffer, bytesRead);
                    int count = Marshal.ReadInt32(bytesRead);
                    if (count == 0) {
                        fetchdata = false;
                    }
                    else {
                        fileData.Write(buffer, 0, count);
                    }
                } while (fetchdata);
                Marshal.FreeHGlobal(bytesRead);
                fileData.Position = 0;
                Bitmap thumb = new Bitmap(fileData);
                if (!istb) {
                    int thumbwidth, thumbheight;
                    // Keeps the aspect ratio with the longer side at 200: a 4000x3000 image gives
                    // a ratio of 0.75 and a 200x150 thumbnail, while 3000x4000 gives 150x200.
                    if (thumb.Width > thumb.Height) {
                        float percentage = ((float)thumb.Height / thumb.Width);
                        thumbwidth = 200;
                        thumbheight = (int)(thumbwidth * percentage);
                    }
                    else {
                        float percentage = ((float)thumb.Width / thumb.Height);
                        thumbheight = 200;
                        thumbwidth = (int)(thumbheight * percentage);
                    }

                    Bitmap bmp = new Bitmap(thumbwidth, thumbheight);
                    using (Graphics gr = Graphics.FromImage(bmp)) {
                        gr.DrawImage(thumb, 0, 0, thumbwidth, thumbheight);
                    }
                    thumb.Dispose();
                    thumb = bmp;
                }
                thumb.Save(path);
                thumb.Dispose();
                fileData.Close();
                Marshal.ReleaseComObject(pIStream);
                Marshal.ReleaseComObject(comPtr);
                pIStream = null;
                comPtr = null;
            }
            else {
                result = false;
            }
            return result;

        }

        /// <summary>
        /// Follows the same path rules as GetThumb but keeps the original file name, records it in
        /// content.FullPath and writes the full image through WriteImage. Returns the local path or
        /// null.
        /// </summary>
        public string GetImage(PortableDeviceFile content) {
            string deviceFolder = Path.Combine("WPD", currentDeviceName);
            if (!IsWithinFolder("WPD", deviceFolder)) {
                return null;
            }
            if (!Directory.Exists("WPD")) {
                Directory.CreateDirectory("WPD");
            }
            if (!Directory.Exists(Path.Combine("WPD", currentDeviceName))) {
                Directory.CreateDirectory(Path.Combine("WPD", currentDeviceName));
            }
            string result = null;
            bool invert = false;
            if (content.ID.ToLower().Contains("dcim") || content.ID.ToLower().Contains("pictures")) {
                invert = true;
            }
            if (content.ID.Contains('.')) {
                string currentid = "";
                if ((!invert) || (invert && (content.ID.ToLower().Contains("dcim") || content.ID.ToLower().Contains("pictures")))) {
                    if (content.ID.Contains('\\')) { //create a file name from an id path, not just a relative file name
                        // For an ID such as E:\DCIM\IMG_0001.jpg the local file becomes
                        // WPD\<device name>\IMG_0001.jpg.
                        currentid = content.ID.Substring(content.ID.LastIndexOf('\\') + 1);
    
                    }
                    else {
                        currentid = content.Name;
                    }
                    string newpath = Path.Combine("WPD", currentDeviceName, currentid);
                    if (!IsWithinFolder(deviceFolder, newpath)) {
                        return null;
                    }
                    content.FullPath = newpath;
                    IPortableDeviceResources resources;
                    pContent.Transfer(out resources);
                    if (WriteImage(resources, content, newpath)) {
                        result = newpath;
                    }
                    resources = null;
                }
            }
            else {
                try {
                    string name = content.Name;
                    string newpath = Path.Combine("WPD", currentDeviceName, name);
                    if (!IsWithinFolder(deviceFolder, newpath)) {
                        return null;
                    }
                    content.FullPath = newpath;
                    IPortableDeviceResources resources;
                    pContent.Transfer(out resources);
                    if (WriteImage(resources, content, newpath)) {
                        result = newpath;
                    }
                    resources = null;
                }
                catch (Exception ex) {
                    //sometimes if there is no filename and just a folder (MTP Protocol) this will almost certainly throw exception
                    Console.WriteLine("Exception: " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the default resource into memory in the same way as WriteThumb, decodes it as a
        /// Bitmap and saves it at path at full size. A stream that is not a COM IStream gives
        /// false, and data GDI+ cannot decode makes the Bitmap constructor throw.
        /// </summary>
        private bool WriteImage(IPortableDeviceResources presources, PortableDeviceFile content, string path) {
            bool result = true;
            PortableDeviceApiLib.IStream pIStream = null;
            uint optimalBuffer = 0;
            try {
                presources.GetStream(content.ID, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_DEFAULT, 0, ref optimalBuffer, out pIStream);
            }
            catch (Exception ex) {
                // The catch repeats the identical request once, so a second failure leaves the
                // method.
                presources.GetStream(content.ID, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_DEFAULT, 0, ref optimalBuffer, out pIStream);
            }
            MemoryStream fileData = new MemoryStream();
            System.Runtime.InteropServices.ComTypes.IStream comPtr = pIStream as System.Runtime.InteropServices.ComTypes.IStream;
            if (comPtr != null) {
                bool fetchdata = true;
                byte[] buffer = new byte[optimalBuffer + 1];
                IntPtr bytesRead = Marshal.AllocHGlobal(4);
                do {
                    comPtr.Read(buffer, (int)optimalBuffer, bytesRead);
                    int count = Marshal.ReadInt32(bytesRead);
                    if (count == 0) {
                        fetchdata = false;
                    }
                    else {
                        fileData.Write(buffer, 0, count);
                    }
                } while (fetchdata);
                Marshal.FreeHGlobal(bytesRead);
                fileData.Position = 0;
     
                Bitmap image = new Bitmap(fileData);
                image.Save(path);
                image.Dispose();
                fileData.Close();
                Marshal.ReleaseComObject(pIStream);
                Marshal.ReleaseComObject(comPtr);
                pIStream = null;
                comPtr = null;
            }
            else {
                result = false;
            }
            return result;
        }
    }
}
