/*
 * Lets thumbnails in a WrapPanel be reordered by drag and drop. Moving the mouse with the left
 * button held starts a drag that carries the control itself. While dragging, the cursor shows a
 * hand. Dropping onto another thumbnail moves the dragged one to that thumbnail's position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Hot_Folder
{
    /// <summary>
    /// Interaction logic for ThumbnailContainer.xaml
    /// </summary>
    public partial class ThumbnailContainer : UserControl
    {
        public String filename = "";
        public ThumbnailContainer()
        {
            this.InitializeComponent();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject dragData = new DataObject();
                // The custom "Object" format key must match the one OnDrop reads back.
                dragData.SetData("Object", this);
                DragDrop.DoDragDrop(this, dragData, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
            Mouse.SetCursor(Cursors.Hand);
            e.Handled = true;
        }
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            ThumbnailContainer thumb = e.Data.GetData("Object") as ThumbnailContainer;
            if (thumb != null)
            {
                //get the parent
                WrapPanel parent = thumb.Parent as WrapPanel;
                if (parent != null)
                {
                    //find the source and target index of the drop                 
                    int index1 = parent.Children.IndexOf(thumb);
                    // index2 is read before the removal. When the dragged thumbnail sat earlier,
                    // removing it shifts the target one slot left, so it lands after the target:
                    // in [A,B,C,D], dropping B on D gives [A,C,D,B]. Dropping D on B gives
                    // [A,D,B,C].
                    int index2 = parent.Children.IndexOf(this);

                    //move the dragged image to the target position
                    parent.Children.Remove(thumb);
                    parent.Children.Insert(index2, thumb);
                }
            }
            // The drop is marked handled even when the data is not a thumbnail or its parent is
            // not a WrapPanel.
            e.Handled = true;
        }
    }
}
