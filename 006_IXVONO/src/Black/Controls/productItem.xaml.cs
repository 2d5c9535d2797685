/*
 * A WPF user control that holds one untyped object and loads its XAML layout when constructed.
 */
#pragma warning disable 1591

namespace IXVONO.Black.Controls {
    
    
    /// <summary>
    /// productItem
    /// </summary>
    public partial class productItem : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        public object objectinfo;

        public productItem() {
            // Child elements declared in the markup exist only after this call returns.
            InitializeComponent();
        }
    }
}

#pragma warning restore 1591
