/*
 * Builds the Windows Portable Devices property keys as _tagpropertykey values. Each key is a
 * format GUID paired with a property id. The fields are set by the static initializer in textual
 * order, and all of them go through Key.
 */
using System;
using PortableDeviceApiLib;

namespace PortableDeviceConstants
{
    /// <summary>
    /// Windows Portable Devices property keys, at the values the WPD headers publish. They are
    /// plain static fields, not read-only, because the interop calls take them by ref.
    /// </summary>
    public static class PortableDevicePKeys
    {
        /// <summary>
        /// The keys below each constant share its format GUID and differ only in pid, so one set's
        /// keys are told apart by their number alone.
        /// </summary>
        private const string ClientInformation = "204D9F0C-2292-4080-9F42-40664E70F859";
        private const string DeviceProperties = "26D4979A-E643-4626-9E2B-736DC0C92FDC";
        private const string ObjectProperties = "EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C";

        public static _tagpropertykey WPD_CLIENT_NAME = Key(ClientInformation, 2);
        public static _tagpropertykey WPD_CLIENT_MAJOR_VERSION = Key(ClientInformation, 3);
        public static _tagpropertykey WPD_CLIENT_MINOR_VERSION = Key(ClientInformation, 4);
        public static _tagpropertykey WPD_CLIENT_REVISION = Key(ClientInformation, 5);

        public static _tagpropertykey WPD_DEVICE_MANUFACTURER = Key(DeviceProperties, 7);
        public static _tagpropertykey WPD_DEVICE_MODEL = Key(DeviceProperties, 8);
        public static _tagpropertykey WPD_DEVICE_FRIENDLY_NAME = Key(DeviceProperties, 12);
        public static _tagpropertykey WPD_DEVICE_TYPE = Key(DeviceProperties, 15);

        public static _tagpropertykey WPD_OBJECT_NAME = Key(ObjectProperties, 4);
        public static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = Key(ObjectProperties, 12);
        public static _tagpropertykey WPD_OBJECT_DATE_CREATED = Key(ObjectProperties, 18);
        public static _tagpropertykey WPD_OBJECT_DATE_MODIFIED = Key(ObjectProperties, 19);

        /// <summary>
        /// Each of the two resource keys has its own format GUID with pid 0, so they are built from
        /// a literal rather than from a shared constant.
        /// </summary>
        public static _tagpropertykey WPD_RESOURCE_DEFAULT = Key("E81E79BE-34F0-41BF-B53F-F1A06AE87842", 0);
        public static _tagpropertykey WPD_RESOURCE_THUMBNAIL = Key("C7C407BA-98FA-46B5-9960-23FEC124CFDE", 0);

        /// <summary>
        /// new Guid(string) throws FormatException on a malformed string. Because this runs inside
        /// the static initializer, that failure would surface as a TypeInitializationException on
        /// the class's first use.
        /// </summary>
        private static _tagpropertykey Key(string fmtid, uint pid)
        {
            _tagpropertykey key = new _tagpropertykey();
            key.fmtid = new Guid(fmtid);
            key.pid = pid;
            return key;
        }
    }
}
