/*
 * Lays out a list of bars, a property grid for the selected bar, and Up, Down and Remove buttons
 * below the list. The list box holds the collection, because Bars reads and writes its Items. A
 * selection change puts the selected bar into the grid, and every edit in the grid repaints the
 * list. SetButtonsEnabled works out the button states again from the selected index after a
 * selection change, after Bars is set and after Remove.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Edits the bars of a chart in place: their list (order with Up and Down, Remove) and the
    /// properties of the one selected.
    /// </summary>
    public class BarCollectionEditorPanel : UserControl
    {
        private readonly Label _listTitle = new Label();
        private readonly BarListBox _barListBox = new BarListBox();
        private readonly PropertyGrid _barProperties = new PropertyGrid();
        private readonly Button _upButton = new Button();
        private readonly Button _downButton = new Button();
        private readonly Button _removeButton = new Button();

        public BarCollectionEditorPanel()
        {
            _listTitle.AutoSize = true;
            _listTitle.Location = new Point(0, 0);
            _listTitle.Text = "Charted Parameters";

            _barListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _barListBox.Location = new Point(0, 19);
            _barListBox.Name = "_barListBox";
            _barListBox.Size = new Size(170, 225);
            _barListBox.SelectedIndexChanged += BarListSelectedIndexChanged;

            _barProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _barProperties.Location = new Point(176, 19);
            _barProperties.Name = "_barProperties";
            _barProperties.Size = new Size(382, 261);
            _barProperties.ToolbarVisible = false;
            // Invalidate repaints the list so that the edited values show in it straight away.
            _barProperties.PropertyValueChanged += (sender, e) => _barListBox.Invalidate();

            AddButton(_upButton, "&Up", 0, (sender, e) => _barListBox.MoveSelectedItemUp());
            AddButton(_downButton, "&Down", 58, (sender, e) => _barListBox.MoveSelectedItemDown());
            AddButton(_removeButton, "&Remove", 116, RemoveButtonClicked);

            Controls.AddRange(new Control[] { _listTitle, _barListBox, _barProperties });
            Size = new Size(558, 280);
            // No bars are set yet at this point. With the index at -1, all three buttons start
            // disabled.
            SetButtonsEnabled();
        }

        /// <summary>
        /// Each button is 54 pixels wide at y 257, so the x offsets 0, 58 and 116 leave 4-pixel
        /// gaps. The buttons are anchored bottom-left, so they stay at the bottom edge when the
        /// panel is resized.
        /// </summary>
        private void AddButton(Button button, string text, int x, EventHandler click)
        {
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button.Location = new Point(x, 257);
            button.Size = new Size(54, 23);
            button.Text = text;
            button.Click += click;
            Controls.Add(button);
        }

        public BarCollection Bars
        {
            get { return _barListBox.Items; }
            set
            {
                _barListBox.Items = value;
                // With an empty collection, no index is set here, and the buttons follow whatever
                // index the list box then reports.
                if (value.Count > 0)
                {
                    // The first bar is selected, so the editor opens with a bar in the grid.
                    _barListBox.SelectedIndex = 0;
                }
                SetButtonsEnabled();
            }
        }

        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                base.Site = value;
                // The property grid shares the panel's site, and the services that come with it.
                _barProperties.Site = value;
            }
        }

        private void BarListSelectedIndexChanged(object sender, EventArgs e)
        {
            // When nothing is selected, SelectedItem is null, which clears the grid.
            _barProperties.SelectedObject = _barListBox.SelectedItem;
            SetButtonsEnabled();
        }

        /// <summary>
        /// Example with 3 bars: at index 0, Remove and Down are on and Up is off; at index 2, Up
        /// and Remove are on and Down is off (2 is not less than 2); at -1, all three are off.
        /// </summary>
        private void SetButtonsEnabled()
        {
            int index = _barListBox.SelectedIndex;
            _removeButton.Enabled = index >= 0;
            _upButton.Enabled = index > 0;
            _downButton.Enabled = index >= 0 && index < _barListBox.Items.Count - 1;
        }

        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            // This guard makes a click with no selection do nothing to the collection.
            if (_barListBox.SelectedItem != null)
            {
                _barListBox.Items.Remove(_barListBox.SelectedItem);
            }
            // The selection may have changed or the list shortened, so the button states are
            // worked out again.
            SetButtonsEnabled();
        }
    }
}
