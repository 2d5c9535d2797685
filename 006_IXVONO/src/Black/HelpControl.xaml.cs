/*
 * Code-behind for a help window with a close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace IXVONO.Black
{
    public partial class HelpControl : Window
    {
        public HelpControl()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that call then
            // returns true.
            DialogResult = true;
        }
    }
}
