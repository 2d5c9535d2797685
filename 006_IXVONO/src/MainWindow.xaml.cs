using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Hot_Folder.Classes.Media_Control;
using IXVONO.Black;
using IXVONO.Black.Classess;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;
using IXVONO.Black.Template_Engine;
using VALSATIX.Classes;

namespace IXVONO
{
    /// <summary>
    /// The kiosk window: the top bar, the product editor and the screens that load photos. It
    /// builds the editor's workspace from the current page, and the customer selects, moves and
    /// resizes the boxes on it.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Renders the workspace previews; the editor's tools share it.
        /// </summary>
        private TemplateEngine tEngine = new TemplateEngine();

        /// <summary>
        /// The open photo sources; each lives from its Show* call to CloseInputScreens.
        /// </summary>
        private DeviceExplorer deviceExplorer;
        private DeviceSelectionDialog deviceSelection;
        private LoadFromWebSite webLoader;

        // The box being moved or resized, and the state of the gesture when it started.
        private EditItemContainer dragItem;
        private bool dragResize;
        private Point dragStart;
        private Point dragCentre;
        private double dragScale;
        private double dragScaleNow;

        public MainWindow()
        {
            InitializeComponent();
            topBar.wndParent = this;
            EditProduct.mwParent = this;
            EditProduct.editlayoutControl.wndParent = this;
            EditProduct.editlayoutControl.SetTemplateEngine(tEngine);
            EditProduct.textToolControl.mwParent = this;
            EditProduct.textToolControl.tEngine = tEngine;
            EditProduct.textToolControl.colorPicker.mwParent = this;
            EditProduct.textToolControl.colorPicker.tEngine = tEngine;
            // The editor's photo picker inserts or swaps the photo the customer touches.
            EditProduct.importedPhotos.mediaPanel.ipSelected += EditProduct.editlayoutControl.mediaPanel_ipSelected;
            EditProduct.importedPhotos.iamClosing += delegate(bool canceled) { SetupWorkspace(); };
            EditProduct.importedPhotos.mediaPanel.Start();
            EditProduct.btnBackgrounds.Click += btnBackgrounds_Click;
            EditProduct.btnThemes.Click += btnThemes_Click;
            EditProduct.btnBorders.Click += btnBorders_Click;
            EditProduct.btnClipart.Click += btnClipart_Click;
            productPanel.ipSelected += productPanel_ipSelected;
            ContentRendered += delegate { EndSession(); };
        }

        #region Workspace
        /// <summary>
        /// Shows the editor with the current page: the page background, then one box per panel in
        /// panel order (box i edits panel i), each sized from the panel at Globals.PreviewDPI,
        /// centred on its XPos/YPos and turned by its Rotate. No box is selected.
        /// </summary>
        public void SetupWorkspace()
        {
            ProductPage page = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage];
            Canvas ws = EditProduct.workspace;

            EditProduct.Visibility = Visibility.Visible;
            ws.Children.Clear();
            ws.Width = page.Width * Globals.PreviewDPI;
            ws.Height = page.Height * Globals.PreviewDPI;
            System.Drawing.Bitmap bg = tEngine.BuildBackground(Globals.CurrentTemplate, Globals.CurrentTemplatePage, Globals.PreviewDPI);
            ws.Background = new ImageBrush(Utilities.ConvertToSource(bg));
            bg.Dispose();
            Globals.CurrentItemContainer = null;

