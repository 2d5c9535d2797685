using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;

using NLog;

namespace HotFolderPrint.Classes.ImageFilters
{
    /// <summary>
    /// Enum for image source types
    /// Picture, PhotoPrinter, DigitalMinit, MotionPictureFilm, FilmScanner, Document, Microbarcode, Graphic
    /// </summary>
    public enum ColorAdjustSource {
        Picture = 1,
        PhotoPrinter,
        DigitalMinit,
        MotionPictureFilm,
        FilmScanner,
        Document,
        Microbarcode,
        Graphic,
        // Maps to the SDK's I2E_Camera (1) through the same minus one as the others.
        Camera = 2
    }
    /// <summary>
    /// Wraps the Image Science SDK functions using managed code
    /// </summary>
    public class ColorScienceFuncs
    {
        /// <summary>
        /// logger
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// default number format
        /// </summary>
        private static IFormatProvider DefaultNumberFormat = (new CultureInfo("en-US")).NumberFormat;

        /// <summary>
        /// variable to store the object created by the call to I2E_Create
        /// </summary>
        private static IntPtr i2eObject = IntPtr.Zero;

        /// <summary>
        /// variable to store the object created by the call to I2EIO_Create
        /// </summary>
        private static IntPtr i2eIOObject = IntPtr.Zero;

        /// <summary>
        /// object to lock when in I2E_Execute so multiple threads cannot use the objects created by the initial I2E_Create
        /// </summary>
        private static object csLock = new object();

        /// <summary>
        /// constructor
        /// </summary>
        public ColorScienceFuncs()
        {
        }

        /// <summary>
        /// Activation values are 1 to enable a process, 0 to deactivate it and -1 for an invalid
        /// combination. They persist between calls because DetectFaces reads them.
        /// </summary>
        private static int ABE_activation = 0;
        private static int ACE_activation = 0;
        private static int SHE_activation = 0;
        private static int MCE_activation = 0;
        private static int LSE_activation = 0;
        private static int LNR_activation = 0;
        private static int RER_activation = 0;

