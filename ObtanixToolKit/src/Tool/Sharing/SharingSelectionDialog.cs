/*
 * Shows a dialog with a tree of checkable items that an ISharingService fills and reads back
 * through the ISharingUI members. Each constructor stores either a control or a page and hands
 * this dialog to the service. Clicking OK passes the same subject to UpdateSharing. Every TreeNode
 * carries a TagData in its Tag, and the same data object may sit under several parents; checking
 * one copy checks every copy. Nodes are owner-drawn, so items marked not selectable get no
 * checkbox. Unchecking a Node that is shared at any level is refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Sharing
{
    public class SharingSelectionDialog : Form, ISharingUI
    {
        /// <summary>
        /// Pairs a tree item's payload with whether it gets a checkbox; every lookup in this dialog
        /// compares Data by reference.
        /// </summary>
        private class TagData
        {
            private object _data;
            private bool _selectable;

            public TagData( object data, bool selectable )
            {
                _data = data;
                _selectable = selectable;
            }

            public object Data
            {
                get
                {
                    return _data;
                }
            }

            public bool Selectable
            {
                get
                {
                    return _selectable;
                }
            }
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private System.Windows.Forms.Label label1;
        private Button _okButton;
        private TreeView _treeView;
        private Button _cancelButton;
        /// <summary>
        /// Exactly one of _control and _page is set, by whichever constructor ran. The OK handler
        /// picks the UpdateSharing overload by testing _control for null.
        /// </summary>
        private Control _control;
        private ISharingService _sharingService;
        private Page _page;
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer generated
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._treeView = new System.Windows.Forms.TreeView();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(373, 21);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select the containing pages, panels or parameter groups to share into.";
            // 
            // _okButton
            // 
            this._okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this._okButton.Location = new System.Drawing.Point(328, 381);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "&OK";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _treeView
            // 
            this._treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._treeView.CheckBoxes = true;
            this._treeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this._treeView.Location = new System.Drawing.Point(12, 33);
            this._treeView.Name = "_treeView";
            this._treeView.Size = new System.Drawing.Size(472, 335);
            this._treeView.TabIndex = 3;
            this._treeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this._treeView_BeforeCheck);
            this._treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this._treeView_AfterCheck);
            this._treeView.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this._treeView_DrawNode);
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(409, 381);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 4;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // SharingSelectionDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(496, 416);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._treeView);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SharingSelectionDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sharing";
            this.ResumeLayout(false);

        }

        public SharingSelectionDialog( Control control, ISharingService sharingService )
        {
            // The tree must exist before the service receives this dialog, because Add writes
            // straight into _treeView.
            InitializeComponent();
            Icon = Properties.Resources.SharingIcon;
            _control = control;
            _sharingService = sharingService;
            _sharingService.DisplaySharingContainers( _control, this );
        }

        public SharingSelectionDialog( Page page, ISharingService sharingService )
        {
            InitializeComponent();
            Icon = Properties.Resources.SharingIcon;
            _page = page;
            _sharingService = sharingService;
            _sharingService.DisplaySharingViews( _page, this );
            // Unlike the control constructor, this one expands every node after the service
            // returns, so all items start visible.
            _treeView.ExpandAll();
        }

        /// <summary>
        /// OK writes the check states back through the service before closing. Cancel only closes
        /// and never calls the service.
        /// </summary>
        private void _okButton_Click( object sender, EventArgs e )
        {
            if( _control != null )
            {
                _sharingService.UpdateSharing( _control, this );
            }
            else
            {
                _sharingService.UpdateSharing( _page, this );
            }
            Close();
        }

        private void _cancelButton_Click( object sender, EventArgs e )
        {
            this.Close();
        }

        /// <summary>
        /// With OwnerDrawAll the tree draws nothing itself, so this handler paints each row's
        /// dotted connector lines, its plus or minus image, its checkbox and its text. e.Bounds is
        /// the whole row, while e.Node.Bounds is only the label area.
        /// </summary>
        private void _treeView_DrawNode( object sender, DrawTreeNodeEventArgs e )
        {
            const int ImageWidth = 13;
            const int Indent = 10;
            const int Offset = 2;

            // width is 25, the distance from a label to its connector line. For a label at x 60
            // the line is at x 35 and the stub runs to 45. The checkbox fills 45 to 58 and the
            // text starts at 60.
            int width = Indent + ImageWidth + Offset;
            int halfNodeHeight = e.Bounds.Height/2;
            int left = e.Node.Bounds.Left;
            int top = e.Bounds.Top;
            int height = e.Bounds.Height;
            int nodeTop = e.Node.Bounds.Top;
            int nodeHeight = e.Node.Bounds.Height;
            int nodeWidth = e.Node.Bounds.Width;

            int start = left - width;

            using (Pen linePen = new Pen(Color.Gray))
            {
                linePen.DashStyle = DashStyle.Dot;
                e.Graphics.DrawLine( linePen, start,
                                    top + halfNodeHeight, start + Indent, top + halfNodeHeight );
                // The upper half of the vertical line joins a previous sibling or the parent. The
                // lower half runs down to the next sibling's row and is skipped for the last
                // child.
                if( e.Node.PrevNode != null || e.Node.Parent != null )
                {
                    e.Graphics.DrawLine( linePen, start, top,
                                        start, top + halfNodeHeight );
                }
                if( e.Node.NextNode != null )
                {
                    e.Graphics.DrawLine( linePen, start, top + halfNodeHeight,
                                        start, e.Node.NextNode.Bounds.Top );
                }
                if( e.Node.Nodes.Count > 0 )
                {
                    Image image = Properties.Resources.plus;
                    if( e.Node.IsExpanded )
                    {
                        image = Properties.Resources.minus;
                    }
                    // The expander image is centered on the connector line and on the row height.
                    // Both images are placed using the plus image's size.
                    e.Graphics.DrawImage( image,
                        start - Properties.Resources.plus.Width / 2,
                        top + ( height - Properties.Resources.plus.Height ) / 2 );
                }
                TreeNode parent = e.Node.Parent;
                int offs = Offset + ImageWidth + Indent;
                // Each ancestor that still has a later sibling needs its vertical line carried
                // through this row, at that ancestor's connector x, so its branch looks unbroken.
                while( parent != null )
                {
                    if( parent.NextNode != null )
                    {
                        e.Graphics.DrawLine( linePen, parent.Bounds.X - offs, top,
                            parent.Bounds.X - offs, top + height );
                    }

                    parent = parent.Parent;
                }
            }

            TagData tagData = e.Node.Tag as TagData;
            // Selectable rows get a checkbox in the 13-pixel slot left of the label. Other rows
            // shift the focus rectangle, highlight and text 15 pixels left into that slot, so no
            // gap remains.
            if( tagData.Selectable )
            {
                ButtonState buttonState = ButtonState.Normal;
                if (e.Node.Checked )
                {
                    buttonState = ButtonState.Checked;
                }
                ControlPaint.DrawCheckBox( e.Graphics, left - ImageWidth - Offset, top + ( height - ImageWidth ) / 2,
                                          ImageWidth, ImageWidth,
                                          buttonState );

                Color color = _treeView.ForeColor;
                if( e.Node.IsSelected )
                {
                    // The highlight is inset by one pixel, which leaves the focus rectangle's edge
                    // visible around it.
                    ControlPaint.DrawFocusRectangle( e.Graphics, e.Node.Bounds );
                    e.Graphics.FillRectangle( SystemBrushes.Highlight, new Rectangle( left + 1, nodeTop + 1, nodeWidth - 2, nodeHeight - 2 ) );
                    color = SystemColors.HighlightText;
                }

                using (Brush textBrush = new SolidBrush(color))
                {
                    e.Graphics.DrawString(e.Node.Text, _treeView.Font, textBrush, left, nodeTop);
                }
            }
            else
            {
                Color color = _treeView.ForeColor;
                if (e.Node.IsSelected)
                {
                    ControlPaint.DrawFocusRectangle( e.Graphics,
                        new Rectangle( e.Node.Bounds.X - ImageWidth - Offset, e.Node.Bounds.Y,
                                      e.Node.Bounds.Width, e.Node.Bounds.Height ) );
                    e.Graphics.FillRectangle( SystemBrushes.Highlight, new Rectangle(
                        left - ImageWidth - Offset + 1, nodeTop + 1, nodeWidth - 2, nodeHeight - 2 ) );
                    color = SystemColors.HighlightText;
                }
                using (Brush textBrush = new SolidBrush(color))
                {
                    e.Graphics.DrawString( e.Node.Text, _treeView.Font, textBrush,
                        left - ImageWidth - Offset, nodeTop );
                }
            }
        }

        private void _treeView_BeforeCheck( object sender, TreeViewCancelEventArgs e )
        {
            // Only unchecking is guarded. Checking always proceeds, as do items that are not
            // selectable or whose data is not a Node.
            if( !e.Node.Checked )
            {
                return;
            }
            TagData tag = e.Node.Tag as TagData;
            if( tag == null || !tag.Selectable )
            {
                return;
            }
            Node node = tag.Data as Node;
            if( node == null )
            {
                return;
            }
            if( node.IsSharedAtAnyLevel )
            {
                MessageBox.Show( this, "This component is within another shared component. You must unshare the other component first.", "Cannot Unshare",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
 
                // Cancelling leaves the box checked, and because AfterCheck then does not run, the
                // other copies keep their state too.
                e.Cancel = true;
            }
        }

        private void _treeView_AfterCheck( object sender, TreeViewEventArgs e )
        {
            TagData tag = e.Node.Tag as TagData;
            if( tag == null || !tag.Selectable )
            {
                return;
            }
            // Every node in the whole tree holding the same data object, e.Node included, is
            // brought to the new state. Setting Checked raises AfterCheck again for that node, and
            // the inequality test ends the recursion once all copies agree.
            TreeNode[] nodes = FindNodesInHierarchy( tag.Data, _treeView.Nodes );
            foreach( TreeNode node in nodes )
            {
                if( node.Checked != e.Node.Checked )
                {
                    node.Checked = e.Node.Checked;
                }
            }
        }

        #region ISharingUI implementation

        /// <summary>
        /// A null parent adds a top-level node with no duplicate check. Otherwise the child goes
        /// under every node that holds parent, skipping any parent node that already has data
        /// anywhere in its subtree. An unknown parent is ignored. dataName serves as both the node
        /// key and its text.
        /// </summary>
        public void Add( object data, string dataName, object parent, string parentName, bool selectable, bool selected )
        {
            if( parent == null )
            {
                TreeNode newChildNode = _treeView.Nodes.Add( dataName, dataName );
                TagData tagData = new TagData( data, selectable );
                // Checked is set while Tag is still null, so if the check events fire here, both
                // handlers return early and no other copies change.
                newChildNode.Checked = selected;
                newChildNode.Tag = tagData;
                if( selected )
                {
                    // Expanding the whole ancestor chain makes a preselected item visible when the
                    // dialog opens.
                    Expand( newChildNode );
                }
            }
            else
            {
                TreeNode[] parentNodes = FindNodesInHierarchy( parent, _treeView.Nodes );
                if( parentNodes.Length == 0 )
                {
                    return;
                }
                foreach( TreeNode parentNode in parentNodes )
                {
                    //don't add duplicates
                    TreeNode[] dataNodes = FindNodesInHierarchy( data, parentNode.Nodes );
                    if( dataNodes.Length == 0 )
                    {
                        TreeNode newChildNode = parentNode.Nodes.Add( dataName, dataName );
                        TagData tagData = new TagData( data, selectable );
                        newChildNode.Checked = selected;
                        if( selected )
                        {
                            Expand( newChildNode );
                        }
                        newChildNode.Tag = tagData;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every descendant of the first matching node in pre-order, not just its direct
        /// children, whose data is an IContainerControlDescriptor, mapped to its checked state. The
        /// first occurrence of a duplicate wins, and unknown data yields an empty dictionary.
        /// </summary>
        public IDictionary<IContainerControlDescriptor, bool> GetChildren( object data )
        {
            Dictionary<IContainerControlDescriptor, bool> childList = new Dictionary<IContainerControlDescriptor, bool>();
            TreeNode[] dataNodes = FindNodesInHierarchy( data, _treeView.Nodes );
            if( dataNodes.Length > 0 )
            {
                //note: we only expect one
                AddChildren( dataNodes[0], childList );
            }

            return childList;
        }

        /// <summary>
        /// Only top-level nodes are reported. Two root nodes holding the same object make
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        public IDictionary<object, bool> GetRootChildren()
        {
            Dictionary<object, bool> childList = new Dictionary<object, bool>();
            foreach( TreeNode node in _treeView.Nodes )
            {
                TagData data = (TagData) node.Tag;
                childList.Add( data.Data, node.Checked );
            }
            return childList;
        }

        #endregion

        #region Private

        /// <summary>
        /// Depth-first, pre-order search by reference equality. Nodes without a TagData never
        /// match, but their children are still searched.
        /// </summary>
        private TreeNode[] FindNodesInHierarchy( object data, TreeNodeCollection nodes )
        {
            List<TreeNode> matchingNodes = new List<TreeNode>();
            FindNodesInHierarchy( data, nodes, matchingNodes );
            return matchingNodes.ToArray();
        }

        private void FindNodesInHierarchy( object data, TreeNodeCollection nodes, List<TreeNode> matchingNodes )
        {
            foreach( TreeNode node in nodes )
            {
                TagData tag = node.Tag as TagData;
                if( tag != null )
                {
                    if( tag.Data == data )
                    {
                        matchingNodes.Add( node );
                    }
                }
                FindNodesInHierarchy( data, node.Nodes, matchingNodes );
            }
        }

        private void AddChildren( TreeNode node, Dictionary<IContainerControlDescriptor, bool> childList )
        {
            foreach( TreeNode child in node.Nodes )
            {
                TagData data = (TagData) child.Tag;
                IContainerControlDescriptor desc = data.Data as IContainerControlDescriptor;
                if( desc != null )
                {
                    if( !childList.ContainsKey( desc ) )
                    {
                        childList.Add( desc, child.Checked );
                    }
                }
                AddChildren( child, childList );
            }
        }

        /// <summary>
        /// Expands from the root down to node, since an expanded node stays hidden while any of its
        /// ancestors is collapsed.
        /// </summary>
        private void Expand( TreeNode node )
        {
            if( node.Parent != null )
            {
                Expand( node.Parent );
            }
            node.Expand();
        }

        #endregion
    }
}
