/*
 * WPF user control whose constructor loads its paired XAML layout and adds one public field of
 * type object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IXVONO.Black;
namespace IXVONO.Black.Controls
{
    /// <summary>
    /// Interaction logic for ImagePanel2.xaml
    /// </summary>
    public partial class ImagePanel2 : UserControl
    {
        public object objectinfo;
        public ImagePanel2()
        {
            // Builds the elements declared in the XAML; until this runs, elements named in the
            // markup are null.
            InitializeComponent();
        }
    }
}
