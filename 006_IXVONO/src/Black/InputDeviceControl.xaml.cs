/*
 * A user control that does nothing beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black
{
    public partial class InputDeviceControl : UserControl
    {
        public InputDeviceControl()
        {
            InitializeComponent();
        }
    }
}
