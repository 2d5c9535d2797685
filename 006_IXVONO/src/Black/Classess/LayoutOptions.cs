/*
 * Edits the selected item on a page-layout canvas: it moves, aligns, resizes, re-stacks, rotates
 * and zooms that item and writes each change to the matching panel of the current template page.
 * Every public operation scans the workspace children for the first EditItemContainer whose tools
 * are visible, acts on that one item and returns. Panel positions are stored as normalized centre
 * points (0 to 1 across the page), while the canvas uses pixel left/top edges, so most methods
 * convert between the two. Resizing and zooming re-render the panel through the template engine at
 * the preview DPI. The stacking methods keep the canvas child order and the panel list in step.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using IXVONO.Black.Template_Engine;
using IXVONO.Black.Configs;
using System.Windows.Media;
using IXVONO.Black.Controls;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black.Classess
{
    /// <summary>
    /// Holds no state of its own beyond the two references below; all template data lives in
    /// Globals.
    /// </summary>
    class LayoutOptions
    {
        /// <summary>
        /// Canvas holding the item containers; its child index is assumed to match the panel index
        /// on the current page.
        /// </summary>
        public Canvas workspace;
        /// <summary>
        /// Renders a single panel to a bitmap; needed by Resize, UniformFillPage and
        /// ZoomEditItemContainer when rebuilding.
        /// </summary>
        public TemplateEngine tEngine;
        
        /// <summary>
        /// Sets nothing, so workspace and tEngine must be assigned before any method is called or
        /// the first member access throws.
        /// </summary>
        public LayoutOptions()
        {
        }


        #region Placement
        /// <summary>
        /// Centres the selected item on the canvas and stores centre 0.5, 0.5 for its panel. For
        /// example, a 1000 by 800 canvas and a 200 by 100 item give left 400, top 350.
        /// </summary>
        public void CenterInPage()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    // A visible tool strip marks the selected item; only the first such item is
                    // handled.
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        double oX = (workspace.Width - item.Width) * 0.5;
                        double oY = (workspace.Height - item.Height) * 0.5;

                       Canvas.SetLeft(item, oX);
                       Canvas.SetTop(item, oY);

                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos = 0.5;
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos = 0.5;
                        return;

                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected item flush to the left edge and stores its centre as half its width
        /// over the canvas width. For example, a 200 px item on a 1000 px canvas gets XPos 0.1.
        /// </summary>
        public void AlignLeft()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        double w = item.ActualWidth;
                        double pW = workspace.ActualWidth;
                        double halfW = w * 0.5;
                        double oX = halfW;

                        // The stored value is the item's centre, not its left edge, which is why
                        // half the width is used.
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos = (oX) / pW;


                        Canvas.SetLeft(item, 0);

                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Vertical counterpart of AlignLeft: top edge goes to 0 and YPos becomes half the item
        /// height over the canvas height, for example 100 / 800 = 0.125.
        /// </summary>
        public void AlignTop()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        double h = item.ActualHeight;
                        double pH = workspace.ActualHeight;
                        double halfH = h * 0.5;
                        double oY = halfH;

                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos = (oY) / pH;

                        Canvas.SetTop(item, 0);

                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Places the selected item against the bottom edge. The stored centre is canvas height
        /// minus half the item height, normalized: 800 high with a 100 px item gives (800 - 50) /
        /// 800 = 0.9375.
        /// </summary>
        public void AlignBottom()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        double h = item.ActualHeight;
                        double pH = workspace.ActualHeight;
                        double halfH = h * 0.5;
                        double yPos = pH - halfH;

                        // The canvas top is computed from the Width/Height properties, while the
                        // stored centre uses ActualHeight values.
                        double oY = (workspace.Height - item.Height);

                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos = (yPos) / pH;

                        Canvas.SetTop(item, oY);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Places the selected item against the right edge. A 200 px item on a 1000 px canvas gets
        /// XPos (1000 - 100) / 1000 = 0.9 and left 800.
        /// </summary>
        public void AlignRight()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        double w = item.ActualWidth;
                        double pW = workspace.ActualWidth;
                        double halfW = w * 0.5;
                        double xPos = pW - halfW;

                        double oX = (workspace.Width - item.Width);

                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos = (xPos) / pW;

                        Canvas.SetLeft(item, oX);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the selected panel to its original size and position, resets scale and crop to
        /// defaults, re-renders it and repositions it. Only acts when the container's first layout
        /// child is an Image; otherwise the method returns with nothing changed.
        /// </summary>
        public void Resize()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        Image img = item.LayoutRoot.Children[0] as Image;
                        if (img != null)
                        {
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].OriginalWidth;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].OriginalHeight;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale = 1;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].OriginalXPos;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].OriginalYPos;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropScale = 1;
                            // A crop centre of 0.5, 0.5 with crop scale 1 makes the render use the
                            // uncropped, centred source.
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterX = 0.5;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterY = 0.5;

                            // Rendering must follow the property resets above, because the engine
                            // reads the panel settings from the template.
                            System.Drawing.Bitmap tempBit = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, item.panelid, Globals.PreviewDPI);
                            img.Source = Utilities.ConvertToSource(tempBit);

                            // The container takes the bitmap's pixel size, so the position below
                            // depends on the rendered size.
                            item.Width = img.Width = tempBit.Width;
                            item.Height = img.Height = tempBit.Height;
                            // The bitmap is converted before it is disposed; the displayed source
                            // is taken from it in the line above.
                            tempBit.Dispose();

                            // Converts the stored centre back to a left edge: XPos 0.5 on a 1000
                            // px canvas with a 200 px item gives left 400.
                            double x = (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos * workspace.Width) - (item.Width * 0.5);
                            double y = ((Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos * workspace.Height) - (item.Height * 0.5));

                            Canvas.SetLeft(item, x);
                            Canvas.SetTop(item, y);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the selected panel cover the whole page: the panel takes the page's width and
        /// height, is centred, has scale and crop reset, and is re-rendered with the container
        /// placed at 0, 0. The canvas position is set before the Image check, so a non-image item
        /// is still moved to the corner.
        /// </summary>
        public void UniformFillPage()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        Canvas.SetLeft(item, 0);
                        Canvas.SetTop(item, 0);

                        Image img = item.LayoutRoot.Children[0] as Image;
                        if (img != null)
                        {
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterX = 0.5;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropCenterY = 0.5;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].CropScale = 1;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos = 0.5;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos = 0.5;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos = 0.5;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale = 1;
                            // The panel size is copied from the page size in the same units, so
                            // the render at PreviewDPI matches the page preview.
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width;
                            Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height;

                            System.Drawing.Bitmap tempBit = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, item.panelid, Globals.PreviewDPI);
                            img.Source = Utilities.ConvertToSource(tempBit);

                            item.Width = img.Width = tempBit.Width;
                            item.Height = img.Height = tempBit.Height;

                            tempBit.Dispose();
                            tempBit = null;
                        }
                        return;

                    }
                }
            }
        }


        /// <summary>
        /// Brings the selected item to the front by moving it to the end of the canvas children,
        /// where it is drawn last. The panel at the same index is moved to the end of the panel
        /// list, so both lists must share one order before the call.
        /// </summary>
        public void OrderTop()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        workspace.Children.RemoveAt(i);
                        workspace.Children.Insert(workspace.Children.Count, item);
                        ProductPagePanel temp = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i];
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.RemoveAt(i);
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Insert(Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Count, temp);

                        // After the move, every panelid after the old index is stale, so all ids
                        // are renumbered.
                        UpdatePanelIDs();

                        return;
                    }
                }
            }

        }
        /// <summary>
        /// Swaps the selected item one step toward the front. With fewer than two children nothing
        /// can move.
        /// </summary>
        public void OrderUp()
        {
            if (workspace.Children.Count < 2)
                return;

            // The loop stops before the last child, so an item already on top is left in place and
            // the method does nothing.
            for (int i = 0; i < workspace.Children.Count -1; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {

                    if (item.tools.Visibility == Visibility.Visible)
                    {

                        workspace.Children.RemoveAt(i);
                        workspace.Children.Insert(i+1, item);
                        ProductPagePanel temp = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i];
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.RemoveAt(i);
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Insert(i + 1, temp);
                        UpdatePanelIDs();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Swaps the selected item one step toward the back. Starting at index 1 means the bottom
        /// item is never moved.
        /// </summary>
        public void OrderDown()
        {
            if (workspace.Children.Count < 2)
                return;
            
            for (int i = 1; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {

                        workspace.Children.RemoveAt(i);
                        workspace.Children.Insert(i-1, item);
                        ProductPagePanel temp = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i];
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.RemoveAt(i);
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Insert(i - 1, temp);

                        UpdatePanelIDs();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Sends the selected item to the back by inserting it and its panel at index 0, then
        /// renumbers the ids.
        /// </summary>
        public void OrderBottom()
        {
            
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {

                        workspace.Children.RemoveAt(i);
                        workspace.Children.Insert(0, item);
                        ProductPagePanel temp = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i];
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.RemoveAt(i);
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Insert(0, temp);

                        UpdatePanelIDs();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Sets each container's panelid to its index so the ids match the reordered panel list.
        /// The loop runs over the panel count and indexes canvas children directly, so it relies on
        /// the canvas holding exactly one EditItemContainer per panel, in the same order.
        /// </summary>
        private void UpdatePanelIDs()
        {
            for (int i = 0; i < Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels.Count; i++)
			{
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                item.panelid = i;
			}
        }
        #endregion

        #region Move Rotate
        /// <summary>
        /// The rotate helpers add a signed number of degrees to the stored rotation: quarter turns
        /// for the 90 variants and single-degree steps for the others.
        /// </summary>
        public void RotateRight90()
        {
            RotateEditItemContainer(90);
        }
        public void RotateLeft90()
        {
            RotateEditItemContainer(-90);
            
        }
        public void RotateRight()
        {
            RotateEditItemContainer(1);
        }
        public void RotateLeft()
        {
            RotateEditItemContainer(-1);
        }
        /// <summary>
        /// Adds value to the panel's stored Rotate and applies the total as a RotateTransform
        /// around the item's centre. For example, a stored 90 plus 1 gives a 91-degree transform.
        /// The panel is picked by child index i, not by panelid.
        /// </summary>
        public void RotateEditItemContainer(double value)
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Rotate += value;
                        // The pivot uses the rendered ActualWidth/ActualHeight, so a 200 by 100
                        // item turns about 100, 50.
                        double halfW = item.ActualWidth * 0.5;
                        double halfH = item.ActualHeight * 0.5;
                        RotateTransform rot = new RotateTransform(Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Rotate, halfW, halfH);
                        // The transform is replaced rather than added to, so the total angle is
                        // always taken from the stored value.
                        item.RenderTransform = rot;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the stored rotation to 0 and applies a zero-angle transform about the same centre
        /// pivot.
        /// </summary>
        public void ResetRotate()
        {
            for (int i = 0; i < workspace.Children.Count; i++)
            {
                EditItemContainer item = workspace.Children[i] as EditItemContainer;
                if (item != null)
                {
                    if (item.tools.Visibility == Visibility.Visible)
                    {
                        Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Rotate = 0;
                        double halfW = item.ActualWidth * 0.5;
                        double halfH = item.ActualHeight * 0.5;
                        RotateTransform rot = new RotateTransform(Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[i].Rotate, halfW, halfH);
                        item.RenderTransform = rot;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The zoom helpers step the scale by 0.02. With the default rebuild of true the step is
        /// zeroed inside ZoomEditItemContainer, so only a re-render at the current scale happens.
        /// </summary>
        public void ZoomDown(bool rebuild = true)
        {
            ZoomEditItemContainer(-0.02, rebuild);
        }
        public void ZoomUp(bool rebuild = true)
        {
            ZoomEditItemContainer(0.02, rebuild);
        }
        /// <summary>
        /// Changes the selected panel's scale by value and resizes the item to panel size times
        /// PreviewDPI times scale, then recentres it on its stored centre. When rebuild is true,
        /// value is forced to 0 and the panel is re-rendered at its current scale. When rebuild is
        /// false, the step is applied and only the sizes change, with no new render.
        /// </summary>
        public void ZoomEditItemContainer(double value, bool rebuild)
        {
            if (rebuild)
            {
                value = 0;
            }
            // Without a current item container there is no panel to test the limits against, so
            // nothing is done.
            if (Globals.CurrentItemContainer == null)
            {
                return;
            }
            // The new scale must stay strictly between 0.1 and 1.5; a step that would reach either
            // bound is ignored entirely. This check uses Globals.CurrentItemContainer, while the
            // change below goes to the visible item found in the loop.
            if ((Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Scale + value) < 1.5 &
                (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Scale + value) > 0.1)
            {
                for (int i = 0; i < workspace.Children.Count; i++)
                {
                    EditItemContainer item = workspace.Children[i] as EditItemContainer;
                    if (item != null)
                    {
                        if (item.tools.Visibility == Visibility.Visible)
                        {
                            Image img = item.LayoutRoot.Children[0] as Image;
                            if (img != null)
                            {
                                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale += value;
                                if (rebuild)
                                {
                                    System.Drawing.Bitmap tempBit = tEngine.BuildTemplatePart(Globals.CurrentTemplate, Globals.CurrentTemplatePage, item.panelid, Globals.PreviewDPI);
                                    img.Source = Utilities.ConvertToSource(tempBit);

                                    // Size follows from the panel settings, not the bitmap. For
                                    // example, panel width 4 times PreviewDPI 100 times scale 0.5
                                    // gives 200 px.
                                    img.Width = item.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width * Globals.PreviewDPI * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale;
                                    img.Height = item.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height * Globals.PreviewDPI * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale;

                                }
                                else
                                {
                                    img.Width = item.Width = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Width * Globals.PreviewDPI * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale;
                                    img.Height = item.Height = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Height * Globals.PreviewDPI * Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].Scale;

                                }

                                // Recentring keeps the stored centre fixed while the size changes,
                                // so zooming grows or shrinks the item about its middle.
                                double x = (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].XPos * workspace.Width) - (item.Width * 0.5);
                                double y = ((Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[item.panelid].YPos * workspace.Height) - (item.Height * 0.5));
                                Canvas.SetLeft(item, x);
                                Canvas.SetTop(item, y);
                            }
                            return;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
