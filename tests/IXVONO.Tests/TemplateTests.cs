using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using IXVONO.Black.Configs;
using IXVONO.Black.Template_Engine;
using Xunit;

namespace IXVONO.Tests
{
    public class TemplateTests
    {
        /// <summary>
        /// A photo put into a new panel, its crop and zoom untouched, fills the panel centred:
        /// a photo red on the left and blue on the right comes out the same way round.
        /// </summary>
        [Fact]
        public void NewPanelShowsTheWholePhotoCentred()
        {
            string photo = RedBluePhoto();
            try
            {
                using (Bitmap part = Render(photo, null))
                {
                    Assert.Equal(new Size(200, 100), part.Size);
                    Assert.Equal(Color.Red.ToArgb(), part.GetPixel(5, 50).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), part.GetPixel(194, 50).ToArgb());
                    Assert.Equal(Color.Red.ToArgb(), part.GetPixel(90, 5).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), part.GetPixel(110, 94).ToArgb());
                }
            }
            finally
            {
                File.Delete(photo);
            }
        }

        /// <summary>
        /// Black and white, with the matrix shipped in Res\ixvono_imaging.xml, leaves only grey.
        /// </summary>
        [Fact]
        public void BlackAndWhiteTurnsThePhotoGrey()
        {
            string photo = RedBluePhoto();
            try
            {
                ProductColor adjust = new ProductColor(0, 0, 0, 0);
                adjust.BlackAndWhite = true;
                using (Bitmap part = Render(photo, adjust))
                {
                    Color red = part.GetPixel(5, 50);
                    Color blue = part.GetPixel(194, 50);
                    Assert.True(red.R == red.G && red.G == red.B && red.R > 0, red.ToString());
                    Assert.True(blue.R == blue.G && blue.G == blue.B && blue.R < red.R, blue.ToString());
                }
            }
            finally
            {
                File.Delete(photo);
            }
        }

        /// <summary>
        /// A 400 x 200 photo, red on the left half and blue on the right.
        /// </summary>
        private static string RedBluePhoto()
        {
            string photo = Path.Combine(Path.GetTempPath(), "ixvono-photo-" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bmp = new Bitmap(400, 200))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Red);
                    g.FillRectangle(Brushes.Blue, 200, 0, 200, 200);
                }
                bmp.SetResolution(96, 96);
                bmp.Save(photo, ImageFormat.Png);
            }
            return photo;
        }

        /// <summary>
        /// Renders a new 2 x 1 inch panel holding the photo at 100 dpi.
        /// </summary>
        private static Bitmap Render(string photo, ProductColor adjust)
        {
            ProductTemplate pt = new ProductTemplate();
            ProductPage page = new ProductPage();
            page.Width = 4;
            page.Height = 2;
            ProductPagePanel panel = new ProductPagePanel();
            panel.Width = 2;
            panel.Height = 1;
            panel.mi = new MediaItem();
            panel.mi.Filename = photo;
            panel.Color = adjust;
            page.Panels.Add(panel);
            pt.Pages.Add(page);
            return new TemplateEngine().BuildTemplatePart(pt, 0, 0, 100);
        }
    }
}
