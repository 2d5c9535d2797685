using System.Runtime.InteropServices;

namespace TorteNia.Classes.Printers.Helpers
{
    /// <summary>
    /// PROFILE structure of mscms.dll, naming a colour profile by file name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct tagPROFILE
    {
        public uint dwType;
        public string pProfileData;
        public uint cbDataSize;
    }

    public static class ICMAllocatedTypes
    {
        public const uint PROFILE_FILENAME = 1;
    }

    public static class ICMDefines
    {
        public const uint PROFILE_READ = 1;
        public const uint FILE_SHARE_READ = 1;
        public const uint OPEN_EXISTING = 3;
        public const uint INTENT_PERCEPTUAL = 0;
    }

    /// <summary>
    /// Bitmap formats of TranslateBitmapBits. BM_RGBTRIPLETS is the RGBTRIPLE layout (blue, green,
    /// red in memory), the same as a 24bpp GDI+ bitmap.
    /// </summary>
    public enum BMFORMAT : uint
    {
        BM_RGBTRIPLETS = 0x0002
    }

    /// <summary>
    /// Progress callback of TranslateBitmapBits; returning false cancels the translation.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool ICMProgressProcCallback(uint ulMax, uint ulCurrent, int ulCallbackData);
}
