/*
 * Code-behind for a user control whose constructor only loads its XAML layout; no further
 * behaviour here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IXVONO.Black {
    public partial class ProductDescriptor : UserControl {

        public ProductDescriptor() {
            // Required to initialize variables
            InitializeComponent();

        }
    }
}
