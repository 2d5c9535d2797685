/*
 * Runs the text tool of the product editor. It fills a font list from the installed system fonts,
 * asks for text through a full-window on-screen keyboard dialog, and creates or edits text panels
 * on the current page of the shared Globals template. Each edit first writes to the panel's
 * ProductText model, then has tEngine render that one panel at Globals.PreviewDPI and swaps the
 * result into the Image at index 0 of the selected EditItemContainer. Changes to the text or its
 * size re-measure it, resize the container and re-center it on the canvas from the panel's
 * fractional XPos/YPos. mwParent and tEngine must be assigned before any button handler runs, and
 * edits act on Globals.CurrentItemContainer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;
using System.Windows.Media.Effects;
using IXVONO.Black.Template_Engine;
using System.Windows.Automation;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black
{
    /// <summary>
    /// Interaction logic for TextToolControl.xaml
    /// </summary>
    public partial class TextToolControl : UserControl
    {
        /// <summary>
        /// Host window that supplies the dialog size, the workspace canvas, the drag handlers and
        /// selection; the constructor does not set it.
        /// </summary>
        public MainWindow mwParent;
        /// <summary>
        /// Renders a single template panel to a GDI bitmap; every handler that changes how text
        /// looks calls it to refresh the preview.
        /// </summary>
        public TemplateEngine tEngine;
        
        public TextToolControl()
        {
            InitializeComponent();

            // One Label per installed font, drawn in its own face so the list previews each font;
            // the family name kept in Content is what AddNewText reads back as the font face.
            foreach (FontFamily ff in Fonts.SystemFontFamilies)
            {
                Label l = new Label();
                l.FontFamily = ff;
                l.Foreground = Brushes.Black;
                l.Content = ff.Source;

                fontComboBox.Items.Add(l);
            }
            // Preselects the first font so AddNewText's cast of SelectedItem has a Label to read
            // even if the user never opens the list.
            fontComboBox.SelectedIndex = 0;

        }

        private void addText_Click(object sender, RoutedEventArgs e)
        {
            // The keyboard dialog is sized to the main window and placed at screen position 0,0.
            KeyboardStringInput keyboard = new KeyboardStringInput();
            keyboard.lblPrompt.Text = FindResource("AddNewText") as string;
            keyboard.txtUserInput.Text = "";
            keyboard.Width = mwParent.ActualWidth;
            keyboard.Height = mwParent.ActualHeight;
            keyboard.Top = 0;
            keyboard.Left = 0;


            // ShowDialog returns bool?, so only an explicit confirm with non-empty text adds a
            // panel; cancelling or confirming an empty string does nothing.
            if (keyboard.ShowDialog() == true && keyboard.txtUserInput.Text.Length > 0)
            {
                this.AddNewText(keyboard.txtUserInput.Text);
            }
        }

        /// <summary>
        /// Builds a new text panel from the toolbar settings, appends it to the current page,
        /// renders it, wraps it in a draggable container on the workspace and selects it. The panel
        /// must be added to the page before rendering, because BuildTemplatePart looks it up by
        /// index.
        /// </summary>
        private void AddNewText(String text)
        {
            //  Hide text buttons for viewing
            IXVONO.Black.Configs.Globals.AddObject = false;

            // Create new custom product panel
            ProductPagePanel p = new ProductPagePanel();
            // Positions are fractions of the page size, so 0.5, 0.5 puts the panel's center in the
            // middle of the page; the Original values keep that starting point.
            p.XPos = 0.5;
            p.YPos = 0.5;
            p.OriginalXPos = 0.5;
            p.OriginalYPos = 0.5;

            // Apply to product text
            p.Text = new ProductText();
            p.Text.Text = text;
            // The new text takes the toolbar's current bold, italic, color, font and shadow state;
            // comparing IsChecked with true treats an unset toggle as off.
            p.Text.Bold = this.fontBold.IsChecked == true;
            p.Text.Italic = this.fontItalic.IsChecked == true;
            p.Text.Color = new ProductColor(colorPicker.currentColor.Alpha, colorPicker.currentColor.Red, colorPicker.currentColor.Green, colorPicker.currentColor.Blue);
            p.Text.FontFace = ((this.fontComboBox.SelectedItem) as Label).Content as string;
            // New text always starts at size 32; EnlargeText changes it one step at a time
            // afterwards.
            p.Text.FontSize = 32;
            p.Text.DropShadow = btnDropShadow.IsChecked == true;
            // Determine mea size on screen
            System.Drawing.Font myFont = new System.Drawing.Font(p.Text.FontFace, (float)p.Text.FontSize);
            // GDI measures the rendered text in pixels; the Font holds native resources, so it is
            // disposed as soon as the size is known.
            System.Drawing.Size mySize = System.Windows.Forms.TextRenderer.MeasureText(text, myFont);
            myFont.Dispose();
            myFont = null;

            // Pixel size divided by preview DPI gives page units: a 320 px wide string at 100 DPI
            // becomes 3.2. The container later multiplies back by DPI and by Scale.
            p.Width = ((double)mySize.Width / (double)Globals.PreviewDPI);
            p.Height = ((double)mySize.Height / (double)Globals.PreviewDPI);
            p.OriginalHeight = p.Height;
            p.OriginalWidth = p.Width;
            // Convert to DPI
            double p_width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width * Globals.PreviewDPI;
            double p_height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height *Globals.PreviewDPI;

            // Add to current page
            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Add(p);

            // Generate image for panel based on details
            EditItemContainer cn = new EditItemContainer();
            // The panel was just appended, so its index is Count - 1; panelid is how every later
            // edit finds this panel's model.
            cn.panelid = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Count - 1;
            cn.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Width * Globals.PreviewDPI;
            cn.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Height * Globals.PreviewDPI;

            cn.Width *= Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Scale;
            cn.Height *= Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Scale;

            double width = cn.Width;
            double height = cn.Height;
            // Moves the center to the fractional position: on an 800 px wide page with XPos 0.5
            // and a 200 px wide container, x = 400 - 100 = 300.
            double x = p_width * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].XPos - width * 0.5;
            double y = p_height * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].YPos - height * 0.5;
            Image viewImage = new Image();
            System.Drawing.Image panelImage = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, cn.panelid, Globals.PreviewDPI);
            viewImage.Source = Utilities.ConvertToSource(panelImage);
            // The GDI bitmap is disposed right after its WPF image source is made.
            panelImage.Dispose();
            // Inserted at index 0 because every other handler refreshes the preview through
            // LayoutRoot.Children[0].
            cn.LayoutRoot.Children.Insert(0, viewImage);

            // Create item container for moving around the panel
            cn.PreviewMouseLeftButtonDown += mwParent.ItemContainer_PreviewMouseLeftButtonDown;
            // Press, release and move handlers on the main window together let the user drag the
            // container.
            cn.PreviewMouseLeftButtonUp += mwParent.ItemContainer_PreviewMouseLeftButtonUp;
            cn.PreviewMouseMove += mwParent.ItemContainer_PreviewMouseMove;

            // Add to workspace
            mwParent.EditProduct.workspace.Children.Add(cn);

            // Set as current panel container
            mwParent.SelectItemContainer(cn);

            // Set Top and Left based on Center XPos and YPos
            Canvas.SetTop(cn, y);
            // The computed x and y are the container's top-left corner, set after it is on the
            // workspace and selected.
            Canvas.SetLeft(cn, x);
        }

        private void removeText_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Prefills the keyboard with the selected panel's text when it is a text panel; with no
        /// selection or a non-text panel the field stays empty and UpdateText later does nothing.
        /// </summary>
        private void editText_Click(object sender, RoutedEventArgs e)
        {
            KeyboardStringInput keyboard = new KeyboardStringInput();
            keyboard.lblPrompt.Text = FindResource("EditText") as string;
            keyboard.txtUserInput.Text = "";
            keyboard.Width = mwParent.ActualWidth;
            keyboard.Height = mwParent.ActualHeight;
            keyboard.Top = 0;
            keyboard.Left = 0;

            EditItemContainer cn = Globals.CurrentItemContainer;
            if (cn != null)
            {
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
                {
                    keyboard.txtUserInput.Text = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.Text;
                }
            }

            // An empty entry is ignored, so text cannot be cleared to nothing through this dialog.
            if (keyboard.ShowDialog() == true && keyboard.txtUserInput.Text.Length > 0)
            {
                this.UpdateText(keyboard.txtUserInput.Text);
            }
        }

        /// <summary>
        /// Replaces the selected panel's text, re-measures it with its stored font face and size,
        /// resizes the container including Scale, re-renders it and re-centers it so the center
        /// stays on XPos/YPos while the size changes. EnlargeText also goes through here to apply a
        /// new font size.
        /// </summary>
        private void UpdateText(String text)
        {
            EditItemContainer cn = Globals.CurrentItemContainer;
            
            // Without a selection, or for a panel that has no text, nothing changes.
            if (cn != null && Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
            {
                // Apply to product text
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.Text = text;
              
                // Determine mea size on screen
                System.Drawing.Font myFont = new System.Drawing.Font(Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.FontFace, (float)Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.FontSize);
                System.Drawing.Size mySize = System.Windows.Forms.TextRenderer.MeasureText(text, myFont);
                myFont.Dispose();
                myFont = null;

                // Width, height and their Original copies are reset to the new measured size, so
                // they follow the current text, not the first one.
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Width= ((double)mySize.Width / (double)Globals.PreviewDPI);
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Height = ((double)mySize.Height / (double)Globals.PreviewDPI);
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].OriginalHeight = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Height;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].OriginalWidth = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Width;
                cn.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Width * Globals.PreviewDPI;
                cn.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Height *Globals.PreviewDPI;
                cn.Width *= Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Scale;
                cn.Height *= Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Scale;

                // Convert to DPI
                double p_width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width * Globals.PreviewDPI;
                double p_height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height * Globals.PreviewDPI;
                double width = cn.Width;
                double height = cn.Height;
                // Same centering as in AddNewText; recomputing x and y from the new size keeps the
                // text centered when it grows or shrinks.
                double x = p_width * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].XPos -width*0.5;
                double y = p_height * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].YPos - height * 0.5;

                // Relies on the rendered Image being first in LayoutRoot; if it is not, the
                // preview is not refreshed but the size and position are still updated.
                Image viewImage = cn.LayoutRoot.Children[0] as Image;
                if (viewImage != null)
                {
                    System.Drawing.Image panelImage = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, cn.panelid, Globals.PreviewDPI);
                    viewImage.Source = Utilities.ConvertToSource(panelImage);
                    panelImage.Dispose();
                }

                // Update Selected
                Canvas.SetTop(cn, y);
                Canvas.SetLeft(cn, x);
            }
        }

        /// <summary>
        /// Applies the chosen font face to the selected text panel and re-renders it. It does not
        /// re-measure, so the container keeps its previous size.
        /// </summary>
        private void fontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EditItemContainer cn = Globals.CurrentItemContainer;
            if (cn != null)
            {
                // FontFamily.Source is the same string AddNewText reads from Content, so both
                // paths store the same font name.
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
                {
                    // Apply to product text
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.FontFace = ((this.fontComboBox.Items[this.fontComboBox.SelectedIndex]) as Label).FontFamily.Source;
                    // Shows the closed combo box itself in the chosen face.
                    this.fontComboBox.FontFamily = ((this.fontComboBox.Items[this.fontComboBox.SelectedIndex]) as Label).FontFamily;

                    Image viewImage = cn.LayoutRoot.Children[0] as Image;
                    if (viewImage != null)
                    {
                        System.Drawing.Image panelImage = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, cn.panelid, Globals.PreviewDPI);
                        viewImage.Source = Utilities.ConvertToSource(panelImage);
                        panelImage.Dispose();
                    }
                }
            }
        }

        private void fontSizeMinus_Click(object sender, RoutedEventArgs e)
        {
            EnlargeText(-1);
        }

        private void fontSizePlus_Click(object sender, RoutedEventArgs e)
        {
            EnlargeText(1);
        }

        /// <summary>
        /// Changes the font size by p (-1 or +1 from the buttons) and clamps it at 1: size 1 minus
        /// 1 gives 0, which is reset to 1.
        /// </summary>
        private void EnlargeText(int p)
        {
            EditItemContainer cn = Globals.CurrentItemContainer;
            if (cn != null)
            {
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
                {
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.FontSize += p;
                    if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.FontSize < 1)
                    {
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.FontSize = 1;
                    }
                    // Passing the current text unchanged reuses UpdateText to re-measure, resize
                    // and re-center the container for the new size.
                    this.UpdateText(Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.Text);
                }
            }
        }

        /// <summary>
        /// Copies the bold toggle into the selected text panel and re-renders it; the container is
        /// not re-measured, so it keeps its size.
        /// </summary>
        private void fontBold_Click(object sender, RoutedEventArgs e)
        {
            EditItemContainer cn = Globals.CurrentItemContainer;
            if (cn != null)
            {
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
                {
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.Bold = fontBold.IsChecked == true;

                    Image viewImage = cn.LayoutRoot.Children[0] as Image;
                    if (viewImage != null)
                    {
                        System.Drawing.Image panelImage = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, cn.panelid, Globals.PreviewDPI);
                        viewImage.Source = Utilities.ConvertToSource(panelImage);
                        panelImage.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as bold: copies the italic toggle, then re-renders without resizing.
        /// </summary>
        private void fontItalic_Click(object sender, RoutedEventArgs e)
        {
            EditItemContainer cn = Globals.CurrentItemContainer;
            if (cn != null)
            {
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
                {
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.Italic = fontItalic.IsChecked == true;

                    Image viewImage = cn.LayoutRoot.Children[0] as Image;
                    if (viewImage != null)
                    {
                        System.Drawing.Image panelImage = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, cn.panelid, Globals.PreviewDPI);
                        viewImage.Source = Utilities.ConvertToSource(panelImage);
                        panelImage.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as bold: copies the drop-shadow toggle into the model, then re-renders
        /// without resizing.
        /// </summary>
        private void btnDropShadow_Click(object sender, RoutedEventArgs e)
        {
            EditItemContainer cn = Globals.CurrentItemContainer;
            if (cn != null)
            {
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text != null)
                {
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[cn.panelid].Text.DropShadow = btnDropShadow.IsChecked == true;

                    Image viewImage = cn.LayoutRoot.Children[0] as Image;
                    if (viewImage != null)
                    {
                        System.Drawing.Image panelImage = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, cn.panelid, Globals.PreviewDPI);
                        viewImage.Source = Utilities.ConvertToSource(panelImage);
                        panelImage.Dispose();
                    }
                }
            }
        }
    }
}