            for (int i = 0; i < page.Panels.Count; i++)
            {
                ProductPagePanel pnl = page.Panels[i];
                EditItemContainer item = new EditItemContainer();
                item.panelid = i;
                // Panels without photo, calendar or text are empty slots; the print leaves them
                // out, so they get no preview.
                if (pnl.mi != null || pnl.Calendar != null || pnl.Text != null)
                {
                    System.Drawing.Bitmap bmp = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, i, Globals.PreviewDPI);
                    Image img = new Image();
                    img.Source = Utilities.ConvertToSource(bmp);
                    bmp.Dispose();
                    item.LayoutRoot.Children.Insert(0, img);
                    item.bNoPhoto.Visibility = Visibility.Hidden;
                }
                item.tools.Visibility = Visibility.Hidden;
                PlaceItem(item, pnl, pnl.Scale, new Point(ws.Width * pnl.XPos, ws.Height * pnl.YPos));
                item.PreviewMouseLeftButtonDown += ItemContainer_PreviewMouseLeftButtonDown;
                item.PreviewMouseLeftButtonUp += ItemContainer_PreviewMouseLeftButtonUp;
                item.PreviewMouseMove += ItemContainer_PreviewMouseMove;
                ws.Children.Add(item);
            }

            EditProduct.label.Text = Globals.GetCategoryAndProductName();
            EditProduct.txtCurrentPage.Text = (Globals.CurrentTemplatePage + 1) + " / " + Globals.CurrentTemplate.Pages.Count;
            EditProduct.btnPrevPage.IsEnabled = Globals.CurrentTemplatePage > 0;
            EditProduct.btnNextPage.IsEnabled = Globals.CurrentTemplatePage < Globals.CurrentTemplate.Pages.Count - 1;
            EditProduct.ShowToolBar();
        }

        /// <summary>
        /// Sizes a box for the panel at the given scale and centres it on centre (workspace pixels).
        /// </summary>
        private void PlaceItem(EditItemContainer item, ProductPagePanel pnl, double scale, Point centre)
        {
            item.Width = pnl.Width * Globals.PreviewDPI * scale;
            item.Height = pnl.Height * Globals.PreviewDPI * scale;
            Image img = item.LayoutRoot.Children[0] as Image;
            if (img != null)
            {
                img.Width = item.Width;
                img.Height = item.Height;
            }
            Canvas.SetLeft(item, centre.X - item.Width * 0.5);
            Canvas.SetTop(item, centre.Y - item.Height * 0.5);
            item.RenderTransform = new RotateTransform(pnl.Rotate, item.Width * 0.5, item.Height * 0.5);
        }

        /// <summary>
        /// Makes item the selected box: only its tools show (without drag handles when its panel
        /// is locked), and the tool bar and text tool follow it.
        /// </summary>
        public void SelectItemContainer(EditItemContainer item)
        {
            Globals.CurrentItemContainer = item;
            foreach (UIElement child in EditProduct.workspace.Children)
            {
                EditItemContainer c = child as EditItemContainer;
                if (c != null)
                {
                    c.tools.Visibility = (c == item) ? Visibility.Visible : Visibility.Hidden;
                }
            }
            if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Locked)
            {
                item.HideDragTools();
            }
            else
            {
                item.ShowDragTools();
            }
            EditProduct.ShowToolBar();
            EditProduct.SetupTextTool();
        }

        /// <summary>
        /// Selects the box; unless its panel is locked, starts moving it, or resizing it when a
        /// corner handle was touched.
        /// </summary>
        public void ItemContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EditItemContainer item = sender as EditItemContainer;
            if (item == null)
            {
                return;
            }
            SelectItemContainer(item);
            ProductPagePanel pnl = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid];
            if (pnl.Locked)
            {
                return;
            }
            dragItem = item;
            dragResize = e.OriginalSource == item.btnDragTopLeft || e.OriginalSource == item.btnDragTopRight ||
                e.OriginalSource == item.btnDragBottomLeft || e.OriginalSource == item.btnDragBottomRight;
            dragStart = e.GetPosition(EditProduct.workspace);
            dragCentre = new Point(Canvas.GetLeft(item) + item.Width * 0.5, Canvas.GetTop(item) + item.Height * 0.5);
            dragScaleNow = dragScale = pnl.Scale;
            item.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Moves the box with the finger, or, when resizing, scales it about its centre by how far
        /// the finger is from the centre compared with where it started (Scale kept within
        /// 0.1..1.5, as the zoom buttons do).
        /// </summary>
        public void ItemContainer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragItem == null || sender != dragItem || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point p = e.GetPosition(EditProduct.workspace);
            ProductPagePanel pnl = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[dragItem.panelid];
            if (dragResize)
            {
                double from = (dragStart - dragCentre).Length;
                if (from > 0)
                {
                    dragScaleNow = Math.Max(0.1, Math.Min(1.5, dragScale * (p - dragCentre).Length / from));
                    PlaceItem(dragItem, pnl, dragScaleNow, dragCentre);
                }
            }
            else
            {
                Point centre = dragCentre + (p - dragStart);
                Canvas.SetLeft(dragItem, centre.X - dragItem.Width * 0.5);
                Canvas.SetTop(dragItem, centre.Y - dragItem.Height * 0.5);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Ends the gesture and writes the box's centre (as page fractions) and scale back to its
        /// panel.
        /// </summary>
        public void ItemContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragItem == null || sender != dragItem)
            {
                return;
            }
            EditItemContainer item = dragItem;
            dragItem = null;
            item.ReleaseMouseCapture();
            ProductPagePanel pnl = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid];
            pnl.XPos = (Canvas.GetLeft(item) + item.Width * 0.5) / EditProduct.workspace.Width;
            pnl.YPos = (Canvas.GetTop(item) + item.Height * 0.5) / EditProduct.workspace.Height;
            pnl.Scale = dragScaleNow;
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Turns the top bar's buttons on or off, e.g. while the book preview is open.
        /// </summary>
        public void EnableActionBar(bool enable)
        {
            topBar.IsEnabled = enable;
        }

        #region Products
        /// <summary>
        /// Shows the available product categories; the customer touches one, then a product.
        /// </summary>
        private void ShowProductPicker()
        {
            EditProduct.Visibility = Visibility.Collapsed;
            productPicker.Visibility = Visibility.Visible;
            // The panel sizes its rows from its height, which it has only after a layout pass.
            productPicker.UpdateLayout();
            btnProductCategories_Click(null, null);
            productPanel.Start();
        }

        private void btnProductCategories_Click(object sender, RoutedEventArgs e)
        {
            btnProductCategories.Visibility = Visibility.Hidden;
            productPanel.SetMediaList(new List<VHPProductInfo>());
            productPanel.SetMediaList(Globals.VHPP_ProductCats.FindAll(c => ((ProductCategories)c.objectinfo).Available));
        }

        /// <summary>
        /// A category shows its products. A product becomes the current one: its template is
        /// loaded and the customer goes on to the photos for it.
        /// </summary>
        private void productPanel_ipSelected(VHPProductInfo obj)
        {
            ProductCategories cat = obj.objectinfo as ProductCategories;
            if (cat != null)
            {
                Globals.CurrentProdCat = cat;
                btnProductCategories.Visibility = Visibility.Visible;
                productPanel.SetMediaList(new List<VHPProductInfo>());
                productPanel.SetMediaList(Globals.GetProductListForCategory(cat.ID));
                return;
            }
            Globals.CurrentProduct = obj.objectinfo as Product;
            Globals.LoadTemplate();
            productPanel.Stop();
            productPicker.Visibility = Visibility.Collapsed;
            ShowPhotosOrProducts();
        }

        /// <summary>
        /// With no product chosen yet, the customer chooses one. With one open, the customer picks
        /// the photos that fill its empty places (when Commands.SelectProductFirst), or goes to the
        /// editor.
        /// </summary>
        public void ShowPhotosOrProducts()
        {
            if (Globals.CurrentTemplate == null)
            {
                ShowProductPicker();
            }
            else if (Commands.SelectProductFirst)
            {
                cImportedPhotos photos = new cImportedPhotos();
                photos.iamClosing += delegate(bool canceled) { photos.mediaPanel.Stop(); CloseScreen(photos); };
                ShowScreen(photos);
                photos.UpdateLayout();
                photos.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
                photos.mediaPanel.SetMediaList(Globals.mediaContent);
                photos.mediaPanel.Start();
            }
            else
            {
                SetupWorkspace();
            }
        }
        #endregion

        #region Tool screens
        /// <summary>
        /// Shows a screen over the editor; the top bar waits until it closes.
        /// </summary>
        private void ShowScreen(IBlackContent screen)
        {
            EnableActionBar(false);
            screen.Setup(ContentGrid);
        }

        /// <summary>
        /// Takes the screen away, if it has not gone itself, and shows the page with what it
        /// changed.
        /// </summary>
        private void CloseScreen(UIElement screen)
        {
            ContentGrid.Children.Remove(screen);
            EnableActionBar(true);
            SetupWorkspace();
        }

        /// <summary>
        /// Crop, rotate and colour for the selected photo.
        /// </summary>
        public void ShowEditImage()
        {
            if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].mi == null)
            {
                return;
            }
            EditImageControl editImage = new EditImageControl();
            editImage.tEngine = tEngine;
            editImage.wndParent = this;
            editImage.workspace = EditProduct.workspace;
            // Its Done button takes it away and turns the top bar back on.
            ShowScreen(editImage);
        }

        /// <summary>
        /// A background for the current page; the screen sets it.
        /// </summary>
        private void btnBackgrounds_Click(object sender, RoutedEventArgs e)
        {
            cBackgrounds screen = new cBackgrounds();
            screen.backgroundSelected += delegate { screen.Close(); CloseScreen(screen); };
            screen.iamClosing += delegate { screen.Close(); CloseScreen(screen); };
            ShowScreen(screen);
        }

        /// <summary>
        /// A theme: a background for every page; the screen sets them.
        /// </summary>
        private void btnThemes_Click(object sender, RoutedEventArgs e)
        {
            cThemeGroups screen = new cThemeGroups();
            screen.themegroupSelected += delegate { screen.Close(); CloseScreen(screen); };
            screen.iamClosing += delegate { screen.Close(); CloseScreen(screen); };
            ShowScreen(screen);
        }

        /// <summary>
        /// A frame for the selected box, offered in the box's size.
        /// </summary>
        private void btnBorders_Click(object sender, RoutedEventArgs e)
        {
            cBorders screen = new cBorders();
            screen.borderSelected += delegate(BorderData border)
            {
                if (Globals.CurrentItemContainer != null)
                {
                    ProductPageBackground frame = new ProductPageBackground();
                    frame.Preview = border.Medium;
                    frame.Fullsize = border.Fullsize;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Border = frame;
                }
                screen.Close();
                CloseScreen(screen);
            };
            screen.iamClosing += delegate { screen.Close(); CloseScreen(screen); };
            ShowScreen(screen);
        }

        /// <summary>
        /// Clip art, added as a new box in the middle of the page.
        /// </summary>
        private void btnClipart_Click(object sender, RoutedEventArgs e)
        {
            cClipArt screen = new cClipArt();
            screen.clipartSelected += delegate
            {
                if (Globals.CurrentClipart != null)
                {
                    Clipart clipart = new Clipart();
                    clipart.workspace = EditProduct.workspace;
                    clipart.tEngine = tEngine;
                    clipart.Apply(Globals.CurrentClipart);
                }
                screen.Close();
                CloseScreen(screen);
            };
            screen.iamClosing += delegate { screen.Close(); CloseScreen(screen); };
            ShowScreen(screen);
        }
        #endregion

        #region Photo sources
        /// <summary>
        /// Asks where the photos come from and opens that source. canCancel offers a way back to
        /// the current screen; at the start of a session there is none.
        /// </summary>
        public void ShowLoadFromWhere(bool canCancel)
        {
            LoadFromWhere lfw = new LoadFromWhere();
            lfw.Owner = this;
            lfw.btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            lfw.SetupLoadOptions();
            if (lfw.ShowDialog() != true)
            {
                return;
            }
            switch (lfw.SelectedIndex)
            {
                case 1:
                    ShowDeviceSelectionDialog(canCancel);
                    break;
                case 2:
                    // The photos imported before, still in Globals.mediaList.
                    CloseInputScreens();
                    ShowPhotosOrProducts();
                    break;
                case 4:
                    ShowWebLoader(canCancel);
                    break;
                // 3, the hard drive, has no browser behind it.
            }
        }

        /// <summary>
        /// Lists the connected cameras, phones and cards; touching one opens it in the device
        /// explorer. canCancel shows the dialog's Cancel button.
        /// </summary>
        public void ShowDeviceSelectionDialog(bool canCancel)
        {
            CloseInputScreens();
            deviceExplorer = new DeviceExplorer();
            deviceExplorer.Init();
            deviceExplorer.ImportMediaEvent += ImportMedia;
            deviceSelection = new DeviceSelectionDialog();
            deviceSelection.btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            deviceSelection.CancelDeviceSelectionEvent += CloseInputScreens;
            List<DeviceData> devices = deviceExplorer.GetDevices();
            for (int i = 0; i < devices.Count; i++)
            {
                DevicePanel dp = new DevicePanel();
                dp.txtDeviceName.Text = devices[i].Name;
                dp.Index = i;
                dp.DeviceSelectedEvent += DeviceSelected;
                deviceSelection.spDevices.Children.Add(dp);
            }
            deviceSelection.lblPleaseInsertMedia.Visibility = devices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            ContentGrid.Children.Add(deviceSelection);
        }

        private void DeviceSelected(object sender, int index)
        {
            ContentGrid.Children.Remove(deviceSelection);
            deviceSelection = null;
            ContentGrid.Children.Add(deviceExplorer);
            deviceExplorer.Explore(index);
        }

        /// <summary>
        /// Lets the customer pick a web album service, then shows its login. With nothing open
        /// behind (canCancel false), a cancel of either goes back to the choice of photo source.
        /// </summary>
        private void ShowWebLoader(bool canCancel)
        {
            LoadFromWeb lfw = new LoadFromWeb();
            lfw.Owner = this;
            lfw.SetupLoadOptions();
            if (lfw.ShowDialog() != true)
            {
                if (!canCancel)
                {
                    ShowLoadFromWhere(false);
                }
                return;
            }
            CloseInputScreens();
            webLoader = new LoadFromWebSite();
            webLoader.workspace = ContentGrid;
            webLoader.CancelWebloaderEvent += CloseInputScreens;
            if (!canCancel)
            {
                webLoader.CancelWebloaderEvent += delegate { ShowLoadFromWhere(false); };
            }
            webLoader.ImportMediaEvent += ImportMedia;
            webLoader.SeletProvider(lfw.SelectedIndex);
            webLoader.Login();
        }

        /// <summary>
        /// The device explorer's or the web loader's report, sent from their worker threads. On
        /// "Cancel" the source has failed: its caption is shown and the customer chooses again.
        /// Otherwise the photos now in WPD\Import join the session's photos, and the customer goes
        /// on with them.
        /// </summary>
        private void ImportMedia(object sender, MediaEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(delegate
            {
                CloseInputScreens();
                if (e.action == "Cancel")
                {
                    MsgBoxWnd msg = new MsgBoxWnd();
                    msg.buttonPanel.Visibility = Visibility.Visible;
                    msg.btnCancel.Visibility = Visibility.Collapsed;
                    msg.txtMsg.Text = e.caption;
                    msg.Width = ActualWidth;
                    msg.Height = ActualHeight;
                    msg.Top = 0;
                    msg.Left = 0;
                    msg.ShowDialog();
                    ShowLoadFromWhere(true);
                    return;
                }
                ImportedMedia.Add("WPD\\Import", Globals.mediaList, Globals.mediaContent);
                ShowPhotosOrProducts();
            }));
        }

        /// <summary>
        /// Closes the device dialog, the device explorer (and its device) and the web loader, and
        /// stops their threads.
        /// </summary>
        private void CloseInputScreens()
        {
            if (deviceSelection != null)
            {
                ContentGrid.Children.Remove(deviceSelection);
                deviceSelection = null;
            }
            if (deviceExplorer != null)
            {
                if (ContentGrid.Children.Contains(deviceExplorer))
                {
                    deviceExplorer.CloseCurrentDevice();
                    ContentGrid.Children.Remove(deviceExplorer);
                }
                deviceExplorer.vhp.Close();
                deviceExplorer = null;
            }
            if (webLoader != null)
            {
                webLoader.Close();
                webLoader.Shutdown();
                webLoader = null;
            }
        }
        #endregion

        #region Session
        /// <summary>
        /// Start over from the top bar: leaves whatever is open and ends the session.
        /// </summary>
        public void CloseSession()
        {
            langControl.Visibility = Visibility.Hidden;
            EndSession();
        }

        /// <summary>
        /// Forgets the customer's photos, product, layout and cart, and starts the next session
        /// (the first one when the window shows) with the choice of photo source.
        /// </summary>
        public void EndSession()
        {
            CloseInputScreens();
            EditProduct.workspace.Children.Clear();
            EditProduct.Visibility = Visibility.Collapsed;
            productPanel.Stop();
            productPicker.Visibility = Visibility.Collapsed;
            if (Directory.Exists("WPD\\Import"))
            {
                Directory.Delete("WPD\\Import", true);
            }
            Globals.CartItems.Clear();
            Globals.mediaList.Clear();
            Globals.mediaContent.Clear();
            Globals.CurrentTemplate = null;
            Globals.CurrentTemplatePage = 0;
            Globals.CurrentProduct = null;
            Globals.CurrentProdCat = null;
            Globals.CurrentItemContainer = null;
            Globals.AddObject = false;
            ShowLoadFromWhere(false);
        }

        public void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Stops the photo sources and the thumbnail walls' animation threads before the window
        /// closes.
        /// </summary>
        public void StopAllThreads()
        {
            CloseInputScreens();
            EditProduct.importedPhotos.mediaPanel.Stop();
            productPanel.Stop();
        }
        #endregion
    }
}
