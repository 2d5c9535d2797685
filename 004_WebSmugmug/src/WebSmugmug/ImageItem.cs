/*
 * SmugMug image item that adds nothing to the base imageItem.
 */
using WebProviders;

namespace WebSmugmug
{
    class ImageItem:WebProviders.imageItem
    {
        public ImageItem() { }
    }
}
