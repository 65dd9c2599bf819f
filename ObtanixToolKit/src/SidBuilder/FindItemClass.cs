/*
 * Runs a case-insensitive substring search over the text of every node in a tree view, moving
 * forward from the last match. The constructor flattens the tree once into a pre-order list and
 * runs the first search at once. Each FindNext resumes after the previous hit and selects the next
 * matching node, or shows an end-of-search message. Nodes added to the tree after construction are
 * not searched.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder
{
    public class FindItemClass
    {

        private readonly TreeView _treeView;
        private readonly string _findString;
        private readonly IWin32Window _owner;

        private ArrayList _allNodes = new ArrayList();
        /// <summary>
        /// Starts at -1 so that the first search begins with index 0.
        /// </summary>
        private int _lastFoundIndex = -1;

        public FindItemClass(TreeView treeView, string findString, IWin32Window owner)
        {
            _treeView = treeView;
            AddNodes(_treeView.Nodes);
            _findString = findString.ToLower();
            _owner = owner;
            
            FindNext();
        }

        private void AddNodes(TreeNodeCollection nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                _allNodes.Add(nodes[i]);

                if (nodes[i].Nodes.Count > 0)
                {
                    AddNodes(nodes[i].Nodes);
                }
            }
        }

        public void FindNext()
        {
            _treeView.Focus();
            if (_lastFoundIndex != _allNodes.Count)
            {
                int i = _lastFoundIndex;
                TreeNode node = null;
                // With 5 nodes and the last hit at 2, only indexes 3 and 4 are checked. When
                // nothing more matches, _lastFoundIndex is unchanged, so each later call rechecks
                // the same tail and shows the message again.
                while (i < _allNodes.Count - 1)
                {
                    i++;
                    node = (TreeNode)_allNodes[i];
                    if (node.Text.ToLower().IndexOf(_findString) != -1)
                    {
                        _lastFoundIndex = i;
                        _treeView.SelectedNode = node;
                        return;
                    }
                }
                MessageBox.Show(_owner, "Find reached the end of the file", "SID Builder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
