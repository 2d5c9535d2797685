// Stand-in for Windows' portable-device COM API (PortableDeviceApi.dll, used through its interop
// namespace PortableDeviceApiLib), which can't be had here, and for the attached cameras and
// phones: each sub-folder of a root folder is one attached device (see FolderDevice.cs). Only the
// members the portable-device library calls are here; the types it declares itself in
// 001_VALSATIX/src/PortableDeviceApiLib/CommonTypes.cs are not repeated.
using System;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// Lists the attached devices. The list is taken when the manager is created and again on
    /// RefreshDeviceList; a device's ID is its folder's full path.
    /// </summary>
    public class PortableDeviceManager
    {
        private string[] devices;

        public PortableDeviceManager()
        {
            RefreshDeviceList();
        }

        public void RefreshDeviceList()
        {
            devices = FolderDevice.List();
        }

        /// <summary>
        /// With a null array only the count is returned; otherwise the array is filled with up to
        /// pcPnPDeviceIDs IDs and pcPnPDeviceIDs says how many.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pPnPDeviceIDs == null)
            {
                pcPnPDeviceIDs = (uint)devices.Length;
                return;
            }
            int count = Math.Min(Math.Min(devices.Length, pPnPDeviceIDs.Length), (int)pcPnPDeviceIDs);
            Array.Copy(devices, pPnPDeviceIDs, count);
            pcPnPDeviceIDs = (uint)count;
        }
    }

    /// <summary>
    /// A connection to one device. The client information passed to Open is not needed here.
    /// </summary>
    public class PortableDevice
    {
        private FolderDevice device;

        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            device = FolderDevice.Open(pszPnPDeviceID);
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            ppContent = device;
        }

        public void Close()
        {
            device = null;
        }
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppEnum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void Transfer(out IPortableDeviceResources ppResources);
        void Cancel();
    }

    public interface IPortableDeviceProperties
    {
        void GetSupportedProperties(string pszObjectID, out IPortableDeviceKeyCollection ppKeys);
        /// <summary>A null key collection asks for every property of the object.</summary>
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
        void SetValues(string pszObjectID, IPortableDeviceValues pValues, out IPortableDeviceValues ppResults);
    }

    public interface IPortableDeviceKeyCollection
    {
        void Add(ref _tagpropertykey key);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    /// <summary>
    /// The data stream of a resource, a COM object (see NativeStream.cs); callers read it as
    /// System.Runtime.InteropServices.ComTypes.IStream.
    /// </summary>
    [ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream
    {
    }

    /// <summary>
    /// The value union of PROPVARIANT (tag_inner_PROPVARIANT), with the members the stand-in
    /// fills. The BLOB member gives it the native size: two pointers wide.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct __MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001
    {
        [FieldOffset(0)]
        public uint ulVal;
        [FieldOffset(0)]
        public int scode;
        [FieldOffset(0)]
        public double date;
        [FieldOffset(0)]
        public IntPtr pwszVal;
        [FieldOffset(0)]
        public tagBLOB blob;
    }

    public struct tagBLOB
    {
        public uint cbSize;
        public IntPtr pBlobData;
    }
}
