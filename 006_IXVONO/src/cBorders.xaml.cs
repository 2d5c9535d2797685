/*
 * Border picker with two levels. The media panel starts with the global border categories; picking
 * a category replaces them with that category's borders filtered by a target size, and picking a
 * border raises borderSelected with it. The back button returns to the categories. btnClose
 * removes the control from the grid set in Setup and raises iamClosing, and Close stops the media
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXVONO.Black;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;

namespace IXVONO
{
    public partial class cBorders : UserControl, IBlackContent
    {
        public delegate void BorderSelected(BorderData border);
        public delegate void Closed();

        public event BorderSelected borderSelected;
        public event Closed iamClosing;

        Grid pGrid;

        public cBorders()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(cBorders_Loaded);
            bordersPanel.mediaPanel.ipSelected += new VirtualizedHorizontalPanel.ImagePanelSelected(mediaPanel_ipSelected);
            
            btnBackToCategories.Visibility = Visibility.Collapsed;
        }
        void mediaPanel_ipSelected(VHPObjectInfo obj)
        {
            // An object that is neither a BorderCategory nor BorderData matches neither branch and
            // is ignored.
            BorderCategory category = obj.objectinfo as BorderCategory;
            BorderData data = obj.objectinfo as BorderData;

            if (category != null)
            {
                btnBackToCategories.Visibility = Visibility.Visible;

                this.bordersPanel.mediaPanel.SetMediaList(new List<VHPObjectInfo>());

                if (Globals.CurrentTemplate != null)
                {
                    // The target size is the selected item's panel when an item container is
                    // current, otherwise the whole page, both multiplied by the page's OutputDPI.
                    // For example, a 4 by 6 panel at 300 gives 1200 by 1800.
                    if (Globals.CurrentItemContainer != null)
                    {
                        double dpi = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].OutputDPI;
                        // Globals.CurrentItemContainer.panelid indexes the current page's Panels,
                        // so it must refer to a panel on this page.
                        double w = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Width * dpi;
                        double h = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[Globals.CurrentItemContainer.panelid].Height * dpi;
                        this.bordersPanel.mediaPanel.SetMediaList(Globals.GetBorderListForCategoryBySize(category.ID, w, h));
                    }
                    else
                    {
                        double dpi = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].OutputDPI;
                        double w = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Width * dpi;
                        double h = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Height * dpi;
                        this.bordersPanel.mediaPanel.SetMediaList(Globals.GetBorderListForCategoryBySize(category.ID, w, h));
                    }
                }
                else
                {
                    // Without a current template there is no size to filter by, so the view goes
                    // back to the category list.
                    PopulateCategories();
                }
            }
            else if (data != null)
            {
                if (borderSelected != null)
                {
                    borderSelected(data);
                }
            }
        }
        void cBorders_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }        
        void btnBackToCategories_Click(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }

        public void Setup(Grid contentGrid)
        {
            pGrid = contentGrid;

            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            pGrid.Children.Add(this);
        }
        public void PopulateCategories()
        {
            btnBackToCategories.Visibility = Visibility.Collapsed;

            bordersPanel.UpdateLayout();

            // The list is cleared to empty before the categories are loaded and the panel is
            // restarted.
            this.bordersPanel.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
            this.bordersPanel.mediaPanel.SetMediaList(Globals.VHPO_BorderCats);
            this.bordersPanel.mediaPanel.Start();
        }
        public void Close()
        {
            bordersPanel.mediaPanel.Stop();
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // This relies on Setup having set pGrid; closing before Setup would dereference null.
            if (pGrid.Children.Contains(this))
            {
                pGrid.Children.Remove(this);
            }
            if (iamClosing != null)
            {
                iamClosing();
            }
        }
    }
}
