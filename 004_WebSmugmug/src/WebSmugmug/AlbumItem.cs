/*
 * Exposes the base album item's image list through the overridden Images property.
 */
using System.Collections.Generic;
using WebProviders;

namespace WebSmugmug
{
    class AlbumItem : WebProviders.albumItem
    {
        public AlbumItem() { }

        public override  List<imageItem> Images { get { return _Images; } }
    }
}
