/*
 * Places a clipart image on the current template page. Apply builds a panel sized from the
 * clipart's pixel dimensions, appends it to the page's panel list, then creates an edit container
 * on the workspace canvas that shows a preview rendered by tEngine. Callers must set workspace and
 * tEngine before calling Apply. The panel index comes from the workspace's child count, so canvas
 * children and page panels must stay in step.
 */
using System.Windows;
using System.Windows.Controls;

using IXVONO.Black.Template_Engine;
using IXVONO.Black.Configs;
using IXVONO.Black.Classess;
using IXVONO.Black.Controls;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black.Classess
{
    class Clipart
    {
        public bool RubberStamp;
        public Canvas workspace;
        public TemplateEngine tEngine;

        public Clipart()
        {

        }
        public EditItemContainer Apply(ClipartData clipart, double xpos = 0.5, double ypos = 0.5)
        {
            ProductPagePanel panel = new ProductPagePanel();

            // Pixel dimensions become template units at 300 per unit, so a 600 by 900 clipart
            // gives a 2.0 by 3.0 panel.
            panel.Width = clipart.Width / 300d;
            panel.Height = clipart.Height / 300d;
            panel.OriginalHeight = panel.Height;
            panel.OriginalWidth = panel.Width;
            // xpos and ypos are fractions of the page that mark the panel's centre, so the
            // defaults of 0.5 centre it.
            panel.OriginalXPos = xpos;
            panel.OriginalYPos = ypos;
            panel.XPos = xpos;
            panel.YPos = ypos;

            //add the image to the panel...
            var fileitem = new MediaItem();
            fileitem.Filename = clipart.Fullsize;
            fileitem.Thumbnail = clipart.Fullsize;
            panel.mi = fileitem;

            //add the panel...
            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Add(panel);

            // This is read after the panel is added, so it equals the new panel's index only when
            // the canvas already holds one child per earlier panel on the page.
            int newPanelItem = workspace.Children.Count;

            // The page width and height in preview pixels.
            double pageWidth = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width * Globals.PreviewDPI;
            double pageHeight = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height * Globals.PreviewDPI;

            EditItemContainer editObject = new EditItemContainer();
            editObject.panelid = newPanelItem;

            //this is the maximum size
            editObject.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].Width * Globals.PreviewDPI;
            editObject.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].Height * Globals.PreviewDPI;

            double imageEditObjectWidth = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].Width * Globals.PreviewDPI;
            double imageEditObjectHeight = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].Height * Globals.PreviewDPI;

            //calc the x and y pos
            double xPos = pageWidth * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].XPos - (imageEditObjectWidth * 0.5);
            double yPos = pageHeight * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].YPos - (imageEditObjectHeight * 0.5);

            if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[newPanelItem].mi != null)
            {
                //create a preview image UIelement
                Image img = new Image();
                System.Drawing.Bitmap bPreview = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, newPanelItem, Globals.PreviewDPI);
                img.Source = Utilities.ConvertToSource(bPreview);
                // Inserting at index 0 puts the rendered image first in LayoutRoot, so it draws
                // beneath the container's other children.
                editObject.LayoutRoot.Children.Insert(0, img);
            }
            //add it to the worspace area for now..
            workspace.Children.Add(editObject);

            Canvas.SetTop(editObject, yPos);
            Canvas.SetLeft(editObject, xPos);

            return editObject;
        }
    }
}
