/*
 * Code-behind for a printer status panel that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Hot_Folder
{
    public partial class PrinterStatusPanel : UserControl
    {
        public PrinterStatusPanel()
        {
            InitializeComponent();
        }
    }
}
