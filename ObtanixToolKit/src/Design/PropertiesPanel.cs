/*
 * Only builds the Properties tab's layout and exposes the tool editor panel, the component grid
 * and the link label; nothing here fills them or handles their events.
 */
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The Properties tab of the Design Tools window: the tool's own properties above, the
    /// properties of the components selected on the page below, with a link to the next
    /// component.
    /// </summary>
    public class PropertiesPanel : UserControl
    {
        private readonly ToolPropertiesEditorPanel _toolPropertiesEditorPanel = new ToolPropertiesEditorPanel();
        private readonly PropertyGrid _componentPropertyGrid = new PropertyGrid();
        private readonly ImageLinkLabel _selectNextComponentLinkLabel = new ImageLinkLabel();
        private readonly Label _componentsLabel = new Label();

        public PropertiesPanel()
        {
            // Layout is suspended while the docked controls are added, and it is resumed without
            // an immediate layout pass.
            SuspendLayout();
            _toolPropertiesEditorPanel.Dock = DockStyle.Top;
            _toolPropertiesEditorPanel.Name = "_toolPropertiesEditorPanel";
            _componentsLabel.Dock = DockStyle.Top;
            _componentsLabel.Height = 22;
            _componentsLabel.Text = "Component Properties";
            _componentsLabel.TextAlign = ContentAlignment.BottomLeft;
            _componentsLabel.Font = new Font(Font, FontStyle.Bold);
            _selectNextComponentLinkLabel.Dock = DockStyle.Bottom;
            _selectNextComponentLinkLabel.Height = 20;
            _selectNextComponentLinkLabel.Name = "_selectNextComponentLinkLabel";
            _selectNextComponentLinkLabel.Text = "Select next component";
            _selectNextComponentLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            _componentPropertyGrid.Dock = DockStyle.Fill;
            _componentPropertyGrid.Name = "_componentPropertyGrid";
            _componentPropertyGrid.ToolbarVisible = false;
            // Docking works from the last control added to the first. The tool editor takes the
            // top, the heading goes below it, the link takes the bottom, and the grid, added
            // first, fills what is left.
            Controls.Add(_componentPropertyGrid);
            Controls.Add(_selectNextComponentLinkLabel);
            Controls.Add(_componentsLabel);
            Controls.Add(_toolPropertiesEditorPanel);
            ResumeLayout(false);
        }

        public ToolPropertiesEditorPanel ToolPropertiesEditorPanel
        {
            get { return _toolPropertiesEditorPanel; }
        }

        public PropertyGrid ComponentPropertyGrid
        {
            get { return _componentPropertyGrid; }
        }

        public ImageLinkLabel SelectNextComponentLinkLabel
        {
            get { return _selectNextComponentLinkLabel; }
        }
    }
}
