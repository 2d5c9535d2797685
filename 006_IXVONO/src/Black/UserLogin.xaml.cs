/*
 * A login panel typed through an on-screen keyboard. Focus decides whether the keyboard writes to
 * the username box or the password box. Buttons raise OnLogin with a cancel flag, raise OnImport,
 * or switch which grid is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WebProviders;
using IXVONO.Black.Controls;
using System.Windows.Threading;
using System.Media;
using IXVONO.Black.Configs;

namespace Black
{
    public partial class UserLogin : UserControl
    {
        public delegate void LoginClicked(bool canceled);
        public event LoginClicked OnLogin;

        public delegate void ImportClicked();
        public event ImportClicked OnImport;


        public UserLogin()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(UserLogin_Loaded);
        }

        void UserLogin_Loaded(object sender, RoutedEventArgs e)
        {
            txtBoxUsername.Focus();
            // The keyboard's Enter key is hidden here; logging in goes through bLogin instead.
            keyBoard.bEnter.Visibility =  System.Windows.Visibility.Hidden;
        }

        private void txtBoxUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only one of keyBoard.txt and keyBoard.pass is non-null at a time, which tells the
            // keyboard where its keystrokes go.
            keyBoard.pass = null;
            keyBoard.txt = txtBoxUsername;

        }

        private void txtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            keyBoard.txt = null;
            keyBoard.pass = txtPassword;
        }


        private void bLogin_Click(object sender, RoutedEventArgs e)
        {
            lblstatus.Visibility = Visibility.Hidden;
            lblstatus_info.Visibility = Visibility.Hidden;

            // With an empty username no event is raised, but the status labels are still hidden.
            if (txtBoxUsername.Text.Length > 0)
            {
                if (OnLogin != null)
                    OnLogin(false);

            }
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            if (OnLogin != null)
                OnLogin(true);
        }

        /// <summary>
        /// Shows the albums grid and hides the options and images grids.
        /// </summary>
        private void balbums_Click(object sender, RoutedEventArgs e)
        {
            spoptions.Visibility = Visibility.Hidden;
            albumsgrid.Visibility = Visibility.Visible;
            imagesgrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The import grid is made visible before listeners run.
        /// </summary>
        private void bImport_Click(object sender, RoutedEventArgs e)
        {
            importimagesgrid.Visibility = Visibility.Visible;


            if (OnImport != null)
                OnImport();
        }


        /// <summary>
        /// Hides the OK button and the wait indicator and returns to the login grid.
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            btOk.Visibility = System.Windows.Visibility.Hidden;
            logingrid.Visibility = System.Windows.Visibility.Visible;
            pleaseWait.Visibility = Visibility.Hidden;
        }









    }
}
