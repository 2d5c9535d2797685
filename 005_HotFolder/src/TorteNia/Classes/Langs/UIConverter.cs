/*
 * Provides one lazily created I18NConverter for the whole process, built with the Res directory
 * and the name "i18n". Instance uses double-checked locking, so concurrent first calls create only
 * one instance.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

using IXVONO.I18N;
using NLog;

namespace TorteNia.Classes.Langs
{
    class UIConverter : I18NConverter
    {
        private static volatile UIConverter instance;
        private static object syncRoot = new Object();

        /// <summary>
        /// The en-US number format, for callers that need culture-independent numbers.
        /// </summary>
        public static readonly IFormatProvider DefaultNumFormat = new CultureInfo("en-US").NumberFormat;

        private UIConverter() 
            : base(new DirectoryInfo(@"Res"), @"i18n")
        {
            
        }

        public static UIConverter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new UIConverter();
                    }
                }

                return instance;
            }
        }
    }
}
