/*
 * Reads Windows Portable Devices (WPD) through the PortableDeviceApi COM interop. It lists
 * attached devices, walks a device's object tree, and picks objects whose IDs or original file
 * names contain one of the allowed file-type strings. It writes thumbnails under a local WPD
 * folder and copies full files into WPD\Import. Each public method that talks to a device opens
 * its own connection with the same client-information values, gets the content, property and
 * transfer interfaces, does its work and closes the device at the end, so calls share no device
 * handle. StartEnumerate and the recursive Enumerate turn the device tree into a flat list of
 * object IDs, which becomes ObjectInfo records that GetThumbs and GetFile then work on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PortableDeviceApiLib;
using VALSATIX.Classes;
using System.IO;

namespace VALSATIX
{
    /// <summary>
    /// All members are static; apart from the two events and their subscribers no state is kept
    /// between calls.
    /// </summary>
    public static class WinPortableDeviceHelper
    {
        /// <summary>
        /// One record per matched device object, filled by IndexFiles, GetFileList and GetThumb;
        /// GetThumb updates the instance it is given and returns that same instance.
        /// </summary>
        public class ObjectInfo
        {
            /// <summary>
            /// The display name of the object; IndexFiles stores the lowercased last segment of a
            /// dotted ID, GetFileList the whole lowercased ID, and the no-extension paths the
            /// device's original file name.
            /// </summary>
            public string imagename;
            /// <summary>
            /// The device object ID exactly as the device returned it; it is the key passed to
            /// GetStream and GetValues, so it must not be lowercased or otherwise altered.
            /// </summary>
            public string objid;
            /// <summary>
            /// Taken from the object's date-created property when it is a VT_DATE, set to
            /// DateTime.Now when reading that property throws, and left as it was when the value
            /// has another variant type.
            /// </summary>
            public DateTime created;
            /// <summary>
            /// Relative local path of the thumbnail; it is assigned before the download starts, so
            /// it can name a file that was never written.
            /// </summary>
            public string thumbpath;
            public Object thumbContainer;
            public bool HasTC;
            public double XPos;
            public double YPos;
            public bool Selected;


            public ObjectInfo()
            { }
        }

        /// <summary>
        /// DeviceIsNotStorage uses only the first and last members, as an inclusive range of
        /// accepted type values.
        /// </summary>
        public enum DeviceTypes
        {
            WPD_GENERIC = 0,
            WPD_CAMERA = 1,
            WPD_MEDIA_PLAYER = 2,
            WPD_PHONE = 3,
            WPD_VIDEO = 4,
            WPD_PIM = 5,
            WPD_AUDIO_RECORDER = 6
        }

        /// <summary>
        /// Raised by GetThumbs after each item with (null, index, total); index is zero-based, so
        /// the last call carries total - 1.
        /// </summary>
        public static event ThumbnailDownloadedEvent thumbdownloadevent;
        /// <summary>
        /// Raised by IndexFiles once for every enumerated ID with (null, counter, total), the
        /// counter running from 0 to total - 1; GetFileList does not raise it.
        /// </summary>
        public static event IndexingObjectsEvent indexingobjectevent;

        /// <summary>
        /// Returns the IDs of the devices that pass DeviceIsNotStorage; a device that throws is left
        /// out. It returns null, not an empty list, when no device is attached, none qualifies, or
        /// the device list can't be read, so callers must check for null.
        /// </summary>
        public static List<string> DetectDevices()
        {
            List<string> devices = null;
            try
            {
                PortableDeviceManager manager = new PortableDeviceManager();
                uint count = 0;
                // A first GetDevices call with a null array only stores the number of devices in
                // count; the second call fills an array of exactly that size.
                manager.GetDevices(null, ref count);

                // With count 0 neither the array nor the loop is created, so devices stays null.
                if (count > 0)
                {
                    string[] deviceIdArray = new string[count];
                    manager.GetDevices(deviceIdArray, ref count);
                    // A device that throws is left out, and the devices after it are still checked.
                    foreach (String deviceid in deviceIdArray)
                    {
                        try
                        {
                            if (DeviceIsNotStorage(deviceid))
                            {

                                //here we can create and populate our devices
                                if (devices == null)
                                    devices = new List<string>();

                                devices.Add(deviceid);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Exception: " + e.Message);
                        }
                    }
                }
            }
            catch { }

            return devices;

        }

        /// <summary>
        /// Opens the device, reads WPD_DEVICE_TYPE from the root object and returns true only for a
        /// VT_UI4 value inside the DeviceTypes range 0 to 6. A value of another variant type or
        /// outside the range gives false, while failing COM calls throw to the caller.
        /// </summary>
        private static bool DeviceIsNotStorage(string deviceId)
        {
            bool ret = false;
            // These four client-information values (name, major 1, minor 0, revision 0) are handed
            // to Open; every method here that connects builds the same set.
            IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();

            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);

            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            device.Open(deviceId, values);

            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            try
            {
                // "DEVICE" is the object ID of the root object, whose properties describe the
                // device itself rather than any stored content.
                pContentProperties.GetValues("DEVICE", null, out pDevProper);

               // Get the device type
                tag_inner_PROPVARIANT devTypeProperty = new tag_inner_PROPVARIANT();

                PropVariant prop;
                pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_TYPE, out devTypeProperty);
                prop = PropVariantHelper.GetPropVariantFromTagPropVariant(devTypeProperty);
                if (prop.variantType == (int)PropVariantType.VT_UI4)
                {
                        // The type is read from longValue and cast to UInt32, so with a lower
                        // bound of 0 only the upper limit of 6 can reject it; for example 3 passes
                        // and 7 fails.
                        UInt32 d = (UInt32)prop.longValue;
                        if ( d >= (UInt32)WinPortableDeviceHelper.DeviceTypes.WPD_GENERIC && d <= (UInt32)WinPortableDeviceHelper.DeviceTypes.WPD_AUDIO_RECORDER) {
                            //this is a camera, phone, video player... I want it!
                            ret = true;
                        }
                }
            }
            finally
            {
                // The device is closed even when a call above throws; the exception then goes to
                // the caller, which is the catch in DetectDevices.
                device.Close();
            }
            
            return ret;
        }

        /// <summary>
        /// Gets the friendly name of the device using the device ID
        /// </summary>
        /// <param name="deviceId">The PnPDeviceID of the device</param>
        /// <returns>The friendly name of the device</returns>
        public static string GetDeviceFriendlyName(string deviceId)
        {
            // ret starts empty, so a name property that is not a string comes back as an empty
            // string.
            string ret = "";
            IPortableDeviceValues values = (IPortableDeviceValues)new  PortableDeviceTypesLib.PortableDeviceValues();

            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);

            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            // Exceptions from Open or the property calls are not caught here and reach the caller.
            device.Open(deviceId, values);

          
            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            pContentProperties.GetValues("DEVICE", null, out pDevProper);

            // Get the device friendly name
            tag_inner_PROPVARIANT nameProperty = new tag_inner_PROPVARIANT();

            PropVariant prop;
            pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_DEVICE_FRIENDLY_NAME, out nameProperty);
            prop = PropVariantHelper.GetPropVariantFromTagPropVariant(nameProperty);
            if (prop.variantType == (int)PropVariantType.VT_LPWSTR)
            {
                // PtrToStringUni reads the UTF-16 string up to its terminating null.
                ret = Marshal.PtrToStringUni(prop.pointerValue);
            }
            device.Close();
            // Trim drops leading and trailing whitespace, e.g. " Camera " becomes "Camera".
            return ret.Trim();
        }

        /// <summary>
        /// Writes newValue into one string property of objectID. It reads the object's current
        /// value set, replaces propKey in it and writes the whole set back with SetValues; results
        /// receives the per-property outcome and is not inspected.
        /// </summary>
        private static void SetStringValue(string objectID, IPortableDeviceProperties pProperties, ref PortableDeviceApiLib._tagpropertykey propKey, string newValue)
        {
            IPortableDeviceValues pValues;

            pProperties.GetValues(objectID, null, out pValues);

            // The managed PropVariant is laid out in unmanaged memory and read back as
            // tag_inner_PROPVARIANT, the type the interop SetValue takes; its string is a COM
            // task-memory copy of newValue.
            PropVariant pv = new PropVariant();
            pv.variantType = (int)PropVariantType.VT_LPWSTR;
            pv.pointerValue = Marshal.StringToCoTaskMemUni(newValue);
            IntPtr mem = Marshal.AllocHGlobal(Marshal.SizeOf(pv));
            Marshal.StructureToPtr(pv, mem, false);

            PortableDeviceApiLib.tag_inner_PROPVARIANT pval = (PortableDeviceApiLib.tag_inner_PROPVARIANT)Marshal.PtrToStructure(mem, typeof(PortableDeviceApiLib.tag_inner_PROPVARIANT));

            pValues.SetValue(ref propKey, ref pval);
            IPortableDeviceValues results;
            pProperties.SetValues(objectID, pValues, out results);
        }

        /// <summary>
        /// Enumerates the whole device and returns an ObjectInfo for each ID that matches an
        /// allowed type, without downloading anything. Matching is a case-insensitive substring
        /// test: with ".jpg" allowed, an ID ending in "photo.JPG" matches directly, and an ID
        /// without a dot can still match through its original file name.
        /// </summary>
        public static List<ObjectInfo> IndexFiles(string deviceID, List<string> allowedFileTypes)
        {
            //create a string list that will contain all the different file names and ID's
            List<string> contentlist = new List<string>();

            IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();

            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);



            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            device.Open(deviceID, values);


            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceResources pResources;
            pContent.Transfer(out pResources);
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            pContentProperties.GetValues("DEVICE", null, out pDevProper);

            // StartEnumerate fills contentlist depth first with file IDs only, folders excluded,
            // and rewrites folders.txt as a side effect.
            StartEnumerate(ref device, ref contentlist);

            List<ObjectInfo> images = new List<ObjectInfo>();

            int cnt = 0;

            // _oi is shared across iterations, but every match assigns a fresh instance before
            // adding it to images.
            ObjectInfo _oi = null;
            foreach (string objectid in contentlist)
            {
                bool isAllowed = false;

                // Object IDs are lowercased before matching; objid keeps the ID as the device
                // gave it, so that later reads find the object.
                string objectLower = objectid.ToLower();

                // Dotted IDs are first tested on the ID text; when no type matches they still fall
                // through to the original-name check below.
                if (objectLower.Contains('.'))
                {
                    foreach (string s in allowedFileTypes)
                    {
                        string typelower = s.ToLower();
                        if (objectLower.Contains(typelower))
                        {
                            _oi = new ObjectInfo();
                            _oi.objid = objectid;
                            // The name is the text after the last backslash, e.g.
                            // "dcim\100\img_1.jpg" gives "img_1.jpg"; without a backslash
                            // LastIndexOf returns -1 and the whole string is kept.
                            _oi.imagename = objectLower.Substring(objectLower.LastIndexOf('\\') + 1);
                            _oi.created = System.IO.File.GetCreationTime(objectLower);
                            // The break stops at the first matching type, so this branch adds an
                            // object at most once.
                            images.Add(_oi);
                            isAllowed = true;
                            break;
                        }
                    }
                }

                // IDs equal to "device" or containing ":\" are never queried for an original name.
                if (!isAllowed && objectLower != "device" && !objectLower.Contains(@":\"))
                {
                    //we handle the no-extension files here.
                    pContentProperties.GetValues(objectid, null, out pDevProper);

                    try
                    {
                        tag_inner_PROPVARIANT oName = new tag_inner_PROPVARIANT();
                        pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out oName);
                        PropVariant p = PropVariantHelper.GetPropVariantFromTagPropVariant(oName);

                        // Only a string original name is used; any other variant type leaves the
                        // object out of images.
                        if (p.variantType == (int)PropVariantType.VT_LPWSTR)
                        {
                            string filename = Marshal.PtrToStringUni(p.pointerValue);
                            
                            // The original name must contain a dot and one of the allowed types,
                            // compared in lowercase.
                            if (filename.Contains('.'))
                            {
                                foreach (string s in allowedFileTypes)
                                {
                                    string typelower = s.ToLower();
                                    if (filename.ToLower().Contains(typelower))
                                    {
                                        _oi = new ObjectInfo();
                                        _oi.objid = objectid;
                                        _oi.imagename = filename;

                                        tag_inner_PROPVARIANT createDate = new tag_inner_PROPVARIANT();

                                        try
                                        {
                                            pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_CREATED, out createDate);
                                            PropVariant d = PropVariantHelper.GetPropVariantFromTagPropVariant(createDate);
                                            if (d.variantType == (int)PropVariantType.VT_DATE)
                                            {
                                                // FromOADate converts the OLE Automation date, held
                                                // as a double, into a DateTime.
                                                _oi.created = DateTime.FromOADate(d.dateValue);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // When reading the date throws, the current time
                                            // stands in; a value that is not VT_DATE leaves
                                            // created unchanged instead.
                                            _oi.created = DateTime.Now;
                                        }
                                        
                                        isAllowed = true;
                                        images.Add(_oi);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //hm, there is no name for the file? its probably not one we're interested in.
                    }
                }

                // The event fires for every enumerated ID, matched or not, so subscribers see
                // progress over the whole list.
                if (indexingobjectevent != null)
                    indexingobjectevent(null, cnt++, contentlist.Count);
            }

            pResources = null;
            pContent = null;

            device.Close();

            return images;
        }

        /// <summary>
        /// Downloads the thumbnail resource of oi into the local WPD folder under a name not yet
        /// taken and records that path in oi.thumbpath. Failures after the connection is made are
        /// written to the console, and the method then returns normally.
        /// </summary>
        public static void GetFileData(string deviceID, ObjectInfo oi)
        {
            // The relative "WPD" folder is resolved against the current working directory and
            // created when missing.
            if (!Directory.Exists("WPD"))
                Directory.CreateDirectory("WPD");

            IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();
            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);
           
          
            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            device.Open(deviceID, values);


            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceResources pResources;
            pContent.Transfer(out pResources);
            IStream stream = null;
            uint optimalChunkSize = 0;
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            pContentProperties.GetValues("DEVICE", null, out pDevProper);


            try
            {
                string imagename = LocalFileName(oi.imagename);
                // The name is split at the first dot: "IMG_1.JPG" becomes "IMG_1_thumb.JPG" and
                // "a.b.jpg" becomes "a_thumb.b.jpg"; a name without a dot makes Substring throw,
                // which the catch below reports.
                string newname = imagename.Substring(0, imagename.IndexOf('.')) + "_thumb." + imagename.Substring(imagename.IndexOf('.') + 1);
                string path = Path.Combine("WPD", newname);

                int addnr = 1;
                // When "IMG_1_thumb.JPG" exists, "IMG_1_thumb(1).JPG" is tried, then "(2)" and so
                // on, until a free name is found.
                while (File.Exists(path))
                {
                    newname = imagename.Substring(0, imagename.IndexOf('.')) + "_thumb(" + addnr + ")." + imagename.Substring(imagename.IndexOf('.') + 1);
                    path = Path.Combine("WPD", newname);
                    addnr++;
                }

                // thumbpath is set before GetStream, so it stays set even when the download then
                // fails.
                oi.thumbpath = path;
                // GetStream returns the thumbnail stream and sets optimalChunkSize to the transfer
                // size the loop below reads per call.
                pResources.GetStream(oi.objid, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_THUMBNAIL, 0, ref optimalChunkSize, out stream);

                FileStream fs = new FileStream(path, FileMode.Create);
                // Build a context structure to allow us to use COM interop  
                // to make IPortableDeviceDataStream function like IStream  
                System.Runtime.InteropServices.ComTypes.IStream comIStream = stream as System.Runtime.InteropServices.ComTypes.IStream;
                // The file is created before this check, so a stream that is not a COM IStream
                // leaves an empty file at path.
                if (comIStream != null)
                {
                    bool fetchdata = true;
                    // Each pass reads up to optimalChunkSize bytes; the number actually read comes
                    // back through the unmanaged Int32 at pIntTo, and a count of 0 marks the end
                    // of the stream.
                    do
                    {
                        // Set up the buffer to read the next chunk of data.  
                        byte[] chunk = new byte[optimalChunkSize + 1];
                        // Create a pointer to some unmanaged memory to hold the number   
                        // of bytes read  
                        IntPtr pIntTo = Marshal.AllocHGlobal(sizeof(Int32));
                        // Read the data  
                        comIStream.Read(chunk, (int)optimalChunkSize, pIntTo);
                        // Fetch the value actually read  
                        int count = Marshal.ReadInt32(pIntTo);
                        // Check for end of stream  
                        if (count == 0)
                        {
                            fetchdata = false;
                        }
                        else
                        {
                            fs.Write(chunk, 0, count);
                            // Flush(true) pushes each chunk through to disk before the next read.
                            fs.Flush(true);
                        }
                        Marshal.FreeHGlobal(pIntTo);
                    } while (fetchdata == true);
                    fs.Close();
                }
                comIStream = null;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
            }

            stream = null;
            
            pResources = null;
            pContent = null;

            device.Close();
        }

        /// <summary>
        /// Enumerates the device like IndexFiles and matches IDs against the allowed types, but it
        /// also writes each match's thumbnail into the WPD folder straight away. IDs that do not
        /// contain a type are checked through their original file name for that same type.
        /// Exceptions in that retry path are printed and skipped, while those in the direct-match
        /// path reach the caller.
        /// </summary>
        public static List<ObjectInfo> GetFileList(string deviceID, List<string> allowedFileTypes)
        {

            if (!Directory.Exists("WPD"))
                Directory.CreateDirectory("WPD");

            //create a string list that will contain all the different file names and ID's
            List<string> contentlist = new List<string>();


            IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();

            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);



            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            device.Open(deviceID, values);


            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceResources pResources;
            pContent.Transfer(out pResources);
            IStream stream = null;
            uint optimalChunkSize = 0;
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            pContentProperties.GetValues("DEVICE", null, out pDevProper);

            StartEnumerate(ref device, ref contentlist);

            List<ObjectInfo> images = new List<ObjectInfo>();


            foreach (string objectid in contentlist)
            {
                // For each type, an ID containing it is handled directly; otherwise the object's
                // original file name is tested against the same type.
                foreach (string s in allowedFileTypes)
                {
                    string typelower = s.ToLower();
                    string objectLower = objectid.ToLower();
                    if (objectLower.Contains(typelower))
                    {
                        ObjectInfo _oi = new ObjectInfo();
                        _oi.objid = objectid;
                        // Here imagename keeps the whole lowercased ID, folder part included; the
                        // thumbnail name is built from its last backslash segment.
                        _oi.imagename = objectLower;
                        images.Add(_oi);

                        string shortname = "";
                        string newname = "";

                        if (_oi.imagename.Contains('\\'))
                        {
                            shortname = _oi.imagename.Substring(_oi.imagename.LastIndexOf('\\') + 1);
                            // Same "_thumb" naming as GetFileData but without numbering, so an
                            // existing thumbnail of that name is replaced by FileMode.Create.
                            newname = shortname.Substring(0, shortname.IndexOf('.')) + "_thumb." + shortname.Substring(shortname.IndexOf('.') + 1);
                        }
                        else
                        {
                            newname = _oi.imagename.Substring(0, _oi.imagename.IndexOf('.')) + "_thumb." + _oi.imagename.Substring(_oi.imagename.IndexOf('.') + 1);
                        }

                        string path = Path.Combine("WPD", newname);
                        _oi.thumbpath = path;

                        FileStream fs = new FileStream(path, FileMode.Create);
                        pResources.GetStream(_oi.imagename, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_THUMBNAIL, 0, ref optimalChunkSize, out stream);

                        // Build a context structure to allow us to use COM interop  
                        // to make IPortableDeviceDataStream function like IStream  
                        System.Runtime.InteropServices.ComTypes.IStream comIStream = stream as System.Runtime.InteropServices.ComTypes.IStream;
                        if (comIStream != null)
                        {
                            bool fetchdata = true;
                            do
                            {
                                // Set up the buffer to read the next chunk of data.  
                                byte[] chunk = new byte[optimalChunkSize + 1];
                                // Create a pointer to some unmanaged memory to hold the number   
                                // of bytes read  
                                IntPtr pIntTo = Marshal.AllocHGlobal(sizeof(Int32));
                                // Read the data  
                                comIStream.Read(chunk, (int)optimalChunkSize, pIntTo);
                                // Fetch the value actually read  
                                int count = Marshal.ReadInt32(pIntTo);
                                // Check for end of stream  
                                if (count == 0)
                                {
                                    fetchdata = false;
                                }
                                else
                                {
                                    fs.Write(chunk, 0, count);
                                    fs.Flush(true);
                                }
                                Marshal.FreeHGlobal(pIntTo);
                            } while (fetchdata == true);
                            fs.Close();
                        }
                        comIStream = null;
                    }
                    else
                    {
                        //we need to read the object ID and check if its a file with this type
                        pContentProperties.GetValues(objectid, null, out pDevProper);

                        try
                        {
                            tag_inner_PROPVARIANT oName = new tag_inner_PROPVARIANT();
                            pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out oName);
                            PropVariant p = PropVariantHelper.GetPropVariantFromTagPropVariant(oName);

                            if (p.variantType == (int)PropVariantType.VT_LPWSTR)
                            {
                                string filename = Marshal.PtrToStringUni(p.pointerValue);

                                if (filename.ToLower().Contains(typelower))
                                {
                                    ObjectInfo _oi = new ObjectInfo();
                                    _oi.objid = objectid;
                                    _oi.imagename = filename;

                                    tag_inner_PROPVARIANT createDate = new tag_inner_PROPVARIANT();

                                    try
                                    {
                                        pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_CREATED, out createDate);
                                        PropVariant d = PropVariantHelper.GetPropVariantFromTagPropVariant(createDate);
                                        if (d.variantType == (int)PropVariantType.VT_DATE)
                                        {
                                            _oi.created = DateTime.FromOADate(d.dateValue);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _oi.created = DateTime.Now;
                                    }

                                    images.Add(_oi);

                                    string localname = LocalFileName(_oi.imagename);
                                    // LocalFileName strips any folder part of the original name
                                    // before "_thumb" is inserted at the first dot.
                                    string newname = localname.Substring(0, localname.IndexOf('.')) + "_thumb." + localname.Substring(localname.IndexOf('.') + 1);
                                    string path = Path.Combine("WPD", newname);
                                    _oi.thumbpath = path;

                                    FileStream fs = new FileStream(path, FileMode.Create);
                                    pResources.GetStream(_oi.objid, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_THUMBNAIL, 0, ref optimalChunkSize, out stream);

                                    // Build a context structure to allow us to use COM interop  
                                    // to make IPortableDeviceDataStream function like IStream  
                                    System.Runtime.InteropServices.ComTypes.IStream comIStream = stream as System.Runtime.InteropServices.ComTypes.IStream;
                                    if (comIStream != null)
                                    {
                                        bool fetchdata = true;
                                        do
                                        {
                                            // Set up the buffer to read the next chunk of data.  
                                            byte[] chunk = new byte[optimalChunkSize + 1];
                                            // Create a pointer to some unmanaged memory to hold the number   
                                            // of bytes read  
                                            IntPtr pIntTo = Marshal.AllocHGlobal(sizeof(Int32));
                                            // Read the data  
                                            comIStream.Read(chunk, (int)optimalChunkSize, pIntTo);
                                            // Fetch the value actually read  
                                            int count = Marshal.ReadInt32(pIntTo);
                                            // Check for end of stream  
                                            if (count == 0)
                                            {
                                                fetchdata = false;
                                            }
                                            else
                                            {
                                                fs.Write(chunk, 0, count);
                                                fs.Flush(true);
                                            }
                                            Marshal.FreeHGlobal(pIntTo);
                                        } while (fetchdata == true);
                                        fs.Close();
                                    }
                                    comIStream = null;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Exception: " + e.Message);
                        }
                    }
                }
            }

            stream = null;
            
            pResources = null;
            pContent = null;

            device.Close();

            return images;
        }

        /// <summary>
        /// Calls GetThumb for each item in order, reconnecting to the device every time, and
        /// returns only the items whose thumbnail was written. The returned objects are the same
        /// instances as those in content, now carrying their thumbnail paths.
        /// </summary>
        public static List<ObjectInfo> GetThumbs(string deviceID, List<ObjectInfo> content, string devicename)
        {
            List<ObjectInfo> images = new List<ObjectInfo>();

            for (int i = 0; i < content.Count; i++)
            {
                ObjectInfo oi = GetThumb(deviceID, content[i], devicename);
                
                // The event is raised before the null check, so items that fail still advance the
                // progress count.
                if (thumbdownloadevent != null)
                    thumbdownloadevent(null, i, content.Count);
                
                if (oi != null)
                    images.Add(oi);
            }

            return images;
        }

        /// <summary>
        /// Writes one thumbnail under WPD\&lt;devicename&gt; and returns content itself on success,
        /// null otherwise. Dotted IDs are named from the ID; other objects get their name and
        /// creation date from the device's original-name and date properties, and content is
        /// updated with both. thumbpath is assigned before the write, so it is set even when null
        /// is returned.
        /// </summary>
        public static ObjectInfo GetThumb(string deviceID, ObjectInfo content, string devicename)
        {

            if (!Directory.Exists("WPD"))
                Directory.CreateDirectory("WPD");

            // devicename becomes a subfolder, so thumbnails of different devices are kept apart.
            if (!Directory.Exists(Path.Combine("WPD", devicename)))
                Directory.CreateDirectory(Path.Combine("WPD", devicename));

            ObjectInfo img = null;

            IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();

            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);



            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            device.Open(deviceID, values);


            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceResources pResources;
            pContent.Transfer(out pResources);
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            pContentProperties.GetValues("DEVICE", null, out pDevProper);

            bool pict = false;

            // pict is true when the ID contains "dcim" or "pictures", compared in lowercase.
            if (content.objid.ToLower().Contains("dcim") || content.objid.ToLower().Contains("pictures"))
            {
                pict = true;
            }

            if (content.objid.Contains('.'))
            {
                //this is a file, with a specific file type, go ahead!
                string shortname = "";
                string newname = "";

                if (!pict || (pict && (content.objid.ToLower().Contains("dcim") || content.objid.ToLower().Contains("pictures"))))
                {
                    // With a backslash in the ID the name comes from the ID's last segment;
                    // otherwise it comes from content.imagename.
                    if (content.objid.Contains('\\'))
                    {
                        shortname = content.objid.Substring(content.objid.LastIndexOf('\\') + 1);
                        newname = shortname.Substring(0, shortname.IndexOf('.')) + "_thumb." + shortname.Substring(shortname.IndexOf('.') + 1);
                    }
                    else
                    {
                        newname = content.imagename.Substring(0, content.imagename.IndexOf('.')) + "_thumb." + content.imagename.Substring(content.imagename.IndexOf('.') + 1);
                    }

                    // For example device "Cam" and ID "dcim\100\img_1.jpg" give
                    // WPD\Cam\img_1_thumb.jpg.
                    string path = Path.Combine("WPD", devicename, newname);
                    content.thumbpath = path;
                    // A stream or decoding error leaves img null, as for the objects below.
                    try
                    {
                        if (WriteThumb(pResources, content, path))
                            img = content;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception: " + e.Message);
                    }
                }
            }
            else
            {
                //we handle the no-extension files here.
                try
                {
                    // Failures while reading properties or writing the thumbnail land in the catch
                    // below and leave img null.
                    pContentProperties.GetValues(content.objid, null, out pDevProper);

                    tag_inner_PROPVARIANT oName = new tag_inner_PROPVARIANT();
                    pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out oName);
                    PropVariant p = PropVariantHelper.GetPropVariantFromTagPropVariant(oName);

                    if (p.variantType == (int)PropVariantType.VT_LPWSTR)
                    {
                        string filename = Marshal.PtrToStringUni(p.pointerValue);
                        // content.imagename is replaced by the device's original file name before
                        // the thumbnail name is derived from it.
                        content.imagename = filename;

                        tag_inner_PROPVARIANT createDate = new tag_inner_PROPVARIANT();

                        try
                        {
                            pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_DATE_CREATED, out createDate);
                            PropVariant d = PropVariantHelper.GetPropVariantFromTagPropVariant(createDate);
                            if (d.variantType == (int)PropVariantType.VT_DATE)
                            {
                                content.created = DateTime.FromOADate(d.dateValue);
                            }
                        }
                        catch (Exception e)
                        {
                            content.created = DateTime.Now;
                        }

                        // Removes any folder part of the original name before "_thumb" is inserted
                        // at its first dot.
                        string localname = LocalFileName(content.imagename);
                        string newname = localname.Substring(0, localname.IndexOf('.')) + "_thumb." + localname.Substring(localname.IndexOf('.') + 1);
                        string path = Path.Combine("WPD", devicename, newname);
                        content.thumbpath = path;

                        if (WriteThumb(pResources, content, path))
                            img = content;

                    }
                }
                catch (Exception e)
                {
                    //hm, there is no name for the file? its probably not one we're interested in.
                    Console.WriteLine("Exception: " + e.Message);
                }
            }



            pResources = null;
            pContent = null;

            device.Close();

            return img;
        }

        /// <summary>
        /// Reads the object's thumbnail resource fully into memory, decodes it as a bitmap and
        /// saves it to path. When the thumbnail request fails it reads the full default resource
        /// instead and scales it down. It returns false only when the stream is not a COM IStream;
        /// failures of the fallback GetStream or of decoding throw to the caller.
        /// </summary>
        private static bool WriteThumb(IPortableDeviceResources pResources, ObjectInfo content, string path)
        {
            bool ret = true;

            // Records whether the thumbnail resource was available; the image is resized only when
            // it was not.
            bool isThumbnail = true;
            IStream stream = null;
            uint optimalChunkSize = 0;

            try
            {
                // Any exception from the thumbnail request is treated as "no thumbnail" and leads
                // to the default resource being requested.
                pResources.GetStream(content.objid, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_THUMBNAIL, 0, ref optimalChunkSize, out stream);
            }
            catch (Exception e)
            {
                isThumbnail = false;
                pResources.GetStream(content.objid, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_DEFAULT, 0, ref optimalChunkSize, out stream);
            }


            // The data is collected in a MemoryStream because the image has to be decoded, and
            // possibly resized, before anything is saved.
            MemoryStream fileData = new MemoryStream();
            // Build a context structure to allow us to use COM interop  
            // to make IPortableDeviceDataStream function like IStream  
            System.Runtime.InteropServices.ComTypes.IStream comIStream = stream as System.Runtime.InteropServices.ComTypes.IStream;
            if (comIStream != null)
            {
                bool fetchdata = true;
                do
                {
                    // Set up the buffer to read the next chunk of data.  
                    byte[] chunk = new byte[optimalChunkSize + 1];
                    // Create a pointer to some unmanaged memory to hold the number   
                    // of bytes read  
                    IntPtr pIntTo = Marshal.AllocHGlobal(sizeof(Int32));
                    // Read the data  
                    comIStream.Read(chunk, (int)optimalChunkSize, pIntTo);
                    // Fetch the value actually read  
                    int count = Marshal.ReadInt32(pIntTo);
                    // Check for end of stream  
                    if (count == 0)
                    {
                        fetchdata = false;
                    }
                    else
                    {
                        fileData.Write(chunk, 0, count);
                    }
                    Marshal.FreeHGlobal(pIntTo);
                } while (fetchdata == true);

                // The MemoryStream position is at the end after writing, so it is rewound for
                // Bitmap to read from the start of the stream.
                fileData.Position = 0;
                System.Drawing.Bitmap bm = new System.Drawing.Bitmap(fileData);
                if (!isThumbnail)
                {
                    //resize
                    int newW;
                    int newH;

                    // The longer side becomes 200 pixels and the shorter one keeps the aspect
                    // ratio, truncated to an int: 800x600 gives 200x150, 600x800 gives 150x200,
                    // and a square image gives 200x200.
                    if (bm.Width > bm.Height)
                    {
                        float factor = (float)bm.Height / bm.Width;
                        newW = 200;
                        newH = (int)(newW * factor);
                    }
                    else
                    {
                        float factor = (float)bm.Width / bm.Height;
                        newH = 200;
                        newW = (int)(newH * factor);
                    }

                    // The scaled copy is drawn into a new bitmap, the original is disposed and bm
                    // then refers to the copy, so the Save and Dispose below apply to whichever
                    // bitmap is current.
                    System.Drawing.Bitmap b = new System.Drawing.Bitmap(newW, newH);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                    {
                        g.DrawImage(bm, 0, 0, newW, newH);
                    }
                    bm.Dispose();
                    bm = b;
                }
                bm.Save(path);
                bm.Dispose();
                fileData.Close();
                stream = null;
                comIStream = null;
            }
            else
                ret = false;
            return ret;
        }

        /// <summary>
        /// Adds parentID and then, depth first and in pre-order, every object below it, so folders
        /// and files both appear and the starting ID comes first. If EnumObjects throws, the
        /// pending operation is cancelled, the error is printed and that whole subtree, parentID
        /// included, is left out.
        /// </summary>
        private static void Enumerate(ref IPortableDeviceContent pContent, string parentID, ref List<string> contentList)
        {
            IEnumPortableDeviceObjectIDs pEnum;

            try
            {
                // EnumObjects with flags 0 and no filter lists the direct children of parentID
                // only; deeper levels come from the recursion.
                pContent.EnumObjects(0, parentID, null, out pEnum);
            }
            catch (Exception ex)
            {
                pContent.Cancel();
                Console.WriteLine("Exception: " + ex.Message);
                return;
            }
            contentList.Add(parentID);

            uint fetched = 0;
            // Next is asked for one ID per call and sets fetched to 0 once the children are
            // exhausted, which ends the loop; with a null pEnum fetched stays 0 and the loop ends
            // after one pass.
            do
            {
                string objid = "";
                if (pEnum != null)
                {
                    pEnum.Next(1, out objid, ref fetched);
                    if (fetched > 0)
                    {
                        Enumerate(ref pContent, objid, ref contentList);
                    }
                }
            }
            while (fetched > 0);
        }

        /// <summary>
        /// Starts the ID-based enumeration at the root object "DEVICE".
        /// </summary>
        private static void StartEnumerateOld(ref PortableDevice pPortableDevice, ref List<string> contentList)
        {
            IPortableDeviceContent pContent;

            pPortableDevice.Content(out pContent);
            Enumerate(ref pContent, "DEVICE", ref contentList);
        }

        /// <summary>
        /// Builds a PortableDeviceFolder tree from the root "DEVICE" while filling contentList with
        /// file IDs, and writes one line per folder to folders.txt in the current directory. Only
        /// contentList reaches the caller; the tree under root is dropped when the method returns.
        /// </summary>
        private static void StartEnumerate(ref PortableDevice pPortableDevice, ref List<string> contentList)
        {
            PortableDeviceFolder root = new PortableDeviceFolder("DEVICE", "DEVICE", DateTime.Now);

            IPortableDeviceContent pContent;
            pPortableDevice.Content(out pContent);

            // File.CreateText creates or overwrites the file, so it holds only the folders of the
            // latest enumeration.
            StreamWriter sw = System.IO.File.CreateText("folders.txt");

            Enumerate(ref pContent, root, sw, ref contentList);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// For each child of parent it calls WrapObject, attaches the result to parent.Files and
        /// recurses into folders, while files add their IDs to contentList. Unlike the ID-based
        /// Enumerate it catches nothing and keeps folder IDs out of contentList, so an exception
        /// anywhere ends the whole enumeration.
        /// </summary>
        private static void Enumerate(ref IPortableDeviceContent content, PortableDeviceFolder parent, StreamWriter sw, ref List<string> contentList)
        {
            IPortableDeviceProperties properties;
            // The properties interface is fetched once per folder level and reused for all of that
            // folder's children.
            content.Properties(out properties);

            IEnumPortableDeviceObjectIDs objectIds;
            content.EnumObjects(0, parent.ID, null, out objectIds);

            uint fetched = 0;
            do
            {
                string objectId;
                objectIds.Next(1, out objectId, ref fetched);
                if (fetched > 0)
                {
                    PortableDeviceObject o = WrapObject(properties, objectId);
                    parent.Files.Add(o);

                    if (o is PortableDeviceFolder)
                    {
                        // Each line holds the folder ID, two spaces, then the folder name.
                        sw.WriteLine(o.ID + "  " + o.Name);
                        Enumerate(ref content, (PortableDeviceFolder)o, sw, ref contentList);
                    }
                    else
                    {
                        contentList.Add(o.ID);
                    }
                }
            } while (fetched > 0);
        }

        /// <summary>
        /// Reads all supported properties of an object and classifies it as a folder or a file by
        /// its content type GUID (WPD_OBJECT_NAME's property set, pid 7).
        /// </summary>
        private static PortableDeviceObject WrapObject(IPortableDeviceProperties properties, string objectId)
        {
            // Every supported key is requested, so objectProperties holds all values the device
            // reports for the object.
            IPortableDeviceKeyCollection keys;
            properties.GetSupportedProperties(objectId, out keys);
            IPortableDeviceValues objectProperties;
            properties.GetValues(objectId, keys, out objectProperties);

            string name;
            Guid contentType;

            objectProperties.GetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_NAME, out name);

            _tagpropertykey pkey = new _tagpropertykey();
            pkey.fmtid = new Guid(0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B, 0x60, 0xEE, 0x4A, 0x3C);
            pkey.pid = 7;

            objectProperties.GetGuidValue(ref pkey, out contentType);

            // A content type equal to either GUID makes a PortableDeviceFolder, which Enumerate
            // recurses into; any other type becomes a PortableDeviceFile. Both get the current
            // time rather than a date from the device.
            if (contentType == new Guid(0x27E2E392, 0xA111, 0x48E0, 0xAB, 0x0C, 0xE1, 0x77, 0x05, 0xA0, 0x5F, 0x85) ||
                contentType == new Guid(0x99ED0160, 0x17FF, 0x4C44, 0x9D, 0x98, 0x1D, 0x7A, 0x6F, 0x94, 0x19, 0x21))
            {
                return new PortableDeviceFolder(objectId, name, DateTime.Now);
            }
            else
            {
                return new PortableDeviceFile(objectId, name, DateTime.Now);
            }
        }

        /// <summary>
        /// Returns the text after the last '\', '/' or ':', e.g. "Phone:\DCIM\a.jpg" gives "a.jpg";
        /// with none of them LastIndexOfAny returns -1 and the whole name is returned.
        /// </summary>
        private static string LocalFileName(string name)
        {
            return name.Substring(name.LastIndexOfAny(new char[] { '\\', '/', ':' }) + 1);
        }



        /// <summary>
        /// Copies the full default resource of contentId into WPD\Import and returns the local file
        /// name through contentOrigName. When the ID contains an allowed type, the name comes from
        /// the ID, with "(n)" numbering so existing files are kept. Otherwise it comes from the
        /// device's original file name, or is the ID plus ".jpg" when that name is not a string.
        /// ret turns false only when the read loop throws; failures before it throw to the caller.
        /// </summary>
        public static bool GetFile(string deviceId, string contentId, out string contentOrigName, List<string> allowedFileTypes)
        {
            bool ret = true;

            FileStream fs = null;

            IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();

            values.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_NAME, "VALSATIX");
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
            values.SetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_CLIENT_REVISION, 0);



            // Connect to the device with the client information provided in 'values'
            PortableDevice device = new PortableDevice();
            device.Open(deviceId, values);


            // Get the device content indirect properties access interface
            IPortableDeviceContent pContent;
            device.Content(out pContent);
            IPortableDeviceResources pResources;
            pContent.Transfer(out pResources);
            IStream stream = null;
            uint optimalChunkSize = 0;
            IPortableDeviceProperties pContentProperties;
            pContent.Properties(out pContentProperties);

            // Cache the properties from the device most commonly used for
            // enumeration and file transfers
            IPortableDeviceValues pDevProper;
            // The object's own properties are read here, not the root's, because its original file
            // name is needed below.
            pContentProperties.GetValues(contentId, null, out pDevProper);

            tag_inner_PROPVARIANT oName = new tag_inner_PROPVARIANT();
            pDevProper.GetValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out oName);
            PropVariant p = PropVariantHelper.GetPropVariantFromTagPropVariant(oName);

            bool validFile = false;

            // validFile is a case-insensitive substring test of the ID against the allowed types,
            // stopping at the first hit.
            foreach (string s in allowedFileTypes)
            {
                string typelower = s.ToLower();
                String lowName = contentId.ToLower();
                if (lowName.Contains(typelower))
                {
                    validFile = true;
                    break;
                }
            }

            string path  = "";

            if (!validFile)
            {
                // Default used when the original name is not a VT_LPWSTR, e.g. ID "o1A" gives
                // "o1A.jpg".
                contentOrigName = contentId + ".jpg";
                if (p.variantType == (int)PropVariantType.VT_LPWSTR)
                {
                    contentOrigName = Marshal.PtrToStringUni(p.pointerValue);

                }
                // This branch does no numbering, so an earlier import with the same name is
                // replaced when the FileStream opens with FileMode.Create.
                contentOrigName = LocalFileName(contentOrigName);
                path = Path.Combine("WPD", "Import", contentOrigName);
            }
            else
            {
                string shortName = LocalFileName(contentId);
                string longName = shortName;
                // The extension starts at the last dot, e.g. ".JPG" from "IMG.JPG", and is kept
                // unchanged while numbering.
                String extension = shortName.Substring(shortName.LastIndexOf('.'));
                path = Path.Combine("WPD", "Import", shortName);

                int addition = 1;

                // If WPD\Import\IMG.JPG exists, IMG(1).JPG is tried, then IMG(2).JPG; the base is
                // always cut from longName, so the numbers never pile up as IMG(1)(2).JPG.
                while (File.Exists(path))
                {
                    shortName = longName.Substring(0, longName.LastIndexOf('.'));
                    shortName += "(" + addition + ")" + extension;
                    addition++;
                    path = Path.Combine("WPD", "Import", shortName);
                }
                contentOrigName = shortName;
            }
            

            // The Import folder is created only after the name is chosen, because File.Exists
            // above simply returns false while it is missing; it must exist before the FileStream
            // is opened.
            if (!Directory.Exists(Path.Combine("WPD", "Import")))
                Directory.CreateDirectory(Path.Combine("WPD", "Import"));

            // WPD_RESOURCE_DEFAULT is the object's main data, the whole file, rather than its
            // thumbnail.
            pResources.GetStream(contentId, ref PortableDeviceConstants.PortableDevicePKeys.WPD_RESOURCE_DEFAULT, 0, ref optimalChunkSize, out stream);

            // Build a context structure to allow us to use COM interop  
            // to make IPortableDeviceDataStream function like IStream  
            System.Runtime.InteropServices.ComTypes.IStream comIStream = stream as System.Runtime.InteropServices.ComTypes.IStream;
            if (comIStream != null)
            {
                bool fetchdata = true;

                // Here a single chunk buffer is allocated once and reused for every read.
                byte[] chunk = new byte[optimalChunkSize + 1];
                // Create a pointer to some unmanaged memory to hold the number   
                // of bytes read  
                IntPtr pIntTo = IntPtr.Zero;

                // pIntTo is allocated anew on each pass, so on an exception it holds the block of
                // the failing pass, which the catch frees; it is still IntPtr.Zero if the
                // FileStream cannot be opened.
                try
                {
                    fs = new FileStream(path, FileMode.Create);
                    do
                    {
                        // Set up the buffer to read the next chunk of data.  
                        // Read the data  

                        pIntTo = Marshal.AllocHGlobal(sizeof(Int32));
                        comIStream.Read(chunk, (int)optimalChunkSize, pIntTo);
                        // Fetch the value actually read  
                        int count = Marshal.ReadInt32(pIntTo);
                        // Check for end of stream  
                        if (count == 0)
                        {
                            fetchdata = false;
                        }
                        else
                        {
                            fs.Write(chunk, 0, count);
                            fs.Flush(true);
                        }
                        Marshal.FreeHGlobal(pIntTo);
                    } while (fetchdata == true);
                }
                catch (Exception e)
                {
                    if (pIntTo != IntPtr.Zero)
                        Marshal.FreeHGlobal(pIntTo);
                    // Whatever was written before the failure stays at path; fs is still flushed
                    // and closed below.
                    ret = false;
                }
                stream = null;
                comIStream = null;
                pResources = null;
                pContent = null;
            }
            // The device is closed before the file stream; fs is null, and nothing is closed, when
            // the stream was not an IStream or the FileStream could not be opened.
            device.Close();
            if (fs != null)
            {
                fs.Flush(true);
                fs.Close();
                fs.Dispose();
                fs = null;
            }
            return ret;
        }
    }
}
