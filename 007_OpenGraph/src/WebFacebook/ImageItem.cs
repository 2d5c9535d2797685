namespace WebFacebook
{
    /// <summary>
    /// Facebook Image Item
    /// </summary>
    internal class ImageItem : WebProviders.imageItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ImageItem()
        {
        } // end Constructor
     } // end ImageItem
} // end namespace WebFacebook
