/*
 * A save dialog that stores the template under the name passed to its constructor. Each of the two
 * save buttons passes a different code (200 or 300) to SaveTemplate.Save, while Cancel saves
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using IXVONO.Black.Classess;
using System.Windows.Interop;

namespace IXVONO.Black.Controls
{
    public partial class SaveWorkControl : Window
    {
        string templatename = "";
        public SaveWorkControl(string newname)
        {
            InitializeComponent();
            this.templatename = newname;
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, so no Close call is needed.
            this.DialogResult = false;

        }

        private void btnMyTemplates_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveTemplate st = new SaveTemplate();
            // Save runs first, so if it throws, the dialog stays open.
            st.Save(templatename, 200);
            this.DialogResult = true;

         
        }

        private void btnCompletedWork_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveTemplate st = new SaveTemplate();
            st.Save(templatename, 300);
            this.DialogResult = true;

        }
    }
}
