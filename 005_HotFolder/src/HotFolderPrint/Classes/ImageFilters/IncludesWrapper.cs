using System;
using System.Runtime.InteropServices;

namespace HotFolderPrint.Classes.ImageFilters
{
  /// <summary>
  /// Static P/Invoke surface over two native libraries: object-level processing in I2E_CINT.dll and
  /// image I/O in I2E_CIIO.dll. Both paths are relative, so the DLL folder is resolved against the
  /// process search path, not this assembly's location.
  /// </summary>
  public class IncludesWrapper
  {
    // Object Code
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr I2E_Create();

    /// <summary>
    /// Releases a handle returned by I2E_Create. After this call the IntPtr must not be passed to
    /// any other I2E_ function.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_Destroy(IntPtr i2eObject);

    /// <summary>
    /// Strings are marshalled with the default DllImport charset, which is ANSI on this framework.
    /// Non-ASCII characters in the ID or password may not reach the native side unchanged.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_Initialize(IntPtr i2eObject, string applicationID, string password);

    /// <summary>
    /// Pairs with I2E_Initialize and takes the same applicationID, so the ID has to be kept until
    /// shutdown.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_Exit(IntPtr i2eObject, string applicationID);

    /// <summary>
    /// Returns a native status code instead of throwing, so callers must check it themselves.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_Register(IntPtr i2eObject, string name, string code);
    /// <summary>
    /// ExactSpelling means no A/W suffix is probed, so each entry point name must match the export
    /// exactly.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint I2E_GetRegistrationCode(IntPtr i2eObject);
    /// <summary>
    /// userName and userKey are raw pointers, so the caller owns any unmanaged buffers behind them.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint I2E_GetRegistrationCodeEx(IntPtr i2eObject, int type, IntPtr userName, IntPtr userKey);

    /// <summary>
    /// statistics is an unmanaged block that must be laid out like I2E_Statistics. Order processing
    /// runs StartOrder, then AddImage for each image, then EndOrder.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_StartOrder(IntPtr i2eObject, IntPtr statistics);
    /// <summary>
    /// imageindex is passed by ref, and the value written back is the index that ProcessImage and
    /// Get/SetCorrections expect.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_AddImage(IntPtr i2eObject, IntPtr image, ref int imageindex);
    /// <summary>
    /// Closes the order opened by I2E_StartOrder, using the same statistics block.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_EndOrder(IntPtr i2eObject, IntPtr statistics);

    /// <summary>
    /// source and destination point to I2E_Image layouts. imageindex must come from I2E_AddImage
    /// within the current order.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_ProcessImage(IntPtr i2eObject, int imageindex, IntPtr source, IntPtr destination);
    /// <summary>
    /// Single-call form of the order sequence. imageinfo receives the analysis that
    /// I2E_GetImageInfo would otherwise fill.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_Execute(IntPtr i2eObject, IntPtr statistics, IntPtr source, IntPtr destination, IntPtr imageinfo);

    /// <summary>
    /// radius is integral while factor, threshold and limit are floats. Keep the order, because
    /// stdcall passes arguments by position.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_UMSharpen(IntPtr i2eObject, IntPtr source, IntPtr destination, int radius, float factor, float threshold, float limit);
    /// <summary>
    /// Runs noise removal from source into destination using the given strength and precision.
    /// Returns a native status code.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_NoiseRemoval(IntPtr i2eObject, IntPtr source, IntPtr destination, float strength, float precision);

    // Setting of Image I2E_Processing
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_SetProcessing(IntPtr i2eObject, int applyABE, int applyACE, int applySHE, int applyMCE, int applyLSE, int applyLNR, int applyRER);
    /// <summary>
    /// Each ref int receives the flag in the same position as I2E_SetProcessing. Reordering the
    /// arguments swaps the flags silently.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_GetProcessing(IntPtr i2eObject, ref int applyABE, ref int applyACE, ref int applySHE, ref int applyMCE, ref int applyLSE, ref int applyLNR, ref int applyRER);

