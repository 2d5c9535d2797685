using System;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// Method order must match the COM vtable slot order, so members cannot be reordered, and none
    /// can be removed without changing which native method each call reaches.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("6848F6F2-3155-4F86-B6F5-263EEEAB3143"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceValues
    {
        void SetValue([In] ref _tagpropertykey key, [In] ref tag_inner_PROPVARIANT pValue);
        void GetValue([In] ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue);
        void SetStringValue([In] ref _tagpropertykey key, [MarshalAs(UnmanagedType.LPWStr), In] string Value);
        void GetStringValue([In] ref _tagpropertykey key, [MarshalAs(UnmanagedType.LPWStr)] out string pValue);
        void SetUnsignedIntegerValue([In] ref _tagpropertykey key, [In] uint Value);
        void GetGuidValue([In] ref _tagpropertykey key, out Guid pValue);
    }

    [ComImport, TypeIdentifier, Guid("10ECE955-CF41-4728-BFA0-41EEDF1BBF19"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPortableDeviceObjectIDs
    {
        /// <summary>
        /// Declared to return a single string, so callers should request one object per call;
        /// pcFetched reports how many were actually returned, zero when the enumeration is
        /// exhausted.
        /// </summary>
        void Next([In] uint cObjects, [MarshalAs(UnmanagedType.LPWStr)] out string pObjIDs, [In, Out] ref uint pcFetched);
    }

    /// <summary>
    /// Field order and packing must match the native PROPERTYKEY layout, a GUID followed by a
    /// 32-bit id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), TypeIdentifier("1f001332-1a57-4934-be31-affc99f4ee0a", "PortableDeviceApiLib._tagpropertykey")]
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// Layout mirrors the native PROPVARIANT: vt selects which member of the trailing union is
    /// valid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("1f001332-1a57-4934-be31-affc99f4ee0a", "PortableDeviceApiLib.tag_inner_PROPVARIANT")]
    public struct tag_inner_PROPVARIANT
    {
        public ushort vt;
        public byte wReserved1;
        public byte wReserved2;
        public uint wReserved3;
        public __MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001 __MIDL____MIDL_itf_PortableDeviceApi_0001_00000001;
    }
}
