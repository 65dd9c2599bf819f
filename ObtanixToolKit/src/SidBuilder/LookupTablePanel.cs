/*
 * A Windows Forms panel for editing the lookup tables of a spec document. It lists each table by
 * name, shows the selected table in a property grid, creates tables through a wizard dialog, and
 * removes them with the Remove button or the Delete key. The list box holds table names, and these
 * names are the keys into the document's LookupTableDescriptors collection, so the two are kept in
 * step on every add and remove. Initialize must be called before any button or list event, because
 * every handler reads _sidSpecDocument. Each edit sets the document's HasChanged flag.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.ToolKit.SidBuilder.Wizard;
using Obtanix.ToolKit.Wizard;
using LookupTableDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

namespace Obtanix.ToolKit.SidBuilder
{
    internal class LookupTablePanel : UserControl
    {
        /// <summary>
        /// Spec document whose LookupTableDescriptors collection this panel reads and edits; it is
        /// set by Initialize.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;

        // List of listeners for when an item has been added
        private readonly ArrayList _itemAddedListeners = new ArrayList();
        /// <summary>
        /// The SID document is not read here; it is only handed on to the table wizard and the
        /// arrays form.
        /// </summary>
        private ISidDocument _sidDocument;

        public LookupTablePanel()
        {
            InitializeComponent();
        }

        #region class Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        #region class InitializeComponent

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _itemPropertyGrid = new PropertyGrid();
            _headerLabel = new Label();
            _centerPanel = new Panel();
            _arraysButton = new Button();
            _removeButton = new Button();
            _tablesListBox = new ListBox();
            _addButton = new Button();
            _lookupSplitter = new Splitter();
            _centerPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _itemPropertyGrid
            // 
            _itemPropertyGrid.AllowDrop = true;
            _itemPropertyGrid.Dock = DockStyle.Right;
            _itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            _itemPropertyGrid.Location = new System.Drawing.Point(284, 25);
            _itemPropertyGrid.Name = "_itemPropertyGrid";
            _itemPropertyGrid.PropertySort = PropertySort.Categorized;
            _itemPropertyGrid.Size = new System.Drawing.Size(200, 339);
            _itemPropertyGrid.TabIndex = 24;
            // 
            // _headerLabel
            // 
            _headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            _headerLabel.Dock = DockStyle.Top;
            _headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            _headerLabel.Location = new System.Drawing.Point(0, 0);
            _headerLabel.Name = "_headerLabel";
            _headerLabel.Size = new System.Drawing.Size(484, 25);
            _headerLabel.TabIndex = 25;
            _headerLabel.Text = "Lookup Tables";
            // 
            // _centerPanel
            // 
            _centerPanel.Controls.Add(_arraysButton);
            _centerPanel.Controls.Add(_removeButton);
            _centerPanel.Controls.Add(_tablesListBox);
            _centerPanel.Controls.Add(_addButton);
            _centerPanel.Dock = DockStyle.Fill;
            _centerPanel.Location = new System.Drawing.Point(0, 25);
            _centerPanel.Name = "_centerPanel";
            _centerPanel.Size = new System.Drawing.Size(284, 339);
            _centerPanel.TabIndex = 26;
            // 
            // _arraysButton
            // 
            _arraysButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            _arraysButton.Location = new System.Drawing.Point(156, 312);
            _arraysButton.Name = "_arraysButton";
            _arraysButton.Size = new System.Drawing.Size(68, 23);
            _arraysButton.TabIndex = 33;
            _arraysButton.Text = "Arrays";
            _arraysButton.Click += _arraysButton_Click;
            // 
            // _removeButton
            // 
            _removeButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            _removeButton.Enabled = false;
            _removeButton.Location = new System.Drawing.Point(80, 311);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new System.Drawing.Size(68, 24);
            _removeButton.TabIndex = 30;
            _removeButton.Text = "Remove";
            _removeButton.Click += _removeButton_Click;
            // 
            // _tablesListBox
            // 
            _tablesListBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            _tablesListBox.Location = new System.Drawing.Point(0, 4);
            _tablesListBox.Name = "_tablesListBox";
            _tablesListBox.Size = new System.Drawing.Size(284, 303);
            _tablesListBox.Sorted = true;
            _tablesListBox.TabIndex = 31;
            _tablesListBox.SelectedIndexChanged += _tablesListBox_SelectedIndexChanged;
            _tablesListBox.KeyDown += _tablesListBox_KeyDown;
            // 
            // _addButton
            // 
            _addButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            _addButton.Location = new System.Drawing.Point(4, 311);
            _addButton.Name = "_addButton";
            _addButton.Size = new System.Drawing.Size(68, 24);
            _addButton.TabIndex = 29;
            _addButton.Text = "New Table";
            _addButton.Click += _addButton_Click;
            // 
            // _lookupSplitter
            // 
            _lookupSplitter.Dock = DockStyle.Right;
            _lookupSplitter.Location = new System.Drawing.Point(281, 25);
            _lookupSplitter.Name = "_lookupSplitter";
            _lookupSplitter.Size = new System.Drawing.Size(3, 339);
            _lookupSplitter.TabIndex = 27;
            _lookupSplitter.TabStop = false;
            // 
            // LookupTablePanel
            // 
            Controls.Add(_lookupSplitter);
            Controls.Add(_centerPanel);
            Controls.Add(_itemPropertyGrid);
            Controls.Add(_headerLabel);
            Name = "LookupTablePanel";
            Size = new System.Drawing.Size(484, 364);
            _centerPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        PropertyGrid _itemPropertyGrid;
        Label _headerLabel;
        Panel _centerPanel;
        Splitter _lookupSplitter;
        Button _addButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer _components = null;
        private Button _removeButton;
        private ListBox _tablesListBox;
        private Button _arraysButton;

        #endregion

        /// <summary>
        /// Signature of the callbacks stored in _itemAddedListeners; each one receives the
        /// descriptor that was added.
        /// </summary>
        public delegate void ItemAddedListener(IParameterDescriptor descriptor);

        /// <summary>
        /// Stores both documents before filling the list, since PopulateListBoxItems and every
        /// later handler depend on _sidSpecDocument.
        /// </summary>
        public void Initialize(SidSpecDocument sidSpecDocument, ISidDocument sidDocument)
        {
            _sidSpecDocument = sidSpecDocument;
            _sidDocument = sidDocument;

            PopulateListBoxItems();
        }

        private void PopulateListBoxItems()
        {
            _tablesListBox.Items.Clear();
            // Clearing the grid first means an empty collection leaves no stale descriptor on
            // show.
            _itemPropertyGrid.SelectedObject = null;

            foreach (LookupTableDescriptor descriptor in _sidSpecDocument.LookupTableDescriptors.Values)
            {
                _tablesListBox.Items.Add(descriptor.Name);
            }
            // Moving the selection from none to index 0 raises SelectedIndexChanged, which shows
            // that table in the grid and enables Remove.
            if (_tablesListBox.Items.Count > 0)
            {
                _tablesListBox.SelectedIndex = 0;
            }
        }

        private void _addButton_Click(object sender, EventArgs e)
        {
            // Both objects are disposed when the block ends, whether the dialog was cancelled or
            // completed.
            using (var ui = new WizardUI("Create Lookup Table", Properties.Resources.Table2D_48x48))
            using (var defCreator = new LookupTableCreator(ui, _sidDocument, _sidSpecDocument))
            {
                ui.ShowDialog(this);
                if (defCreator.Cancelled) return;

                LookupTableDescriptor descriptor = defCreator.LookupTableDescriptor;
                _sidSpecDocument.LookupTableDescriptors.Add(descriptor.Name, descriptor);
                // The list box is sorted, so Add returns the item's sorted position. For example,
                // with tables "A" and "C" listed, adding "B" returns 1, and selecting that index
                // selects the new table.
                int index = _tablesListBox.Items.Add(descriptor.Name);
                _tablesListBox.SelectedIndex = index;
                // Moves keyboard focus to the list so that the Delete key acts on the new
                // selection.
                _tablesListBox.Select();
                NotifyDataChanged();
            }
            _removeButton.Enabled = _sidSpecDocument.LookupTableDescriptors.Count > 0;
        }

        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }

        private void _removeButton_Click(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, and Remove returns early in that
            // case.
            Remove((ParameterName)_tablesListBox.SelectedItem);
        }

        private void Remove(ParameterName tableName)
        {
            if (tableName == null)
            {
                return;
            }
            // Removes the descriptor by name first, then the matching list entry, so the list and
            // the collection stay in step.
            _sidSpecDocument.LookupTableDescriptors.Remove(tableName);
            _tablesListBox.Items.Remove(tableName);
            // Remove stays enabled only while at least one table remains.
            _removeButton.Enabled = _sidSpecDocument.LookupTableDescriptors.Count > 0;

            NotifyDataChanged();
        }

        #region private method NotifyItemAddedListeners

        /// <summary>
        /// Notify the item added listeners
        /// </summary>
        /// <param name="descriptor"></param>
        private void NotifyItemAddedListeners(SpecItemDescriptor descriptor)
        {
            // Listeners are invoked in the order they were added.
            for (int i = 0; i < _itemAddedListeners.Count; i++)
            {
                ((ItemAddedListener)_itemAddedListeners[i]).Invoke(descriptor);
            }
        }

        #endregion

        #region public method AddItemAddedListener
        public void AddItemAddedListener(ItemAddedListener listener)
        {
            // ArrayList accepts duplicates, so a listener added twice is called twice.
            _itemAddedListeners.Add(listener);
        }
        #endregion

        #region public method RemoveItemAddedListener

        public void RemoveItemAddedListener(ItemAddedListener listener)
        {
            // ArrayList.Remove drops only the first matching entry and does nothing if the
            // listener is absent.
            _itemAddedListeners.Remove(listener);
        }

        #endregion

        #region public method ItemRemoved

        public void ItemRemoved(ParameterName itemName)
        {
        }

        #endregion;

        #region public method IsOkToRemoveItem
        /// <summary>
        /// Return true if no lookup table in the sid spec document uses the item
        /// with the given name as its output array or as an input parameter
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public bool IsOkToRemoveItem(ParameterName itemName)
        {
            // Returns true at once when there are no tables. Otherwise any table whose output
            // array or input parameter has the given name blocks the removal.
            foreach (LookupTableDescriptor lookupItem in _sidSpecDocument.LookupTableDescriptors.Values)
            {
                if (lookupItem.OutputArrayDescriptor.Name.Equals(itemName)) return false;

                for (int i = 0; i < lookupItem.InputParameterNames.Length; i++)
                {
                    if (lookupItem.InputParameterNames[i].Equals(itemName)) return false;
                }
            }
            return true;
        }
        #endregion

        private void _itemPropertyGrid_DragDrop(object sender, DragEventArgs e)
        {
        }

        private void _itemPropertyGrid_DragEnter(object sender, DragEventArgs e)
        {
            // The Copy effect is offered for any dragged data; its type is not checked.
            e.Effect = DragDropEffects.Copy;
        }

        private void _tablesListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && _tablesListBox.SelectedItem != null)
            {
                    Remove((ParameterName)_tablesListBox.SelectedItem);
                    // Rebuilding the list selects the first remaining table, so repeated Delete
                    // presses keep removing tables.
                    PopulateListBoxItems();
            }
        }

        private void _tablesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove is enabled only while an item is selected.
            _removeButton.Enabled = _tablesListBox.SelectedItem != null;
            if (_tablesListBox.SelectedItem == null)
            {
                _itemPropertyGrid.SelectedObject = null;
            }
            else
            {
                // The selected list item is a table name and serves as the key for the descriptor
                // shown in the grid.
                _itemPropertyGrid.SelectedObject = (LookupTableDescriptor)_sidSpecDocument.LookupTableDescriptors[_tablesListBox.SelectedItem];
            }
        }

        private void _arraysButton_Click(object sender, EventArgs e)
        {
            // Modal dialog for the arrays; it receives the same two documents this panel edits.
            new ArrayForm(_sidSpecDocument, _sidDocument).ShowDialog(this);
        }
    }
}
