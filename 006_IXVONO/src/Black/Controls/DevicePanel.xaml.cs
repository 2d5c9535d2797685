/*
 * A user control that raises DeviceSelectedEvent when its button is clicked, passing the control
 * itself and its Index. A host holding several panels can then tell which one was picked. Handlers
 * are attached and detached through a lock-free compare-and-swap loop.
 */
using IXVONO.Black.Configs;
using MediaControl;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black.Controls
{
    public partial class DevicePanel : System.Windows.Controls.UserControl
    {
        public DevicePanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each accessor retries until no other thread has replaced the delegate between the read
        /// and the swap. CompareExchange returns the value it found, and the loop ends only when
        /// that value is the same snapshot the new delegate was built from.
        /// </summary>
        public event DevicePanel.DeviceSelected DeviceSelectedEvent
        {
            add
            {
                DevicePanel.DeviceSelected deviceSelected = this.deviceSelectedEvent;
                DevicePanel.DeviceSelected deviceSelected2;
                DevicePanel.DeviceSelected value2;
                do
                {
                    deviceSelected2 = deviceSelected;
                    value2 = (DevicePanel.DeviceSelected)Delegate.Combine(deviceSelected2, value);
                    deviceSelected = Interlocked.CompareExchange<DevicePanel.DeviceSelected>(ref this.deviceSelectedEvent, value2, deviceSelected2);
                }
                while ((object)deviceSelected != (object)deviceSelected2);
            }
            remove
            {
                DevicePanel.DeviceSelected deviceSelected = this.deviceSelectedEvent;
                DevicePanel.DeviceSelected deviceSelected2;
                DevicePanel.DeviceSelected value2;
                do
                {
                    deviceSelected2 = deviceSelected;
                    value2 = (DevicePanel.DeviceSelected)Delegate.Remove(deviceSelected2, value);
                    deviceSelected = Interlocked.CompareExchange<DevicePanel.DeviceSelected>(ref this.deviceSelectedEvent, value2, deviceSelected2);
                }
                while ((object)deviceSelected != (object)deviceSelected2);
            }
        }

        private void btnDevice_Click(object sender, RoutedEventArgs e)
        {
            // With no handlers attached, a click does nothing.
            if (this.deviceSelectedEvent != null)
            {
                this.deviceSelectedEvent(this, this.Index);
            }
        }

        private DevicePanel.DeviceSelected deviceSelectedEvent;

        /// <summary>
        /// Passed unchanged as the index argument, so a panel whose Index is never set reports -1.
        /// </summary>
        public int Index = -1;

        public delegate void DeviceSelected(object sender, int index);
    }
}
