/*
 * Provides one shared I18NConverter for media type texts, built over the "Res" folder with the
 * name "i18nMediaTypes". It is created lazily with double-checked locking on syncRoot.
 */
using System;
using System.Globalization;
using System.IO;

namespace TorteNia.Classes.Converters
{
    public class MediaTypeConverter : IXVONO.I18N.I18NConverter
    {
        public static readonly System.IFormatProvider DefaultNumFormat = new System.Globalization.CultureInfo("en-US").NumberFormat;

        private static volatile MediaTypeConverter instance;
        private static object syncRoot = new Object();

        public static MediaTypeConverter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new MediaTypeConverter();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// "Res" is relative, so the folder found depends on the working directory when Instance is
        /// first read.
        /// </summary>
        private MediaTypeConverter()
            : base(new DirectoryInfo("Res"), "i18nMediaTypes")
        { }
    }
}