    /// <summary>
    /// The struct is passed by reference, so field order in I2E_Parameters must match the native
    /// layout exactly.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_SetParameters(IntPtr i2eObject, ref I2E_Parameters paramaters);
    /// <summary>
    /// Fills the caller's I2E_Parameters in place. The struct must already be allocated, which it
    /// always is as a value type.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_GetParameters(IntPtr i2eObject, ref I2E_Parameters paramaters);

    /// <summary>
    /// Resets the automatic parameters that I2E_SetParameters overrides.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_ResetParameters(IntPtr i2eObject);

    // Image corrections
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_SetCorrections(IntPtr i2eObject, int imageindex, float brightness, float blue, float green, float red, float hlcnt, float shcnt);
    /// <summary>
    /// Out values follow the same order as I2E_SetCorrections: brightness, blue, green, red, hlcnt,
    /// shcnt.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_GetCorrections(IntPtr i2eObject, int imageindex, ref float brightness, ref float blue, ref float green, ref float red, ref float hlcnt, ref float shcnt);

    /// <summary>
    /// Takes an IntPtr rather than ref I2E_J12Parameters, because that struct holds managed arrays.
    /// The caller must marshal it to unmanaged memory first.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_SetJ12Parameters(IntPtr i2eObject, IntPtr paramaters);
    /// <summary>
    /// Writes into caller-provided unmanaged memory sized for I2E_J12Parameters, which is 3 + 9 + 3
    /// = 15 floats.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_GetJ12Parameters(IntPtr i2eObject, IntPtr paramaters);
    /// <summary>
    /// Resets the parameters set through I2E_SetJ12Parameters.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_ResetJ12Parameters(IntPtr i2eObject);

    /// <summary>
    /// stage and index select the extended parameter that par sets. Returns a native status code.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_SetExtParam(IntPtr i2eObject, int stage, int index, float par);
    /// <summary>
    /// filepath is marshalled as an ANSI string, like the other path arguments.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_SetExtParamsFromFile(IntPtr i2eObject, string filepath);

    /// <summary>
    /// mode is a plain int. No enum for its values is declared here.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_SetRERmode(IntPtr i2eObject, int mode);
    /// <summary>
    /// Returns the mode last applied through I2E_SetRERmode.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_GetRERmode(IntPtr i2eObject);
    /// <summary>
    /// Loads a color table from filename. I2E_ResetColorTable undoes it.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_SetColorTable(IntPtr i2eObject, string filename);
    /// <summary>
    /// Returns a native status code.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_ResetColorTable(IntPtr i2eObject);

    // Information
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_GetImageInfo(IntPtr i2eObject, int imageindex, IntPtr imageinfo);
    /// <summary>
    /// imageinfo must be unmanaged memory shaped like I2E_ImageInfoEx. That struct begins with a
    /// size field.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_GetImageInfoEx(IntPtr i2eObject, int imageindex, IntPtr imageinfo);

    /// <summary>
    /// version is a caller-allocated buffer. Its required size is not declared here.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_GetVersion(IntPtr i2eObject, IntPtr version);

    /// <summary>
    /// The returned pointer is owned natively and must be released through I2E_DisposeObjects, not
    /// Marshal.FreeHGlobal.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr I2E_GetObjects(IntPtr i2eObject, I2E_ObjectType objectType);
    /// <summary>
    /// objects must be a pointer obtained from I2E_GetObjects on the same i2eObject.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2E_DisposeObjects(IntPtr i2eObject, IntPtr objects);

    /// <summary>
    /// A nonzero forceAllOrientations asks for detection in every orientation. The result is an
    /// unmanaged pointer, presumably to I2E_Objects.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CINT.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr I2E_DetectFaces(IntPtr i2eObject, IntPtr image, int forceAllOrientations);


    // IIO Code
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr I2EIO_Create();

    /// <summary>
    /// The I/O object is separate from the processing object and needs its own destroy call.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void I2EIO_Destroy(IntPtr i2eIOObject);

    /// <summary>
    /// image points to unmanaged I2E_Image memory that the loader fills. Release its pixel data
    /// with I2E_FreeImage on the same I/O object.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_LoadImage(IntPtr i2eIOObject, string path, IntPtr image);