        /// <summary>
        /// Initialize Color Science Imaging.
        /// </summary>
        public static bool InitColorScience()
        {
            float ABE_Params = 0f;
            float ACE_Params = 0f;
            float SHE_Params = 0f;
            float MCE_Params = 0f;
            float LSE_Params = 0f;
            float LNR_Params = 0f;
            float RER_Params = 0f;

            float brightness = 0f;
            float hlcontrast = 0f;
            float shcontrast = 0f;
            float saturation = 0f;
            float blue = 0f;
            float green = 0f;
            float red = 0f;
            float highlights = 0f;
            float shadows = 0f;
            float shadowdesat = 0f;
            float huerotation = 0f;
            float orderfac = 0f;

            //check for the default setting
            if (!ColorScienceParams.Instance.UseDefaults) {
                // Each activation and factor comes from the shared parameter singleton. The values
                // are read once here and are not reread on later calls.
                ABE_activation = ColorScienceParams.Instance.ABE_Activation;
                ABE_Params = ColorScienceParams.Instance.ABE_Parameters;
                ACE_activation = ColorScienceParams.Instance.ACE_Activation;
                ACE_Params = ColorScienceParams.Instance.ACE_Parameters;
                SHE_activation = ColorScienceParams.Instance.SHE_Activation;
                SHE_Params = ColorScienceParams.Instance.SHE_Parameters;
                MCE_activation = ColorScienceParams.Instance.MCE_Activation;
                MCE_Params = ColorScienceParams.Instance.MCE_Parameters;
                LSE_activation = ColorScienceParams.Instance.LSE_Activation;
                LSE_Params = ColorScienceParams.Instance.LSE_Parameters;
                LNR_activation = ColorScienceParams.Instance.LNR_Activation;
                RER_activation = ColorScienceParams.Instance.RER_Activation;
                RER_Params = ColorScienceParams.Instance.RER_Parameters;

                // The tone and colour adjustments are only copied into the engine when defaults
                // are off. Otherwise they stay at the engine's own values.
                brightness = ColorScienceParams.Instance.Brightness;
                hlcontrast = ColorScienceParams.Instance.HLContrast;
                shcontrast = ColorScienceParams.Instance.SHContrast;
                saturation = ColorScienceParams.Instance.Saturation;
                blue = ColorScienceParams.Instance.B;
                green = ColorScienceParams.Instance.G;
                red = ColorScienceParams.Instance.R;
                highlights = ColorScienceParams.Instance.Highlights;
                shadows = ColorScienceParams.Instance.Shadows;
                shadowdesat = ColorScienceParams.Instance.Shadowdesat;
                huerotation = ColorScienceParams.Instance.HueRotation;
                orderfac = ColorScienceParams.Instance.OrderFac;

                log.Debug("ABE_activation = " + ABE_activation);
                log.Debug("ABE_Parameters = " + ABE_Params);

                log.Debug("ACE_activation = " + ACE_activation);
                log.Debug("ACE_Parameters = " + ACE_Params);

                log.Debug("SHE_activation = " + SHE_activation);
                log.Debug("SHE_Parameters = " + SHE_Params);

                log.Debug("MCE_activation = " + MCE_activation);
                log.Debug("MCE_Parameters = " + MCE_Params);

                log.Debug("LSE_activation = " + LSE_activation);
                log.Debug("LSE_Parameters = " + LSE_Params);

                log.Debug("LNR_activation = " + LNR_activation);
                log.Debug("LNR_Parameters = " + LNR_Params);

                log.Debug("RER_activation = " + RER_activation);
                log.Debug("RER_Parameters = " + RER_Params);

                log.Debug("brightness = " + brightness);
                log.Debug("hlcontrast = " + hlcontrast);
                log.Debug("shcontrast = " + shcontrast);
                log.Debug("saturation = " + saturation);
                log.Debug("blue = " + blue);
                log.Debug("green = " + green);
                log.Debug("red = " + red);
                log.Debug("highlights = " + highlights);
                log.Debug("shadows = " + shadows);
                log.Debug("shadowdesat = " + shadowdesat);
                log.Debug("huerotation = " + huerotation);
                log.Debug("orderfac = " + orderfac);

            } else {
                // Default mode activates only ABE, ACE and SHE. These static fields are kept
                // because DetectFaces reuses them to restore the processing set.
                ABE_activation = 1;
                ACE_activation = 1;
                SHE_activation = 1;
                MCE_activation = 0;
                LSE_activation = 0;
                LNR_activation = 0;
                RER_activation = 0;
            }
            bool ret = true;

            // create SDK objects
            i2eObject = IncludesWrapper.I2E_Create();
            // If the main object cannot be created, nothing else is set up and false is returned.
            if (i2eObject != IntPtr.Zero) {
                // initialize the SDK
                int errorcode = IncludesWrapper.I2E_Initialize(i2eObject, "I2E_LICENSE_ID_PLACEHOLDER", "I2E_LICENSE_KEY_PLACEHOLDER");
                // A nonzero code from initialization leaves the IO object uncreated and the result
                // false.
                if (errorcode == 0) {
                    // create SDK IO object
                    i2eIOObject = IncludesWrapper.I2EIO_Create();
                    // A failed IO object marks the result false, but processing is still
                    // configured on the main object.
                    if (i2eIOObject == IntPtr.Zero) {
                        ret = false;
                    }
                    

                    //Enable Processes.
                    //activation parameter possible values
                    //1 :  The parameter can be set.
                    //0 :  The image process is deactivated.
                    //-1:  configuration combinationis invalid directly , 
                    //     so that it can cause unusual output results.    

                    IncludesWrapper.I2E_SetProcessing(i2eObject, ABE_activation, ACE_activation, SHE_activation,
                        MCE_activation, LSE_activation, LNR_activation, RER_activation);

                    // check for the default setting
                    if (!ColorScienceParams.Instance.UseDefaults) {
                        IncludesWrapper.I2E_Parameters pstParameters = new IncludesWrapper.I2E_Parameters();
                        // The current engine parameters are read first, so any field not assigned
                        // below keeps the engine's own value when written back.
                        IncludesWrapper.I2E_GetParameters(i2eObject, ref pstParameters);

                        pstParameters.ABEfac = ABE_Params;
                        pstParameters.ACEfac = ACE_Params;
                        pstParameters.LSEfac = LSE_Params;
                        pstParameters.MCEfac = MCE_Params;
                        pstParameters.brightness = brightness;
                        pstParameters.hlcontrast = hlcontrast;
                        pstParameters.shcontrast = shcontrast;
                        pstParameters.saturation = saturation;
                        pstParameters.b = blue;
                        pstParameters.g = green;
                        pstParameters.r = red;
                        pstParameters.highlights = highlights;
                        pstParameters.shadows = shadows;
                        pstParameters.shadowdesat = shadowdesat;
                        pstParameters.huerotation = huerotation;
                        pstParameters.orderfac = orderfac;


                        IncludesWrapper.I2E_SetParameters(i2eObject, ref pstParameters);
                    } else {
                        // This applies the same activation set as the default branch above.
                        IncludesWrapper.I2E_SetProcessing(i2eObject, 1, 1, 1, 0, 0, 0, 0);
                    }
                } else {
                    ret = false;
                }
            } else {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// destroy color science objects
        /// </summary>
        public static void ExitColorScience()
        {
            // The IO object is only destroyed when the main object exists. It is created only
            // after the main object is created and initialized successfully.
            if (i2eObject != IntPtr.Zero) {
                // close the SDK
                IncludesWrapper.I2E_Exit(i2eObject, "");

                // destroy the SDK objects
                IncludesWrapper.I2E_Destroy(i2eObject);
                if (i2eIOObject != IntPtr.Zero) {
                    IncludesWrapper.I2EIO_Destroy(i2eIOObject);
                }
            }
        }

        /// <summary>
        /// apply Color Science filter to image
        /// </summary>
        /// <param name="b">the bitmap of the image</param>
        /// <returns>
        /// return code:
        /// 0 = success,
        /// not 0 = fail
        /// </returns>
        public static int ColorScienceImage(Bitmap b, ColorAdjustSource source)
        {
            int ret;
            // Every call shares the static SDK handles, so this lock allows only one thread to
            // execute against them at a time.
            lock (csLock) {
                ret = 0;
                // create the image object
                IncludesWrapper.I2E_Image stImage = new IncludesWrapper.I2E_Image();
                // The enum starts at 1 while the SDK source type is zero-based, so one is
                // subtracted: Picture (1) maps to SDK value 0 and Graphic (8) maps to 7.
                // Reordering or renumbering ColorAdjustSource changes which source type the engine
                // receives.
                stImage.sourcetype = (IncludesWrapper.I2E_SourceType)((int)source - 1);
                // The bits are locked as 24bpp, which GDI+ stores in blue, green, red order in
                // memory, so BGR with 8-bit channels (maxval 255) describes the locked data.
                stImage.colororder = IncludesWrapper.I2E_ColorOrder.I2E_BGR;
                stImage.datatype = IncludesWrapper.I2E_DataType.I2E_UChar;
                stImage.width = b.Width;
                stImage.height = b.Height;

                Rectangle roi = new Rectangle(0, 0, b.Width, b.Height);
                BitmapData bd = b.LockBits(roi, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                // Rows can be padded, so the engine is given the actual stride rather than width
                // times bytes per pixel.
                stImage.bytesperline = bd.Stride;
                stImage.maxval = 255;
                stImage.imageID = 0;
                stImage.imageData = bd.Scan0; 

                // store in memory
                IntPtr ptr_inImg = Marshal.AllocHGlobal(Marshal.SizeOf(stImage));
                Marshal.StructureToPtr(stImage, ptr_inImg, false);

                // create the statistics object
                IncludesWrapper.I2E_Statistics stStats = new IncludesWrapper.I2E_Statistics();
                // The statistics block carries the same source type as the image it describes.
                stStats.sourcetype = stImage.sourcetype;
                stStats.datatype = IncludesWrapper.I2E_DataType.I2E_UChar;
                stStats.imagecount = 0;
                IntPtr ptr_outStats = Marshal.AllocHGlobal(Marshal.SizeOf(stStats));
                Marshal.StructureToPtr(stStats, ptr_outStats, false);

                // create the image info object
                IncludesWrapper.I2E_ImageInfo pstInfo = new IncludesWrapper.I2E_ImageInfo();
                IntPtr ptr_outInfo = Marshal.AllocHGlobal(Marshal.SizeOf(pstInfo));
                Marshal.StructureToPtr(pstInfo, ptr_outInfo, false);

                // run Color Science with image input/output
                ret = IncludesWrapper.I2E_Execute(i2eObject, ptr_outStats, ptr_inImg, ptr_inImg, ptr_outInfo);

                // unlock the input image
                b.UnlockBits(bd);

                // free the image
                IncludesWrapper.I2E_FreeImage(i2eIOObject, ptr_inImg);

                // free the memory
                Marshal.FreeHGlobal(ptr_outStats);
                Marshal.FreeHGlobal(ptr_outInfo);
                Marshal.FreeHGlobal(ptr_inImg);
            }
            // This is the engine's return code from I2E_Execute, where 0 means success.
            return ret;
        }

        /// <summary>
        /// detect faces in an image 
        /// </summary>
        /// <param name="b">the bitmap of the image</param>
        /// <returns>list of face rectangles</returns>
        public static List<Rectangle> DetectFaces(Bitmap b)
        {
            List<Rectangle> rectangles = new List<Rectangle>();

            lock (csLock)
            {
                // enable Skin Color Enhanvement

                IncludesWrapper.I2E_SetProcessing(i2eObject, ABE_activation, ACE_activation, SHE_activation,
                        MCE_activation, LSE_activation, LNR_activation, 1);

                // create the image object
                IncludesWrapper.I2E_Image stImage = new IncludesWrapper.I2E_Image();
                // Detection always tells the engine the image comes from a film scanner, whatever
                // source type the caller uses for correction.
                stImage.sourcetype = IncludesWrapper.I2E_SourceType.I2E_FilmScanner;
                stImage.colororder = IncludesWrapper.I2E_ColorOrder.I2E_BGR;
                stImage.datatype = IncludesWrapper.I2E_DataType.I2E_UChar;
                stImage.width = b.Width;
                stImage.height = b.Height;

                Rectangle roi = new Rectangle(0, 0, b.Width, b.Height);
                BitmapData bd = b.LockBits(roi, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                stImage.bytesperline = bd.Stride;
                stImage.maxval = 255;
                stImage.imageID = 0;
                stImage.imageData = bd.Scan0;

                // store in memory
                IntPtr ptr_inImg = Marshal.AllocHGlobal(Marshal.SizeOf(stImage));
                Marshal.StructureToPtr(stImage, ptr_inImg, false);

                // call face detection and receive structure of faces
                IntPtr ptr = IncludesWrapper.I2E_DetectFaces(i2eObject, ptr_inImg, 1);

                // unlock the input image
                b.UnlockBits(bd);

                // A null result means the engine returned no face structure, and the method
                // returns an empty list.
                if (ptr != IntPtr.Zero)
                {
                    IncludesWrapper.I2E_Objects I2E_Faces = (IncludesWrapper.I2E_Objects)Marshal.PtrToStructure(ptr, typeof(IncludesWrapper.I2E_Objects));

                    // convert from native to managed memory
                    IncludesWrapper.I2E_FaceRect[] faces = new IncludesWrapper.I2E_FaceRect[I2E_Faces.NumberOfObjects];
                    // These are sentinels for a running bounding box: the minimum starts high and
                    // the maximum starts at 0. For faces at (10,20,30x40) and (50,5,10x10), the
                    // result is minX=10, minY=5, maxX=60, maxY=60.
                    int minX = 999999;
                    int minY = 999999;
                    int maxX = 0;
                    int maxY = 0;
                    // This is the byte size of one native face record, used as the step between
                    // consecutive entries of the native array.
                    int faceSize = Marshal.SizeOf(typeof(IncludesWrapper.I2E_FaceRect));
                    for (int i = 0; i < I2E_Faces.NumberOfObjects; i++)
                    {
                        // This computes the address of the i-th face record as the array start
                        // plus i times the record size.
                        IntPtr facePtr = IntPtr.Add(I2E_Faces.ObjectRects, faceSize * i);
                        faces[i] = (IncludesWrapper.I2E_FaceRect)Marshal.PtrToStructure(facePtr, typeof(IncludesWrapper.I2E_FaceRect));

                        if (faces[i].X < minX)
                        {
                            minX = faces[i].X;
                        }
                        if (faces[i].Y < minY)
                        {
                            minY = faces[i].Y;
                        }
                        if ((faces[i].X + faces[i].Width) > maxX)
                        {
                            maxX = faces[i].X + faces[i].Width;
                        }
                        if ((faces[i].Y + faces[i].Height) > maxY)
                        {
                            maxY = faces[i].Y + faces[i].Height;
                        }
                    }
                    // Only one rectangle is added, the union of all detected faces. With the
                    // example above it is (10,5,50,55). The list stays empty when the engine
                    // returns no face structure or no faces.
                    if (I2E_Faces.NumberOfObjects > 0)
                        rectangles.Add(new Rectangle(minX, minY, maxX - minX, maxY - minY));
                }

                // free the image
                IncludesWrapper.I2E_FreeImage(i2eIOObject, ptr_inImg);

                // free the memory
                Marshal.FreeHGlobal(ptr_inImg);

                // disable Skin Color Enhancement
                IncludesWrapper.I2E_SetProcessing(i2eObject, ABE_activation, ACE_activation, SHE_activation,
                    MCE_activation, LSE_activation, LNR_activation, RER_activation);
            }
            return rectangles;
        }
    }
}
