using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// A Serial Network Properties View
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "WPF stuff")]
    public partial class SerialNetworkPropertiesView : UserControl
    {
        /// <summary>
        /// Creates a new SerialNetworkPropertiesView
        /// </summary>
        public SerialNetworkPropertiesView()
        {
            // Loads the XAML. All content and bindings of this view come from that markup.
            InitializeComponent();
        }
    }
}
