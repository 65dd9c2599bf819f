/*
 * Edits one enumeration descriptor in a dialog. A list view shows each element's value and user
 * name, plus a trailing Else row, and a property grid edits whichever row is selected. Handlers
 * write each edit straight into the descriptor and its owning document once it passes uniqueness
 * checks on names, user names and values, and every accepted change sets the document's changed
 * flag. The Else row is backed by a private wrapper around the descriptor's else text. Each list
 * row is keyed by element name so the grid can find its element. A separate comparer sorts rows
 * numerically when both cells parse as integers, otherwise as text.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.Tool;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Form for editing enumerations.
    /// </summary>
    internal class EnumerationEditorForm : Form
    {
        /// <summary>
        /// Edited in place: handlers write accepted changes into it immediately, not when the form
        /// closes.
        /// </summary>
        private EnumerationDescriptor _descriptor;
        /// <summary>
        /// Owning document: its EnumerationDescriptors map is rekeyed when the enumeration is
        /// renamed, and its HasChanged flag is set by NotifyDataChanged.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Grid-facing copy of the descriptor's else text, taken at construction and written back
        /// only after a Text edit passes validation.
        /// </summary>
        private readonly ElseElement _elseElement;

        private Panel _bottomPanel;
        private Button _closeButton;
        private Panel _centerPanel;
        private PropertyGrid _itemPropertyGrid;
        private Splitter _splitter1;
        private Panel _panel2;
        private Button _deleteButton;
        private Button _addButton;
        private Panel _topPanel;
        private TextBox _enumNameTextBox;
        private Label _label1;
        private Panel _panel1;
        private ListView _enumListView;
        private Separator _separator1;
        private ColumnHeader _nameColumnHeader;
        private ColumnHeader _valueColumnHeader;
        private System.ComponentModel.Container _components = null;

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because the following lines use the controls it
        /// creates; the sorter is set before PopulateListView so rows are placed by value as they
        /// are added.
        /// </summary>
        public EnumerationEditorForm(EnumerationDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            InitializeComponent();

            _descriptor = descriptor;
            _sidSpecDocument = sidSpecDocument;
            _elseElement = new ElseElement(_descriptor.ElseText);
            _enumNameTextBox.Text = _descriptor.Name.DisplayName;
            _itemPropertyGrid.SelectedObject = null;
            _enumListView.ListViewItemSorter = new ListViewItemComparer();
            PopulateListView();
        }

        #endregion

        #region Finalization

        /// <summary>
        /// Only the components container is released here; child controls are disposed by
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                        _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._bottomPanel = new System.Windows.Forms.Panel();
            this._separator1 = new Obtanix.ToolKit.Tool.Separator();
            this._closeButton = new System.Windows.Forms.Button();
            this._centerPanel = new System.Windows.Forms.Panel();
            this._panel1 = new System.Windows.Forms.Panel();
            this._enumListView = new System.Windows.Forms.ListView();
            this._valueColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._panel2 = new System.Windows.Forms.Panel();
            this._deleteButton = new System.Windows.Forms.Button();
            this._addButton = new System.Windows.Forms.Button();
            this._splitter1 = new System.Windows.Forms.Splitter();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._topPanel = new System.Windows.Forms.Panel();
            this._enumNameTextBox = new System.Windows.Forms.TextBox();
            this._label1 = new System.Windows.Forms.Label();
            this._bottomPanel.SuspendLayout();
            this._centerPanel.SuspendLayout();
            this._panel1.SuspendLayout();
            this._panel2.SuspendLayout();
            this._topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _bottomPanel
            // 
            this._bottomPanel.Controls.Add(this._separator1);
            this._bottomPanel.Controls.Add(this._closeButton);
            this._bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._bottomPanel.Location = new System.Drawing.Point(0, 379);
            this._bottomPanel.Name = "_bottomPanel";
            this._bottomPanel.Size = new System.Drawing.Size(473, 44);
            this._bottomPanel.TabIndex = 28;
            // 
            // _separator1
            // 
            this._separator1.Dock = System.Windows.Forms.DockStyle.Top;
            this._separator1.Location = new System.Drawing.Point(0, 0);
            this._separator1.Name = "separator1";
            this._separator1.Size = new System.Drawing.Size(473, 4);
            this._separator1.TabIndex = 1;
            this._separator1.TabStop = false;
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Location = new System.Drawing.Point(386, 10);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(75, 23);
            this._closeButton.TabIndex = 0;
            this._closeButton.Text = "&Close";
            // 
            // _centerPanel
            // 
            this._centerPanel.Controls.Add(this._panel1);
            this._centerPanel.Controls.Add(this._splitter1);
            this._centerPanel.Controls.Add(this._itemPropertyGrid);
            this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._centerPanel.Location = new System.Drawing.Point(0, 38);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Size = new System.Drawing.Size(473, 341);
            this._centerPanel.TabIndex = 29;
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._enumListView);
            this._panel1.Controls.Add(this._panel2);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panel1.Location = new System.Drawing.Point(0, 0);
            this._panel1.Name = "panel1";
            this._panel1.Size = new System.Drawing.Size(269, 341);
            this._panel1.TabIndex = 32;
            // 
            // _enumListView
            // 
            this._enumListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._valueColumnHeader,
            this._nameColumnHeader});
            this._enumListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._enumListView.FullRowSelect = true;
            this._enumListView.GridLines = true;
            this._enumListView.HideSelection = false;
            this._enumListView.Location = new System.Drawing.Point(0, 0);
            this._enumListView.MultiSelect = false;
            this._enumListView.Name = "_enumListView";
            this._enumListView.ShowGroups = false;
            this._enumListView.Size = new System.Drawing.Size(269, 302);
            this._enumListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._enumListView.TabIndex = 33;
            this._enumListView.UseCompatibleStateImageBehavior = false;
            this._enumListView.View = System.Windows.Forms.View.Details;
            this._enumListView.SelectedIndexChanged += new System.EventHandler(this._enumListView_SelectedIndexChanged);
            this._enumListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this._enumListView_ColumnClick);
            // 
            // _valueColumnHeader
            // 
            this._valueColumnHeader.Text = "Value";
            this._valueColumnHeader.Width = 43;
            // 
            // _nameColumnHeader
            // 
            this._nameColumnHeader.Text = "UserName";
            this._nameColumnHeader.Width = 208;
            // 
            // _panel2
            // 
            this._panel2.Controls.Add(this._deleteButton);
            this._panel2.Controls.Add(this._addButton);
            this._panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel2.Location = new System.Drawing.Point(0, 302);
            this._panel2.Name = "panel2";
            this._panel2.Size = new System.Drawing.Size(269, 39);
            this._panel2.TabIndex = 31;
            // 
            // _deleteButton
            // 
            this._deleteButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._deleteButton.Enabled = false;
            this._deleteButton.Location = new System.Drawing.Point(139, 7);
            this._deleteButton.Name = "_deleteButton";
            this._deleteButton.Size = new System.Drawing.Size(75, 23);
            this._deleteButton.TabIndex = 1;
            this._deleteButton.Text = "&Delete";
            this._deleteButton.UseVisualStyleBackColor = true;
            this._deleteButton.Click += new System.EventHandler(this._deleteButton_Click);
            // 
            // _addButton
            // 
            this._addButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._addButton.Location = new System.Drawing.Point(58, 7);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(75, 23);
            this._addButton.TabIndex = 0;
            this._addButton.Text = "&Add";
            this._addButton.UseVisualStyleBackColor = true;
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _splitter1
            // 
            this._splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this._splitter1.Location = new System.Drawing.Point(269, 0);
            this._splitter1.Name = "splitter1";
            this._splitter1.Size = new System.Drawing.Size(4, 341);
            this._splitter1.TabIndex = 30;
            this._splitter1.TabStop = false;
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(273, 0);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size(200, 341);
            this._itemPropertyGrid.TabIndex = 27;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // _topPanel
            // 
            this._topPanel.Controls.Add(this._enumNameTextBox);
            this._topPanel.Controls.Add(this._label1);
            this._topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._topPanel.Location = new System.Drawing.Point(0, 0);
            this._topPanel.Name = "_topPanel";
            this._topPanel.Size = new System.Drawing.Size(473, 38);
            this._topPanel.TabIndex = 33;
            // 
            // _enumNameTextBox
            // 
            this._enumNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._enumNameTextBox.Location = new System.Drawing.Point(115, 9);
            this._enumNameTextBox.Name = "_enumNameTextBox";
            this._enumNameTextBox.Size = new System.Drawing.Size(352, 20);
            this._enumNameTextBox.TabIndex = 1;
            this._enumNameTextBox.Leave += new System.EventHandler(this._enumNameTextBox_Leave);
            // 
            // _label1
            // 
            this._label1.AutoSize = true;
            this._label1.Location = new System.Drawing.Point(9, 12);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(100, 13);
            this._label1.TabIndex = 0;
            this._label1.Text = "Enumeration Name:";
            // 
            // EnumerationEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(473, 423);
            this.ControlBox = false;
            this.Controls.Add(this._centerPanel);
            this.Controls.Add(this._bottomPanel);
            this.Controls.Add(this._topPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnumerationEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enumeration Editor";
            this._bottomPanel.ResumeLayout(false);
            this._centerPanel.ResumeLayout(false);
            this._panel1.ResumeLayout(false);
            this._panel2.ResumeLayout(false);
            this._topPanel.ResumeLayout(false);
            this._topPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Rebuilds every row, one per element followed by the Else row; BeginUpdate/EndUpdate sit
        /// in try/finally so redrawing resumes even if adding a row throws.
        /// </summary>
        private void PopulateListView()
        {
            try
            {
                _enumListView.BeginUpdate();
                _enumListView.Items.Clear();
                foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements.Values)
                    AddListViewItem(element.Value.ToString(), element.Name, element.UserName);
                // The Else row gets an empty key, so it can never be looked up in Elements; it is
                // recognised by its value cell instead.
                AddListViewItem(_elseElement.Value, string.Empty, _elseElement.Text);
            }
            finally
            {
                _enumListView.EndUpdate();
            }
        }

        /// <summary>
        /// Column 0 holds the value text and column 1 the user name, while the item key holds the
        /// element name used to index _descriptor.Elements.
        /// </summary>
        private void AddListViewItem(string value, string name, string userName)
        {
            ListViewItem item = new ListViewItem(new string[] { value, userName});
            item.Name = name;    // This is the key of the item.
            _enumListView.Items.Add(item);
            // Selecting the item raises SelectedIndexChanged, which loads it into the property
            // grid.
            item.Selected = true;
        }

        /// <summary>
        /// Compares the first selected row's value cell with the Else marker, so at least one row
        /// must be selected when this is read.
        /// </summary>
        private bool IsElseElementSelected
        {
            get { return _enumListView.SelectedItems[0].SubItems[0].Text.Equals(_elseElement.Value); }
        }

        private bool IsValidName(string elementName)
        {
            return !_descriptor.Elements.ContainsKey(elementName);
        }

        /// <summary>
        /// A user name is free when no element other than excludeElement uses it and it differs
        /// from the Else text; the Else clash is ignored while the Else row is selected, which is
        /// when the Else text itself is being edited. Example: with A named "Red" and B named
        /// "Blue", ("Red", A) is true and ("Red", B) is false.
        /// </summary>
        private bool IsValidUserName(string elementUserName, EnumerationDescriptor.EnumerationElement excludeElement)
        {
            foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements.Values)
                if (element.UserName.Equals(elementUserName) && (element != excludeElement))
                    return false;
            if (_elseElement.Text.Equals(elementUserName) && !IsElseElementSelected)
                return false;
            return true;
        }


        /// <summary>
        /// Scans the keys with ParameterName.Equals rather than doing a key lookup.
        /// </summary>
        private bool IsValidEnumName(ParameterName newName)
        {
            foreach (ParameterName name in _sidSpecDocument.EnumerationDescriptors.Keys)
                if (name.Equals(newName))
                    return false;
            return true;
        }

        /// <summary>
        /// The Else row takes no part here because it has no numeric value.
        /// </summary>
        private bool IsValidValue(int value)
        {
            foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements.Values)
                if (element.Value == value)
                    return false;
            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Delete is enabled only for a single selected row that is not Else. The grid then shows
        /// nothing, the Else wrapper, or the element found by the row's key.
        /// </summary>
        private void _enumListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            _deleteButton.Enabled = _enumListView.SelectedItems.Count == 1 && !IsElseElementSelected;
            if (_enumListView.SelectedItems.Count == 0)
            {
                _itemPropertyGrid.SelectedObject = null;
            }
            else if (IsElseElementSelected)
            {
                _itemPropertyGrid.SelectedObject = _elseElement;
            }
            else
            {
                _itemPropertyGrid.SelectedObject = _descriptor.Elements[_enumListView.SelectedItems[0].Name];
            }
        }

        /// <summary>
        /// The comparer always sorts ascending, so clicking the same column again does not reverse
        /// the order.
        /// </summary>
        private void _enumListView_ColumnClick(object o, ColumnClickEventArgs e)
        {
            // Set the ListViewItemSorter property to a new ListViewItemComparer
            // object. Setting this property immediately sorts the 
            // ListView using the ListViewItemComparer object.
            _enumListView.ListViewItemSorter = new ListViewItemComparer(e.Column);
        }

        private void _deleteButton_Click(object sender, EventArgs e)
        {
            if (_enumListView.SelectedItems.Count == 0)
            {
                return;
            }
            // Removed from the descriptor through the row's key before the row, and with it the
            // key, is removed from the list.
            _descriptor.Elements.Remove(_enumListView.SelectedItems[0].Name);
            int index = _enumListView.SelectedIndices[0];
            _enumListView.Items.RemoveAt(index);

            // If we deleted the last element, select the new last item in the list.
            if (_enumListView.Items.Count > 0)
            {
                // Example: with 4 rows, deleting index 3 leaves 3 rows and selects Min(3, 2) = 2;
                // deleting index 1 selects the row that moved up into index 1.
                _enumListView.Items[Math.Min(index, _enumListView.Items.Count - 1)].Selected = true;
            }

            _deleteButton.Enabled = _enumListView.SelectedItems.Count == 1 && !IsElseElementSelected;
            NotifyDataChanged();
        }

        /// <summary>
        /// The new element uses the same string as its name and its user name, so the name search
        /// checks both. Example: if "Element 0" and "Element 1" exist, it picks "Element 2". The
        /// value is the lowest non-negative integer not in use, so used values {0, 1, 3} give 2.
        /// </summary>
        private void _addButton_Click(object sender, EventArgs e)
        {
            // Find the first valid name in the form "Element X".
            int elementNumber = 0;
            string newElementName = "Element " + elementNumber;
            while (!IsValidName(newElementName) || !IsValidUserName(newElementName, null))
                newElementName = "Element " + ++elementNumber;

            // Find the first valid value.
            int newElementValue = 0;
            while (!IsValidValue(newElementValue))
                newElementValue++;

            // Create new element and add to the list.
            EnumerationDescriptor.EnumerationElement element = new EnumerationDescriptor.EnumerationElement(newElementName, newElementValue, newElementName, true);
            // Added to the descriptor before the row, because selecting the row makes the grid
            // look up the element by its key.
            _descriptor.Elements.Add(element.Name, element);
            AddListViewItem(element.Value.ToString(), element.Name, element.UserName);

            NotifyDataChanged();
        }

        /// <summary>
        /// Else Text edits are checked against every element user name, and element UserName or
        /// Value edits are checked for uniqueness. A rejected edit restores the old value into the
        /// edited object, refreshes the grid and leaves the document unmarked. Any other property
        /// passes straight through and marks the document changed.
        /// </summary>
        private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (IsElseElementSelected && e.ChangedItem.Label.Equals("Text"))
            {
                // With null as the excluded element, every element's user name counts; the Else
                // clash check is skipped because the Else row is selected.
                if (!IsValidUserName((string)e.ChangedItem.Value, null))
                {
                    MessageBox.Show(this, "Else text cannot be the same as the UserName of another element.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    _elseElement.Text = (string)e.OldValue;
                    _itemPropertyGrid.Refresh();
                    return;
                }
                _descriptor.ElseText = _elseElement.Text;
                _enumListView.SelectedItems[0].SubItems[1].Text = _elseElement.Text;
                // Re-sorts because the edited cell can change the row's position when the list is
                // sorted by that column.
                _enumListView.Sort();
                NotifyDataChanged();
                return;
            }

            // Get the selected element.
            EnumerationDescriptor.EnumerationElement element = _descriptor.Elements[_enumListView.SelectedItems[0].Name];
            // Dispatch relies on the grid labels matching the property names "UserName", "Value"
            // and "Text".
            if (e.ChangedItem.Label.Equals("UserName"))
            {
                if (!IsValidUserName((string)e.ChangedItem.Value, element))
                {
                    MessageBox.Show(this, "The UserName cannot be the same as the UserName of another element or the Else text.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    element.UserName = (string)e.OldValue; 
                    _itemPropertyGrid.Refresh();
                    return;
                }
                _enumListView.SelectedItems[0].SubItems[1].Text = element.UserName;
                _enumListView.Sort();
            }
            else if (e.ChangedItem.Label.Equals("Value"))
            {
                // The element itself is excluded, so re-entering its own value passes. Example:
                // with values 1 and 2, changing the second to 1 is rejected and it is restored to
                // 2.
                foreach (EnumerationDescriptor.EnumerationElement elm in _descriptor.Elements.Values)
                {
                    if (elm.Value == (int)e.ChangedItem.Value && (elm != element))
                    {
                        MessageBox.Show(this, "The Value: " + e.ChangedItem.Value + " is already assigned.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        element.Value = (int)e.OldValue;
                        _itemPropertyGrid.Refresh();
                        return;
                    }
                }
                _enumListView.SelectedItems[0].SubItems[0].Text = element.Value.ToString();
                _enumListView.Sort();
            }

            NotifyDataChanged();
        }

        /// <summary>
        /// Runs when focus leaves the name box. An empty or already-used name is rejected and the
        /// box is restored; an unchanged name does nothing; any other name rekeys the document map
        /// and renames the descriptor.
        /// </summary>
        private void _enumNameTextBox_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_enumNameTextBox.Text))
            {
                MessageBox.Show(this, "Enumeration name cannot be empty.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                _enumNameTextBox.Text = _descriptor.Name.DisplayName;
                return;
            }

            ParameterName newEnumName = new ParameterName(_enumNameTextBox.Text);
            // The unchanged case must return before IsValidEnumName, which would otherwise find
            // the current name among the keys and reject it.
            if (_descriptor.Name.Equals(newEnumName))
            {
                return;
            }

            if (!IsValidEnumName(newEnumName))
            {
                MessageBox.Show(this, "Enumeration name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                _enumNameTextBox.Text = _descriptor.Name.DisplayName;
                return;
            }

            // The new key is added before the old one is removed, and the old one is removed
            // before _descriptor.Name changes, because Remove uses the old name as its key.
            _sidSpecDocument.EnumerationDescriptors.Add(newEnumName, _descriptor);
            _sidSpecDocument.EnumerationDescriptors.Remove(_descriptor.Name);

            _descriptor.Name = newEnumName;

            NotifyDataChanged();
        }

        #endregion

        #region ElseElement Class

        /// <summary>
        /// Only Text is public, so the property grid shows just that one property; the internal
        /// Value is the fixed marker that identifies the Else row in the list.
        /// </summary>
        private class ElseElement
        {
            private string _text = string.Empty;

            internal ElseElement(string text)
            {
                _text = text;
            }

            internal string Value
            {
                get { return "Else"; }
            }

            [Description("The text displayed in the tool for any enumeration values that are not specified.")]
            public string Text
            {
                get { return _text; }
                set { _text = value; }
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Called after every accepted edit; this flag is the only way the document learns of
        /// changes made here.
        /// </summary>
        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }

        #endregion
    }

    /// <summary>
    /// The default constructor sorts by column 0, the value column; the other constructor takes the
    /// clicked column index.
    /// </summary>
    internal class ListViewItemComparer : System.Collections.IComparer
    {
        private int _col;

        public ListViewItemComparer()
        {
            _col = 0;
        }
        public ListViewItemComparer(int column)
        {
            _col = column;
        }

        public int Compare(object x, object y)
        {
            string xVal = ((ListViewItem)x).SubItems[_col].Text;
            string yVal = ((ListViewItem)y).SubItems[_col].Text;
            int result = 0;
            // Both cells must parse for a numeric comparison. Example: "9" against "10" compares 9
            // with 10, whereas text order would put "10" first. When either cell is the Else
            // marker or a user name, the comparison falls back to string order.
            if (int.TryParse(xVal, out result) && int.TryParse(yVal, out result))
            {
                // In this case we're comparing integers.
                return int.Parse(xVal).CompareTo(int.Parse(yVal));
            }
            return xVal.CompareTo(yVal);
        }
    }

}
