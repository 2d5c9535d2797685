/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black {
    public partial class ServiceLevelPanel : UserControl {
    public ServiceLevelPanel() {
        InitializeComponent();
    }
}
}
