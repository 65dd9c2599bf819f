namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// A node of the generic settings editor's tree as a place search results lead to.
    /// </summary>
    public sealed class TreeNodeAdaptor : INavigationAdaptor
    {
        private readonly System.Windows.Forms.TreeNode _treeNode;

        public TreeNodeAdaptor(System.Windows.Forms.TreeNode treeNode)
        {
            _treeNode = treeNode;
        }

        public object NavigationObject
        {
            get { return _treeNode; }
        }

        /// <summary>
        /// The node's path from the tree's root, its parts joined by '.'.
        /// </summary>
        public string ObjectName
        {
            get { return _treeNode.FullPath.Replace(_treeNode.TreeView == null ? "\\" : _treeNode.TreeView.PathSeparator, "."); }
        }
    }
}
