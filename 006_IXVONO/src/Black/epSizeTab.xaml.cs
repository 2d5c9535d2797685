/*
 * WPF user control whose constructor only builds its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;


namespace IXVONO.Black
{
    public partial class epSizeTab : UserControl
    {
        public epSizeTab()
        {
            // Generated call that creates the child elements declared in the XAML.
            InitializeComponent();

        }
    }
}
