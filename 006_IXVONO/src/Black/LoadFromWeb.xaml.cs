using System;
using System.Windows;
using System.Windows.Controls;
using IXVONO.Black.Controls;
using WebProviders;

namespace IXVONO.Black
{
    public partial class LoadFromWeb : Window
    {
        /// <summary>
        /// Stays FILESYSTEM unless a panel is clicked, so cancelling still leaves this default in
        /// place for the caller.
        /// </summary>
        public webProvider.ProviderTypes SelectedIndex = webProvider.ProviderTypes.FILESYSTEM;

        public LoadFromWeb()
        {
            InitializeComponent();
        }


        /// <summary>
        /// One panel per registered provider, labelled with the provider type name; that label is
        /// what the click handler matches on.
        /// </summary>
        public void SetupLoadOptions()
        {
            for (int i = 0; i < webProviders.Instance.Count; i++)
            {
                IXVONO.Black.Controls.DevicePanel dp = new IXVONO.Black.Controls.DevicePanel();
                dp.txtDeviceName.Text = webProviders.Instance[i].ProviderType.ToString();
                dp.DeviceSelectedEvent += new IXVONO.Black.Controls.DevicePanel.DeviceSelected(dp_DeviceSelectedEvent);
                // The index is stored but the selection handler ignores it and goes by the panel's
                // text.
                dp.Index = i;
                this.spLoadOptions.Children.Add(dp);
            }
        }

        void dp_DeviceSelectedEvent(object sender, int index)
        {
            IXVONO.Black.Controls.DevicePanel dp = sender as IXVONO.Black.Controls.DevicePanel;
            if (dp != null)
            {
                // Unhooks and removes every panel before the dialog closes, so repeated calls to
                // SetupLoadOptions do not pile up panels or handlers.
                ClearSelectedList();
                // A label that matches none of these five types leaves SelectedIndex unchanged,
                // yet the dialog still closes with true.
                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.FILESYSTEM.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.FILESYSTEM;
                }

                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.FACEBOOK.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.FACEBOOK;
                }


                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.SMUGMUG.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.SMUGMUG;
                }

                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.KODAK.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.KODAK;
                }

                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.PICASA.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.PICASA;
                }
                // Setting DialogResult closes the window, so this only works when it was opened
                // with ShowDialog.
                this.DialogResult = true;
            }


        }


        public void ClearSelectedList()
        {
            for (int i = 0; i < spLoadOptions.Children.Count; i++)
            {
                // Assumes every child is a DevicePanel; any other child would throw here.
                IXVONO.Black.Controls.DevicePanel dp = spLoadOptions.Children[i] as IXVONO.Black.Controls.DevicePanel;
                dp.DeviceSelectedEvent -= new IXVONO.Black.Controls.DevicePanel.DeviceSelected(dp_DeviceSelectedEvent);
            }
            spLoadOptions.Children.Clear();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClearSelectedList();
            this.DialogResult = false;
        }




    }
}
