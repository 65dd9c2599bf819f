/*
 * Code-behind for a WPF user control whose only logic is the constructor, which builds the layout
 * declared in the paired XAML markup.
 */
using System.Windows.Controls;
using Obtanix.ToolKit.Tool.MonitorTool;
using System.Windows;
using Obtanix.ToolKit.Tool.BasePartView;
using Obtanix.ToolKit.Tool.Common;
using WFTextBox = System.Windows.Forms.TextBox;
using WFComboBox = System.Windows.Forms.ComboBox;
using Il = Obtanix.UI.UIElements.IconLibrary;
using Utility;

namespace Obtanix.ToolKit.Tool.StructureView
{
    /// <summary>
    /// Interaction logic for StructureView.xaml
    /// </summary>
    public partial class StructureView : UserControl
    {
        public StructureView()
        {
            // Loads the XAML and assigns its named elements to fields, so any code that uses those
            // fields must run after this call.
            this.InitializeComponent();
        }
    }
}
