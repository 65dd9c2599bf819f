/*
 * Dialog that lets the user pick which panel each key of the view's current mapping shows. The
 * grid is filled once from view.PanelMapping, in its order: each row has a read-only key cell and
 * a combo of panel names. PanelMapping builds a new dictionary from the rows. It does this by
 * looking up each chosen name among the panels taken from the view, so it is read once the dialog
 * has closed with OK.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    /// <summary>
    /// "Parameter Value - Panel Mapping" dialog: for each value of the parameter (and Else) the
    /// panel shown. On OK, PanelMapping is the mapping to give the view.
    /// </summary>
    internal class SwitchablePanelMappingEditorPanel : Form
    {
        private readonly List<SwitchablePanel> _panels;
        private readonly DataGridView _mappingGrid = new DataGridView();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public SwitchablePanelMappingEditorPanel(SwitchablePanelView view)
        {
            _panels = view.Panels;
            Text = "Parameter Value - Panel Mapping";
            ClientSize = new Size(360, 280);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _mappingGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _mappingGrid.Location = new Point(12, 12);
            _mappingGrid.Size = new Size(336, 222);
            _mappingGrid.Name = "_mappingGrid";
            _mappingGrid.AllowUserToAddRows = false;
            _mappingGrid.AllowUserToDeleteRows = false;
            _mappingGrid.RowHeadersVisible = false;
            _mappingGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _mappingGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Parameter Value", ReadOnly = true });
            var panelColumn = new DataGridViewComboBoxColumn { HeaderText = "Panel" };
            // The combo holds names rather than panels, so rows are matched back to panels by
            // name. If two panels share a name, both resolve to the first of them.
            panelColumn.Items.AddRange(_panels.Select(panel => panel.Name).ToArray());
            _mappingGrid.Columns.Add(panelColumn);
            foreach (KeyValuePair<string, SwitchablePanel> mapping in view.PanelMapping)
            {
                // A key mapped to a panel that is no longer in the list is shown with the first
                // panel. This needs at least one panel, since _panels[0] throws on an empty list.
                _mappingGrid.Rows.Add(mapping.Key, _panels.Contains(mapping.Value) ? mapping.Value.Name : _panels[0].Name);
            }

            _okButton.Anchor = _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.Text = "OK";
            _okButton.Location = new Point(192, 245);
            _okButton.Size = new Size(75, 23);
            _okButton.DialogResult = DialogResult.OK;
            _cancelButton.Text = "Cancel";
            _cancelButton.Location = new Point(273, 245);
            _cancelButton.Size = new Size(75, 23);
            _cancelButton.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { _mappingGrid, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
        }

        public Dictionary<string, SwitchablePanel> PanelMapping
        {
            get
            {
                // Commits a combo choice still being edited, which would otherwise not be in the
                // cell's Value yet.
                _mappingGrid.EndEdit();
                // The keys are unique because the rows came from a dictionary. First throws if a
                // cell holds a name that matches no panel.
                return _mappingGrid.Rows.Cast<DataGridViewRow>().ToDictionary(
                    row => (string)row.Cells[0].Value,
                    row => _panels.First(panel => panel.Name == (string)row.Cells[1].Value));
            }
        }
    }
}
