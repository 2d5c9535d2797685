using System.Drawing;
using IXVONO.Black.Configs;
using IXVONO.Black.Template_Engine;
using Xunit;

namespace IXVONO.Tests
{
    public class PrintPageTests
    {
        /// <summary>
        /// A calendar in the cart is rendered from its own template, whatever product is on screen:
        /// the lower panel of the shipped 8x12 calendar, with the month's grid.
        /// </summary>
        [Fact]
        public void ACalendarPrintsFromItsOwnTemplate()
        {
            ProductPage page = new ProductPage();
            page.Width = 8;
            page.Height = 12;
            page.OutputDPI = 20;
            ProductPagePanel panel = new ProductPagePanel();
            panel.XPos = 0.5;
            panel.YPos = 0.75;
            panel.Width = 7.5;
            panel.Height = 5.5;
            panel.Calendar = new ProductCalendarPanel();
            panel.Calendar.FontName = "Arial";
            panel.Calendar.Year = 2026;
            panel.Calendar.Month = 1;
            page.Panels.Add(panel);
            ProductTemplate calendar = new ProductTemplate();
            calendar.Pages.Add(page);

            // What BuildTemplate draws for the panel at the page's dpi.
            using (Bitmap bmp = new TemplateEngine().BuildTemplatePart(calendar, 0, 0, (int)page.OutputDPI))
            {
                Assert.Equal(new Size(150, 110), bmp.Size);
                // The grid's header band, in the grid colour, starts a tenth of the panel down.
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(75, 13).ToArgb());
            }
        }
    }
}
