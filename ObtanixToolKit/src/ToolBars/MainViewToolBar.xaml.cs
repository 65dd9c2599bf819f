/*
 * A WPF toolbar whose contents are defined entirely in its markup; the code adds no behavior of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Interop;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.ToolBars
{
    /// <summary>
    /// Interaction logic for MainViewToolBar.xaml
    /// </summary>
    public partial class MainViewToolBar : ToolBar
    {
        public MainViewToolBar()
        {
            // Builds the toolbar's items from its markup.
            InitializeComponent();
        }
    }
}
