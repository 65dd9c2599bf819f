/*
 * Opens a modal dialog that edits a chart's plots. EditPlots loads the collection into the list
 * box, selects the first plot and shows the dialog. The selected plot is shown in the property
 * grid, which writes changes straight to that plot object. Remove takes the selected plot out
 * through the list box's Items, and Close only dismisses the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// "Plots" dialog: the plots of a chart in a list, the one selected in a property grid, and
    /// Remove. The collection is edited in place.
    /// </summary>
    public class PlotCollectionEditorForm : Form
    {
        private readonly PlotListBox _plotListBox = new PlotListBox();
        private readonly PropertyGrid _plotProperties = new PropertyGrid();
        private readonly Button _removeButton = new Button();
        private readonly Button _closeButton = new Button();
        private readonly Label _listTitle = new Label();

        public PlotCollectionEditorForm()
        {
            Text = "Plots";
            // The list is 170 wide at x 12 and the grid runs from x 188 to 548; Close ends at 473
            // + 75 = 548, which leaves a 12-pixel margin on the right.
            ClientSize = new Size(560, 320);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _listTitle.AutoSize = true;
            _listTitle.Location = new Point(12, 12);
            _listTitle.Text = "Plot List";

            _plotListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _plotListBox.Location = new Point(12, 31);
            _plotListBox.Name = "_plotListBox";
            _plotListBox.Size = new Size(170, 212);
            _plotListBox.SelectedIndexChanged += PlotListSelectedIndexChanged;

            _plotProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _plotProperties.Location = new Point(188, 31);
            _plotProperties.Name = "_plotProperties";
            _plotProperties.Size = new Size(360, 244);
            _plotProperties.ToolbarVisible = false;
            // The list is repainted so it reflects the edited plot.
            _plotProperties.PropertyValueChanged += (sender, e) => _plotListBox.Invalidate();

            _removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // Starts disabled; a selection enables it.
            _removeButton.Enabled = false;
            _removeButton.Location = new Point(12, 252);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new Size(75, 23);
            _removeButton.Text = "&Remove";
            _removeButton.Click += RemoveButtonClicked;

            _closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Close returns Cancel, and as the CancelButton it is also pressed by Escape.
            _closeButton.DialogResult = DialogResult.Cancel;
            _closeButton.Location = new Point(473, 287);
            _closeButton.Name = "_closeButton";
            _closeButton.Size = new Size(75, 23);
            _closeButton.Text = "&Close";

            Controls.AddRange(new Control[] { _listTitle, _plotListBox, _plotProperties, _removeButton, _closeButton });
            CancelButton = _closeButton;
        }

        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                base.Site = value;
                // The grid is given the form's site, so it reaches the same services through it.
                _plotProperties.Site = value;
            }
        }

        /// <summary>
        /// Shows the plots until the dialog is closed.
        /// </summary>
        public void EditPlots(ITypeDescriptorContext context, IServiceProvider provider, PlotCollection plots)
        {
            // The items are set before selecting. Selecting index 0 raises SelectedIndexChanged,
            // which fills the grid and enables Remove; an empty collection leaves both empty and
            // disabled.
            _plotListBox.Items = plots;
            if (plots.Count > 0)
            {
                _plotListBox.SelectedIndex = 0;
            }
            // Blocks until the dialog closes; the result is not used.
            ShowDialog();
        }

        private void PlotListSelectedIndexChanged(object sender, EventArgs e)
        {
            _removeButton.Enabled = _plotListBox.SelectedItem != null;
            // No selection clears the grid.
            _plotProperties.SelectedObject = _plotListBox.SelectedItem;
        }

        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            if (_plotListBox.SelectedItem != null)
            {
                // The removal goes through the list box's Items, the collection EditPlots
                // assigned; nothing here selects another plot afterwards.
                _plotListBox.Items.Remove(_plotListBox.SelectedItem);
            }
        }
    }
}
