/*
 * Loads one image file for display and printing. LoadMetaData first reads the pixel size and
 * camera metadata through a WPF BitmapDecoder; the constructor then loads a GDI+ Bitmap and turns
 * its pixels according to ExifRotation. Errors in either step are logged and set IsBadImage
 * instead of escaping the constructor, so callers must check that flag, and Bmp can be null.
 * Dispose releases the Bitmap and forces a full garbage collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Drawing;
using NLog;
using System.IO;
using System.Drawing.Imaging;

namespace TorteNia.Classes.MediaItems
{
    public class MediaItem : IDisposable
    {
        #region Fields

        private FileInfo _file;

        private readonly Logger log = LogManager.GetCurrentClassLogger();
        private DateTime exifDateTaken;

        #endregion

        #region Constructors

        /// <summary>
        /// LoadMetaData must run before the Bitmap is loaded, because the rotation decision below
        /// reads the ExifRotation and original size it sets. If metadata loading fails, IsBadImage
        /// is set but the Bitmap is still loaded.
        /// </summary>
        public MediaItem(FileInfo file)
        {
            try
            {
                _file = file;
                LoadMetaData();

                // The false argument loads the pixels without applying the file's embedded color
                // management.
                Bmp = new Bitmap(_file.FullName, false);

                // Pixels are turned only when a rotation is set and the stored image is landscape,
                // or is to be turned upside down. A portrait image keeps its pixels even when
                // ExifRotation is 90.
                if ((ExifRotation != 0) && (OriginalWidth > OriginalHeight || ExifRotation == 180))
                {

                    // Width and height are read back after turning, so a 4000 by 3000 image with
                    // ExifRotation 90 or 270 then reports 3000 by 4000, while 180 keeps the size.
                    switch (ExifRotation) {
                        case 90:
                            Bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            OriginalWidth = Bmp.Width;
                            OriginalHeight = Bmp.Height;
                            break;
                        case 180:
                            Bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            OriginalWidth = Bmp.Width;
                            OriginalHeight = Bmp.Height;
                            break;
                        case 270:
                            Bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            OriginalWidth = Bmp.Width;
                            OriginalHeight = Bmp.Height;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Bmp stays null when the Bitmap constructor throws.
                log.Warn("MediaItem: {0}", e.Message);
                IsBadImage = true;
            }
        }

        #endregion

        #region Properties

        public Bitmap Bmp { get; set; }

        /// <summary>
        /// DelayCreation defers decoding until pixel data is needed, so LoadMetaData can read the
        /// size and metadata without decoding the image; IgnoreColorProfile skips the embedded
        /// color profile.
        /// </summary>
        public BitmapCreateOptions BitmapCreateOptions
        {
            get
            {
                return BitmapCreateOptions.DelayCreation |
                       BitmapCreateOptions.IgnoreColorProfile;
            }
        }

        /// <summary>
        /// Size of the first frame as decoded, updated after a pixel rotation; it stays 0 when the
        /// file could not be decoded.
        /// </summary>
        public int OriginalWidth { get; private set; }

        public int OriginalHeight { get; private set; }

        public bool IsBadImage { get; private set; }

        public FileInfo ImgPath
        {
            get { return _file; }
        }

        /// <summary>
        /// Provided media item is a image and the image contains
        /// this metadata, the following properties are retrieved
        /// as well.
        /// </summary>
        #region Metadata

        public DateTime DateTaken
        {
            get { return exifDateTaken; }
        }

        /// <summary>
        /// DateTaken holds DateTime.MinValue when no date was read, which formats as 01/01/0001;
        /// each slash is replaced by the current culture's date separator.
        /// </summary>
        public string DayTaken
        {
            get { return exifDateTaken.ToString("MM/dd/yyyy"); }
        }

        /// <summary>
        /// TimeOfDay is a TimeSpan, printed as hh:mm:ss, for example 14:05:09, with fractional
        /// seconds appended when they are present.
        /// </summary>
        public string TimeTaken
        {
            get { return exifDateTaken.TimeOfDay.ToString(); }
        }

        public string ApplicationName { get; private set; }

        public ReadOnlyCollection<string> Author { get; private set; }

        public string CameraManufacturer { get; private set; }

        public string CameraModel { get; private set; }

        public string Comment { get; private set; }

        public string Copyright { get; private set; }

        public string Format { get; private set; }

        public ReadOnlyCollection<string> Keywords { get; private set; }

        public string Location { get; private set; }

        public int Rating { get; private set; }

        public string Subject { get; private set; }

        public string Title { get; private set; }

        public bool FlashUsed { get; private set; }

        /// <summary>
        /// One of 0, 90, 180 or 270, set by LoadMetaData from the orientation tag or forced to 90
        /// for a taller-than-wide image that otherwise has no rotation.
        /// </summary>
        public int ExifRotation { get; private set; }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads all types of supported
        /// media item metadata.
        /// </summary>
        private void LoadMetaData()
        {
            try
            {
                // The StreamReader serves only for its underlying stream; with
                // BitmapCacheOption.None the decoder reads from that stream on demand, so the
                // frames and metadata must be read before the using block closes it.
                using (var reader = new StreamReader(_file.FullName))
                {
                    var photoInfo = BitmapDecoder.Create(reader.BaseStream, BitmapCreateOptions,
                        BitmapCacheOption.None);

                    // Only the first frame is consulted.
                    OriginalWidth = photoInfo.Frames[0].PixelWidth;
                    OriginalHeight = photoInfo.Frames[0].PixelHeight;

                    if (photoInfo.Frames[0].Metadata != null)
                    {
                        var metadata = (BitmapMetadata) photoInfo.Frames[0].Metadata;

                        try
                        {
                            // A missing or unparsable date leaves exifDateTaken at its default,
                            // DateTime.MinValue.
                            exifDateTaken = Convert.ToDateTime(metadata.DateTaken);
                        }
                        catch
                        {
                        }

                        try
                        {
                            // These assignments share one catch, so an exception from any getter
                            // leaves that property and all later ones in this block unset.
                            CameraManufacturer = metadata.CameraManufacturer;
                            CameraModel = metadata.CameraModel;
                            Comment = metadata.Comment;
                            Copyright = metadata.Copyright;
                            Format = metadata.Format;
                            Keywords = metadata.Keywords;
                            Location = metadata.Location;
                            Rating = metadata.Rating;
                            Subject = metadata.Subject;
                            Title = metadata.Title;
                            ApplicationName = metadata.ApplicationName;
                            Author = metadata.Author;
                        }
                        catch
                        {
                        }

                        ExifRotation = 0;
                                                                                     
                        if ( metadata.ContainsQuery("/app1/ifd/subifd:{ushort=" + 274 + "}")) // Rotation relative to orientation
                        {
                            ushort orientation = (ushort)metadata.GetQuery("/app1/ifd/subifd:{ushort=" + 274 + "}");

                            // Orientation values 2, 4, 5 and 7, and any unlisted value, leave
                            // ExifRotation at 0.
                            switch (orientation)
                            {
                                case 1: break; // Natural orientation. Normal height and width
                                case 2: break; // Flipped horizontally
                                case 3:
                                    ExifRotation = 180; break; // Rotated 180
                                case 6:
                                    ExifRotation = 90; break; // Rotated left 90 degrees
                                case 8:
                                    ExifRotation = 270; break; // Rotated right 90 degrees
                                default: break; 
                            }
                        }
                        // Example: a 3000 by 4000 image whose orientation value gave no rotation
                        // ends with ExifRotation 90.
                        if ( ExifRotation == 0 && (OriginalHeight > OriginalWidth) ) ExifRotation = 90;
                    }
                    else
                         if (ExifRotation == 0 && OriginalHeight > OriginalWidth) ExifRotation = 90;
                }
            }
            catch (Exception e)
            {
                // A decode failure marks the item bad but does not stop the constructor from
                // trying to load the Bitmap.
                log.Info("The image {0} was not able to to load: {1}", _file.FullName, e);
                IsBadImage = true;
            }
        }

        /// <summary>
        /// Setting Bmp to null makes a second call skip the disposal, and GC.Collect(2) forces a
        /// full blocking collection of all generations on every call.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Bmp != null)
                {
                    Bmp.Dispose();
                }
                Bmp = null;
                GC.Collect(2);
            }
            catch (Exception exception)
            {
                log.Warn("Dispose Failed: {0}",exception.Message);
            }
        }
        #endregion
    }
}
