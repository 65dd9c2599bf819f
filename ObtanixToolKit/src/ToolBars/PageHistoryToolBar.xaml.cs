/*
 * A WPF toolbar whose contents are declared in its markup, with no logic added in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Interop;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.ToolBars
{
    /// <summary>
    /// Interaction logic for PageHistoryToolBar.xaml
    /// </summary>
    public partial class PageHistoryToolBar : ToolBar
    {
        public PageHistoryToolBar()
        {
            // Creates the child controls declared in the markup.
            InitializeComponent();
        }
    }
}
