using System;
using System.Web;

namespace OpenGraph
{
    /// <summary>
    /// Class to contain a photo
    /// </summary>
    public class oPhoto
    {
        /// <summary>
        /// Facebook image id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Photo's Created time.
        /// </summary>
        public DateTime created_time { get; set; }

        /// <summary>
        /// Url for the thumbnail-size image for the photo.
        /// </summary>
        public string ImageThumbnail { get; set; }

        /// <summary>
        /// Url for the medium-size image for the photo.
        /// </summary>
        public string ImageMedium { get; set; }

        /// <summary>
        /// Url for the large-size image for the photo.
        /// </summary>
        public string ImageLarge { get; set; }

        /// <summary>
        /// Url for the originally uploaded photo.
        /// </summary>
        public string ImageOriginal { get; set; }

    } // end oPhoto
} // end namespace OpenGraph
