/*
 * Clipart picker control. Setup adds it to a host grid, loading fills its media panel with the
 * global clipart list, and picking an item stores it in Globals.CurrentClipart before raising
 * clipartSelected, so handlers read the choice from Globals rather than from event arguments. The
 * close button removes the control from the grid and raises iamClosing, while Close only stops the
 * media panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXVONO.Black;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;
using IXVONO.Black.Template_Engine;

namespace IXVONO.Black
{
    public partial class cClipArt : UserControl, IBlackContent
    {
        public delegate void ClipArtSelected();
        public delegate void Closed();

        public event ClipArtSelected clipartSelected;
        public event Closed iamClosing;

        Grid pGrid;

        public cClipArt()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(cClipArt_Loaded);
            this.clipartPanel.mediaPanel.ipSelected += new VirtualizedHorizontalPanel.ImagePanelSelected(mediaPanel_ipSelected);
            btnBackToCategories.Visibility = Visibility.Collapsed;
        }
        void mediaPanel_ipSelected(VHPObjectInfo obj)
        {
            // The cast yields null when the selected object is not ClipartData, and the event is
            // still raised.
            Globals.CurrentClipart = obj.objectinfo as ClipartData;
            
            if (clipartSelected != null)
            {
                clipartSelected();
            }
        }
        void cClipArt_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }        
        void btnBackToCategories_Click(object sender, RoutedEventArgs e)
        {
            PopulateCategories();
        }
        /// <summary>
        /// pGrid is assigned only in Setup, so this handler expects Setup to have run first.
        /// </summary>
        void btnClose_Click(object sender, RoutedEventArgs e)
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

            // The panel's layout is updated and its list is cleared to empty before the clipart
            // list is loaded and the panel is started.
            clipartPanel.UpdateLayout();

            this.clipartPanel.mediaPanel.SetMediaList(new List<VHPObjectInfo>());
            this.clipartPanel.mediaPanel.SetMediaList(Globals.GetClipartList());
            this.clipartPanel.mediaPanel.Start();
        }
        public void Close()
        {
            clipartPanel.mediaPanel.Stop();
        }
    }
}
