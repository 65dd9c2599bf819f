/*
 * Connects a tree view to a search UI. The constructor registers two callbacks with the UI: one
 * selects a tree node when a result is chosen, and one runs a search. A search escapes the typed
 * text so it matches literally and clears the shared result dictionary. It then walks the tree
 * depth-first and hands the dictionary back to the UI. For each node, the parameter descriptors in
 * its Tag are matched case-insensitively by display name and by the values the parameter document
 * reports.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Search
{
    public sealed class SearchGenericSettings
    {
        private readonly ISearchUI _searchUI;
        private readonly TreeView _treeView;
        private readonly ISearchableParameterDocument _parameterDocument;

        /// <summary>
        /// Holds one entry per matching node, keyed by a node adaptor. It is cleared at the start
        /// of each search, so the UI receives the same instance every time.
        /// </summary>
        private System.Collections.Generic.Dictionary<INavigationAdaptor, System.Collections.Generic.List<SearchResultItem>> _resultList = new System.Collections.Generic.Dictionary<INavigationAdaptor, System.Collections.Generic.List<SearchResultItem>>();

        public SearchGenericSettings(TreeView treeView, ISearchUI searchUI, ISearchableParameterDocument parameterDocument)
        {
            _treeView = treeView;
            _searchUI = searchUI;
            _parameterDocument = parameterDocument;
            _searchUI.Navigate(new Navigate(NavigateToPage));
            _searchUI.StartSearch(new StartSearch(this.StartSearch));
        }

        /// <summary>
        /// Navigation targets that are not a TreeNode are ignored.
        /// </summary>
        private void NavigateToPage(object targetNavigation)
        {
            if (targetNavigation is TreeNode)
            {
                _treeView.SelectedNode = (TreeNode)targetNavigation;
            }
        }

        private void StartSearch(string searchExpression)
        {
            // Escaping makes regex metacharacters literal, so "a.b" becomes "a\.b" and no longer
            // matches "axb".
            searchExpression = Regex.Escape(searchExpression);
            _resultList.Clear();

            ScanTree(searchExpression);
            _searchUI.SetSearchResults(_resultList);
        }

        /// <summary>
        /// Walks the root collection and recurses into children through the two-argument overload.
        /// </summary>
        private void ScanTree(string searchExpression)
        {
            System.Collections.IEnumerator Enumerator = _treeView.Nodes.GetEnumerator();

            while (Enumerator.MoveNext())
            {
                TreeNode parentNode = (TreeNode)Enumerator.Current;
                // Every node's Tag is expected to hold a non-null ArrayList of parameter
                // descriptors.
                CheckText(searchExpression, parentNode, (System.Collections.ArrayList)parentNode.Tag);

                if (parentNode.GetNodeCount(false) > 0)
                {
                    ScanTree(searchExpression, parentNode);
                }
            }
        }

        private void ScanTree(string searchExpression, TreeNode parentNode)
        {
            System.Collections.IEnumerator Enumerator = parentNode.Nodes.GetEnumerator();

            while (Enumerator.MoveNext())
            {
                TreeNode childNode = (TreeNode)Enumerator.Current;
                CheckText(searchExpression, childNode, (System.Collections.ArrayList)childNode.Tag);

                if (childNode.GetNodeCount(false) > 0)
                {
                    ScanTree(searchExpression, childNode);
                }
            }
        }

        /// <summary>
        /// Gathers name and value hits for all descriptors of one node into a single list. The node
        /// is recorded only when that list is non-empty.
        /// </summary>
        private void CheckText(string searchExpression, TreeNode parentNode, System.Collections.ArrayList paramDesciptorList)
        {
            if (paramDesciptorList.Count == 0 || parentNode == null)
            {
                return;
            }

            List<SearchResultItem> searchResultItems = new System.Collections.Generic.List<SearchResultItem>();

            foreach (IParameterDescriptor paramDescriptor in paramDesciptorList)
            {
                SearchResultItem searchResultItem = CheckText(searchExpression, paramDescriptor.Name.DisplayName);

                if (searchResultItem != null)
                {
                    searchResultItems.Add(searchResultItem);
                }

                // Value matching is delegated to the parameter document with the same escaped
                // pattern, and each returned string becomes its own result item.
                string[] searchResultStrings = _parameterDocument.SearchValue(searchExpression, RegexOptions.IgnoreCase, paramDescriptor.Name);

                foreach (string resultString in searchResultStrings)
                {
                    searchResultItems.Add(new SearchResultItem(false, resultString));
                }
            }

            if (searchResultItems.Count > 0)
            {
                _resultList.Add(new TreeNodeAdaptor(parentNode), searchResultItems);
            }
        }

        /// <summary>
        /// Returns null when the display name does not match, which tells the caller to skip it.
        /// </summary>
        private SearchResultItem CheckText(string searchExpression, string text)
        {
            SearchResultItem result = null;

            if (Regex.IsMatch(text, searchExpression, RegexOptions.IgnoreCase))
            {
                result = new SearchResultItem(false, text);
            }

            return result;
        }
    }
}
