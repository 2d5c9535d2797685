/*
 * Applies color management to a print job's bitmap through the Windows color system in mscms.dll.
 * Profiles are found under a relative folder. A shared input profile sits in the default
 * subfolder. A per-printer profile named after the serial number sits in the custom subfolder, and
 * a per-type default profile is the fallback. ApplyICM and GetICM choose profiles by the same
 * rules. ApplyICM passes the chosen paths to applyICMs, which makes the bitmap 24-bit, builds a
 * two-profile transform and rewrites the pixels in place.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TorteNia.Classes.Printers.Definitions;
using NLog;
using System.Drawing.Drawing2D;
using System.IO;

namespace TorteNia.Classes.Printers.Helpers
{
    public class ICMHelper
    {
        
        /// <summary>
        /// Returns a profile handle, or IntPtr.Zero on failure; SetLastError lets
        /// Marshal.GetLastWin32Error read the cause.
        /// </summary>
        [DllImport("mscms.dll",  EntryPoint = "OpenColorProfile", SetLastError = true)]
        public static extern IntPtr OpenColorProfile(ref tagPROFILE pProfile, uint AccessMode, uint ShareMode, uint CreateMode);
        /// <summary>
        /// Chains the profiles in array order, with one rendering intent per profile, and returns a
        /// transform handle for TranslateBitmapBits.
        /// </summary>
        [DllImport("mscms.dll",  EntryPoint = "CreateMultiProfileTransform", SetLastError = true)]
        public static extern IntPtr CreateMultiProfileTransform(IntPtr[] profiles, uint numOfProfiles, uint[] intents, uint numOfIntents, uint flags, uint indexPreferredCMM);
        /// <summary>
        /// Converts width by height pixels, each row stride bytes long, from inBuffer in inFormat
        /// to outBuffer in outFormat; applyICMs passes no progress callback.
        /// </summary>
        [DllImport("mscms.dll", EntryPoint = "TranslateBitmapBits", SetLastError = true)]
        public static extern bool TranslateBitmapBits(IntPtr pTransform, IntPtr inBuffer, BMFORMAT inFormat, uint width, uint height, uint stride, IntPtr outBuffer, BMFORMAT outFormat,  uint outStride, ICMProgressProcCallback pfCallback,  int CallBackParam);
        
        [DllImport("mscms.dll",  EntryPoint = "CloseColorProfile", SetLastError = true)]
        public static extern bool CloseColorProfile(IntPtr profile);
        //Handles release of buffers from memory
        [DllImport("mscms.dll", EntryPoint = "DeleteColorTransform", SetLastError = true)]
        public static extern bool DeleteColorTransform(IntPtr transform);

        public const String ICM_INPUT_FILE = "input.icm";
        /// <summary>
        /// A relative path, so it resolves against the process's current directory, which need not
        /// be the executable's folder.
        /// </summary>
        public const String ICM_PATH = "./DLL/ICM/";

        readonly NLog.Logger log = LogManager.GetCurrentClassLogger();


        public ICMHelper()
        {

        }

        /// <summary>
        /// Does nothing unless the shared input profile exists. The custom profile takes priority
        /// over the type default; a serial S1 looks for ./DLL/ICM/custom/S1.icm. If neither profile
        /// exists, the bitmap stays untouched and nothing is logged.
        /// </summary>
        public void ApplyICM(PrintJob pj)
        {
            FileInfo inputICM = new FileInfo(ICM_PATH + "default" + "/" + ICM_INPUT_FILE);
            FileInfo defaultICM = new FileInfo(ICM_PATH + "default" + "/" + DefaultIcmFileName(pj.Printer.PrinterType));
            FileInfo outputICM = new FileInfo(ICM_PATH + "custom" + "/" + pj.Printer.SerialNumber + ".icm");

            if (inputICM.Exists)
            {
                log.Debug("ICM input icm file exists");
                if (outputICM.Exists) //Check for a customer ICM
                {
                    log.Info("ICM custom icm file exists");
                    // pj.Bmp goes by ref because applyICMs may dispose it and put a new 24-bit
                    // bitmap in its place; a ref argument must be a field, not a property.
                    applyICMs(ref pj.Bmp, inputICM.FullName, outputICM.FullName);
                    log.Info("ICM applied for " + outputICM.FullName);
                    
                }
                else if (defaultICM.Exists)
                {
                    log.Info("ICM default icm file exists");
                    applyICMs(ref pj.Bmp, inputICM.FullName, defaultICM.FullName);
                    log.Info("ICM applied for " + defaultICM.FullName);
                  
                }
            }
        }

        /// <summary>
        /// Uses the same selection as ApplyICM but returns only a file name. It returns the custom
        /// name when that file exists. Otherwise it returns the type default's name, without
        /// checking that the default file exists. It returns an empty string when the input profile
        /// is absent.
        /// </summary>
        public static String GetICM(PrinterInfo p)
        {
            FileInfo inputICM = new FileInfo(ICM_PATH + "default" + "/" + ICM_INPUT_FILE);
            FileInfo defaultICM = new FileInfo(ICM_PATH + "default" + "/" + DefaultIcmFileName(p.PrinterType));
            FileInfo outputICM = new FileInfo(ICM_PATH + "custom" + "/" + p.SerialNumber + ".icm");

            if (inputICM.Exists)
            {
                //If output icm exists return it
                if (outputICM.Exists)
                {
                    return p.SerialNumber + ".icm";
                }
                else
                {
                    //Return default profile if no custom profile for this printer
                    return DefaultIcmFileName(p.PrinterType);
                }
            }
            return "";
        }

        /// <summary>
        /// DS80 and DS80D share Ds80.icm; any type not listed gets none.icm.
        /// </summary>
        public static String DefaultIcmFileName(PrinterTypes printer)
        {
            switch (printer)
            {
                case PrinterTypes.DS40:
                    return "Ds40.icm";
                case PrinterTypes.DS80:
                case PrinterTypes.DS80D:
                    return "Ds80.icm";
                case PrinterTypes.CW02:
                    return "CW02.icm";
                case PrinterTypes.RX:
                    return "RX1.icm";
                case PrinterTypes.DS620:
                    return "Ds620.icm";
            }

            return "none.icm";
        }


        /// <summary>
        /// Any exception is logged as a warning and not rethrown, so a caller cannot tell whether
        /// the colors were converted.
        /// </summary>
        public void applyICMs(ref Bitmap bmp, String inputICM, String outputICM)
        {
            try
            {
                //Ensure bitmap had BGR color type 3 bytes per pixel.
                if (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                {
                    // Other pixel formats are redrawn onto a white 24-bit canvas so every pixel is
                    // 3 bytes, as BM_RGBTRIPLETS expects; transparent areas come out white.
                    Bitmap nuBmp = new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    Graphics g = Graphics.FromImage(nuBmp);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.Clear(System.Drawing.Color.White);
                    g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
                    g.Dispose();

                    // The caller's original bitmap is disposed and replaced here, which is why bmp
                    // is a ref parameter.
                    bmp.Dispose();
                    bmp = nuBmp;
                }

                

                // Order matters: slot 0 is the source profile and slot 1 the printer's profile, so
                // colors map from input to output.
                IntPtr[] profiles = new IntPtr[2];

                tagPROFILE prof = new tagPROFILE();

                //Open Input ICM First
                prof.dwType = ICMAllocatedTypes.PROFILE_FILENAME;
                prof.pProfileData = inputICM;
                prof.cbDataSize = (uint)(prof.pProfileData.Length + 1);
                // The same tagPROFILE is refilled for the second profile; each call reads the
                // values it holds at that moment.
                profiles[0] = OpenColorProfile(ref prof, ICMDefines.PROFILE_READ, ICMDefines.FILE_SHARE_READ, ICMDefines.OPEN_EXISTING);

                //Open Output ICM Second
                prof.dwType = ICMAllocatedTypes.PROFILE_FILENAME;
                prof.pProfileData = outputICM;
                prof.cbDataSize = (uint)(prof.pProfileData.Length + 1);
                profiles[1] = OpenColorProfile(ref prof, ICMDefines.PROFILE_READ, ICMDefines.FILE_SHARE_READ, ICMDefines.OPEN_EXISTING);

                //Setup the ICM intent for each profile
                uint[] intents = new uint[2];
                intents[0] = ICMDefines.INTENT_PERCEPTUAL;
                // Both profiles use perceptual rendering, one intent per entry in profiles.
                intents[1] = ICMDefines.INTENT_PERCEPTUAL;

                //Build the icm transform
                IntPtr hTransform = CreateMultiProfileTransform(profiles, 2, intents, 2, 3, 0);

                //Lock the bitmap bits X & Y Cooridinates based on hotfolder size.
                BitmapData image_data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);

                //Translate the bytes for the bitmap
                TranslateBitmapBits(hTransform, image_data.Scan0,
                                    BMFORMAT.BM_RGBTRIPLETS,
                                    (uint)image_data.Width,
                                    (uint)image_data.Height,
                                    (uint) image_data.Stride,
                                    image_data.Scan0,
                                    BMFORMAT.BM_RGBTRIPLETS,
                                    (uint) image_data.Stride,
                                    null,
                                    0);

                //Release memory buffers
                bmp.UnlockBits(image_data);
                // The bits are unlocked first, so the bitmap keeps the translated pixels. Then
                // both profile handles and the transform are released.
                CloseColorProfile(profiles[0]);
                CloseColorProfile(profiles[1]);
                DeleteColorTransform(hTransform);

            }
            catch (Exception ex)
            {
                log.Warn("ICMHelper error: " + ex);
            }
        }
    }
}
