// Stand-in for the WriteableBitmapEx library (not served by NuGet here): the few members the
// suite calls, working on Pbgra32 WriteableBitmaps.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Direct access to a locked WriteableBitmap's pixels, one premultiplied BGRA int each, row
    /// after row. Disposing marks the whole bitmap changed and unlocks it.
    /// </summary>
    public unsafe struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            this.bitmap = bitmap;
            bitmap.Lock();
        }

        public int Width { get { return bitmap.PixelWidth; } }

        public int Height { get { return bitmap.PixelHeight; } }

        public int* Pixels { get { return (int*)bitmap.BackBuffer; } }

        public void Dispose()
        {
            bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
            bitmap.Unlock();
        }
    }

    public static class WriteableBitmapContextExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// A new transparent Pbgra32 bitmap at 96 dpi.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(pixelWidth, 1), Math.Max(pixelHeight, 1), 96, 96, PixelFormats.Pbgra32, null);
        }

        /// <summary>
        /// A writeable Pbgra32 copy of the source, converted when it has another pixel format.
        /// </summary>
        public static WriteableBitmap ConvertToPbgra32Format(BitmapSource source)
        {
            if (source.Format == PixelFormats.Pbgra32)
                return new WriteableBitmap(source);
            return new WriteableBitmap(new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0));
        }
    }
}
