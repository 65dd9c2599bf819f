/*
 * A horizontal split with the network list on top and a property grid below, each filling its
 * panel. The list and the grid are exposed only within the assembly, through NetworkList and
 * PropertyGrid.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// The list of networks above the selected network's properties. Its controller
    /// (NetworkSelectionPanelController) fills it and follows the selection.
    /// </summary>
    public class NetworkSelectionPanel : SplitContainer
    {
        private readonly ListBox _networkList = new ListBox();
        private readonly PropertyGrid _propertyGrid = new PropertyGrid();

        public NetworkSelectionPanel()
        {
            Orientation = Orientation.Horizontal;
            _networkList.Dock = DockStyle.Fill;
            // With integral height off, the list fills its panel exactly instead of snapping to
            // whole items.
            _networkList.IntegralHeight = false;
            _networkList.Name = "_networkList";
            _propertyGrid.Dock = DockStyle.Fill;
            _propertyGrid.HelpVisible = false;
            _propertyGrid.ToolbarVisible = false;
            _propertyGrid.Name = "_propertyGrid";
            Panel1.Controls.Add(_networkList);
            Panel2.Controls.Add(_propertyGrid);
            Size = new Size(280, 300);
        }

        internal ListBox NetworkList
        {
            get { return _networkList; }
        }

        internal PropertyGrid PropertyGrid
        {
            get { return _propertyGrid; }
        }
    }
}
