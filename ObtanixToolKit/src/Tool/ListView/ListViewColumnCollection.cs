/*
 * Presents the column headers of a ViewColumnListView as a typed list of ViewColumn. Every
 * operation is forwarded to the list view's own ColumnHeaderCollection, and most changes then
 * raise ListChanged. Set rebuilds the whole list from an array, keeps only visible columns, and
 * restores their widths after adding them. The single-argument Add sizes a column to its header,
 * while the two-argument Add applies a given width. The indexer setter and CopyTo raise no
 * ListChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.ListView
{
    public class ListViewColumnCollection : IList<ViewColumn> 
    {
        public event ListChangedEventHandler ListChanged;
       
        /// <summary>
        /// This is the live column collection of the list view, and every member reads and writes
        /// it directly, so the wrapper keeps no list of its own.
        /// </summary>
        private System.Windows.Forms.ListView.ColumnHeaderCollection _columns;

        public ListViewColumnCollection(ViewColumnListView listView)
        {
            // The cast takes Columns from the WinForms ListView base type.
            _columns = ((System.Windows.Forms.ListView)listView).Columns;
        }

        /// <summary>
        /// Listeners get a Reset from Clear, one ItemAdded per visible column, then a final Reset.
        /// Example: A (visible, width 120), B (hidden), C (visible, width 80) leaves A and C at
        /// indices 0 and 1 with widths 120 and 80.
        /// </summary>
        public void Set(ViewColumn[] columns)
        {
            Clear();
            var widths = new List<int>();
            foreach (var column in columns)
            {
                if (column.Visible)
                {
                    // The width is captured before Add, because Add auto-resizes the column to its
                    // header and would overwrite this value.
                    widths.Add(column.Width);
                    Add(column);
                }
            }

            // Index i lines up with widths[i] because the list was emptied first and both were
            // filled in the same order.
            for (var i = 0; i < widths.Count; i++)
            {
                this[i].SuspendWidthChangedEvent(true);
                this[i].Width = widths[i];
                this[i].SuspendWidthChangedEvent(false);
            }

            SignalListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Unlike the single-argument Add, this applies the given width instead of auto-sizing, and
        /// it does not suspend width-changed events.
        /// </summary>
        public void Add(ViewColumn newColumn, int width)
        {
            var index = _columns.Add(newColumn);
            newColumn.Width = width;

            SignalListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        void SignalListChanged(ListChangedEventArgs e)
        {
            if (ListChanged != null)
                ListChanged(this, e);
        }

        #region IList Members

        public int IndexOf(ViewColumn column)
        {
            return _columns.IndexOf(column);
        }

        public void Insert(int index, ViewColumn column)
        {
            _columns.Insert(index, column);
            SignalListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        public void RemoveAt(int index)
        {
            _columns.RemoveAt(index);
            SignalListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        public ViewColumn this[int index]
        {
            // The cast requires every header in the collection to be a ViewColumn; any other
            // ColumnHeader gives an InvalidCastException.
            get { return (ViewColumn)_columns[index]; }
            // Replaces the entry by removing it and then inserting the new one at the same index;
            // no ListChanged event is raised.
            set
            {
                _columns.RemoveAt(index);
                _columns.Insert(index, value);
            }
        }

        #endregion

        #region ICollection Members

        public void Add(ViewColumn column)
        {
            var index = _columns.Add(column);
            column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

            SignalListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        public void Clear()
        {
            _columns.Clear();
            SignalListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public bool Contains(ViewColumn column)
        {
            return _columns.Contains(column);
        }

        /// <summary>
        /// Writes Count elements starting at arrayIndex, so the array needs that much room from
        /// that position.
        /// </summary>
        public void CopyTo(ViewColumn[] array, int arrayIndex)
        {
            for (var i = 0; i < _columns.Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns false without raising an event when the column is not in the list. The index is
        /// read before removal so that ItemDeleted can report where the column was. The width read
        /// before removal is assigned again afterwards, with width-changed events suspended.
        /// </summary>
        public bool Remove(ViewColumn column)
        {
            if (!Contains(column))
                return false;

            var restoreWidth = column.Width;
            var index=_columns.IndexOf(column);
            
            _columns.Remove(column);
            column.SuspendWidthChangedEvent(true);
            column.Width = restoreWidth;
            column.SuspendWidthChangedEvent(false);

            SignalListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));

            return true;            
        }

        #endregion

        #region IEnumerable<ViewColumn> Members

        /// <summary>
        /// Count is re-read on each step, so changes made during enumeration change what is
        /// yielded.
        /// </summary>
        public IEnumerator<ViewColumn> GetEnumerator()
        {
           for (var i = 0; i < _columns.Count; i++)
            {
                yield return (ViewColumn)_columns[i];
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
 
    }
}
