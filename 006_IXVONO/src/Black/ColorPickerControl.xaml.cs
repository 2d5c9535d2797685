/*
 * Clicking a colour swatch copies that swatch's solid fill colour into the text of the panel being
 * edited and into currentColor, then redraws that panel's preview image. The panel is located
 * through shared state in Globals: the current item container, the current template and page, and
 * the preview DPI. tEngine is left null by the constructor, so it must be assigned before a click
 * reaches the redraw step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using IXVONO.Black.Template_Engine;
using Microsoft.Win32;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black
{
    public partial class ColorPickerControl : UserControl
    {
        public MainWindow mwParent;
        public TemplateEngine tEngine;
        /// <summary>
        /// Starts with every channel at 255, and each swatch click then overwrites all four
        /// channels.
        /// </summary>
        public IXVONO.Black.Configs.ProductColor currentColor = new IXVONO.Black.Configs.ProductColor(255, 255, 255, 255);

        public ColorPickerControl()
        {
            InitializeComponent();
      
        }


        private void color1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle swatch = sender as Rectangle;

            // With no container selected there is no panel to recolour, so the click is ignored.
            IXVONO.Black.Controls.EditItemContainer container = IXVONO.Black.Configs.Globals.CurrentItemContainer;
            

            if (container != null)
            {
                // A panel whose Text is null is left unchanged and nothing is redrawn.
                if (IXVONO.Black.Configs.Globals.CurrentTemplate.Pages[IXVONO.Black.Configs.Globals.CurrentTemplatePage].Panels[container.panelid].Text != null)
                {
                    IXVONO.Black.Configs.ProductText text = IXVONO.Black.Configs.Globals.CurrentTemplate.Pages[IXVONO.Black.Configs.Globals.CurrentTemplatePage].Panels[container.panelid].Text;

                    // Only a SolidColorBrush holds one colour to copy; any other fill gives null
                    // and the click has no effect.
                    SolidColorBrush newBrush = swatch.Fill as SolidColorBrush;
                    if (newBrush != null)
                    {

                        // Writing into the template's text colour changes the model itself, which
                        // is what the redraw below renders from.
                        text.Color.Alpha = newBrush.Color.A;
                        text.Color.Red = newBrush.Color.R;
                        text.Color.Green = newBrush.Color.G;
                        text.Color.Blue = newBrush.Color.B;

                        currentColor.Alpha = newBrush.Color.A;
                        currentColor.Red = newBrush.Color.R;
                        currentColor.Green = newBrush.Color.G;
                        currentColor.Blue = newBrush.Color.B;

                        // The preview is expected as the first child of LayoutRoot; if it is not
                        // an Image, the model still changes but the preview is not redrawn.
                        System.Windows.Controls.Image image = container.LayoutRoot.Children[0] as System.Windows.Controls.Image;

                        if (image != null)
                        {

                            // Renders only this one panel of the current page at preview DPI, not
                            // the whole template.
                            System.Drawing.Bitmap bitmap = tEngine.BuildTemplatePart(IXVONO.Black.Configs.Globals.CurrentTemplate, IXVONO.Black.Configs.Globals.CurrentTemplatePage, container.panelid, IXVONO.Black.Configs.Globals.PreviewDPI);
                            image.Source = Utilities.ConvertToSource(bitmap);
                            bitmap.Dispose();
                           
                        }
                    }

                   
                }


            }
        }

        private void pickColor_Click(object sender, RoutedEventArgs e)
        {
        }

       

    }
}
