using System;
using System.Runtime.InteropServices;
using PortableDeviceApiLib;

namespace VALSATIX
{
    /// <summary>
    /// The PROPVARIANT value types the helper reads (values of VARENUM).
    /// </summary>
    public enum PropVariantType
    {
        VT_DATE = 7,
        VT_UI4 = 19,
        VT_LPWSTR = 31,
    }

    /// <summary>
    /// Managed view of a PROPVARIANT (tag_inner_PROPVARIANT): the value type at offset 0 and the
    /// value at offset 8, read as a number, a pointer or an OLE date. It is as large as the native
    /// structure, so either can be copied into the other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PropVariant
    {
        [FieldOffset(0)]
        public ushort variantType;
        [FieldOffset(8)]
        public long longValue;
        [FieldOffset(8)]
        public IntPtr pointerValue;
        [FieldOffset(8)]
        public double dateValue;
        // The native value union is two pointers wide (its largest member is a BLOB).
        [FieldOffset(8)]
        private ValueSpace space;

        private struct ValueSpace
        {
            private IntPtr first;
            private IntPtr second;
        }
    }

    public static class PropVariantHelper
    {
        /// <summary>
        /// Copies the native PROPVARIANT byte for byte into the managed view; pointers in it still
        /// point at the native value.
        /// </summary>
        public static PropVariant GetPropVariantFromTagPropVariant(tag_inner_PROPVARIANT tagPropVariant)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(tag_inner_PROPVARIANT)));
            try
            {
                Marshal.StructureToPtr(tagPropVariant, buffer, false);
                return (PropVariant)Marshal.PtrToStructure(buffer, typeof(PropVariant));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
