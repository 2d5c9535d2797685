/*
 * Shows a modal notice that the connected printer is unsupported, with texts looked up in the
 * selected language and the running executable's file version; OK closes it with a true result.
 */
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TorteNia.Classes.Langs;

namespace HotFolderPrint.UI
{
    /// <summary>
    /// Interaction logic for dUnsupportedPrinter.xaml
    /// </summary>
    public partial class dUnsupportedPrinter : Window
    {
        public dUnsupportedPrinter()
        {
            InitializeComponent();
            tTitle.Text = UIConverter.Instance.GetString("MAIN_WINDOW", "Description", SupportedLangs.Instance.SelectedLang.CultureInfo);
            tError.Text = UIConverter.Instance.GetString("ERROR_MESSAGES", "UnsupportedPrinterTitle", SupportedLangs.Instance.SelectedLang.CultureInfo);
            tMessage.Text = UIConverter.Instance.GetString("ERROR_MESSAGES", "UnsupportedPrinter", SupportedLangs.Instance.SelectedLang.CultureInfo);
            
            tbVersion.Text = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
        }

        private void bOkay_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
