/*
 * A top bar for the main window: each button forwards to the host MainWindow in wndParent, which
 * is assigned after construction. The constructor hides the cart button when Commands.UseCart is
 * off and binds every label to a text resource. The hide, load-images and start-over handlers
 * check wndParent for null, while the language, close and help handlers use it directly.
 */
using IXVONO.Black;
using IXVONO.Black.Configs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXVONO
{
    /// <summary>
    /// Interaction logic for ctopbar.xaml
    /// </summary>
    public partial class cTopBar : UserControl
    {
        /// <summary>
        /// Null until the owning window assigns it.
        /// </summary>
        public MainWindow wndParent;

        public cTopBar()
        {
            InitializeComponent();

            if (!Commands.UseCart)
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so neighbouring
                // buttons do not shift.
                btnCart1.Visibility = System.Windows.Visibility.Hidden;
            }

            Translate();
        }

        void Translate()
        {
            // SetResourceReference makes a dynamic reference, so replacing the resource that holds
            // a key updates the label without calling Translate again.
            lblStartOver.SetResourceReference(TextBlock.TextProperty, "StartOver");
            lblLangs.SetResourceReference(TextBlock.TextProperty, "Languages");
            lblLoadImages.SetResourceReference(TextBlock.TextProperty, "LoadPhotos");
            lblHelp.SetResourceReference(TextBlock.TextProperty, "Help");
            lblHide.SetResourceReference(TextBlock.TextProperty, "Hide");
            lblClose.SetResourceReference(TextBlock.TextProperty, "Close");
            lblCart1.SetResourceReference(TextBlock.TextProperty, "Cart");
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            if (wndParent != null)
                wndParent.Minimize();
        }

        /// <summary>
        /// Back to load images
        /// </summary>
        private void btnLoadImages_Click(object sender, RoutedEventArgs e)
        {
            if (wndParent != null)
            {
                // && binds tighter than ||, so the source chooser opens when media is already
                // loaded or social sites are allowed; otherwise device selection opens.
                if (Globals.mediaList != null && Globals.mediaList.Count > 0 || Commands.AllowSocialSites)
                {
                    wndParent.ShowLoadFromWhere(true);
                }
                else
                {
                    wndParent.ShowDeviceSelectionDialog(true);
                }
            }
        }

        /// <summary>
        /// Start over...
        /// </summary>
        private void btnStartOver_Click(object sender, RoutedEventArgs e)
        {
            if (wndParent != null)
                wndParent.CloseSession();
        }

        /// <summary>
        /// Show languages available
        /// </summary>
        private void btnLangs_Click(object sender, RoutedEventArgs e)
        {
            // Get screen coordinates of button, converted to device independent units

            System.Windows.Point screenPoint = btnLangs.PointToScreen(new System.Windows.Point(0, 0));

            // PointToScreen gives device pixels; TransformFromDevice converts them to
            // device-independent units, so at 150% scaling a screen X of 300 becomes 200.
            PresentationSource source = PresentationSource.FromVisual(this);
            System.Windows.Point target = source.CompositionTarget.TransformFromDevice.Transform(screenPoint);

            // Thickness is a struct, so the margin is copied, changed and assigned back.
            Thickness t = wndParent.langControl.Margin;
            t.Left = target.X;

            wndParent.langControl.Margin = t;

            wndParent.langControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Close the tunnel entirely
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Worker threads are stopped before the window closes.
            wndParent.StopAllThreads();
            wndParent.Close();
        }

        /// <summary>
        /// Show help HTML files
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpControl h = new HelpControl();
            h.Owner = wndParent;
            h.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            h.Topmost = true;
            h.Width = wndParent.ActualWidth;
            h.Height = wndParent.ActualHeight;
            // The help path comes from the current working directory.
            string path = System.IO.Directory.GetCurrentDirectory();
            h.browser.Navigate(new Uri(string.Format("file:///{0}/Help/index.htm",path)));
            h.ShowDialog();
        }
    }
}
