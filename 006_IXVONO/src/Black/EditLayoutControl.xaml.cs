/*
 * Drives the layout toolbar of the product editor. It hides any tool that the Commands flags
 * disallow, and it turns toolbar clicks and photo picks into changes on the panels of the current
 * template page and on the workspace containers that display them. Each panel lives in
 * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels and is shown by an
 * EditItemContainer whose panelid is its index in that list, so adding and deleting must keep the
 * two aligned. Geometry commands lend the workspace to a shared LayoutOptions for the length of
 * one call. A photo picked in the picker either becomes a new panel or replaces the selected
 * panel's photo, depending on Globals.AddObject, which the insert and swap buttons set.
 */
using IXVONO.Black.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using IXVONO.Black.Classess;
using IXVONO.Black.Configs;
using IXVONO.Black.Template_Engine;
using System.IO;
using MediaControl;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black
{
    /// <summary>
    /// Interaction logic for EditLayoutControl.xaml
    /// </summary>
    public partial class EditLayoutControl : UserControl
    {
        /// <summary>
        /// Owning window. Almost every handler reaches the workspace, the photo picker and
        /// SetupWorkspace through it, so it must be assigned before any button or pick is handled.
        /// </summary>
        public MainWindow wndParent;

        /// <summary>
        /// Renders panel previews as bitmaps. It is assigned through SetTemplateEngine, which also
        /// hands the same engine to layoutOptions.
        /// </summary>
        public TemplateEngine tEngine = null;

        /// <summary>
        /// A single LayoutOptions is reused by every geometry button. Its workspace is set just
        /// before each operation and cleared right after, so it holds no workspace between clicks.
        /// </summary>
        LayoutOptions layoutOptions = new LayoutOptions();

        public EditLayoutControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the Commands permission flags to the toolbar. Whole groups (alignment, zoom,
        /// layer, rotate, orientation, edit) are collapsed first, then single buttons. A button can
        /// therefore be hidden inside a visible group, but it can never show inside a collapsed
        /// group, because WPF does not display the children of a collapsed parent.
        /// </summary>
        public void SetupTools()
        {
            if (!Commands.AllowLayoutAlignment)
            {
                spAlignment.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutZoom)
            {
                spZoom.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutLayer)
            {
                spLayer.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutRotate)
            {
                spRotate.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutOrientation)
            {
                spOrientation.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutEdit)
            {
                spEdit.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutAlignLeft)
            {
                btnAlignLeft.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutAlignTop)
            {
                btnAlignTop.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutAlignRight)
            {
                btnAlignRight.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutAlignBottom)
            {
                btnAlignBottom.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutAlignCenter)
            {
                btnAlignCenter.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutZoomUp)
            {
                btnZoomUp.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutZoomDown)
            {
                btnZoomDown.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutZoomFill)
            {
                btnZoomCenterFill.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutZoomReset)
            {
                btnZoomReset.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutLayerTop)
            {
                btnLayerTop.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutLayerUp)
            {
                btnLayerUpOne.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutLayerDown)
            {
                btnLayerDownOne.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutLayerBottom)
            {
                btnLayerBottom.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutRotateLeft90)
            {
                btnRotateLeft90.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutRotateLeft1)
            {
                btnRotateLeft1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutRotateRight90)
            {
                btnRotateRight90.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutRotateRight1)
            {
                btnRotateRight1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutRotateReset)
            {
                btnRotateReset.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutOrientationFlipPrint)
            {
                btnOrienPrint.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Commands.AllowLayoutOrientationFlipSelected)
            {
                btnOrienItem.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The edit buttons come in pairs that share a stack panel. When both buttons of a pair
            // are disallowed, the panel itself collapses and takes no space. Otherwise only the
            // disallowed button of the pair is hidden.
            if ((!Commands.AllowLayoutEditDeleteItem) && (!Commands.AllowLayoutEditInsertPhoto))
            {
                spEdit1.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (!Commands.AllowLayoutEditDeleteItem)
                {
                    btnDeleteItem.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (!Commands.AllowLayoutEditInsertPhoto)
                {
                    btnInsertPhoto.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if ((!Commands.AllowLayoutEditChangePhoto) && (!Commands.AllowLayoutEditClearSelected))
            {
                spEdit2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (!Commands.AllowLayoutEditChangePhoto)
                {
                    btnSwapImage.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (!Commands.AllowLayoutEditClearSelected)
                {
                    btnClearSelected.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if ((!Commands.AllowLayoutEditColor) && (!Commands.AllowLayoutEditText))
            {
                spEdit3.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (!Commands.AllowLayoutEditColor)
                {
                    btnAdjustColor.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (!Commands.AllowLayoutEditText)
                {
                    btnText.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // Sets the enabled state of the insert button from the current page's image count.
            // This reads Globals.CurrentTemplate, so a template must already be loaded when
            // SetupTools runs.
            CheckMaxImages();
        }

        /// <summary>
        /// Keeps this control and layoutOptions on the same engine. Set the engine through here
        /// rather than assigning tEngine alone, or the two would render with different engines.
        /// </summary>
        internal void SetTemplateEngine(TemplateEngine engine)
        {
            tEngine = engine;
            layoutOptions.tEngine = engine;
        }

        /// <summary>
        /// Handles a photo chosen in the picker. If Globals.AddObject is set and a template is
        /// loaded, the photo becomes a new panel. Otherwise the photo replaces the one in the
        /// selected container, after a selection check that may show a prompt.
        /// </summary>
        public void mediaPanel_ipSelected(VHPObjectInfo obj)
        {
            // The picker is hidden and its list emptied before either branch runs, so it closes
            // even when no selection is found.
            wndParent.EditProduct.importedPhotos.Visibility = System.Windows.Visibility.Hidden;
            wndParent.EditProduct.importedPhotos.mediaPanel.SetMediaList(new List<VHPObjectInfo>());

            if ((Globals.AddObject) && (Globals.CurrentTemplate != null))
            {
                AddNewPhoto(obj);
            }
            else
            {
                // IsObjectSelected tests Globals.CurrentItemContainer and prompts when it is null.
                // The loop below uses a different test: it finds the target as the container whose
                // tools are visible.
                if (IsObjectSelected())
                {
                    for (int k = 0; k < wndParent.EditProduct.workspace.Children.Count; k++)
                    {
                        EditItemContainer item = wndParent.EditProduct.workspace.Children[k] as EditItemContainer;

                        // The first container with visible tools counts as the selected one. The
                        // method returns after handling it, so later containers are never touched.
                        if ((item != null) && (item.tools.Visibility == Visibility.Visible))
                        {
                            // The crop resets to the centre (0.5, 0.5) at scale 1, so the new
                            // photo starts unzoomed instead of inheriting the old photo's framing.
                            ProductPagePanel pnl = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid];
                            pnl.CropCenterX = 0.5;
                            pnl.CropCenterY = 0.5;
                            pnl.CropScale = 1;
                            // Child 0 of LayoutRoot holds the preview when the panel already
                            // showed an image. A container without one gets a new Image inserted
                            // at index 0 instead.
                            Image img = item.LayoutRoot.Children[0] as Image;

                            if (img != null)
                            {
                                // The cast with "as" leaves mi null when objectinfo is not a
                                // MediaItem. In that case the bNoPhoto check below shows the
                                // placeholder.
                                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].mi = obj.objectinfo as MediaItem;
                                // The engine renders the preview from the model at
                                // Globals.PreviewDPI, so mi must be stored on the panel before
                                // this call.
                                System.Drawing.Bitmap bmp = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, item.panelid, Globals.PreviewDPI);

                                img.Source = Utilities.ConvertToSource(bmp);
                            }
                            else
                            {
                                Image nImg = new Image();
                                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].mi = obj.objectinfo as MediaItem;
                                System.Drawing.Bitmap bmp = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, item.panelid, Globals.PreviewDPI);
                                nImg.Source = Utilities.ConvertToSource(bmp);
                                bmp.Dispose();
                                bmp = null;
                                item.LayoutRoot.Children.Insert(0, nImg);
                            }

                            // bNoPhoto is shown only while the panel has no media item, and hidden
                            // as soon as one is set.
                            if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].mi == null)
                            {
                                item.bNoPhoto.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                item.bNoPhoto.Visibility = Visibility.Hidden;
                            }
                            return;
                        }
                    }

                    // This is reached only when the selection check passed but no container had
                    // visible tools. The whole workspace is then rebuilt from the template.
                    wndParent.SetupWorkspace();
                }
            }
        }

        /// <summary>
        /// Opens the picker in add mode. The list is emptied and refilled from
        /// Globals.mediaContent, any prior selection is cleared, and AddObject is set so that the
        /// next pick goes to AddNewPhoto.
        /// </summary>
        private void btnInsertPhoto_Click(object sender, RoutedEventArgs e)
        {
            wndParent.EditProduct.importedPhotos.Visibility = System.Windows.Visibility.Visible;
            wndParent.EditProduct.importedPhotos.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
            wndParent.EditProduct.importedPhotos.mediaPanel.SetMediaList(Globals.mediaContent);
            wndParent.EditProduct.importedPhotos.mediaPanel.ClearSelectedChildern();
            // AddObject stays set until AddNewPhoto clears it or the swap button resets it.
            Globals.AddObject = true;
        }

        /// <summary>
        /// Creates a panel for the photo, sized from the image's aspect ratio, and appends it to
        /// the current page. It then adds a matching container, centred on the page and selected.
        /// </summary>
        private void AddNewPhoto(VHPObjectInfo obj)
        {
            double width = 0;
            double height = 0;
            bool heightAtLeastWidth = false;
            double ratio = 1;

            // Cleared first so that the following pick from the picker goes back to replace mode.
            Globals.AddObject = false;

            ProductPagePanel pnl = new ProductPagePanel();
            pnl.mi = (MediaItem)obj.objectinfo;
            // XPos and YPos are fractions of the page size. A value of 0.5 places the panel's
            // centre at the page centre, as the left and top calculation below shows.
            pnl.OriginalXPos = pnl.XPos = 0.5;
            pnl.OriginalYPos = pnl.YPos = 0.5;

            // Fills width and height by reference with the image's dimensions read from its file.
            // The ratio below is computed from them.
            MediaTools.GetImageSizeFromDisk(pnl.mi.Filename, ref width, ref height);

            // The ratio is always short side over long side, so it is at most 1. heightAtLeastWidth
            // ends up true when the image is portrait or square. Example: a 4000×3000 image gives
            // ratio 0.75 and heightAtLeastWidth false.
            if(width > height)
            {
                ratio = height / width;
            }
            else
            {
                ratio = width / height;
                heightAtLeastWidth = true;
            }

            // The first panel on an empty page takes the full page size and keeps its default
            // scale, with no adjustment for the ratio.
            if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Count == 0)
            {
                pnl.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width;
                pnl.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height;
            }
            else
            {
                // Later panels start at page size and half scale. The short side is then cut to
                // the image ratio, while the long side stays at the page dimension. Example: on a
                // 6×4 page, a 4000×3000 photo (ratio 0.75) gives a 6×4.5 panel, and a 3000×4000
                // photo gives 3×4. At scale 0.5 both are shown at half those sizes.
                pnl.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width;
                pnl.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height;
                pnl.Scale = 0.5;

                if (!heightAtLeastWidth)
                {
                    pnl.Height = pnl.Width * ratio;
                }
                else
                {
                    pnl.Width = pnl.Height * ratio;
                }
            }

            // Recorded after the ratio adjustment, so OriginalWidth and OriginalHeight hold the
            // fitted size, not the page size.
            pnl.OriginalHeight = pnl.Height;
            pnl.OriginalWidth = pnl.Width;

            // Page size in preview pixels: page units multiplied by Globals.PreviewDPI.
            double pgwidth = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width * Globals.PreviewDPI;
            double pgheight = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height * Globals.PreviewDPI;

            // The panel must be in the list before the container is built. The container's panelid
            // is the panel's index, and BuildTemplatePart reads the panel by that index.
            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Add(pnl);

            EditItemContainer item = new EditItemContainer();
            // Because the panel was just appended, its index is Count − 1.
            item.panelid = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Count - 1;

            // Container size is the panel size times PreviewDPI times Scale. Example with a
            // PreviewDPI of 50: a 6×4.5 panel at scale 0.5 gives a 150×112.5 container.
            item.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width * Globals.PreviewDPI;
            item.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height * Globals.PreviewDPI;
            item.Width = item.Width * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale;
            item.Height = item.Height * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale;

            double itmwidth = item.Width;
            double itmheight = item.Height;

            // Left and top place the container's centre at the panel's XPos and YPos on the page.
            // Continuing the example on a 6×4 page (300×200 pixels): left = 300×0.5 − 75 = 75 and
            // top = 200×0.5 − 56.25 = 43.75.
            double left = (pgwidth * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos) - (itmwidth * .5);
            double top = (pgheight * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos) - (itmheight * .5);

            // A preview is built only when the panel has a media item. Without one, the container
            // gets no image child.
            if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].mi != null)
            {
                Image img = new Image();
                System.Drawing.Bitmap bmp = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, item.panelid, Globals.PreviewDPI);
                img.Source = Utilities.ConvertToSource(bmp);
                item.LayoutRoot.Children.Insert(0, img);
            }

            // The container's preview mouse events are routed to the parent window's handlers.
            item.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(wndParent.ItemContainer_PreviewMouseLeftButtonDown);
            item.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(wndParent.ItemContainer_PreviewMouseLeftButtonUp);
            item.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(wndParent.ItemContainer_PreviewMouseMove);

            wndParent.EditProduct.workspace.Children.Add(item);
            wndParent.SelectItemContainer(item);
            Canvas.SetTop(item, top);
            Canvas.SetLeft(item, left);

            // Checked again because the new panel may bring the page up to MaxImages, which
            // disables insert.
            CheckMaxImages();
        }

        /// <summary>
        /// Reports whether Globals.CurrentItemContainer is set. When it is not set and showMsg is
        /// true, a modal message with its cancel button hidden is shown before false is returned.
        /// Pass false to test without a prompt.
        /// </summary>
        private bool IsObjectSelected(bool showMsg = true)
        {
            bool objSelected = true;
            if (Globals.CurrentItemContainer == null)
            {
                objSelected = false;
                if (showMsg)
                {
                    MsgBoxWnd msg = new MsgBoxWnd();
                    msg.buttonPanel.Visibility = Visibility.Visible;
                    msg.btnCancel.Visibility = Visibility.Collapsed;
                    msg.txtMsg.Text = "Touch an image to select it for adjustment.";
                    msg.KillInXSeconds = 0;
                    // The dialog takes the parent window's size and is placed at 0,0.
                    msg.Width = wndParent.ActualWidth;
                    msg.Height = wndParent.ActualHeight;
                    msg.Top = 0;
                    msg.Left = 0;
                    msg.ShowDialog();
                }
            }

            return objSelected;
        }

        /// <summary>
        /// Each geometry handler follows the same steps: confirm a selection, lend the workspace to
        /// layoutOptions, run one operation, then clear the workspace reference so layoutOptions
        /// keeps none between clicks.
        /// </summary>
        private void btnAlignLeft_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.AlignLeft();
                layoutOptions.workspace = null;
            }
        }

        private void btnAlignTop_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.AlignTop();
                layoutOptions.workspace = null;
            }
        }

        private void btnAlignRight_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.AlignRight();
                layoutOptions.workspace = null;
            }
        }

        private void btnAlignBottom_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.AlignBottom();
                layoutOptions.workspace = null;
            }
        }

        private void btnAlignCenter_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.CenterInPage();
                layoutOptions.workspace = null;
            }
        }

        private void btnZoomUp_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.ZoomUp(false);
                layoutOptions.workspace = null;
            }
        }

        private void btnZoomDown_Click(object sender, RoutedEventArgs e)
        {
            layoutOptions.workspace = wndParent.EditProduct.workspace;
            layoutOptions.ZoomDown(false);
            layoutOptions.workspace = null;
        }

        private void btnZoomCenterFill_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.UniformFillPage();
                layoutOptions.workspace = null;
            }
        }

        private void btnZoomReset_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.Resize();
                layoutOptions.workspace = null;
            }
        }

        private void btnLayerTop_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.OrderTop();
                layoutOptions.workspace = null;
            }
        }

        private void btnLayerUpOne_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.OrderUp();
                layoutOptions.workspace = null;
            }
        }

        private void btnLayerDownOne_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.OrderDown();
                layoutOptions.workspace = null;
            }
        }

        private void btnLayerBottom_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.OrderBottom();
                layoutOptions.workspace = null;
            }
        }

        private void btnRotateLeft90_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.RotateLeft90();
                layoutOptions.workspace = null;
            }
        }

        private void btnRotateLeft1_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.RotateLeft();
                layoutOptions.workspace = null;
            }
        }

        private void btnRotateRight1_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.RotateRight();
                layoutOptions.workspace = null;
            }
        }

        private void btnRotateRight90_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.RotateRight90();
                layoutOptions.workspace = null;
            }
        }

        private void btnRotateReset_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                layoutOptions.workspace = wndParent.EditProduct.workspace;
                layoutOptions.ResetRotate();
                layoutOptions.workspace = null;
            }
        }

        /// <summary>
        /// Flips only the selected panel's image orientation. The page itself is left unchanged.
        /// </summary>
        private void btnOrienItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                FlipOrientation();
            }
        }

        /// <summary>
        /// Acts on the whole current page and needs no selection.
        /// </summary>
        private void btnOrienPrint_Click(object sender, RoutedEventArgs e)
        {
            FlipProductOrientation();
        }

        /// <summary>
        /// Toggles the selected panel's FlipOrientation. Both branches reset the crop centre and
        /// CropScale to defaults, so the previous framing does not carry over.
        /// </summary>
        private void FlipOrientation()
        {
            // Here the selection is the container with visible tools, not
            // Globals.CurrentItemContainer. If no such container is found, nothing changes.
            EditItemContainer itm = GetSelectedObject();

            if (itm != null)
            {
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].FlipOrientation)
                {
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].FlipOrientation = false;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].CropCenterX = 0.5;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].CropCenterY = 0.5;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].CropScale = 1;
                }
                else
                {
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].FlipOrientation = true;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].CropCenterX = 0.5;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].CropCenterY = 0.5;
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[itm.panelid].CropScale = 1;
                }

                // Only an existing preview Image at child 0 is redrawn. A container without one
                // keeps the model change but gets no new preview.
                Image img = itm.LayoutRoot.Children[0] as Image;

                if (img != null)
                {
                    System.Drawing.Bitmap bmp = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, itm.panelid, Globals.PreviewDPI);

                    img.Source = Utilities.ConvertToSource(bmp);
                }
            }
        }

        /// <summary>
        /// Switches the current page between portrait and landscape. Page width and height swap,
        /// each panel's size and centre are transposed, border files are switched to their
        /// other-orientation versions where possible, and the workspace is rebuilt from the model.
        /// </summary>
        private void FlipProductOrientation() 
        {
            // Both values are read into temporaries before either is written. Otherwise the second
            // assignment would copy the value that was just overwritten.
            double tmp = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width;
            double tmp2 = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height;
            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width = tmp2;
            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height = tmp;

            for (int i = 0; i < Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Count; i++)
            {
                // Panel width and height swap with the same two-temporary pattern, so a 6×4.5
                // panel becomes 4.5×6.
                tmp = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Width;
                tmp2 = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Height;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Width = tmp2;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Height = tmp;

                // XPos and YPos swap, which mirrors the centre across the page diagonal. Example:
                // a panel centred at (0.25, 0.75) moves to (0.75, 0.25).
                double tmpx = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].XPos;
                double tmpy = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].YPos;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].XPos = tmpy;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].YPos = tmpx;
                // Border artwork is chosen by a _v_ or _h_ marker in its file names, and the
                // marker is swapped to match the new orientation. Matching ignores case, and the
                // rewritten path is entirely lower case.
                if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border != null)
                {
                    string borderFullsize = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border.Fullsize;
                    string borderPreview = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border.Preview;

                    if (borderFullsize.ToLower().Contains("_v_"))
                    {
                        borderFullsize = borderFullsize.ToLower().Replace("_v_", "_h_");
                    }
                    else if (borderFullsize.ToLower().Contains("_h_"))
                    {
                        borderFullsize = borderFullsize.ToLower().Replace("_h_", "_v_");
                    }
                    else
                    {
                        // A border whose full-size name has neither marker has no counterpart for
                        // the other orientation, so the border is removed.
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border = null;
                    }

                    if (borderPreview.ToLower().Contains("_v_"))
                    {
                        borderPreview = borderPreview.ToLower().Replace("_v_", "_h_");
                    }
                    else if (borderPreview.ToLower().Contains("_h_"))
                    {
                        borderPreview = borderPreview.ToLower().Replace("_h_", "_v_");
                    }
                    else
                    {
                        // The preview name is checked the same way. If it lacks a marker, the
                        // border is removed even when the full-size name had one.
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border = null;
                    }

                    // The new paths are stored only when the border survived and both swapped
                    // files exist. Otherwise a surviving border keeps its old files.
                    if ((Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border != null) &&
                        (File.Exists(borderFullsize) && File.Exists(borderPreview)))
                    {
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border.Fullsize = borderFullsize;
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Border.Preview = borderPreview;
                    }
                }
            }

            // Rebuilds every container so they pick up the new page and panel geometry.
            wndParent.SetupWorkspace();
        }

        /// <summary>
        /// Returns the first workspace child that is an EditItemContainer with visible tools, or
        /// null if there is none. Children of other types are skipped.
        /// </summary>
        public EditItemContainer GetSelectedObject()
        {
            for (int k = 0; k < wndParent.EditProduct.workspace.Children.Count; k++)
            {
                EditItemContainer item = wndParent.EditProduct.workspace.Children[k] as EditItemContainer;

                if ((item != null) && (item.tools.Visibility == Visibility.Visible))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletion requires Globals.CurrentItemContainer to be set, although DeleteSelectedObject
        /// itself finds its targets by visible tools.
        /// </summary>
        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                DeleteSelectedObject();
            }
        }

        /// <summary>
        /// Removes each container with visible tools from the workspace, and removes its panel from
        /// the page by panelid.
        /// </summary>
        private void DeleteSelectedObject()
        {
            for (int k = 0; k < wndParent.EditProduct.workspace.Children.Count; k++)
            {
                EditItemContainer item = wndParent.EditProduct.workspace.Children[k] as EditItemContainer;

                if ((item != null) && (item.tools.Visibility == Visibility.Visible))
                {
                    wndParent.EditProduct.workspace.Children.Remove(item);
                    // RemoveAt shifts every later panel down one index. The remaining containers'
                    // panelid values are stale until the loop below renumbers them.
                    Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.RemoveAt(item.panelid);
                }
            }

            // Renumbers each container to its position among the workspace children. Example: with
            // panels 0, 1 and 2 and panel 1 deleted, the container of former panel 2 becomes
            // panelid 1, matching the shifted list. This requires the workspace order to match the
            // Panels order and every child to be an EditItemContainer.
            for (int k = 0; k < wndParent.EditProduct.workspace.Children.Count; k++)
            {
                EditItemContainer item = wndParent.EditProduct.workspace.Children[k] as EditItemContainer;
                item.panelid = k;
            }

            // Rebuilds the view, then re-enables insert if the page has dropped below MaxImages.
            wndParent.SetupWorkspace();
            CheckMaxImages();
        }

        /// <summary>
        /// Opens crop, rotate and colour for the selected photo.
        /// </summary>
        private void btnAdjustColor_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                wndParent.ShowEditImage();
            }
        }

        /// <summary>
        /// Opens the picker in replace mode. btnAddImages is hidden and AddObject cleared, so the
        /// next pick goes to the replace branch of mediaPanel_ipSelected for the selected
        /// container.
        /// </summary>
        private void btnSwapImage_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                wndParent.EditProduct.importedPhotos.Visibility = System.Windows.Visibility.Visible;
                wndParent.EditProduct.importedPhotos.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
                wndParent.EditProduct.importedPhotos.mediaPanel.SetMediaList(Globals.mediaContent);
                wndParent.EditProduct.importedPhotos.mediaPanel.ClearSelectedChildern();
                wndParent.EditProduct.importedPhotos.btnAddImages.Visibility = System.Windows.Visibility.Collapsed;
                Globals.AddObject = false;
            }
        }

        /// <summary>
        /// Empties the selected panel but keeps its place and size. Media, background, border and
        /// both colours are dropped, crop and flip return to their defaults, and the workspace is
        /// rebuilt. The panel is indexed by Globals.CurrentItemContainer.panelid, which
        /// IsObjectSelected has just confirmed is set.
        /// </summary>
        private void btnClearSelected_Click(object sender, RoutedEventArgs e)
        {
            if (IsObjectSelected())
            {
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].mi = null;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Background = null;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Border = null;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Color = null;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].ColorBorder = null;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].CropCenterX = 0.5;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].CropCenterY = 0.5;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].CropScale = 1;
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].FlipOrientation = false;
                wndParent.SetupWorkspace();
            }
        }

        /// <summary>
        /// Compares the count from Globals.GetTotalImagePanels with the current page's MaxImages.
        /// Below the limit insert is enabled, and at the limit it is disabled. Above the limit
        /// neither branch runs, so the button keeps its previous state. Example: with MaxImages 3,
        /// two image panels enable insert and three disable it.
        /// </summary>
        public void CheckMaxImages()
        {
            if (Globals.GetTotalImagePanels() < Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].MaxImages)
            {
                if (Commands.AllowLayoutEditInsertPhoto)
                {
                    btnInsertPhoto.IsEnabled = true;
                }
                else
                {
                    // When insert is disallowed in configuration, the button stays collapsed.
                    btnInsertPhoto.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (Globals.GetTotalImagePanels() == Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].MaxImages)
            {
                if (Commands.AllowLayoutEditInsertPhoto)
                {
                    btnInsertPhoto.IsEnabled = false;
                }
                else
                {
                    btnInsertPhoto.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
    }
}
