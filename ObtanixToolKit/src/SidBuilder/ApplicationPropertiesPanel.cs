/*
 * Shows the SidSpecDocument itself in a property grid under a header bar, so the grid edits the
 * document's properties directly. Initialize must run before the grid is used. Any value changed
 * in the grid marks the document as changed, and that handler uses the document that Initialize
 * stored.
 */
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.ToolKit.SidBuilder.Specification;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// The "Application Properties" panel: the specification-wide settings (description, handle
    /// format, non-volatile protocol, security on or off, settings policies) in a property grid.
    /// </summary>
    internal class ApplicationPropertiesPanel : UserControl
    {
        private readonly Label _headerLabel = new Label();
        private readonly PropertyGrid _propertyGrid = new PropertyGrid();
        private SidSpecDocument _sidSpecDocument;

        public ApplicationPropertiesPanel()
        {
            _headerLabel.Dock = DockStyle.Top;
            _headerLabel.Height = 25;
            _headerLabel.BackColor = SystemColors.ControlDark;
            _headerLabel.ForeColor = SystemColors.Window;
            _headerLabel.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point);
            _headerLabel.Text = "Application Properties";
            _propertyGrid.Dock = DockStyle.Fill;
            _propertyGrid.ToolbarVisible = false;
            _propertyGrid.PropertyValueChanged += delegate { _sidSpecDocument.HasChanged = true; };
            Controls.Add(_propertyGrid);
            // The grid is added before the header, so the top-docked header takes the top strip
            // and the fill-docked grid takes the rest; WinForms docks controls in reverse order of
            // addition.
            Controls.Add(_headerLabel);
        }

        public void Initialize(ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
        {
            _sidSpecDocument = sidSpecDocument;
            _propertyGrid.SelectedObject = sidSpecDocument;
        }
    }
}
