/*
 * Runs a bitmap through the ColorScienceFuncs routines and keeps a singleton of tuning values
 * stored as XML. BitmapFilter keeps one static flag. AutoColorAdjust initializes on demand, copies
 * the image to 24-bit RGB if needed, and returns it only when the call reports 0.
 * ColorScienceParams is created once on first access, and its constructor loads
 * ColorScienceParams.xml from the common directory. Save writes all values back to that file. Load
 * and Save are serialized on one private lock.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using HotFolderPrints.Commons;
using HotFolderPrint.Commons;
using NLog;

namespace HotFolderPrint.Classes.ImageFilters
{
    public class BitmapFilter
    {
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is set only from the return value of InitColorScience. ExitColorScience leaves it
        /// as it is, so after an exit, later calls still see true and skip initialization.
        /// </summary>
        static bool IsInitialized = false;

        /// <summary>
        /// If initialization throws or returns false, the flag stays false and the next call tries
        /// again. The caller gets the current flag either way.
        /// </summary>
        public static bool InitializeColorScience()
        {
            try
            {
                if (!IsInitialized)
                {
                    log.Info("ColorScience Initializing");
                    IsInitialized = ColorScienceFuncs.InitColorScience();
                }
            }
            catch
            {
                
            }
            return IsInitialized;
        }
        
        /// <summary>
        /// The shutdown call is made only after a successful initialization. Any exception is
        /// swallowed, so shutdown never throws to the caller.
        /// </summary>
        public static void ExitColorScience()
        {
            try
            {
                if (IsInitialized)
                {                    
                    ColorScienceFuncs.ExitColorScience();
                    log.Info("ColorScience shutting down");
                }
            }
            catch
            {
            }
          
        }

        /// <summary>
        /// Returns null when initialization is impossible, when the call returns non-zero, or when
        /// anything throws, including for a null b. On success it returns b itself when b was
        /// already 24bppRgb, and otherwise a new 24-bit copy. The caller's original bitmap is never
        /// disposed here.
        /// </summary>
        public static Bitmap AutoColorAdjust(Bitmap b,ColorAdjustSource source = ColorAdjustSource.Camera)
        {
            log.Info("Applying color science");
            Bitmap bret = null;
            try
            {
                if (!IsInitialized)                    
                    InitializeColorScience();

                if(IsInitialized)
                {
                    // Any other pixel format is first drawn onto a fresh 24bppRgb bitmap of the
                    // same size, so the processing call always receives 24-bit RGB; any alpha
                    // channel is lost in the copy.
                    if (b.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                    {
                        Bitmap tmp = new Bitmap(b.Width, b.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        Graphics gTmp = Graphics.FromImage(tmp);
                        gTmp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        // Passing width and height draws at exact pixel size; the overload without
                        // them would scale by the image's DPI.
                        gTmp.DrawImage(b, 0, 0, b.Width, b.Height);
                        gTmp.Dispose();
                        // From here b names the copy, so the copy is what gets processed and
                        // returned.
                        b = tmp;
                    }
                    // Only a return code of 0 counts as success; any other value leaves bret null.
                    int rc = ColorScienceFuncs.ColorScienceImage(b,source);
                    if (rc == 0)
                    {
                        bret = b;
                    }
                }

            }
            catch (Exception e)
            {
                log.Warn("Failed to Apply ColorScience: {0}", e.Message);
            }
            return bret;
        }
    }

    public class ColorScienceParams
    {
        private static volatile ColorScienceParams instance;
        private static object syncRoot = new Object();
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Double-checked locking: the volatile field and the second null test inside the lock make
        /// sure only one instance is built. The first access also reads the XML file, because the
        /// constructor calls Load.
        /// </summary>
        public static ColorScienceParams Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ColorScienceParams();
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// This per-instance lock is separate from syncRoot, so a Save and a reload can't
        /// interleave.
        /// </summary>
        private readonly Object lockObj = new Object();

        private ColorScienceParams()
        {
            Load();
        }

        public int ABE_Activation { get; set; }
        public float ABE_Parameters { get; set; }
        public int ACE_Activation { get; set; }
        public float ACE_Parameters { get; set; }
        public int SHE_Activation { get; set; }
        public float SHE_Parameters { get; set; }
        public int MCE_Activation { get; set; }
        public float MCE_Parameters { get; set; }
        public int LSE_Activation { get; set; }
        public float LSE_Parameters { get; set; }
        public int LNR_Activation { get; set; }        
        public float LNR_Parameters { get; set; }
        public int RER_Activation { get; set; }
        public float RER_Parameters { get; set; }
        public float Brightness { get; set; }
        public float HLContrast { get; set; }
        public float SHContrast { get; set; }
        public float Saturation { get; set; }
        public float B { get; set; }
        public float G { get; set; }
        public float R { get; set; }
        public float Highlights { get; set; }
        public float Shadows { get; set; }
        public float Shadowdesat { get; set; }
        public float HueRotation { get; set; }
        public float OrderFac { get; set; }
        /// <summary>
        /// True when the file is missing or reading it failed. It is false after the file opens,
        /// even if some elements are absent. Save does not write it.
        /// </summary>
        public bool UseDefaults { get; set; }


        /// <summary>
        /// An element that is absent leaves its property unchanged (0 on the first load), so a
        /// reload updates only the values the file contains. Text that isn't a number throws, and
        /// the catch sets UseDefaults. Properties read before the bad element keep their new
        /// values.
        /// </summary>
        public void Load()
        {
            lock (lockObj)
            {
                try
                {
                    if (!System.IO.File.Exists(CommonsDirectory.Instance.Directory.FullName + "/ColorScienceParams.xml"))
                    {
                        log.Info("Unable to load ColorScienceParams xml file. Using default values");
                        UseDefaults = true;
                        return;
                    }

                    // Cleared before parsing; the catch sets it back if any later step throws.
                    UseDefaults = false;

                    System.Xml.XPath.XPathDocument xPathDoc = new System.Xml.XPath.XPathDocument(CommonsDirectory.Instance.Directory.FullName + "/ColorScienceParams.xml");
                    System.Xml.XPath.XPathNavigator xPathNavigator = xPathDoc.CreateNavigator();
                    System.Xml.XPath.XPathNodeIterator xPathIt = null;

                    // The path is relative to the document root, so it matches only a root element
                    // named settings.
                    xPathIt = xPathNavigator.Select("settings/ABE_Activation");
                    if (xPathIt.MoveNext())
                        ABE_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/ABE_Parameters");
                    // ValueAsDouble reads with XML number rules, and the cast to float drops
                    // precision beyond single accuracy.
                    if (xPathIt.MoveNext())
                        ABE_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/ACE_Activation");
                    if (xPathIt.MoveNext())
                        ACE_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/ACE_Parameters");
                    if (xPathIt.MoveNext())
                        ACE_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/SHE_Activation");
                    if (xPathIt.MoveNext())
                        SHE_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/SHE_Parameters");
                    if (xPathIt.MoveNext())
                        SHE_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/MCE_Activation");
                    if (xPathIt.MoveNext())
                        MCE_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/MCE_Parameters");
                    if (xPathIt.MoveNext())
                        MCE_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/LSE_Activation");
                    if (xPathIt.MoveNext())
                        LSE_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/LSE_Parameters");
                    if (xPathIt.MoveNext())
                        LSE_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/LNR_Activation");
                    if (xPathIt.MoveNext())
                        LNR_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/LNR_Parameters");
                    if (xPathIt.MoveNext())
                        LNR_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/RER_Activation");
                    if (xPathIt.MoveNext())
                        RER_Activation = xPathIt.Current.ValueAsInt;

                    xPathIt = xPathNavigator.Select("settings/RER_Parameters");
                    if (xPathIt.MoveNext())
                        RER_Parameters = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/Brightness");
                    if (xPathIt.MoveNext())
                        Brightness = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/HLContrast");
                    if (xPathIt.MoveNext())
                        HLContrast = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/SHContrast");
                    if (xPathIt.MoveNext())
                        SHContrast = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/Saturation");
                    if (xPathIt.MoveNext())
                        Saturation = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/B");
                    if (xPathIt.MoveNext())
                        B = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/G");
                    if (xPathIt.MoveNext())
                        G = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/R");
                    if (xPathIt.MoveNext())
                        R = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/Highlights");
                    if (xPathIt.MoveNext())
                        Highlights = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/Shadows");
                    if (xPathIt.MoveNext())
                        Shadows = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/Shadowdesat");
                    if (xPathIt.MoveNext())
                        Shadowdesat = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/HueRotation");
                    if (xPathIt.MoveNext())
                        HueRotation = (float)xPathIt.Current.ValueAsDouble;

                    xPathIt = xPathNavigator.Select("settings/OrderFac");
                    if (xPathIt.MoveNext())
                        OrderFac = (float)xPathIt.Current.ValueAsDouble;
                }
                catch (Exception e) { log.Info("Unable to load ColorScienceParams xml file:" + e); UseDefaults = true; }
            }
        }

        /// <summary>
        /// Writes the 26 tuning properties, but not UseDefaults, as child elements of a new
        /// settings root and overwrites the file. XElement formats the numbers with XML rules, so
        /// Load can read them back under any culture. Failures are only logged.
        /// </summary>
        public void Save()
        {
            lock (lockObj)
            {
                try
                {
                    log.Info("Saving Color Science Params");

                    System.Xml.Linq.XElement el = new System.Xml.Linq.XElement("settings");
                    el.Add(new System.Xml.Linq.XElement("ABE_Activation", ABE_Activation));
                    el.Add(new System.Xml.Linq.XElement("ABE_Parameters", ABE_Parameters));
                    el.Add(new System.Xml.Linq.XElement("ACE_Activation", ACE_Activation));
                    el.Add(new System.Xml.Linq.XElement("ACE_Parameters", ACE_Parameters));
                    el.Add(new System.Xml.Linq.XElement("SHE_Activation", SHE_Activation));
                    el.Add(new System.Xml.Linq.XElement("SHE_Parameters", SHE_Parameters));
                    el.Add(new System.Xml.Linq.XElement("MCE_Activation", MCE_Activation));
                    el.Add(new System.Xml.Linq.XElement("MCE_Parameters", MCE_Parameters));
                    el.Add(new System.Xml.Linq.XElement("LSE_Activation", LSE_Activation));
                    el.Add(new System.Xml.Linq.XElement("LSE_Parameters", LSE_Parameters));
                    el.Add(new System.Xml.Linq.XElement("LNR_Activation", LNR_Activation));
                    el.Add(new System.Xml.Linq.XElement("LNR_Parameters", LNR_Parameters));
                    el.Add(new System.Xml.Linq.XElement("RER_Activation", RER_Activation));
                    el.Add(new System.Xml.Linq.XElement("RER_Parameters", RER_Parameters));
                    el.Add(new System.Xml.Linq.XElement("Brightness", Brightness));
                    el.Add(new System.Xml.Linq.XElement("HLContrast", HLContrast));
                    el.Add(new System.Xml.Linq.XElement("SHContrast", SHContrast));
                    el.Add(new System.Xml.Linq.XElement("Saturation", Saturation));
                    el.Add(new System.Xml.Linq.XElement("B", B));
                    el.Add(new System.Xml.Linq.XElement("G", G));
                    el.Add(new System.Xml.Linq.XElement("R", R));
                    el.Add(new System.Xml.Linq.XElement("Highlights", Highlights));
                    el.Add(new System.Xml.Linq.XElement("Shadows", Shadows));
                    el.Add(new System.Xml.Linq.XElement("Shadowdesat", Shadowdesat));
                    el.Add(new System.Xml.Linq.XElement("HueRotation", HueRotation));
                    el.Add(new System.Xml.Linq.XElement("OrderFac", OrderFac));

                    log.Info(el.ToString());
                    // The same path Load checks, so the next Load reads these values and sets
                    // UseDefaults to false.
                    el.Save(CommonsDirectory.Instance.Directory.FullName + "/ColorScienceParams.xml");

                }
                catch (Exception e) { log.Error("Unable to save ColorScienceParams xml file:" + e); }
            }
        }

    }

    
}
