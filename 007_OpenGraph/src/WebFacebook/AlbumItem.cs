using System.Collections.Generic;

namespace WebFacebook
{
    /// <summary>
    /// Facebook Album Item
    /// </summary>
    internal class AlbumItem : WebProviders.albumItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AlbumItem()
        {

        } // end Constructor

        /// <summary>
        /// Get the Images List
        /// </summary>
        public override List<WebProviders.imageItem> Images
        {
            // The backing list itself is returned, not a copy, so callers that clear or fill
            // Images change this album's cached photos.
            get
            {
                return this._Images;
            }
        } // end Images

    } // end AlbumItem
} // end namespace WebFacebook
