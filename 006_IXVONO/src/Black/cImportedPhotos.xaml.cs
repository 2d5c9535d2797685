/*
 * Multi-select picker over imported photos. Setup clears the global photo selection, attaches the
 * control to a host grid and shows the selection count. When Commands.SelectProductFirst is set,
 * Add Images fills the current template's empty panels with the chosen photos. Both Add Images and
 * Cancel then empty the media panel, detach the control from the grid, reset Globals.AddObject and
 * raise iamClosing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using IXVONO.Black.Controls;
using IXVONO.Black.Configs;

namespace IXVONO.Black
{
    public partial class cImportedPhotos : UserControl, IBlackContent
    {
        public delegate void Closed(bool canceled);
        public event Closed iamClosing;

        Grid pGrid;

        public cImportedPhotos()
        {
            InitializeComponent();
            // Turning off single selection lets the user pick several photos, and each selection
            // change refreshes the count label.
            mediaPanel.SelectOneOnly = false;
            mediaPanel.ipSelected += new VirtualizedHorizontalPanel.ImagePanelSelected(mediaPanel_ipSelected);
        }

        void mediaPanel_ipSelected(VHPObjectInfo obj)
        {
            // The label text comes from the ImagesSelected resource, a format string filled in
            // with the current selection total.
            string countFormat = this.FindResource("ImagesSelected") as string;
            lblImagesSelected.Text = string.Format(countFormat, mediaPanel.GetTotalSelected());
        }
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;

            mediaPanel.SetMediaList(new List<VHPObjectInfo>());
            if (pGrid != null)
            {
                if (pGrid.Children.Contains(this))
                {
                    pGrid.Children.Remove(this);
                }
            }

            Globals.AddObject = false;

            if (iamClosing != null)
            {
                // Cancel always reports true to listeners.
                iamClosing(true);
            }
        }

        public void Setup(Grid contentGrid)
        {
            pGrid = contentGrid;

            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            this.Visibility = System.Windows.Visibility.Visible;

            //deselect anything that was selected before!
            Globals.ClearAllSelectedPhotos();

            pGrid.Children.Add(this);
            string countFormat = this.FindResource("ImagesSelected") as string;
            lblImagesSelected.Text = string.Format(countFormat, mediaPanel.GetTotalSelected());
        }

        void btnAddImages_Click(object sender, RoutedEventArgs e)
        {
            bool bQuickDesign = false;
            if (Commands.SelectProductFirst)
            {
                var selectedMedia = mediaPanel.GetSelectedMediaList();
                if (selectedMedia != null)
                {
                    if (selectedMedia.Count > 0)
                    {
                        int iCounter = 0;
                        for (int j = 0; j < Globals.CurrentTemplate.Pages.Count; j++)
                        {
                            for (int i = 0; i < Globals.CurrentTemplate.Pages[j].Panels.Count; i++)
                            {
                                // A panel counts as empty only when it has no calendar, no media
                                // and no text, so panels that already have content keep it.
                                if (Globals.CurrentTemplate.Pages[j].Panels[i].Calendar == null &&
                                    Globals.CurrentTemplate.Pages[j].Panels[i].mi == null &&
                                    Globals.CurrentTemplate.Pages[j].Panels[i].Text == null)
                                {
                                    // Photos are assigned in selection order and wrap around when
                                    // the selection runs out. With photos A and B and five empty
                                    // panels across the pages, the panels get A, B, A, B, A.
                                    Globals.CurrentTemplate.Pages[j].Panels[i].mi = FindInGlobalMediaList(selectedMedia[iCounter]);
                                    iCounter++;
                                    if (iCounter == selectedMedia.Count)
                                    {
                                        iCounter = 0;
                                        bQuickDesign = false;
                                    }
                                }
                            }
                        }
                    }
                    selectedMedia.Clear();
                    selectedMedia = null;
                }
            }
            mediaPanel.SetMediaList(new List<VHPObjectInfo>());
            this.Visibility = System.Windows.Visibility.Collapsed;
            // pGrid is null when Setup never ran, so the removal is guarded here.
            if (pGrid != null)
            {
                if (pGrid.Children.Contains(this))
                {
                    pGrid.Children.Remove(this);
                }
            }
            Globals.AddObject = false;
            if (iamClosing != null)
            {
                iamClosing(bQuickDesign);
            }
        }
        /// <summary>
        /// Looks up the shared MediaItem in Globals.mediaList that has the same Filename as the
        /// selected entry, so panels reference the global items. It returns the first match, or
        /// null when the entry holds no MediaItem or no filename matches.
        /// </summary>
        MediaItem FindInGlobalMediaList(VHPObjectInfo vHPObjectInfo)
        {
            for (int i = 0; i < Globals.mediaList.Count; i++)
            {
                MediaItem mi2 = vHPObjectInfo.objectinfo as MediaItem;
                if (mi2 != null && mi2.Filename == Globals.mediaList[i].Filename)
                {
                    return Globals.mediaList[i];
                }
            }
            return null;
        }
    }
}
