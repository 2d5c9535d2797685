/*
 * A user control for one editable item on a page: it shows the InsertPhotoHere prompt text and
 * four corner drag buttons, which are shown or hidden as a group.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black.Controls {
    /// <summary>
    /// Interaction logic for EditItemContainer.xaml
    /// </summary>
    public partial class EditItemContainer : UserControl {
        /// <summary>
        /// Index into the current template page's Panels; EditControl.SetupTextTool reads it to
        /// find this item's text settings.
        /// </summary>
        public int panelid;

        public EditItemContainer() {
            InitializeComponent();
            lblInsertPhotoPrompt.Text = this.FindResource("InsertPhotoHere") as string;
            this.LayoutUpdated += new EventHandler(EditItemContainer_LayoutUpdated);
        }

        /// <summary>
        /// Runs after every layout pass, so the prompt is read from resources again and picks up
        /// any change to InsertPhotoHere.
        /// </summary>
        void EditItemContainer_LayoutUpdated(object sender, EventArgs e) {
            lblInsertPhotoPrompt.Text = this.FindResource("InsertPhotoHere") as string;
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the buttons keep their layout space.
        /// </summary>
        internal void HideDragTools() {
            btnDragBottomLeft.Visibility = Visibility.Hidden;
            btnDragBottomRight.Visibility = Visibility.Hidden;
            btnDragTopLeft.Visibility = Visibility.Hidden;
            btnDragTopRight.Visibility = Visibility.Hidden;
        }

        internal void ShowDragTools() {
            btnDragBottomLeft.Visibility = Visibility.Visible;
            btnDragBottomRight.Visibility = Visibility.Visible;
            btnDragTopLeft.Visibility = Visibility.Visible;
            btnDragTopRight.Visibility = Visibility.Visible;
        }
    }
}
