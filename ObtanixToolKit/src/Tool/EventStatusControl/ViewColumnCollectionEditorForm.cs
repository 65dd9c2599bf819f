/*
 * A modal dialog that reorders a column collection and edits each column's properties through a
 * property grid, changing the collection the caller passed in. Fill rebuilds the list box from the
 * collection and selects an index. SelectionChanged points the grid at that column and enables Up
 * and Down only when the move would stay in range, which is what keeps Move's indexes valid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// "Columns" dialog of an event status list: the columns in their order (Up and Down move the
    /// one selected) and its header, width and visibility. The collection is edited in place.
    /// </summary>
    public class ViewColumnCollectionEditorForm : Form
    {
        /// <summary>
        /// This is the caller's collection; reordering here changes it directly.
        /// </summary>
        private readonly ViewColumnCollection _columns;
        private readonly ListBox _columnListBox = new ListBox();
        private readonly PropertyGrid _columnProperties = new PropertyGrid();
        private readonly Button _upButton = new Button();
        private readonly Button _downButton = new Button();
        private readonly Button _closeButton = new Button();

        public ViewColumnCollectionEditorForm(ViewColumnCollection columns)
        {
            _columns = columns;
            Text = "Columns";
            ClientSize = new Size(520, 300);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _columnListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _columnListBox.Location = new Point(12, 12);
            _columnListBox.Size = new Size(170, 238);
            _columnListBox.Name = "_columnListBox";
            _columnListBox.SelectedIndexChanged += (sender, e) => SelectionChanged();

            _columnProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _columnProperties.Location = new Point(188, 12);
            _columnProperties.Size = new Size(320, 238);
            _columnProperties.ToolbarVisible = false;
            // A property edit can change a column's text or visibility, so the list is rebuilt and
            // the same row is kept selected.
            _columnProperties.PropertyValueChanged += (sender, e) => Fill(_columnListBox.SelectedIndex);

            SetButton(_upButton, "&Up", new Point(12, 265), (sender, e) => Move(-1));
            SetButton(_downButton, "&Down", new Point(93, 265), (sender, e) => Move(1));
            // Close gets no click handler. Its DialogResult alone closes the dialog, and as
            // CancelButton it also answers Esc.
            SetButton(_closeButton, "&Close", new Point(433, 265), null);
            _closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _closeButton.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { _columnListBox, _columnProperties, _upButton, _downButton, _closeButton });
            CancelButton = _closeButton;
            // The first column is selected if there is one; otherwise nothing is selected.
            Fill(_columns.Count > 0 ? 0 : -1);
        }

        private static void SetButton(Button button, string text, Point location, EventHandler click)
        {
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button.Text = text;
            button.Location = location;
            button.Size = new Size(75, 23);
            if (click != null)
            {
                button.Click += click;
            }
        }

        private void Fill(int selectedIndex)
        {
            _columnListBox.BeginUpdate();
            _columnListBox.Items.Clear();
            foreach (ViewColumn column in _columns)
            {
                // Hidden columns are marked in the list so they can be told apart without opening
                // the grid.
                _columnListBox.Items.Add(column.Visible ? column.ToString() : column + " (hidden)");
            }
            _columnListBox.EndUpdate();
            _columnListBox.SelectedIndex = selectedIndex;
            // This is called directly because setting -1 when nothing is selected raises no
            // SelectedIndexChanged, which would leave the grid and buttons stale.
            SelectionChanged();
        }

        private void SelectionChanged()
        {
            int index = _columnListBox.SelectedIndex;
            _columnProperties.SelectedObject = index < 0 ? null : _columns[index];
            _upButton.Enabled = index > 0;
            // For example, with three columns, index 0 enables only Down, index 2 only Up, and
            // index -1 neither.
            _downButton.Enabled = index >= 0 && index < _columns.Count - 1;
        }

        /// <summary>
        /// Reached only through buttons that SelectionChanged enables, so the target index is
        /// always in range. For example, moving index 2 by -1 removes the column at 2, inserts it
        /// at 1 and selects 1.
        /// </summary>
        private void Move(int offset)
        {
            int index = _columnListBox.SelectedIndex;
            ViewColumn column = _columns[index];
            _columns.RemoveAt(index);
            _columns.Insert(index + offset, column);
            Fill(index + offset);
        }
    }
}