    /// <summary>
    /// interleaved and invert are int flags, with 0 meaning false.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_LoadRAWImageEx(IntPtr i2eIOObject, string path, IntPtr image, int interleaved, int invert);

    /// <summary>
    /// Writes image to path as a JPEG. Returns a native status code.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_SaveAsJPG(IntPtr i2eIOObject, string path, IntPtr image);

    /// <summary>
    /// Frees image data allocated by this I/O object. It does not free the I2E_Image block itself.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_FreeImage(IntPtr i2eIOObject, IntPtr image);

    /// <summary>
    /// Prepares the I2E_Image block pointed to by image. Returns a native status code.
    /// </summary>
    [DllImport("DLL\\CS\\I2E_CIIO.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int I2E_CreateImage(IntPtr i2eIOObject, IntPtr image);

    // enums
    public enum I2E_RenderingIntent
    {
      I2E_Perceptual = 0,
      I2E_Relative = 1,
      I2E_Saturation = 2,
      I2E_Absolute = 3
    }

    /// <summary>
    /// Values map to the native enum as 4-byte ints. Changing a number changes how the native side
    /// reads pixel data.
    /// </summary>
    public enum I2E_DataType
    {
      I2E_UChar = 0,
      I2E_UShort = 1
    }

    /// <summary>
    /// The byte order of imageData follows this value, so BGRA means 4 bytes per pixel and Gray
    /// means 1.
    /// </summary>
    public enum I2E_ColorOrder
    {
      I2E_BGR = 0,
      I2E_RGB = 1,
      I2E_Gray = 2,
      I2E_BGRA = 3
    }

    /// <summary>
    /// The only object type declared here is faces, used with I2E_GetObjects.
    /// </summary>
    public enum I2E_ObjectType
    {
      I2E_ObjectTypeFace = 1
    }

    /// <summary>
    /// I2E_Other and I2E_FilmScanner share the value 0, so a value read back as 0 always appears as
    /// I2E_FilmScanner.
    /// </summary>
    public enum I2E_SourceType
    {
      I2E_FilmScanner = 0,
      I2E_Camera = 1,
      I2E_Other = 0
    }

    // Structs
    [StructLayout(LayoutKind.Sequential)]
    public class I2E_Image
    {
      public I2E_SourceType sourcetype;  // Type of the source
      public I2E_ColorOrder colororder;  // Order of the colors
      public I2E_DataType datatype;  // Datatype of the image data I2EO_UChar, I2EO_UShort, and so on
      /// <summary>
      /// The array must have exactly 3 elements when the struct is marshalled, or Marshal throws.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrfacts;   // B,G,R scaling factors . Only used for I2E_Convert / I2E_Execute you can calculate this by calling I2E_GetImageInfo         
      public Int32 maxval;        // Maximum value if the image datatype e.g. 255 for 8 bit images
      public Int32 width;         //Width of the image data
      public Int32 height;        // Height of the image data
      /// <summary>
      /// This is an absolute value, so it can exceed width times bytes per pixel when rows are
      /// padded.
      /// </summary>
      public Int32 bytesperline;  //IntPtr offset from one line to the next (absolute value)    
      public IntPtr imageData;   // Pointer to the image data
      public Int32 imageID; // ID of inverted image in loop-processing
    }

    [StructLayout(LayoutKind.Sequential)]
    public class I2E_Statistics
    {
      public I2E_SourceType sourcetype;  // Type of the source
      public I2E_DataType datatype;  // Datatype of the image data I2EO_UChar, I2EO_UShort, and so on

      public UInt32 imagecount;  // Number of images

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmeans;  // The image means [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrsigmas; // The standard deviations [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmins;   // The minimum values  [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmaxs;   // The maximum values  [B,G,R]

      public float satmin;
      public float satmean;
      public float satmax;
      public float satsigma;

      public float lcmin;
      public float lcmean;
      public float lcmax;
      public float lcsigma;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
      public float[] fstatdat;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
      public Int32[] istatdat;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_Parameters
    {
      // internal structure of automatic parameters
      public Single brightness;     // brightness correction
      public Single hlcontrast;     // contrast in the highlights
      public Single shcontrast;     // contrast in the shadows
      public Single saturation;     // saturation correction

      public Single b;   // grey point adjustment Blue
      public Single g;   // grey point adjustment Green
      public Single r;   // grey point adjustment Red

      public Single ABEfac;         // Factor for additional single image ABE
      public Single ACEfac;         // Factor for additional single image ACE
      public Single highlights;     // Highlight protection
      public Single shadows;        // Shadow protection
      public Single MCEfac;         // Factor for additional single image MCE
      public Single LSEfac;         // Factor for additional single image LSE
      public Single shadowdesat;    // Factor for the desaturation of deep shadows
      public Single huerotation;    // Hue rotation
      public Single orderfac;       // factor for order of operation 
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_WMStruct
    {
      public IntPtr wmimage;
      public Int32 posi;
      public Int32 posj;
      public Int32 mode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_J12Parameters
    {
      public Single brightness;
      public Single contrast;
      public Single saturation;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
      public float[] ctcmatrix;  // matric of the color frequencies
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrgammas;  // for manual gamma correction
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_ImageInfo
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrfacs;    // B,G,R scaling factors   
      public I2E_SourceType sourcetype;  // Type of the source
      public I2E_DataType datatype;  // Datatype of the image data I2EO_UChar, I2EO_UShort, and so on
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmeans;  // The image means [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrsigmas; // The standard deviations [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmins;   // The minimum values  [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmaxs;   // The maximum values  [B,G,R]
      public float satmin;        // in the range of 0 to MAX, maximum values is available in image->maxval
      public float satmean;
      public float satmax;
      public float satsigma;
      public float lcmin;
      public float lcmean;
      public float lcmax;
      public float lcsigma;
      public float isunder;         // rate of underexposed pixel in the shadows
      public float isover;          // rate of overexposed pixel in the highlights
      public float haslowcontrast;    // rate of lowcontrast areas (flat) where probably no feature is available
      public float hasfog;          // rate of foggy rregions (glow) in shadow areas
      public Boolean imageOK;          // TRUE if the image has well distributed tones, no under or overexposure and no fog
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_ImageInfoEx
    {
      public Int32 size;
      public I2E_SourceType sourcetype;  // Type of the source
      public I2E_DataType datatype;  // Datatype of the image data I2EO_UChar, I2EO_UShort, and so on
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmeans;  // The image means [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrsigmas; // The standard deviations [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmins;   // The minimum values  [B,G,R]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] bgrmaxs;   // The maximum values  [B,G,R]
      public float satmin;        // in the range of 0 to MAX, maximum values is available in image->maxval
      public float satmean;
      public float satmax;
      public float satsigma;
      public float lcmin;
      public float lcmean;
      public float lcmax;
      public float lcsigma;
      public float densshfac;            // Factor for shadow densities (gamma)
      public float denshlfac;            // Factor for highlight densities (gamma)
      public Boolean imageOK;             // TRUE if the image has well distributed tones, no under or overexposure and no fog

      // affects only negatives
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] negbgrfacs;    // Factors for B,G,R for a better color separation
      public float negsharpness;        // Sharpness value for an optimum color separation
      public float negExpLevel;         // Exposure level during the contact exposure
      public Boolean negskipStatistic;    // Do not calc inverted image statistic (save time)
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_FaceRect
    {
      public int X;
      public int Y;
      public int Width;
      public int Height;
      public int Neighbors;
      public int DeltaLum;
      public int RedEyePixelCount;
      public double SkinPixelRatio;
      public double AvgSkinL;
      public double AvgSkinLa;
      public double AvgSkinLb;
      public bool Valid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_Objects
    {
      public int Orientation;
      public int NumberOfObjects;
      public IntPtr ObjectRects;

    }
    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_Profile
    {
      public IntPtr profile;
      public Int32 profileID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_Transform
    {
      public IntPtr transform;
      public I2E_RenderingIntent renderingintent;
      public Int32 transformID;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct I2E_GDIBitmap
    {
      private uint type;
      private uint width;
      private uint height;
      private uint widthBytes;
      private ushort planes;
      private ushort bitsPixel;
      private IntPtr bits;
    }
  }
}
