using System.Windows.Controls;

using HotFolderPrint.Classes.InputManagement.Admin;

namespace Hot_Folder
{
    /// <summary>
    /// Interaction logic for BorderBar.xaml
    /// </summary>
    public partial class BorderBar : UserControl
    {
        /// <summary>
        /// Public reference to parent wrapper
        /// </summary>
        public BorderParent bp;
        /// <summary>
        /// bp stays null until it is assigned from outside this class.
        /// </summary>
        public BorderBar()
        {
            InitializeComponent();
        }
    }
}
