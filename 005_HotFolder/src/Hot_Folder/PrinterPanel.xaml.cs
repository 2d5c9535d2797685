/*
 * Loads a printer panel layout and carries a public integer ID, starting at 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Hot_Folder
{
    public partial class PrinterPanel : UserControl
    {
        public int ID = 0;

        public PrinterPanel()
        {
            InitializeComponent();
        }
    }
}
