/*
 * A user control that, once set up, places itself into a grid supplied by the caller and fills it.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black.Controls
{
    public partial class GenericImagePanel : UserControl, IBlackContent
    {
        private Grid pGrid;

        public GenericImagePanel()
        {
            InitializeComponent();
        }

        public void Setup(Grid contentGrid)
        {
            pGrid = contentGrid;
            // Stretch on both axes makes the panel fill the grid area it lands in.
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.Visibility = Visibility.Visible;
            pGrid.Children.Add(this);
        }
    }
}
