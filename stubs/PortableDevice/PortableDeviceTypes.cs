// Stand-in for Windows' portable-device types library (PortableDeviceTypes.dll, interop namespace
// PortableDeviceTypesLib), which can't be had here: the property-value collection.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PortableDeviceApiLib;

namespace PortableDeviceTypesLib
{
    /// <summary>
    /// Property values by key. Values are kept as managed objects (string, uint, Guid, DateTime,
    /// ErrorWrapper for a property the object lacks) and handed out as PROPVARIANTs, GUIDs only
    /// through GetGuidValue; as with the real collection, strings in a PROPVARIANT are in COM task
    /// memory the caller owns.
    /// </summary>
    public class PortableDeviceValues : IPortableDeviceValues
    {
        internal readonly Dictionary<_tagpropertykey, object> Values = new Dictionary<_tagpropertykey, object>();

        public void SetValue(ref _tagpropertykey key, ref tag_inner_PROPVARIANT pValue)
        {
            Values[key] = pValue;
        }

        public void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue)
        {
            object value = Find(key);
            if (value is tag_inner_PROPVARIANT)
            {
                pValue = (tag_inner_PROPVARIANT)value;
                return;
            }
            pValue = new tag_inner_PROPVARIANT();
            __MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001 union = new __MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001();
            if (value is string)
            {
                pValue.vt = (ushort)VarEnum.VT_LPWSTR;
                union.pwszVal = Marshal.StringToCoTaskMemUni((string)value);
            }
            else if (value is uint)
            {
                pValue.vt = (ushort)VarEnum.VT_UI4;
                union.ulVal = (uint)value;
            }
            else if (value is DateTime)
            {
                pValue.vt = (ushort)VarEnum.VT_DATE;
                union.date = ((DateTime)value).ToOADate();
            }
            else
            {
                pValue.vt = (ushort)VarEnum.VT_ERROR;
                union.scode = ((ErrorWrapper)value).ErrorCode;
            }
            pValue.__MIDL____MIDL_itf_PortableDeviceApi_0001_00000001 = union;
        }

        public void SetStringValue(ref _tagpropertykey key, string Value)
        {
            Values[key] = Value;
        }

        public void GetStringValue(ref _tagpropertykey key, out string pValue)
        {
            pValue = (string)Find(key);
        }

        public void SetUnsignedIntegerValue(ref _tagpropertykey key, uint Value)
        {
            Values[key] = Value;
        }

        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue)
        {
            pValue = (Guid)Find(key);
        }

        #region Not called: the interface's other slots
        /// <summary>
        /// In this stub each of these members throws NotSupportedException, while the real
        /// collection carries out the count, the indexed read and each typed get or set.
        /// </summary>
        void IPortableDeviceValues.GetCount(ref uint pcelt) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetAt(uint index, ref _tagpropertykey pKey, ref tag_inner_PROPVARIANT pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetSignedIntegerValue(ref _tagpropertykey key, int Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetSignedIntegerValue(ref _tagpropertykey key, out int pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetUnsignedLargeIntegerValue(ref _tagpropertykey key, out ulong pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetSignedLargeIntegerValue(ref _tagpropertykey key, long Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetSignedLargeIntegerValue(ref _tagpropertykey key, out long pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetFloatValue(ref _tagpropertykey key, float Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetFloatValue(ref _tagpropertykey key, out float pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetErrorValue(ref _tagpropertykey key, int Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetErrorValue(ref _tagpropertykey key, out int pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetKeyValue(ref _tagpropertykey key, ref _tagpropertykey Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetKeyValue(ref _tagpropertykey key, out _tagpropertykey pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetBoolValue(ref _tagpropertykey key, int Value) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetBoolValue(ref _tagpropertykey key, out int pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetIUnknownValue(ref _tagpropertykey key, object pValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.GetIUnknownValue(ref _tagpropertykey key, out object ppValue) { throw new NotSupportedException(); }
        void IPortableDeviceValues.SetGuidValue(ref _tagpropertykey key, ref Guid Value) { throw new NotSupportedException(); }
        #endregion

        private object Find(_tagpropertykey key)
        {
            object value;
            if (!Values.TryGetValue(key, out value))
            {
                throw new COMException("Element not found.", FolderDevice.E_NOT_FOUND);
            }
            return value;
        }
    }
}
