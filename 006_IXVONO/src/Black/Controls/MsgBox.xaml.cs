/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace IXVONO.Black.Controls {
    public partial class MsgBox : UserControl {
        public MsgBox() {
            InitializeComponent();
        }
    }
}
