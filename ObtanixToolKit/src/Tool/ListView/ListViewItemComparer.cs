using System.Windows.Forms;
using System;
using System.Collections;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// This type implements the IComparer interface to sort ListViewItem objects.
    /// </summary>
    class ListViewItemComparer : IComparer
    {
        #region Private Fields

        private readonly int _lvColumnIndex;
        private readonly ViewColumn _viewColumn;
        private readonly SortOrder _sortOder;

        #endregion

        /// <summary>
        /// Construct a new ListViewItemComparer.
        /// </summary>
        /// <param name="lvColumnIndex">ListView column index to sort on.</param>
        /// <param name="viewColumn">ViewColumn object to use for comparison method.</param>
        /// <param name="sortOrder">The sort order.</param>
        public ListViewItemComparer(int lvColumnIndex, ViewColumn viewColumn, SortOrder sortOrder)
        {
            _lvColumnIndex = lvColumnIndex;
            _viewColumn = viewColumn;
            _sortOder = sortOrder;
        }

        #region IComparer Members

        /// <summary>
        /// Compare two ListViewItem objects.
        /// </summary>
        /// <param name="x">Item 1 to compare.</param>
        /// <param name="y">Item 2 to compare.</param>
        public int Compare(Object x, Object y)
        {
            // Since we re-use this class, we must make sure 
            //  we are sorting the correct column from the ListView
            string item1 = ((ListViewItem)x).SubItems[_lvColumnIndex].Text;
            string item2 = ((ListViewItem)y).SubItems[_lvColumnIndex].Text;

            if (_sortOder == SortOrder.Descending)
            {
                // Swapping the arguments keeps results correct even if Compare returns
                // int.MinValue, which negation would overflow.
                return _viewColumn.Compare(item2, item1);
            }
            else
            {
                return _viewColumn.Compare(item1, item2);
            }

        }

        #endregion
    }
}
