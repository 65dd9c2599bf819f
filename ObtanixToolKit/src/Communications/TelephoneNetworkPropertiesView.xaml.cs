/*
 * Code-behind for a WPF user control; the constructor just loads the layout and bindings defined
 * in its XAML.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Interaction logic for TelephoneNetworkPropertiesView.xaml
    /// </summary>
    public partial class TelephoneNetworkPropertiesView : UserControl
    {
        public TelephoneNetworkPropertiesView()
        {
            this.InitializeComponent();
        }
    }
}
