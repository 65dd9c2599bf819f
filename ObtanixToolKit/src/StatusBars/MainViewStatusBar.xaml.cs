/*
 * Code-behind for a WPF status bar defined in XAML; the constructor only loads that markup.
 */
using Obtanix.ToolKit.Tool;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Obtanix.ToolKit.StatusBars
{
    /// <summary>
    /// Interaction logic for MainViewStatusBar.xaml
    /// </summary>
    public partial class MainViewStatusBar : StatusBar
    {
        public MainViewStatusBar()
        {
            InitializeComponent();
       }
   }
}
