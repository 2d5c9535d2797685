/*
 * WPF user control whose cancel button click is forwarded as a parameterless event, so the hosting
 * code decides what cancelling a device selection does.
 */
using System.Windows.Controls;

namespace IXVONO.Black.Controls
{
    /// <summary>
    /// Interaction logic for DeviceSelectionDialog.xaml
    /// </summary>
    public partial class DeviceSelectionDialog : UserControl
    {
        public delegate void CancelDeviceSelection();
        public event CancelDeviceSelection CancelDeviceSelectionEvent;

        public DeviceSelectionDialog()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscribers the event is null, and invoking it would throw
            // NullReferenceException.
            if(CancelDeviceSelectionEvent != null)
            {
                CancelDeviceSelectionEvent();
            }
        }
    }
}
