/*
 * Provides one shared I18NConverter for device status texts, built over the "Res" folder with the
 * name "i18nDeviceStatus". It is created lazily with double-checked locking on syncRoot.
 */
using System;
using System.Globalization;
using System.IO;

namespace TorteNia.Classes.Converters
{
    public class DeviceStatusConverter : IXVONO.I18N.I18NConverter
    {
        public static readonly System.IFormatProvider DefaultNumFormat = new System.Globalization.CultureInfo("en-US").NumberFormat;

        private static volatile DeviceStatusConverter instance;
        private static object syncRoot = new Object();

        public static DeviceStatusConverter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new DeviceStatusConverter();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// "Res" is relative, so it resolves against the working directory at the moment of first
        /// access.
        /// </summary>
        private DeviceStatusConverter()
            : base(new DirectoryInfo("Res"), "i18nDeviceStatus")
        { }
    }
}
