/*
 * Concrete album and image items built on the WebProviders base types; the album exposes its
 * inherited image list, and the image item adds nothing to its base.
 */
namespace WebFacebook
{
    class AlbumItem : WebProviders.albumItem
    {
        #region Constructors/Destructors

        public AlbumItem()
        {
        }

        #endregion

        #region Properties

        public override System.Collections.Generic.List<WebProviders.imageItem> Images
        {
            get
            {
                // Hands back the inherited list reference itself, so callers modify the album's
                // own collection.
                return this._Images;
            }
        }

        #endregion
    }

    class ImageItem : WebProviders.imageItem
    {
        #region Constructors/Destructors

        public ImageItem()
        {
        }

        #endregion
    }
}
