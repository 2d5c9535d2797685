using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black.Controls {
    /// <summary>
    /// Interaction logic for EditControl.xaml
    /// </summary>
    public partial class EditControl : UserControl {
        public MainWindow mwParent;
        bool PreviewMode = false;
        Template_Engine.TemplateEngine tEngine = new Template_Engine.TemplateEngine();

        /// <summary>
        /// Establish the Edit Layout control that will be used to hide/show edit tools
        /// Hook up click events for window controls
        /// </summary>
        public EditControl() {
            InitializeComponent();
            // hide functions if needed
            if (!Configs.Commands.UseCart) {
                btnAddToCart.Visibility = Visibility.Hidden;
            }
            if (!Configs.Commands.UsePrintButton) {
                btnPrint.Visibility = Visibility.Hidden;
            }
            if (!Configs.Commands.UseSaveWork) {
                btnSaveWork.Visibility = Visibility.Hidden;
            }
            msgAddtoCart.Visibility = Visibility.Collapsed;
            // These controls expose their own buttons; the handlers are attached here so this
            // control switches tool panels and closes the preview.
            bookPreview.btnClose.Click += new RoutedEventHandler(btnClose_Click);
            editlayoutControl.btnText.Click += new RoutedEventHandler(btnText_Click);
            textToolControl.btnDone.Click += new RoutedEventHandler(btnDone_Click);
        }

        /// <summary>
        /// Text tool and layout tool share one slot, so only one is visible at a time.
        /// </summary>
        private void btnDone_Click(object sender, RoutedEventArgs e) {
            editlayoutControl.Visibility = System.Windows.Visibility.Visible;
            textToolControl.Visibility = System.Windows.Visibility.Collapsed;

        }

        private void btnText_Click(object sender, RoutedEventArgs e) {
            editlayoutControl.Visibility = System.Windows.Visibility.Collapsed;
            textToolControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Close Preview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // This undoes btnPreview_Click: it restores the workspace and action bar, rebuilds the
            // current page, then releases the preview images.
            gWorkspace.Visibility = System.Windows.Visibility.Visible;
            PageProductGrid.Visibility = System.Windows.Visibility.Visible;
            mwParent.EnableActionBar(true);
            mwParent.SetupWorkspace();
            PreviewMode = false;
            bookPreview.Visibility = System.Windows.Visibility.Collapsed;
            bookPreview.Cleanup();
        }

        public void Init() {
        }

        private void btnAddToCart_Click(object sender, RoutedEventArgs e) {
            // Get the current set of images used for this page
            Configs.CartItemData ciData = new Configs.CartItemData();
            ciData.pt = Configs.Globals.CurrentTemplate;
            ciData.p = Configs.Globals.CurrentProduct;
            ciData.pc = Configs.Globals.CurrentProdCat;
            // The thumbnail file is named after the seconds since midnight, e.g. 3725.5 seconds
            // gives "3725.5.png" in the cart thumbs folder.
            ciData.thumbnail = Configs.Settings.CartThumbsDir + "\\" + DateTime.Now.TimeOfDay.TotalSeconds + ".png";

            // Add Item to cart
            Configs.Globals.CartItems.Add(ciData);
            msgAddtoCart.Visibility = Visibility.Visible;
            // The button stays disabled until OK moves on, so the same layout is added to the cart
            // only once.
            btnAddToCart.IsEnabled = false; // disable button

            // Go To generate thumb for product
            int w = (int)workspace.RenderSize.Width;
            int h = (int)workspace.RenderSize.Height;
            RenderTargetBitmap png = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Default);
            png.Render(workspace);
            // convert to usable format
            System.Drawing.Bitmap bmp = Utilities.ConvertToBitmap(png);
            // scale
            bmp = Template_Engine.TemplateEngine.Resize(bmp, 150, 0, bmp.PixelFormat, false);
            // convert back and set encoding        
            BitmapSource resized = Utilities.ConvertToSource(bmp);

            // The System.Drawing bitmap is disposed only after ConvertToSource has produced the
            // resized source the encoder uses.
            bmp.Dispose();
            bmp = null;

            BitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(resized));
            // Save it to file
            if (!Directory.Exists(Configs.Settings.CartThumbsDir)) {
                Directory.CreateDirectory(Configs.Settings.CartThumbsDir);
            }
            using (FileStream fs = System.IO.File.OpenWrite(ciData.thumbnail)) {
                pngEncoder.Save(fs);
            }
            // release resources
            resized = null;
            pngEncoder.Frames.Clear();
            pngEncoder = null;
            png = null;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
            msgAddtoCart.Visibility = System.Windows.Visibility.Collapsed;
            // The layout stays in the cart as it is; the customer goes on to the next product.
            btnAddToCart.IsEnabled = true;
            Configs.Globals.CurrentTemplate = null;
            mwParent.ShowPhotosOrProducts();
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e) {
            // CurrentTemplatePage is zero-based, so the last page is Pages.Count - 1. The index
            // only advances while a later page exists.
            if ((Configs.Globals.CurrentTemplatePage + 1) < Configs.Globals.CurrentTemplate.Pages.Count) {
                Configs.Globals.CurrentTemplatePage++;
                mwParent.SetupWorkspace();
            }

            // If there are no more pages, disable next
            if (Configs.Globals.CurrentTemplatePage == (Configs.Globals.CurrentTemplate.Pages.Count - 1)) {
                btnNextPage.IsEnabled = false;
            }
            if (Configs.Globals.CurrentTemplatePage > 0) {
                btnPrevPage.IsEnabled = true;
            }
            // Check the number of images and set accordingly on layout click
            editlayoutControl.CheckMaxImages();
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e) {
            // The index never goes below zero; Prev is disabled once page 0 is reached.
            if ((Configs.Globals.CurrentTemplatePage - 1) >= 0) {
                Configs.Globals.CurrentTemplatePage--;
                mwParent.SetupWorkspace();
            }
            if (Configs.Globals.CurrentTemplatePage < (Configs.Globals.CurrentTemplate.Pages.Count - 1)) {
                btnNextPage.IsEnabled = true;
            }
            if (Configs.Globals.CurrentTemplatePage > 0) {
                btnPrevPage.IsEnabled = true;
            } else {
                btnPrevPage.IsEnabled = false;
            }
            // Check the number of images and set accordingly on layout click
            editlayoutControl.CheckMaxImages();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            Configs.CartItemData ciData = new Configs.CartItemData();
            ciData.pt = Configs.Globals.CurrentTemplate;
            ciData.p = Configs.Globals.CurrentProduct;
            ciData.pc = Configs.Globals.CurrentProdCat;
            // Print builds the same cart entry as Add to Cart, but no thumbnail file is written
            // here, and the order is submitted at once.
            ciData.thumbnail = Configs.Settings.CartThumbsDir + "\\" + DateTime.Now.TimeOfDay.TotalSeconds + ".png";
            Configs.Globals.CartItems.Add(ciData);
            // Now just have to process the order
            Classess.SubmitOrder so = new Classess.SubmitOrder(mwParent, mwParent.LayoutGrid, tEngine, true);
            so.Submit();
        }

        /// <summary>
        /// Show the Tool bar
        /// </summary>
        public void ShowToolBar() {
            editlayoutControl.SetupTools();
            // In preview mode only the tools are set up; the layout stays as it is so the preview
            // is not covered.
            if (!PreviewMode) {
                // Moves the workspace and page buttons into the last column so the tools in column
                // 1 sit beside them instead of underneath. The mask is then recomputed because the
                // available width has changed.
                Grid.SetColumn(gWorkspace, 2);
                Grid.SetColumnSpan(gWorkspace, 1);
                Grid.SetColumn(PageProductGrid, 2);
                Grid.SetColumnSpan(PageProductGrid, 1);
                gTools.Visibility = System.Windows.Visibility.Visible;
                this.SetPageMask();
            }
        }

        /// <summary>
        /// Hide the tool bar
        /// </summary>
        public void HideToolBar() {
            // Restores the full two-column span and recomputes the mask for the wider area.
            Grid.SetColumn(gWorkspace, 1);
            Grid.SetColumnSpan(gWorkspace, 2);
            Grid.SetColumn(PageProductGrid, 1);
            Grid.SetColumnSpan(PageProductGrid, 2);
            gTools.Visibility = System.Windows.Visibility.Hidden;
            this.SetPageMask();
        }

        /// <summary>
        /// The mask fills the space the Viewbox leaves around the scaled page. UpdateLayout runs
        /// first so the Viewbox's ScaleTransform matches the current column layout. With gWorkspace
        /// 1000 wide and an 800-wide page at scale 0.5, the page is 400 wide and each side border
        /// is (1000 - 400) * 0.5 = 300.
        /// </summary>
        internal void SetPageMask() {
            vbWorkspace.UpdateLayout();
            // The Viewbox's first visual child is the container whose Transform holds the scale it
            // applies to the canvas.
            ContainerVisual root = (VisualTreeHelper.GetChild(vbWorkspace, 0) as ContainerVisual);
            ScaleTransform xf = (root.Transform as ScaleTransform);
            double workW = workspace.Width * xf.ScaleX;
            double workH = workspace.Height * xf.ScaleY;
            double BoundaryW = (gWorkspace.ActualWidth - workW) * 0.5;
            double BoundaryH = (gWorkspace.ActualHeight - workH) * 0.5;
            pageMask.BorderThickness = new Thickness(BoundaryW, BoundaryH, BoundaryW, BoundaryH);
            verticalSplitter.Height = workH;
        }

        /// <summary>
        /// Start the preview process:
        ///         Disable CurrentProductControl actions on window
        ///         Open ImagePreview and run the bookpreview to build images
        ///         Toggle off/on workspace and PreviewMode vars
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPreview_Click(object sender, RoutedEventArgs e) {
            // PreviewMode is set first so that ShowToolBar calls made during preview leave the
            // layout alone.
            PreviewMode = true;
            mwParent.EnableActionBar(false);
            Classess.BookPreviewBuilder bpBuilder = new Classess.BookPreviewBuilder(tEngine);
            System.Collections.Generic.List<System.Drawing.Bitmap> pages = bpBuilder.BuildPreview();
            // The builder is closed once the bitmaps are built; the list is handed on to
            // bookPreview.
            bpBuilder.Close();
            gWorkspace.Visibility = System.Windows.Visibility.Collapsed;
            PageProductGrid.Visibility = System.Windows.Visibility.Collapsed;
            HideToolBar();
            bookPreview.Visibility = System.Windows.Visibility.Visible;
            bookPreview.SetImages(pages);
        }

        /// <summary>
        /// User want to save this work for potential later submission for print
        /// Popup to request name for future identification
        /// Then popup to ask where the work should be saved
        /// Once saved, a message confirms the work was saved
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveMyWork(object sender, RoutedEventArgs e) {
            // First show keyboard
            KeyboardStringInput keyboard = new KeyboardStringInput();
            keyboard.lblPrompt.Text = this.FindResource("EnterName") as string;
            keyboard.txtUserInput.Text = "";
            keyboard.Width = mwParent.ActualWidth;
            keyboard.Height = mwParent.ActualHeight;
            keyboard.Top = 0;
            keyboard.Left = 0;
            bool? result = keyboard.ShowDialog();
            if (result == true) {
                // OK to proceed, next show input box for name to submit work
                if (!this.CheckIfNamedUsed(keyboard.txtUserInput.Text)) {
                    SaveWorkControl swControl = new SaveWorkControl(keyboard.txtUserInput.Text);
                    swControl.lblPrompt.Text = this.FindResource("SaveLocation") + " " +
                        keyboard.txtUserInput.Text + " " + this.FindResource("WhichLocation");
                    swControl.Width = mwParent.ActualWidth;
                    swControl.Height = mwParent.ActualHeight;
                    swControl.Top = 0;
                    swControl.Left = 0;
                    bool? swresult = swControl.ShowDialog();
                    if (swresult == true) {
                        // Show message we are done and work was saved.
                        MsgBoxWnd mboxwnd = new MsgBoxWnd();
                        mboxwnd.buttonPanel.Visibility = Visibility.Visible;
                        mboxwnd.btnCancel.Visibility = Visibility.Collapsed;
                        mboxwnd.txtMsg.Text = this.FindResource("WorkSaved") as string;
                        mboxwnd.Width = mwParent.ActualWidth;
                        mboxwnd.Height = mwParent.ActualHeight;
                        mboxwnd.Top = 0;
                        mboxwnd.Left = 0;
                        mboxwnd.ShowDialog();
                    }
                } else {
                    // a user already as submitted a file with this name
                    MsgBoxWnd mboxwnd = new MsgBoxWnd();
                    mboxwnd.buttonPanel.Visibility = Visibility.Visible;
                    mboxwnd.btnCancel.Visibility = Visibility.Collapsed;
                    String unique = this.FindResource("NameTaken") as string;
                    // The NameTaken resource is a format string that receives the typed name as
                    // {0}.
                    mboxwnd.txtMsg.Text = String.Format(unique, keyboard.txtUserInput.Text);
                    mboxwnd.Width = mwParent.ActualWidth;
                    mboxwnd.Height = mwParent.ActualHeight;
                    mboxwnd.Top = 0;
                    mboxwnd.Left = 0;
                    mboxwnd.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Names are compared case-insensitively against all products, so "Book" matches "book". An
        /// empty product list returns false.
        /// </summary>
        private Boolean CheckIfNamedUsed(String name) {
            for (int i = 0; i < Configs.Globals.Products.Count; i++) {
                if (Configs.Globals.Products[i].Name.ToLower() == name.ToLower()) {
                    return true;
                }
            }
            return false;
        }

        public void SetupTextTool() {
            // Selected item container (if any)
            EditItemContainer selectedIC = Configs.Globals.CurrentItemContainer;
            // With nothing selected, the tool is left unchanged.
            if (selectedIC != null) {
                // Check whether it's text...
                if (Configs.Globals.CurrentTemplate.Pages[Configs.Globals.CurrentTemplatePage].Panels[selectedIC.panelid].Text != null) {
                    // Update the contents in the control
                    Configs.ProductText curText = Configs.Globals.CurrentTemplate.Pages[Configs.Globals.CurrentTemplatePage].Panels[selectedIC.panelid].Text;
                    // Set the UI Appropriately
                    textToolControl.colorPicker.currentColor.Alpha = curText.Color.Alpha;
                    textToolControl.colorPicker.currentColor.Red = curText.Color.Red;
                    textToolControl.colorPicker.currentColor.Green = curText.Color.Green;
                    textToolControl.colorPicker.currentColor.Blue = curText.Color.Blue;
                    textToolControl.fontBold.IsChecked = curText.Bold;
                    textToolControl.fontItalic.IsChecked = curText.Italic;
                    textToolControl.btnDropShadow.IsChecked = curText.DropShadow;
                    // Find the index of the font
                    for (int i = 0; i < textToolControl.fontComboBox.Items.Count; i++) {
                        if (object.Equals(((Label)textToolControl.fontComboBox.Items[i]).Content, curText.FontFace)) {
                            textToolControl.fontComboBox.SelectedIndex = i;
                            break;
                        }
                    }
                    textToolControl.editText.IsEnabled = true;
                    textToolControl.fontSizeMinus.IsEnabled = true;
                    textToolControl.fontSizePlus.IsEnabled = true;
                } else {
                    // Disable the edit button since it is not a text container.
                    textToolControl.editText.IsEnabled = false;
                    textToolControl.fontSizeMinus.IsEnabled = false;
                    textToolControl.fontSizePlus.IsEnabled = false;
                }
            }
        }

        internal void SetupPageTool() {

        }
    }
}
