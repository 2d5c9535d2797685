using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Hot_Folder
{
    public partial class PrintSizeControl : UserControl
    {
        //create a delegate for a selected event
        public delegate void PrintSizeSelected(PrintSizeControl psc);
        //create and event using the delegate above
        public event PrintSizeSelected PrintSizeSelectedEvent;

        //client defined properties
        public String hotfolder = "";

        /// <summary>
        /// Constructor for the PrintSizeControl User Control
        /// </summary>
        public PrintSizeControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Function that is assigned to the Mouse Up event on this Control
        /// </summary>
        /// <param name="sender">Sender Type</param>
        /// <param name="e">List of Arguements</param>
        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //find out if the parent is of StackPanel
            StackPanel SPparent = ((PrintSizeControl)sender).Parent as StackPanel;

            //turn-off all of the isSelect ellipse types
            for (int i = 0; i < SPparent.Children.Count; i++)
            {
                // Every child of the parent StackPanel must be a PrintSizeControl, otherwise the
                // cast yields null and the next line throws.
                PrintSizeControl PSC = SPparent.Children[i] as PrintSizeControl;
                // Hide every sibling's marker first so that only the clicked control ends up
                // showing as selected.
                PSC.isSelected.Visibility = Visibility.Hidden;
            }
            ((PrintSizeControl)sender).isSelected.Visibility = Visibility.Visible;

            //fire the event selected
            if (PrintSizeSelectedEvent != null)
                PrintSizeSelectedEvent(this);
        }
    }
}
