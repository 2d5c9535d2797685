/*
 * Modal window that offers a list of sources to load from, each shown as a DevicePanel, and closes
 * with the chosen source's index. SetupLoadOptions must run before the window is shown, since the
 * constructor adds no entries. Picking a panel stores its fixed index (1 device, 2 imported
 * photos, 3 local drives, 4 web) in SelectedIndex and sets DialogResult true. Cancel sets it
 * false. Both paths detach and remove every panel first.
 */
using System;
using System.Windows;

namespace IXVONO.Black.Controls {
    public partial class LoadFromWhere : Window {
        /// <summary>
        /// Index of the chosen panel after a selection; cancelling leaves its previous value.
        /// </summary>
        public int SelectedIndex;

        public LoadFromWhere() {
            InitializeComponent();
        }

        /// <summary>
        /// Indices are fixed per option rather than counted, so hiding entries leaves gaps, e.g.
        /// only drives allowed gives panels 1 and 3.
        /// </summary>
        public void SetupLoadOptions(bool ignoreImport = false) {
            var dp = new DevicePanel();
            dp.txtDeviceName.Text = FindResource("MyDevice") as string;
            dp.DeviceSelectedEvent += dp_DeviceSelectedEvent;
            dp.Index = 1;
            spLoadOptions.Children.Add(dp);

            if (!ignoreImport) {
                // The imported-photos entry appears only when the shared media list exists and is
                // non-empty.
                if ((Configs.Globals.mediaList != null) && (Configs.Globals.mediaList.Count > 0)) {
                    dp = new DevicePanel();
                    dp.txtDeviceName.Text = FindResource("MyImportedPhotos") as string;
                    dp.DeviceSelectedEvent += dp_DeviceSelectedEvent;
                    dp.Index = 2;
                    spLoadOptions.Children.Add(dp);
                }
            }

            if(Configs.Commands.AllowLocalDrives) {
                dp = new DevicePanel();
                dp.txtDeviceName.Text = FindResource("MyHardDrive") as string;
                dp.DeviceSelectedEvent += dp_DeviceSelectedEvent;
                dp.Index = 3;
                spLoadOptions.Children.Add(dp);
            }

            if(Configs.Commands.AllowSocialSites) {
                dp = new DevicePanel();
                dp.txtDeviceName.Text = FindResource("FromTheWeb") as string;
                dp.DeviceSelectedEvent += dp_DeviceSelectedEvent;
                dp.Index = 4;
                spLoadOptions.Children.Add(dp);
            }
        }

        /// <summary>
        /// Clears the panels before setting DialogResult, since a true result ends a dialog shown
        /// with ShowDialog.
        /// </summary>
        void dp_DeviceSelectedEvent(object sender, int index) {
            ClearSelectedList();
            SelectedIndex = index;
            DialogResult = true;
        }

        /// <summary>
        /// Unhooks this window's handler from each panel before removal, so SetupLoadOptions must
        /// run again to rebuild the list.
        /// </summary>
        public void ClearSelectedList() {
            for (int i = 0; i < spLoadOptions.Children.Count; i++) {
                DevicePanel dp = spLoadOptions.Children[i] as DevicePanel;
                dp.DeviceSelectedEvent -= dp_DeviceSelectedEvent;
            }
            spLoadOptions.Children.Clear();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            ClearSelectedList();
            DialogResult = false;
        }

    }
}
