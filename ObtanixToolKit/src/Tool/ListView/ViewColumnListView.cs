using System.Windows.Forms;
using System;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// This type contains custom  ListView control.
    /// </summary>
    public class ViewColumnListView : System.Windows.Forms.ListView
    {
        #region Private Fields

        // List of view columns
        private readonly ListViewColumnCollection _viewColumns = null;
        
        // The sort order of the list of view columns
        private SortOrder _sortOrder;

        // The last sorted ViewColumn
        private ViewColumn _sortColumn;

        /// <summary>
        /// A fresh, never-added header always has index -1, so this check never matches a real
        /// column.
        /// </summary>
        private ColumnHeader _lastColumnHeader = new ColumnHeader();

        #endregion

        /// <summary>
        /// Construct ViewColumnListView object.
        /// </summary>
        public ViewColumnListView()
        {
            this.AllowColumnReorder = true;
            this.FullRowSelect = true;
            this.HideSelection = false;
            this.View = View.Details;

            _viewColumns = new ListViewColumnCollection(this);
        }

        #region Public Properties

        /// <summary>
        /// Gets a collection of columns representing the columns listed for the ListView control.
        /// </summary>
        public new ListViewColumnCollection Columns 
        {
            get
            {
                return _viewColumns;
            }
        }

        /// <summary>
        /// Disabling the list also empties it, so items must be re-added after re-enabling.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;

                if (!base.Enabled)
                {
                    this.Items.Clear();
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add item to ListViewItem collection.
        /// </summary>
        /// <param name="newItem"></param>
        public void AddItem(ListViewItem newItem)
        {
            this.Items.Add(newItem);
            // Stripes depend on item indexes, so every add or remove repaints all rows.
            SetListViewItemsColors();
        }

        /// <summary>
        /// Remove item from the ListViewItem collection.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveItem(ListViewItem item)
        {
            this.Items.Remove(item);
            SetListViewItemsColors();
        }


        #endregion




        private void SetItemBackColor(ListViewItem item)
        {
            // Odd-indexed rows get the stripe colour; for example rows 1 and 3 are striped and
            // rows 0 and 2 use the window colour.
            if ((item.Index % 2) > 0)
            {
                System.Drawing.Color candidate = System.Drawing.SystemColors.ControlLightLight;
                // When ControlLightLight equals the window colour, the stripe would be invisible,
                // so the darker Control colour is used instead.
                if (candidate.ToArgb() == System.Drawing.SystemColors.Window.ToArgb())
                {
                    item.BackColor = System.Drawing.SystemColors.Control;
                }
                else
                {
                    item.BackColor = System.Drawing.SystemColors.ControlLightLight;
                }
            }
            else
            {
                item.BackColor = System.Drawing.SystemColors.Window;
            }
        }

        private void SetListViewItemsColors()
        {
            foreach (ListViewItem item in this.Items)
            {
                SetItemBackColor(item);
            }
        }

        /// <summary>
        /// Stripe colours come from system colours, so they are recomputed when the theme changes.
        /// </summary>
        protected override void OnSystemColorsChanged(EventArgs e)
        {
            SetListViewItemsColors();
            base.OnSystemColorsChanged(e);
        }



        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);

            if (e.Column == _lastColumnHeader.Index)
            {
                return;
            }
            
            // Set the sort order. If we clicked on same ViewColumn twice
            // in a row, reverse the sort order.
            if ((_sortOrder == SortOrder.Ascending) && (_sortColumn == _viewColumns[e.Column]))
            {
                _sortOrder = SortOrder.Descending;
            }
            else
            {
                _sortOrder = SortOrder.Ascending;
            }

            _sortColumn = _viewColumns[e.Column];
            // Setting the sorter re-sorts the items, which changes indexes, so stripes are
            // reapplied afterwards.
            ListViewItemSorter = new ListViewItemComparer(e.Column, _sortColumn, _sortOrder);
            SetListViewItemsColors();
        }
    }
}
