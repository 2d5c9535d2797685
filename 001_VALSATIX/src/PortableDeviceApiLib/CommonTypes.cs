/*
 * Declares local COM interop definitions for reading portable-device property collections: a keyed
 * value store, an enumerator over object ID strings, and the key and variant structs those calls
 * pass by reference. Callers build a _tagpropertykey and read or write a typed value through
 * IPortableDeviceValues, or walk entries with GetCount and GetAt.
 */
using System;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// Calls on this IUnknown-based interface bind by slot position, so the declaration order must
    /// match the native vtable. Inserting or reordering methods would call the wrong native
    /// function.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("6848F6F2-3155-4F86-B6F5-263EEEAB3143"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceValues
    {
        void GetCount([In] ref uint pcelt);
        /// <summary>
        /// Fills both the key and the raw variant for the entry at index.
        /// </summary>
        void GetAt([In] uint index, [In, Out] ref _tagpropertykey pKey, [In, Out] ref tag_inner_PROPVARIANT pValue);
        void SetValue([In] ref _tagpropertykey key, [In] ref tag_inner_PROPVARIANT pValue);
        void GetValue([In] ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue);
        void SetStringValue([In] ref _tagpropertykey key, [MarshalAs(UnmanagedType.LPWStr), In] string Value);
        void GetStringValue([In] ref _tagpropertykey key, [MarshalAs(UnmanagedType.LPWStr)] out string pValue);
        void SetUnsignedIntegerValue([In] ref _tagpropertykey key, [In] uint Value);
        void GetUnsignedIntegerValue([In] ref _tagpropertykey key, out uint pValue);
        void SetSignedIntegerValue([In] ref _tagpropertykey key, [In] int Value);
        void GetSignedIntegerValue([In] ref _tagpropertykey key, out int pValue);
        void SetUnsignedLargeIntegerValue([In] ref _tagpropertykey key, [In] ulong Value);
        void GetUnsignedLargeIntegerValue([In] ref _tagpropertykey key, out ulong pValue);
        void SetSignedLargeIntegerValue([In] ref _tagpropertykey key, [In] long Value);
        void GetSignedLargeIntegerValue([In] ref _tagpropertykey key, out long pValue);
        void SetFloatValue([In] ref _tagpropertykey key, [In] float Value);
        void GetFloatValue([In] ref _tagpropertykey key, out float pValue);
        /// <summary>
        /// UnmanagedType.Error marshals the int as an HRESULT.
        /// </summary>
        void SetErrorValue([In] ref _tagpropertykey key, [In, MarshalAs(UnmanagedType.Error)] int Value);
        void GetErrorValue([In] ref _tagpropertykey key, [MarshalAs(UnmanagedType.Error)] out int pValue);
        void SetKeyValue([In] ref _tagpropertykey key, [In] ref _tagpropertykey Value);
        void GetKeyValue([In] ref _tagpropertykey key, out _tagpropertykey pValue);
        void SetBoolValue([In] ref _tagpropertykey key, [In] int Value);
        void GetBoolValue([In] ref _tagpropertykey key, out int pValue);
        void SetIUnknownValue([In] ref _tagpropertykey key, [In, MarshalAs(UnmanagedType.IUnknown)] object pValue);
        void GetIUnknownValue([In] ref _tagpropertykey key, [MarshalAs(UnmanagedType.IUnknown)] out object ppValue);
        void SetGuidValue([In] ref _tagpropertykey key, [In] ref Guid Value);
        void GetGuidValue([In] ref _tagpropertykey key, out Guid pValue);
    }

    /// <summary>
    /// Only Next is declared, and it takes the first slot after IUnknown's, so any further methods
    /// must be appended after it.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("10ECE955-CF41-4728-BFA0-41EEDF1BBF19"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPortableDeviceObjectIDs
    {
        /// <summary>
        /// pcFetched reports how many IDs the call actually returned, so the caller can compare it
        /// with cObjects.
        /// </summary>
        void Next([In] uint cObjects, [MarshalAs(UnmanagedType.LPWStr)] out string pObjIDs, [In, Out] ref uint pcFetched);
    }

    /// <summary>
    /// A property is named by the pair of format GUID and numeric ID, and Pack = 4 sets how the
    /// fields are laid out in memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), TypeIdentifier("1f001332-1a57-4934-be31-affc99f4ee0a", "PortableDeviceApiLib._tagpropertykey")]
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("1f001332-1a57-4934-be31-affc99f4ee0a", "PortableDeviceApiLib.tag_inner_PROPVARIANT")]
    public struct tag_inner_PROPVARIANT
    {
        /// <summary>
        /// vt tags which member of the trailing union holds the value, so readers must check vt
        /// before using that field.
        /// </summary>
        public ushort vt;
        public byte wReserved1;
        public byte wReserved2;
        public uint wReserved3;
        public __MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001 __MIDL____MIDL_itf_PortableDeviceApi_0001_00000001;
    }
}
