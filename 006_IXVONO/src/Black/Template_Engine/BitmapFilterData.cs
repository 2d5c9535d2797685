namespace IXVONO.Black.Template_Engine
{
    /// <summary>
    /// How TemplateEngine.BlendImage mixes one colour channel of the base and the overlay.
    /// </summary>
    public enum ColorComponentBlendType
    {
        Add,
        Subtract,
        Average,
        AscendingOrder,
        DescendingOrder
    }

    /// <summary>
    /// Settings of TemplateEngine.BlendImage: per channel of the base (Source) and the overlay,
    /// whether it takes part and the factor it is multiplied by, and how each channel is blended.
    /// </summary>
    public class BitmapFilterData
    {
        public bool SourceBlueEnabled;
        public bool SourceGreenEnabled;
        public bool SourceRedEnabled;
        public bool OverlayBlueEnabled;
        public bool OverlayGreenEnabled;
        public bool OverlayRedEnabled;
        public float SourceBlueLevel = 1;
        public float SourceGreenLevel = 1;
        public float SourceRedLevel = 1;
        public float OverlayBlueLevel = 1;
        public float OverlayGreenLevel = 1;
        public float OverlayRedLevel = 1;
        public ColorComponentBlendType BlendTypeBlue;
        public ColorComponentBlendType BlendTypeGreen;
        public ColorComponentBlendType BlendTypeRed;
    }
}
