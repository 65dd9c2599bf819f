namespace Obtanix.ToolKit.SidBuilder
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Properties;
    using Obtanix.ToolKit.SidBuilder.Specification;
    using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
    using EventStatusDescriptor = Obtanix.Sid.Descriptors.EventStatusDescriptor;

    /// <summary>
    ///     Description of GroupsPanel.
    /// </summary>
    internal class GroupsPanel : UserControl
    {
        #region Fields

        /// <summary>
        ///     Called when an item is dropped into the GroupsPanel.
        /// </summary>
        private ItemAddedListenerDelegate _itemAddedListener;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer _components;

        /// <summary>
        ///     The header label.
        /// </summary>
        private Label _headerLabel;

        /// <summary>
        ///     The property grid showing the selected items.
        /// </summary>
        private PropertyGrid _itemPropertyGrid;

        /// <summary>
        ///     The panel holding the tree and the buttons.
        /// </summary>
        private Panel _centerPanel;

        /// <summary>
        ///     The tree of groups and their parameters.
        /// </summary>
        private MultiSelectTreeView _groupsTreeView;

        /// <summary>
        ///     The remove button.
        /// </summary>
        private Button _removeButton;

        /// <summary>
        ///     The new group button.
        /// </summary>
        private Button _addButton;

        /// <summary>
        ///     The splitter between the tree and the property grid.
        /// </summary>
        private Splitter _groupsSplitter;

        /// <summary>
        ///     The spec file.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;

        /// <summary>
        ///     The image index for the normal closed folder icon
        /// </summary>
        private static int _closedFolderImageIndex = 0;

        /// <summary>
        ///     The image index for the open folder icon.
        /// </summary>
        private static int _openFolderImageIndex = 1;

        /// <summary>
        ///     The image index for the parameter icon.
        /// </summary>
        private static int _itemImageIndex = 2;

        #endregion

        #region Constructors and Finalizers

        /// <summary>
        ///     Initializes a new instance of the GroupsPanel class.
        /// </summary>
        public GroupsPanel()
        {
            this.InitializeComponent();

            // Create the image list for the tree
            this._groupsTreeView.ImageList = new ImageList();
            // The order of the images added here must match the static indices: closed folder 0,
            // open folder 1, parameter 2.
            this._groupsTreeView.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            this._groupsTreeView.ImageList.ImageSize = new Size(16, 16);
            this._groupsTreeView.ImageList.Images.Add(Resources.ClosedFolder);
            this._groupsTreeView.ImageList.Images.Add(Resources.OpenFolder);
            this._groupsTreeView.ImageList.Images.Add(Resources.BlueSquare);
        }

        #endregion

        #region Delegates

        /// <summary>
        ///     Represents the method that handles when a spec item is added.
        /// </summary>
        /// <param name="descriptor">
        ///     The descriptor of the added item.
        /// </param>
        /// <returns>
        ///     The descriptor to use for the added item.
        /// </returns>
        public delegate SpecItemDescriptor ItemAddedListenerDelegate(SpecItemDescriptor descriptor);

        #endregion

        #region Public Properties

        /// <summary>
        ///     Sets the method called when a parameter is dropped into a group.
        /// </summary>
        /// <value>
        ///     The item added listener.
        /// </value>
        public ItemAddedListenerDelegate ItemAddedListener
        {
            // The property is write-only; the drop handler calls the stored delegate directly.
            set
            {
                this._itemAddedListener = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Notifies GroupsPanel that an item was removed from the sid spec.
        /// </summary>
        /// <param name="itemName">
        ///     The name of the item that was removed.
        /// </param>
        /// <remarks>
        ///     Removes the item from each group that contains it.
        /// </remarks>
        public void ItemRemoved(ParameterName itemName)
        {
            // Each group node's children are checked against the removed name, through a copy
            // because matching children are removed.
            foreach (TreeNode node in this._groupsTreeView.Nodes)
            {
                foreach (TreeNode child in new ArrayList(node.Nodes))
                {
                    if (itemName.Equals(((SpecItemDescriptor)child.Tag).Name))
                    {
                        ((GroupDescriptor)node.Tag).ParameterNames.Remove(itemName);
                        child.Remove();
                    }
                }
            }

            // The spec is marked changed even if no group held the item.
            this.NotifyDataChanged();
        }

        /// <summary>
        ///     Determines if GroupsPanel can remove the item from the spec.
        /// </summary>
        /// <param name="itemName">
        ///     The name of the item to remove from the spec.
        /// </param>
        /// <returns>
        ///     True if it is ok to remove the item. False otherwise.
        /// </returns>
        /// <remarks>
        ///     None.
        /// </remarks>
        public bool IsOkToRemoveItem(ParameterName itemName)
        {
            // Groups never block removal of an item; a removed item is taken out of groups
            // afterwards by ItemRemoved.
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Initializes the GroupsPanel with a spec file.
        /// </summary>
        /// <param name="sidSpecDocument">
        ///     The spec file.
        /// </param>
        /// <param name="sidDocument">
        ///     The sid file.
        /// </param>
        public void Initialize(SidSpecDocument sidSpecDocument, ISidDocument sidDocument)
        {
            // Set the spec file
            this._sidSpecDocument = sidSpecDocument;
            
            // Clear the UI controls
            this._groupsTreeView.Nodes.Clear();
            this._itemPropertyGrid.SelectedObject = null;

            // Build the groups tree
            foreach (GroupDescriptor group in this._sidSpecDocument.GroupDescriptors.Values)
            {
                TreeNode groupNode = new TreeNode(group.Name);

                // Specify that the folder icons should be used
                groupNode.ImageIndex = _closedFolderImageIndex;
                // A selected group shows the open folder icon and an unselected one shows the
                // closed folder.
                groupNode.SelectedImageIndex = _openFolderImageIndex;

                groupNode.Tag = group;

                // Parameters with no surviving descriptor are collected here and removed only
                // after the loop, because removing them from group.ParameterNames while it is
                // being enumerated would invalidate the enumerator.
                ArrayList itemsToRemove = new ArrayList();

                foreach (ParameterName item in group.ParameterNames)
                {
                    SpecItemDescriptor itemDescriptor = null;

                    // Check if it is left over from a PropDictionary with no ParamDictionary.
                    if (sidDocument.ParameterDescriptors[item] != null)
                    {
                        itemDescriptor = this._sidSpecDocument.AllParameterDescriptors[item] as SpecItemDescriptor;
                    }

                    // Check if it is a computed parameter missing its expression definition
                    if (itemDescriptor == null)
                    {
                        // A computed parameter is kept only if the parameter named by its
                        // expression descriptor still exists in the sid document; otherwise it is
                        // treated as missing and dropped from the group.
                        SpecItemDescriptor computedParamDescriptor = this._sidSpecDocument.ComputedParamDescriptors[item] as SpecItemDescriptor;
                        if (computedParamDescriptor != null &&
                             computedParamDescriptor is ComputedParameterDescriptor)
                        {
                            if (sidDocument.ParameterDescriptors[((ComputedParameterDescriptor)computedParamDescriptor).ExpressionDescriptor.ParameterName] == null)
                            {
                                computedParamDescriptor = null;
                            }
                        }
                        itemDescriptor = computedParamDescriptor;
                    }

                    // Anything still null here belongs to neither kind, so the group is pruned on
                    // load and the specification can differ from what was read.
                    if (itemDescriptor != null)
                    {
                        // The node text uses the escaped name, while the Tag holds the descriptor
                        // that the grid edits.
                        TreeNode itemNode = new TreeNode(item.EscapedName);
                        groupNode.Nodes.Add(itemNode);

                        itemNode.Tag = itemDescriptor;

                        itemNode.ImageIndex = _itemImageIndex;
                        itemNode.SelectedImageIndex = _itemImageIndex;
                    }
                    else
                    {
                        // Mark the parameter for removal from the group.
                        itemsToRemove.Add(item);
                    }
                }

                // Do the actual removal.
                foreach (ParameterName item in itemsToRemove)
                {
                    // The group descriptor itself is changed here, so pruning carries over when
                    // the spec is saved.
                    group.ParameterNames.Remove(item);
                }

                this._groupsTreeView.Nodes.Add(groupNode);
            }

            // The first group is selected when there is one, so a drop has a target and the grid
            // shows something.
            if (this._groupsTreeView.Nodes.Count > 0)
            {
                this._groupsTreeView.SelectedNode = this._groupsTreeView.Nodes[0];
            }

            // Remove is enabled only when at least one group exists after loading.
            this._removeButton.Enabled = this._sidSpecDocument.GroupDescriptors.Count > 0;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._components != null)
                {
                    this._components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this._headerLabel = new Label();
            this._itemPropertyGrid = new PropertyGrid();
            this._centerPanel = new Panel();
            this._groupsTreeView = new MultiSelectTreeView();
            this._removeButton = new Button();
            this._addButton = new Button();
            this._groupsSplitter = new Splitter();
            this._centerPanel.SuspendLayout();
            this.SuspendLayout();

            // _headerLabel
            this._headerLabel.BackColor = SystemColors.ControlDark;
            this._headerLabel.Dock = DockStyle.Top;
            this._headerLabel.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this._headerLabel.ForeColor = SystemColors.Window;
            this._headerLabel.Location = new Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new Size(484, 25);
            this._headerLabel.TabIndex = 18;
            this._headerLabel.Text = "Groups";

            // _itemPropertyGrid
            this._itemPropertyGrid.Dock = DockStyle.Right;
            this._itemPropertyGrid.LineColor = SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new Point(284, 25);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = PropertySort.Categorized;
            this._itemPropertyGrid.Size = new Size(200, 339);
            this._itemPropertyGrid.TabIndex = 24;
            this._itemPropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);

            // _centerPanel
            this._centerPanel.Controls.Add(this._groupsTreeView);
            this._centerPanel.Controls.Add(this._removeButton);
            this._centerPanel.Controls.Add(this._addButton);
            this._centerPanel.Dock = DockStyle.Fill;
            this._centerPanel.Location = new Point(0, 25);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Size = new Size(284, 339);
            this._centerPanel.TabIndex = 25;

            // _groupsTreeView
            this._groupsTreeView.AllowDrop = true;
            this._groupsTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._groupsTreeView.HideSelection = false;
            this._groupsTreeView.Location = new Point(0, 1);
            this._groupsTreeView.Name = "_groupsTreeView";
            this._groupsTreeView.Size = new Size(284, 300);
            this._groupsTreeView.Sorted = true;
            this._groupsTreeView.TabIndex = 30;
            this._groupsTreeView.DragDrop += new DragEventHandler(this._groupsTreeView_DragDrop);
            this._groupsTreeView.AfterSelect += new TreeViewEventHandler(this._groupsTreeView_AfterSelect);
            this._groupsTreeView.DragEnter += new DragEventHandler(this._groupsTreeView_DragEnter);
            this._groupsTreeView.KeyDown += new KeyEventHandler(this._groupsTreeView_KeyDown);

            // _removeButton
            this._removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._removeButton.Enabled = false;
            this._removeButton.Location = new Point(88, 310);
            this._removeButton.Name = "_removeButton";
            this._removeButton.Size = new Size(72, 24);
            this._removeButton.TabIndex = 29;
            this._removeButton.Text = "Remove";
            this._removeButton.Click += new EventHandler(this._removeButton_Click);

            // _addButton
            this._addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._addButton.Location = new Point(8, 310);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new Size(72, 24);
            this._addButton.TabIndex = 28;
            this._addButton.Text = "New Group";
            this._addButton.Click += new EventHandler(this._addButton_Click);

            // _groupsSplitter
            this._groupsSplitter.Dock = DockStyle.Right;
            this._groupsSplitter.Location = new Point(281, 25);
            this._groupsSplitter.Name = "_groupsSplitter";
            this._groupsSplitter.Size = new Size(3, 339);
            this._groupsSplitter.TabIndex = 26;
            this._groupsSplitter.TabStop = false;

            // GroupsPanel
            this.Controls.Add(this._groupsSplitter);
            this.Controls.Add(this._centerPanel);
            this.Controls.Add(this._itemPropertyGrid);
            this.Controls.Add(this._headerLabel);
            this.Name = "GroupsPanel";
            this.Size = new Size(484, 364);
            this._centerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        ///     This method is called when a select change occurs.
        /// </summary>
        /// <param name="sender">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains any arguments specific to the event.
        /// </param>
        private void _groupsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Show the selected items unless more than one group is selected.
            ArrayList selectedObjects = new ArrayList();

            // Only group nodes are counted. Any number of parameter nodes can be shown together,
            // but two or more selected groups clear the property grid.
            int selectedObjectsCount = 0;
            foreach (TreeNode node in this._groupsTreeView.SelectedNodes)
            {
                if (node.Parent == null)
                {
                    // Group nodes are looked up by their text, so a node's text must stay equal to
                    // its key in GroupDescriptors.
                    selectedObjects.Add(this._sidSpecDocument.GroupDescriptors[node.Text]);
                    selectedObjectsCount++;
                }
                else
                {
                    selectedObjects.Add(node.Tag);
                }
            }

            // Example: one group and two parameters selected gives a count of 1, so all three are
            // shown; two groups selected gives null.
            this._itemPropertyGrid.SelectedObjects = selectedObjectsCount > 1 ? null : selectedObjects.ToArray();
        }

        /// <summary>
        ///     This method is called when the add button is pressed.
        /// </summary>
        /// <param name="sender">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains any arguments specific to the event.
        /// </param>
        private void _addButton_Click(object sender, EventArgs e)
        {
            // Create a new group
            int groupNameCount = this._groupsTreeView.Nodes.Count;

            // The search starts at the current group count and goes up until the name is unused.
            // With three groups it tries "Group 3", then "Group 4" and so on.
            string groupName = "Group " + groupNameCount;
            while (this._sidSpecDocument.GroupDescriptors.ContainsKey(groupName) == true)
            {
                groupNameCount++;
                groupName = "Group " + groupNameCount;
            }

            GroupDescriptor groupDescriptor = new GroupDescriptor(groupName, GroupDescriptor.GroupType.Normal, new List<ParameterName>());
            
            // The name is also the dictionary key, so the loop above keeps this Add from throwing
            // on a duplicate key.
            this._sidSpecDocument.GroupDescriptors.Add(groupName, groupDescriptor);

            TreeNode groupNode = new TreeNode(groupName);
            groupNode.Tag = groupDescriptor;

            this._groupsTreeView.Nodes.Add(groupNode);

            groupNode.ImageIndex = _closedFolderImageIndex;
            groupNode.SelectedImageIndex = _openFolderImageIndex;

            this._groupsTreeView.SelectedNode = groupNode;
            this._groupsTreeView.Select();
            // The new group guarantees at least one group exists, so this always enables the
            // button.
            this._removeButton.Enabled = this._sidSpecDocument.GroupDescriptors.Count > 0;

            this.NotifyDataChanged();
        }

        /// <summary>
        ///     Marks the spec file as changed.
        /// </summary>
        /// <remarks>
        ///     None.
        /// </remarks>
        private void NotifyDataChanged()
        {
            this._sidSpecDocument.HasChanged = true;
        }

        /// <summary>
        ///     This method is called when the remove button is pressed.
        /// </summary>
        /// <param name="sender">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains any arguments specific to the event.
        /// </param>
        private void _removeButton_Click(object sender, EventArgs e)
        {
            // The button and the Delete key share the same removal path.
            this.Remove();
        }

        /// <summary>
        ///     Removes the selected groups or parameters from the group definitions.
        /// </summary>
        /// <remarks>
        ///     None.
        /// </remarks>
        private void Remove()
        {
            // The selection is copied first because removing nodes changes SelectedNodes while the
            // loop runs.
            TreeNode[] selectedNodes = new TreeNode[this._groupsTreeView.SelectedNodes.Count];
            this._groupsTreeView.SelectedNodes.CopyTo(selectedNodes);
            
            foreach (TreeNode node in selectedNodes)
            {
                // The grid is cleared before each removal so it never keeps showing a descriptor
                // that has been taken out of the spec.
                this._itemPropertyGrid.SelectedObject = null;

                // A parameter node removes only its name from its parent group. A group node
                // removes the whole group by its key, which is its node text.
                if (node.Parent != null)
                {
                    ((GroupDescriptor)node.Parent.Tag).ParameterNames.Remove(((SpecItemDescriptor)node.Tag).Name);
                }
                else
                {
                    this._sidSpecDocument.GroupDescriptors.Remove(node.Text);
                }

                this._groupsTreeView.Nodes.Remove(node);
            }

            // The button stays enabled only while at least one group is left.
            this._removeButton.Enabled = this._sidSpecDocument.GroupDescriptors.Count > 0;

            this.NotifyDataChanged();
        }

        /// <summary>
        ///     This method is called when a the value of a property grid item has been changed.
        /// </summary>
        /// <param name="s">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains any arguments specific to the event.
        /// </param>
        /// <remarks>
        ///     A renamed group is checked for a duplicate name before it is stored.
        /// </remarks>
        private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only a rename of a group is handled specially. Other property edits, including edits
            // to parameters, just mark the spec as changed.
            if (e.ChangedItem.Label.Equals("Name") &&
                this._groupsTreeView.SelectedNodes[0].Parent == null)
            {
                GroupDescriptor group = (GroupDescriptor)this._groupsTreeView.SelectedNode.Tag;
                
                // Check for a duplicate name first
                if (this._sidSpecDocument.GroupDescriptors.ContainsKey(group.Name))
                {
                    MessageBox.Show(this, "Group name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    // Don't allow duplicate group name
                    group.Name = (string)e.OldValue;
                    // Refresh makes the grid show the restored old name.
                    this._itemPropertyGrid.Refresh();
                    return;
                }
                else
                {
                    // Update the tree with the new name and store the updated group
                    this._sidSpecDocument.GroupDescriptors.Remove((string)e.OldValue);
                    this._sidSpecDocument.GroupDescriptors.Add(group.Name, group);
                    // The tree text is updated too, because later lookups use the node text as the
                    // key.
                    this._groupsTreeView.SelectedNode.Text = (string)e.ChangedItem.Value;
                }
            }

            this.NotifyDataChanged();
        }

        /// <summary>
        ///     Called when data is dragged into the tree view.
        /// </summary>
        /// <param name="sender">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains the data being dragged.
        /// </param>
        private void _groupsTreeView_DragEnter(object sender, DragEventArgs e)
        {
            // If any dragged object is an EventStatusDescriptor, the whole drop is refused. Every
            // other payload is accepted as a copy.
            if (e.Data.GetDataPresent(typeof(ArrayList)))
            {
                ArrayList objects = (ArrayList)e.Data.GetData(typeof(ArrayList));

                foreach (object objectDef in objects)
                {
                    if (objectDef is EventStatusDescriptor)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }
            }

            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        ///     Called when an item is dropped into the tree view.
        /// </summary>
        /// <param name="sender">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains the data dropped.
        /// </param>
        private void _groupsTreeView_DragDrop(object sender, DragEventArgs e)
        {
            ArrayList objects = (ArrayList)e.Data.GetData(typeof(ArrayList));
            if (objects == null)
            {
                return;
            }

            // The drop goes to the group of the selected node, not to the node under the cursor. A
            // selected parameter redirects the drop to its parent group.
            TreeNode groupNode = this._groupsTreeView.SelectedNode;
            if (groupNode == null)
            {
                return;
            }

            if (this._groupsTreeView.SelectedNode.Parent != null)
            {
                groupNode = this._groupsTreeView.SelectedNode.Parent;
            }

            // This lookup also depends on node text matching the group's key.
            GroupDescriptor groupDescriptor = this._sidSpecDocument.GroupDescriptors[groupNode.Text];

            foreach (object obj in objects)
            {
                SpecItemDescriptor itemDescriptor;
                if (obj is ParameterDescriptor)
                {
                    // Raw parameter descriptors are wrapped and passed through the listener, and
                    // the descriptor it returns is the one used. The listener must be set before a
                    // ParameterDescriptor is dropped.
                    itemDescriptor = this._itemAddedListener(new SpecItemDescriptor((ParameterDescriptor)obj, this._sidSpecDocument));
                }
                else if (obj is SpecItemDescriptor)
                {
                    itemDescriptor = (SpecItemDescriptor)obj;
                }
                else
                {
                    // Objects of any other type are skipped without adding anything.
                    continue;
                }

                // Add the item to the groups parameter list
                if (itemDescriptor.Access == AccessType.None ||
                    itemDescriptor.Access == AccessType.ReadOnly ||
                    itemDescriptor.Access == AccessType.WriteOnly)
                {
                    // Change access to match the normal group list.
                    itemDescriptor.Access = AccessType.ReadWrite;
                }

                groupDescriptor.ParameterNames.Add(itemDescriptor.Name);

                // Add the node to the tree
                TreeNode itemNode = new TreeNode(itemDescriptor.Name.DisplayName);
                groupNode.Nodes.Add(itemNode);

                // Assign the default tree image to parameter nodes
                itemNode.ImageIndex = _itemImageIndex;
                itemNode.SelectedImageIndex = _itemImageIndex;
                itemNode.Tag = itemDescriptor;
            }

            // The group is expanded so the newly added parameters are visible.
            groupNode.Expand();

            this.NotifyDataChanged();
        }

        /// <summary>
        ///     This method is called when a key is pressed down while the tree view has focus.
        /// </summary>
        /// <param name="sender">
        ///     The object that raised the event.
        /// </param>
        /// <param name="e">
        ///     Contains any arguments specific to the event.
        /// </param>
        private void _groupsTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes whatever is selected, just as the Remove button does.
            if (e.KeyCode == Keys.Delete)
            {
                this.Remove();
            }
        }

        #endregion
    }
}
