/*
 * A background picker that first lists texture categories in a media panel. Choosing a category
 * swaps in that category's backgrounds. Choosing a background writes it to the current page of
 * Globals.CurrentTemplate and raises backgroundSelected. Setup must run first: it stores the host
 * grid and adds the control to it. The close button later removes the control from that grid and
 * raises iamClosing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using IXVONO.Black.Configs;

namespace IXVONO.Black
{
    public partial class cBackgrounds : UserControl, IBlackContent
    {

        public delegate void BackgroundSelected();
        public event BackgroundSelected backgroundSelected;

        public delegate void Closed();
        public event Closed iamClosing;



        /// <summary>
        /// Host grid stored by Setup; btnClose_Click reads it, so Setup has to run before a close.
        /// </summary>
        Grid pGrid;
        public cBackgrounds()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(cBackgrounds_Loaded);
            this.backgroundsPanel.mediaPanel.ipSelected += new IXVONO.Black.Controls.VirtualizedHorizontalPanel.ImagePanelSelected(mediaPanel_ipSelected);
            this.btnBackToCategories.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Each item's objectinfo is either a category or a texture. An item that is neither does
        /// nothing.
        /// </summary>
        void mediaPanel_ipSelected(IXVONO.Black.Controls.VHPObjectInfo obj)
        {
            TextureCategory tc = obj.objectinfo as TextureCategory;
            TextureData td = obj.objectinfo as TextureData;

            if (tc != null)
            {
                this.btnBackToCategories.Visibility = Visibility.Visible;
                this.backgroundsPanel.mediaPanel.SetMediaList(new List<IXVONO.Black.Controls.VHPObjectInfo>());
                this.backgroundsPanel.mediaPanel.SetMediaList(Globals.GetBackgroundListForCategory(tc.ID));
            }
            else if (td != null)
            {
                ProductPageBackground ppb = new ProductPageBackground();
                ppb.Preview = td.Medium;
                ppb.Fullsize = td.Fullsize;
                // Replaces any earlier background on the page at index
                // Globals.CurrentTemplatePage. The preview uses the medium image, while Fullsize
                // keeps the full image.
                Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Background = ppb;
                if (backgroundSelected != null)
                    this.backgroundSelected();
            }

        }



        void cBackgrounds_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }

        private void btnBackToCategories_Click(object sender, RoutedEventArgs e)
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

        /// <summary>
        /// Shared by the Loaded handler and the back button. It resets to the category view, hides
        /// the back button and starts the media panel.
        /// </summary>
        public void PopulateCategories()
        {     
            this.btnBackToCategories.Visibility = Visibility.Hidden;
            this.backgroundsPanel.UpdateLayout();
            this.backgroundsPanel.mediaPanel.SetMediaList(new List<IXVONO.Black.Controls.VHPObjectInfo>());
            this.backgroundsPanel.mediaPanel.SetMediaList(Globals.VHPO_TextureCats);
            this.backgroundsPanel.mediaPanel.Start();
        }

        /// <summary>
        /// Only stops the media panel; removal from the host grid happens in btnClose_Click.
        /// </summary>
        public void Close()
        {
            this.backgroundsPanel.mediaPanel.Stop();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

            // The Contains check keeps a repeated close from removing twice, and iamClosing is
            // raised whether or not the control was still attached.
            if (pGrid.Children.Contains(this))
                pGrid.Children.Remove(this);

            if (iamClosing != null)
                iamClosing();
        }


    }
}
