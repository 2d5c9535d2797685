/*
 * A dialog that lets the user pick which web provider to load from. After construction the caller
 * must call SetupLoadOptions, which adds one clickable panel per registered provider. A panel
 * click maps that panel's label back to a provider type, stores it in SelectedIndex and closes the
 * dialog with a true result. Cancel closes it with a false result. Both paths first empty the list
 * and unhook its handlers.
 */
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
        /// Stays FileSystem unless a panel is clicked, so cancelling still leaves this default in
        /// place for the caller.
        /// </summary>
        public webProvider.ProviderTypes SelectedIndex = webProvider.ProviderTypes.FileSystem;

        public LoadFromWeb()
        {
            InitializeComponent();
        }


        public void SetupLoadOptions()
        {
            // The label is set to the provider type's name because the click handler later matches
            // on that text. Index records the list position.
            for (int i = 0; i < webProviders.Instance.Count; i++)
            {
                IXVONO.Black.Controls.DevicePanel dp = new IXVONO.Black.Controls.DevicePanel();
                dp.txtDeviceName.Text = webProviders.Instance[i].ProviderType.ToString();
                dp.DeviceSelectedEvent += new IXVONO.Black.Controls.DevicePanel.DeviceSelected(dp_DeviceSelectedEvent);
                dp.Index = i;
                this.spLoadOptions.Children.Add(dp);
            }
        }

        /// <summary>
        /// The index argument is ignored; the choice comes only from the label text. If the text
        /// matches none of the five names, SelectedIndex keeps its previous value.
        /// </summary>
        void dp_DeviceSelectedEvent(object sender, int index)
        {
            IXVONO.Black.Controls.DevicePanel dp = sender as IXVONO.Black.Controls.DevicePanel;
            if (dp != null)
            {
                // The panel is emptied before the label is read, but dp is still referenced here,
                // so its text remains readable.
                ClearSelectedList();
                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.FileSystem.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.FileSystem;
                }

                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.Facebook.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.Facebook;
                }


                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.SmugMug.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.SmugMug;
                }

                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.Kodak.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.Kodak;
                }

                if (dp.txtDeviceName.Text == webProvider.ProviderTypes.Picasa.ToString())
                {
                    this.SelectedIndex = webProvider.ProviderTypes.Picasa;
                }
                // Setting DialogResult closes the window and returns true to the caller.
                this.DialogResult = true;
            }


        }


        /// <summary>
        /// A new delegate built from the same method and target compares equal to the one added
        /// earlier, so the subtraction removes that subscription.
        /// </summary>
        public void ClearSelectedList()
        {
            for (int i = 0; i < spLoadOptions.Children.Count; i++)
            {
                IXVONO.Black.Controls.DevicePanel dp = spLoadOptions.Children[i] as IXVONO.Black.Controls.DevicePanel;
                dp.DeviceSelectedEvent -= new IXVONO.Black.Controls.DevicePanel.DeviceSelected(dp_DeviceSelectedEvent);
            }
            spLoadOptions.Children.Clear();
        }

        /// <summary>
        /// SelectedIndex is left untouched, so a cancelled dialog still reports FileSystem unless a
        /// panel was clicked earlier.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClearSelectedList();
            this.DialogResult = false;
        }




    }
}
