/*
 * Hosts a thumbnail panel that first lists theme group categories. Clicking a category shows its
 * theme groups and a back button. Clicking a theme group applies its textures as the current
 * template's page backgrounds and raises themegroupSelected. Setup places the control in a grid;
 * the close button removes it and raises iamClosing, while Close stops the panel's animation
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Documents;
using System.Windows.Media;
using IXVONO.Black.Controls;
using IXVONO.Black.Configs;

namespace IXVONO.Black
{
    public partial class cThemeGroups : UserControl, IBlackContent
    {
        public delegate void ThemeGroupSelected();
        public event ThemeGroupSelected themegroupSelected;        
        
        public delegate void Closed();
        public event Closed iamClosing;

        Grid pGrid = null;




        public cThemeGroups()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(cThemeGroups_Loaded);

            // This also runs when a click deselects an entry, since the panel raises ipSelected
            // for both cases.
            themegroupPanel.mediaPanel.ipSelected += new IXVONO.Black.Controls.VirtualizedHorizontalPanel.ImagePanelSelected(mediaPanel_ipSelected);
            btnBackToCategories.Visibility = System.Windows.Visibility.Hidden;
         }

        void mediaPanel_ipSelected(VHPObjectInfo obj)
        {
            ThemeGroupCategory tgc = obj.objectinfo as ThemeGroupCategory;
            ThemeGroupData tgd = obj.objectinfo as ThemeGroupData;

            if (tgc != null)
            {
                //Category click
                btnBackToCategories.Visibility = System.Windows.Visibility.Visible;
                // Setting an empty list first resets the panel's scroll offset to 0, so the new
                // list starts at its left edge.
                themegroupPanel.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
                themegroupPanel.mediaPanel.SetMediaList(Globals.GetThemeGroupListForCategory(tgc.ID));
            }
            else if(tgd != null)
            {
                //Theme group click
                //set the backgrounds

                int i = 0;
                // Textures are given to pages in turn and wrap around: 5 pages with 2 textures get
                // textures 0, 1, 0, 1, 0.
                for (Int32 j = 0; j < Globals.CurrentTemplate.Pages.Count; j++)
			    {
                    ProductPageBackground ppb = new ProductPageBackground();
                    ppb.Preview = tgd.Textures[i].Medium;
                    ppb.Fullsize = tgd.Textures[i].Fullsize;
                    Globals.CurrentTemplate.Pages[j].Background = ppb;
                    i++;

                    if(i == tgd.Textures.Count)
                    {
                        i = 0;
                    }
			    }

                if (themegroupSelected != null)
                {
                    themegroupSelected();
                }
            }
        }

        void cThemeGroups_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }

        private void btnBackToCategories_Click(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }

        /// <summary>
        /// Stretches the control over the given grid and adds it; pGrid is kept so the close button
        /// can remove it.
        /// </summary>
        public void Setup(Grid contentGrid)
        {
            pGrid = contentGrid;

            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            pGrid.Children.Add(this);
        }

        /// <summary>
        /// Start returns at once if the animation thread is already running, so repeated Loaded
        /// events or back clicks add no threads.
        /// </summary>
        public void PopulateCategories()
        {
            btnBackToCategories.Visibility = System.Windows.Visibility.Hidden;
            themegroupPanel.UpdateLayout();

            themegroupPanel.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
            themegroupPanel.mediaPanel.SetMediaList(Globals.GetThemeGroupCategoryList());
            themegroupPanel.mediaPanel.Start();
        }

        public void Close()
        {
            // Only stops the animation; the control stays in the grid.
            themegroupPanel.mediaPanel.Stop();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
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
