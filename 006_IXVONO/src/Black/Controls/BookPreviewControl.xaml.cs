using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black.Controls
{
    /// <summary>
    /// Shows every page of the product side by side. The owner handles btnClose and calls Cleanup.
    /// </summary>
    public partial class BookPreviewControl : UserControl
    {
        public BookPreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the pages in order and disposes the bitmaps once they are copied.
        /// </summary>
        public void SetImages(List<System.Drawing.Bitmap> pages)
        {
            Cleanup();
            foreach (System.Drawing.Bitmap bmp in pages)
            {
                Image img = new Image();
                img.Source = Utilities.ConvertToSource(bmp);
                // The pages are rendered at 40 dpi and shown at screen size.
                img.Width = bmp.Width * Configs.Globals.PreviewDPI / 40.0;
                img.Height = bmp.Height * Configs.Globals.PreviewDPI / 40.0;
                img.Margin = new Thickness(5);
                wpPages.Children.Add(img);
                bmp.Dispose();
            }
            pages.Clear();
        }

        public void Cleanup()
        {
            wpPages.Children.Clear();
        }
    }
}
