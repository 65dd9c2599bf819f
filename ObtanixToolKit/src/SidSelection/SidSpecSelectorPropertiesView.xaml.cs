using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// The SID specifications of the SidSpecSelectorView's view model (the data context), one line
    /// each; a double-click chooses the one selected.
    /// </summary>
    public partial class SidSpecSelectorPropertiesView : UserControl
    {
        public event Action SidSpecSelected;

        public SidSpecSelectorPropertiesView()
        {
            InitializeComponent();
        }

        private void ListViewDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((ListView)sender).SelectedItem != null && SidSpecSelected != null)
            {
                SidSpecSelected();
            }
        }
    }
}
