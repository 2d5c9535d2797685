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
