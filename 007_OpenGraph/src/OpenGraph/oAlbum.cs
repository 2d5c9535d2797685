using System;
using System.Web;

namespace OpenGraph
{
    /// <summary>
    /// Class to contain a Facebook album
    /// </summary>
    public class oAlbum
    {
        /// <summary>
        /// Facebook data for the album id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Facebook data for the album name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Facebook data for the number of photos in the album
        /// </summary>
        public string count { get; set; }

        /// <summary>
        /// Facebook data for number of last update
        /// </summary>
        public DateTime updated_time { get; set; }

        /// <summary>
        /// Album Cover Photo
        /// </summary>
        public string CoverPhoto { get; set; }

    } // end oAlbum
} // end namespace OpenGraph
