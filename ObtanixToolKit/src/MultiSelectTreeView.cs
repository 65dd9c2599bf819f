/*
 * Keeps its own list of selected nodes beside the TreeView's single SelectedNode and shows that
 * list by recoloring the nodes. OnBeforeSelect works out the new list for each click and assigns
 * it through SelectedNodes, whose setter clears the old highlight before marking the new one.
 * _lastNode holds the anchor that Shift ranges start from.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A tree view in which Ctrl+click adds or removes a node from the selection and Shift+click
    /// selects the visible nodes between the last selected node and the clicked one. SelectedNode
    /// stays the node clicked last.
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        private List<TreeNode> _selectedNodes = new List<TreeNode>();
        /// <summary>
        /// The anchor for Shift ranges: the node clicked last, unless that click was a Ctrl+click
        /// that removed a node.
        /// </summary>
        private TreeNode _lastNode;

        public List<TreeNode> SelectedNodes
        {
            get { return _selectedNodes; }
            set
            {
                // The old nodes are unmarked first, so nodes left out of the new list lose their
                // highlight; a null list becomes an empty one.
                Unmark(_selectedNodes);
                _selectedNodes = value ?? new List<TreeNode>();
                Mark(_selectedNodes);
            }
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            if (e.Cancel || e.Node == null)
                return;

            bool control = (ModifierKeys & Keys.Control) == Keys.Control;
            bool shift = (ModifierKeys & Keys.Shift) == Keys.Shift;
            // The selection is cancelled here, so SelectedNode and the anchor stay as they were.
            if (control && _selectedNodes.Contains(e.Node))
            {
                // A Ctrl+click on a selected node takes it out of the selection.
                e.Cancel = true;
                Unmark(new[] { e.Node });
                _selectedNodes.Remove(e.Node);
                return;
            }

            List<TreeNode> nodes = new List<TreeNode>();
            if (control)
            {
                nodes.AddRange(_selectedNodes);
                nodes.Add(e.Node);
            }
            else if (shift && _lastNode != null && _lastNode.TreeView == this)
            {
                nodes.AddRange(_selectedNodes);
                // With the anchor at Y=40 and the click at Y=100, the walk goes down through
                // NextVisibleNode, adding each node until it reaches the clicked one.
                bool down = _lastNode.Bounds.Y <= e.Node.Bounds.Y;
                for (TreeNode node = _lastNode; node != null; node = down ? node.NextVisibleNode : node.PrevVisibleNode)
                {
                    if (!nodes.Contains(node))
                        nodes.Add(node);
                    if (node == e.Node)
                        break;
                }
            }
            else
            {
                nodes.Add(e.Node);
            }
            SelectedNodes = nodes;
            _lastNode = e.Node;
        }

        private void Mark(IEnumerable<TreeNode> nodes)
        {
            foreach (TreeNode node in nodes)
            {
                node.BackColor = SystemColors.Highlight;
                node.ForeColor = SystemColors.HighlightText;
            }
        }

        private void Unmark(IEnumerable<TreeNode> nodes)
        {
            foreach (TreeNode node in nodes)
            {
                // This restores the tree's own colors, not any colors the node had before it was
                // marked.
                node.BackColor = BackColor;
                node.ForeColor = ForeColor;
            }
        }
    }
}
