/*
 * Renders every page of the current global template into a bitmap through the supplied template
 * engine and returns the bitmaps in page order for a preview.
 */
using System.Collections.Generic;

using System.Drawing;

using IXVONO.Black.Template_Engine;
using IXVONO.Black.Configs;

namespace IXVONO.Black.Classess
{
    class BookPreviewBuilder
    {
        private IXVONO.Black.Template_Engine.TemplateEngine tEngine;

        public BookPreviewBuilder(TemplateEngine te)
        {
            tEngine = te;
        }

        public List<System.Drawing.Bitmap> BuildPreview()
        {
            List<System.Drawing.Bitmap> pages = new List<Bitmap>();
            
            // The page count is read from Globals.CurrentTemplate on each pass, and each page
            // index goes to BuildTemplate with 40 as the third argument.
            for (int i = 0; i < Globals.CurrentTemplate.Pages.Count; i++)
            {
                pages.Add(tEngine.BuildTemplate(Globals.CurrentTemplate, i, 40));
            }
            return pages;
        }

        public void Close()
        {
            tEngine = null;
        }
    }
}
