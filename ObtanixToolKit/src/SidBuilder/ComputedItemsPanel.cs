/*
 * A WinForms control that shows the computed parameters of a SidSpecDocument in a tree split on
 * "." and lets the user edit the selected ones in a property grid. Initialize must run first: it
 * loads the document's ComputedParamDescriptors into the tree, and every later edit changes that
 * same collection and sets the document's HasChanged flag. Dropping numeric parameters onto the
 * tree creates one computed item per parameter whose expression refers to that parameter. Pressing
 * Delete removes the selected nodes and prunes parents left empty. ItemRemoved drops every
 * computed item that refers to a removed parameter, and registered listeners are called after
 * these changes.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// Contains a collection of computed items. A computed item definition consists of:
    /// - The computed item name
    /// - The computed item access
    /// - The expression required to calculate the computed result
    /// </summary>
    internal class ComputedItemsPanel : UserControl
    {
        #region Fields

        /// <summary>
        /// Contains the definition of computed items.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer _components;

        /// <summary>
        /// Layout: the tree fills the left side, the splitter and the panel holding the property
        /// grid are docked right, and the header label sits on top.
        /// </summary>
        private System.Windows.Forms.Label _headerLabel;
        private System.Windows.Forms.Panel _propertiesPanel;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        private System.Windows.Forms.Splitter _itemPanelSplitter;
        private DelimitedNameTreeView _delimitedNameTreeView;
        private ToolTip _toolTip;

        /// <summary>
        /// Listener lists are invoked by index in the order they were registered; adding the same
        /// delegate twice makes it run twice.
        /// </summary>
        private readonly List<ItemRemovedListener> _itemRemovedListeners = new List<ItemRemovedListener>();
        private readonly List<ItemRemoveQueryListener> _itemRemoveQueryListeners = new List<ItemRemoveQueryListener>();
        private readonly List<ItemAddedListener> _itemAddedListeners = new List<ItemAddedListener>();
        
        /// <summary>
        /// Provides notification when items have been added or
        /// removed from the list.
        /// </summary>
        private DescriptorsChangedListener _descriptorsChangedListener;
        #endregion

        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ComputedItemsPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Creating the tooltip inside _components ties its lifetime to the container, so
            // Dispose releases it along with the designer components.
            _toolTip = new ToolTip(_components);
            _toolTip.ShowAlways = true;
        }

        /// <summary>
        /// Performs the tasks associated with freeing, releasing, or resetting unmanaged 
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard keeps a second Dispose call from disposing the container again,
            // while base.Dispose still runs every time.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
            this._components = new System.ComponentModel.Container();
            this._headerLabel = new System.Windows.Forms.Label();
            this._propertiesPanel = new System.Windows.Forms.Panel();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._itemPanelSplitter = new System.Windows.Forms.Splitter();
            this._delimitedNameTreeView = new Obtanix.ToolKit.SidBuilder.DelimitedNameTreeView();
            this._propertiesPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _headerLabel
            // 
            this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            this._headerLabel.Location = new System.Drawing.Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(484, 25);
            this._headerLabel.TabIndex = 18;
            this._headerLabel.Text = "Computed Parameters";
            // 
            // _propertiesPanel
            // 
            this._propertiesPanel.Controls.Add(this._itemPropertyGrid);
            this._propertiesPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._propertiesPanel.Location = new System.Drawing.Point(233, 25);
            this._propertiesPanel.Name = "_propertiesPanel";
            this._propertiesPanel.Size = new System.Drawing.Size(251, 339);
            this._propertiesPanel.TabIndex = 23;
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._itemPropertyGrid.Cursor = System.Windows.Forms.Cursors.HSplit;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(3, 4);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.Size = new System.Drawing.Size(245, 332);
            this._itemPropertyGrid.TabIndex = 22;
            this._itemPropertyGrid.ToolbarVisible = false;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // _itemPanelSplitter
            // 
            this._itemPanelSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPanelSplitter.Location = new System.Drawing.Point(230, 25);
            this._itemPanelSplitter.Name = "_itemPanelSplitter";
            this._itemPanelSplitter.Size = new System.Drawing.Size(3, 339);
            this._itemPanelSplitter.TabIndex = 24;
            this._itemPanelSplitter.TabStop = false;
            // 
            // _delimitedNameTreeView
            // 
            this._delimitedNameTreeView.AllowDrop = true;
            this._delimitedNameTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._delimitedNameTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._delimitedNameTreeView.HideSelection = false;
            this._delimitedNameTreeView.ImageIndex = 0;
            this._delimitedNameTreeView.Location = new System.Drawing.Point(0, 25);
            this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
            this._delimitedNameTreeView.PathSeparator = ".";
            this._delimitedNameTreeView.SelectedImageIndex = 0;
            this._delimitedNameTreeView.Size = new System.Drawing.Size(230, 339);
            this._delimitedNameTreeView.Sorted = true;
            this._delimitedNameTreeView.TabIndex = 25;
            this._delimitedNameTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this._delimitedNameTreeView_DragDrop);
            this._delimitedNameTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._delimitedNameTreeView_AfterSelect);
            this._delimitedNameTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this._delimitedNameTreeView_DragEnter);
            this._delimitedNameTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this._delimitedNameTreeView_KeyDown);
            // 
            // ComputedItemsPanel
            // 
            this.Controls.Add(this._delimitedNameTreeView);
            this.Controls.Add(this._itemPanelSplitter);
            this.Controls.Add(this._propertiesPanel);
            this.Controls.Add(this._headerLabel);
            this.Name = "ComputedItemsPanel";
            this.Size = new System.Drawing.Size(484, 364);
            this._propertiesPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the panel with a new sidSpecDocument.
        /// </summary>
        public void Initialize(SidSpecDocument sidSpecDocument)
        {
            // The tree and the grid are cleared before the new document is stored, so no nodes or
            // selection from a previous document survive.
            _delimitedNameTreeView.Nodes.Clear();
            _sidSpecDocument = sidSpecDocument;
            _itemPropertyGrid.SelectedObject = null;

            // Each value in ComputedParamDescriptors is cast to SpecItemDescriptor by the foreach,
            // and its Name becomes the dotted path in the tree.
            foreach (SpecItemDescriptor computedParamDescriptor in _sidSpecDocument.ComputedParamDescriptors.Values)
            {
                _delimitedNameTreeView.AddNode(computedParamDescriptor, computedParamDescriptor.Name);
            }
        }

        /// <summary>
        /// Holds a single callback rather than a list, so setting it replaces any earlier one and
        /// setting null turns the notification off.
        /// </summary>
        public DescriptorsChangedListener DescriptorsChangeListener
        {
            set
            {
                _descriptorsChangedListener = value;
            }
        }

        /// <summary>
        /// Requires Initialize to have set _sidSpecDocument; it only raises the dirty flag and
        /// never clears it.
        /// </summary>
        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }

        #region Item Added Listeners

        /// <summary>
        /// Calls every added-item listener first and then the single descriptors-changed callback,
        /// if one is set.
        /// </summary>
        private void NotifyItemAddedListeners(SpecItemDescriptor descriptor)
        {
            for (int i = 0; i < _itemAddedListeners.Count; i++)
            {
                _itemAddedListeners[i].Invoke(descriptor);
            }

            if (_descriptorsChangedListener != null)
            {
                _descriptorsChangedListener();
            }
        }

        public void AddItemAddedListener(ItemAddedListener listener)
        {
            _itemAddedListeners.Add(listener);
        }

        public void RemoveItemAddedListener(ItemAddedListener listener)
        {
            // List.Remove drops only the first matching delegate, so a listener added twice must
            // be removed twice.
            _itemAddedListeners.Remove(listener);
        }

        #endregion

        /// <summary>
        /// Handles the dragEnter event. The dragged data is required to be of type ArrayList
        /// holding parameter descriptors; computed items and array parameters are rejected.
        /// </summary>
        private void _delimitedNameTreeView_DragEnter(object sender, DragEventArgs e)
        {
            // Any payload that is not an ArrayList is refused. Within an ArrayList, a single
            // computed descriptor or array-typed parameter refuses the whole drop, and a list
            // without either is accepted as a copy.
            if (e.Data.GetDataPresent(typeof(ArrayList)))
            {
                ArrayList list = (ArrayList)e.Data.GetData(typeof(ArrayList));
                foreach (object o in list)
                {
                    // Elements that are not ComputedParameterDescriptor are cast to
                    // ParameterDescriptor to inspect their data type.
                    if (o is ComputedParameterDescriptor || (((Obtanix.Sid.Descriptors.ParameterDescriptor)o).DataTypeDescriptor is Obtanix.Sid.Descriptors.ArrayDescriptor))
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }

                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Handles the dragDrop event if drag-drop is allowed by the handler assigned to 
        /// _delimitedNameTreeView_DragEnter. A computed item is created for each dropped
        /// numeric parameter that does not have one yet.
        /// </summary>
        private void _delimitedNameTreeView_DragDrop(object sender, DragEventArgs e)
        {
            // Non-numeric parameters pass DragEnter but are skipped here, so dropping only
            // non-numeric scalars creates nothing.
            ArrayList list = (ArrayList)e.Data.GetData(typeof(ArrayList));
            foreach (Obtanix.Sid.Descriptors.ParameterDescriptor descriptor in list)
            {
                if (descriptor.DataTypeDescriptor is Obtanix.Sid.Descriptors.INumericDescriptor)
                {
                    // For a source named "Speed" this builds "SpeedCalc": access comes from
                    // AccessTypeFunctions.ForSid, offsets are zero, value range, units and
                    // description are copied, and the expression refers to "Speed".
                    ComputedParameterDescriptor computedParameterDescriptor = new ComputedParameterDescriptor(
                        descriptor.Name.EscapedName + "Calc",
                        Obtanix.Sid.AccessTypeFunctions.ForSid(descriptor.Access),
                        0,                           // always start Byte Offset at 0 for computed items
                        0,                           // always start Bit Offset at 0 for computed items
                        descriptor.InitialValue,
                        descriptor.Minimum,
                        descriptor.Maximum,
                        descriptor.Units,
                        descriptor.Description,
                        (uint)0,
                        new Obtanix.Sid.Descriptors.ExpressionDescriptor(descriptor.Name.EscapedName));

                    // An existing name makes the drop a no-op for that parameter, so dropping the
                    // same parameter twice adds only one computed item.
                    if (!_sidSpecDocument.ComputedParamDescriptors.Contains(computedParameterDescriptor.Name))
                    {
                        _delimitedNameTreeView.AddNode(computedParameterDescriptor, computedParameterDescriptor.Name);
                        _sidSpecDocument.ComputedParamDescriptors.Add(computedParameterDescriptor.Name, computedParameterDescriptor);
                        // Listeners receive a SpecItemDescriptor built from the dropped source
                        // parameter and the document.
                        NotifyItemAddedListeners(new SpecItemDescriptor(descriptor, _sidSpecDocument));
                    }
                }
            }
            // The document is marked changed once per drop, even when no item was added.
            NotifyDataChanged();
        }

        /// <summary>
        /// Deletes the selected nodes from the treeview.
        /// </summary>
        private void _delimitedNameTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Leaf nodes are removed directly, and group nodes have all leaves beneath them
            // removed through RemoveChildNodes.
            if (e.KeyCode == Keys.Delete && _delimitedNameTreeView.SelectedNodes.Count > 0)
            {
                // Copying the selection into an array first means the loop does not run over a
                // collection that the removals may change.
                TreeNode[] array = new TreeNode[_delimitedNameTreeView.SelectedNodes.Count];
                _delimitedNameTreeView.SelectedNodes.CopyTo(array);
                foreach (TreeNode removeNode in array)
                {
                    if (removeNode.Nodes.Count == 0)
                    {
                        Remove(removeNode);
                    }
                    else
                    {
                        RemoveChildNodes(removeNode);
                    }
                }

                // The grid is cleared only when no node remains selected, so it never keeps
                // showing a deleted descriptor.
                if (_delimitedNameTreeView.SelectedNode == null)
                {
                    _itemPropertyGrid.SelectedObject = null;
                }

                if (_descriptorsChangedListener != null)
                {
                    _descriptorsChangedListener();
                }
            }
        }

        /// <summary>
        /// Removes child nodes. Called recursively.
        /// </summary>
        /// <param name="parentNode">The selected tree node.</param>
        private void RemoveChildNodes(TreeNode parentNode)
        {
            if (parentNode.Nodes.Count > 0)
            {
                // Each pass removes Nodes[0], which shrinks the collection, so the loop ends once
                // every descendant leaf is gone.
                while (parentNode.Nodes.Count > 0)
                {
                    RemoveChildNodes(parentNode.Nodes[0]); // called recursively
                }
            }
            else
            {
                Remove(parentNode);
            }
        }

        /// <summary>
        /// Removes nodes whose child nodes have been completely stripped away.
        /// </summary>
        /// <param name="removeNode">The current node used for removal.</param>
        private void Remove(TreeNode removeNode)
        {
            // Walks upward while the parent has this node as its only child, removing each node so
            // that no empty group is left. Example: removing leaf C under A.B, where A also holds
            // D, removes C, then stops at A, which has two children, and removes B.
            TreeNode parentNode = removeNode.Parent;
            while (parentNode != null && parentNode.Nodes.Count == 1)
            {
                RemoveDescriptor(removeNode);
                removeNode.Remove();
                removeNode = parentNode;
                parentNode = removeNode.Parent;
            }

            // The last node reached is removed as well, together with its descriptor.
            RemoveDescriptor(removeNode);
            removeNode.Remove();
            NotifyDataChanged();
        }

        /// <summary>
        /// Removes the specified descriptor from the descriptors list.
        /// </summary>
        /// <param name="removeNode">The node to be removed.</param>
        private void RemoveDescriptor(TreeNode removeNode)
        {
            // Only nodes tagged with a SpecItemDescriptor have a dictionary entry to remove; plain
            // group nodes are just detached.
            if (removeNode.Tag is SpecItemDescriptor)
            {
                _sidSpecDocument.ComputedParamDescriptors.Remove(((SpecItemDescriptor)removeNode.Tag).Name);
            }
        }

        #region Item Removed Listeners

        private void NotifyItemRemovedListeners(string itemName)
        {
            for (int i = 0; i < _itemRemovedListeners.Count; i++)
            {
                _itemRemovedListeners[i].Invoke(itemName);
            }
        }

        public void AddItemRemovedListener(ItemRemovedListener listener)
        {
            _itemRemovedListeners.Add(listener);
        }

        public void RemoveItemRemovedListener(ItemRemovedListener listener)
        {
            _itemRemovedListeners.Remove(listener);
        }

        #endregion

        #region Item Remove Query Listeners

        /// <summary>
        /// Stops at the first listener that returns false, so later listeners are not asked. With
        /// no listeners the answer is true.
        /// </summary>
        private bool NotifyItemRemoveQueryListeners(string itemName)
        {
            for (int i = 0; i < _itemRemoveQueryListeners.Count; i++)
            {
                if (!_itemRemoveQueryListeners[i].Invoke(itemName))
                {
                    return false;
                }
            }

            return true;
        }

        public void AddItemRemoveQueryListener(ItemRemoveQueryListener listener)
        {
            _itemRemoveQueryListeners.Add(listener);
        }

        public void RemoveItemRemoveQueryListener(ItemRemoveQueryListener listener)
        {
            _itemRemoveQueryListeners.Remove(listener);
        }

        #endregion

        #endregion

        /// <summary>
        /// Gets the tree view used to display the collection of computed items.
        /// </summary>
        public TreeView GetItemTreeView()
        {
            // Exposes the concrete tree through its TreeView base type so callers can attach to
            // its events.
            return _delimitedNameTreeView;
        }

        /// <summary>
        /// Called when an item has been added to the document that would impact this
        /// collection of items.
        /// </summary>
        public void ItemAdded(Obtanix.Sid.IParameterDescriptor descriptor)
        {
            // Adds a node only; it neither inserts into ComputedParamDescriptors nor marks the
            // document changed.
            _delimitedNameTreeView.AddNode(descriptor, descriptor.Name);
        }

        /// <summary>
        /// Occurs when the item has been selected.
        /// </summary>
        private void _delimitedNameTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only nodes whose Tag is a ComputedParameterDescriptor are collected, so group nodes
            // in a mixed selection are ignored and the rest are edited together.
            List<ComputedParameterDescriptor> selectedObjects = new List<ComputedParameterDescriptor>();

            if (_delimitedNameTreeView.SelectedNodes.Count > 0)
            {
                ComputedParameterDescriptor itemDescriptor;
                foreach (TreeNode node in _delimitedNameTreeView.SelectedNodes)
                {
                    itemDescriptor = node.Tag as ComputedParameterDescriptor;
                    if (itemDescriptor != null)
                    {
                        selectedObjects.Add(itemDescriptor);
                    }
                }
            }

            // With nothing collected the grid is emptied rather than shown an empty array.
            _itemPropertyGrid.SelectedObjects = selectedObjects.Count > 0 ? selectedObjects.ToArray() : null;
        }

        /// <summary>
        /// Occurs when the data has been changed in the property grid.
        /// </summary>
        private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            NotifyDataChanged();          
            // Refresh redraws every value in the grid after the edit is committed.
            _itemPropertyGrid.Refresh();
        }

        /// <summary>
        /// Called after an item has been removed from the document.
        /// </summary>
        /// <param name="itemName">The name of the removed parameter</param>
        public void ItemRemoved(Obtanix.Sid.Descriptors.ParameterName itemName)
        {
            // For all computed items that references this item remove it.
            List<ComputedParameterDescriptor> computedDescriptorsToBeRemoved = new List<ComputedParameterDescriptor>();
            // Matches are gathered first and removed afterward, because removing entries while the
            // IDictionaryEnumerator is active would break the enumeration.
            IDictionaryEnumerator computedParamDescriptorsEnumerator = _sidSpecDocument.ComputedParamDescriptors.GetEnumerator();
            while (computedParamDescriptorsEnumerator.MoveNext())
            {
                ComputedParameterDescriptor computedParameterDescriptor = ((ComputedParameterDescriptor)computedParamDescriptorsEnumerator.Value);
                // Matching compares display names, so every computed item whose expression's
                // parameter has the same display name as the removed one is selected.
                if (computedParameterDescriptor.ExpressionDescriptor.ParameterName.DisplayName == itemName.DisplayName)
                {
                    computedDescriptorsToBeRemoved.Add(computedParameterDescriptor);
                }
            }

            foreach (ComputedParameterDescriptor computedParameterDescriptor in computedDescriptorsToBeRemoved)
            {
                _delimitedNameTreeView.RemoveNode(computedParameterDescriptor);
                _sidSpecDocument.ComputedParamDescriptors.Remove(computedParameterDescriptor.Name);
                // The dirty flag is raised only when something is removed, but the
                // descriptors-changed callback below runs either way.
                NotifyDataChanged();
            }

            if (_delimitedNameTreeView.SelectedNode == null)
            {
                _itemPropertyGrid.SelectedObject = null;
            }

            if (_descriptorsChangedListener != null)
            {
                _descriptorsChangedListener();
            }
        }

        #region Delegates

        public delegate void DescriptorsChangedListener();

        public delegate void ItemRemovedListener(string itemName);

        public delegate void ItemAddedListener(Obtanix.Sid.IParameterDescriptor descriptor);

        /// <summary>
        /// A false result vetoes the removal of the named item.
        /// </summary>
        public delegate bool ItemRemoveQueryListener(string itemName);

        #endregion
    }
}
