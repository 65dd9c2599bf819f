/*
 * Keeps a list of reference lines and reports each change through one ListChanged event: adding,
 * removing, replacing or clearing lines raises it, and so does a change that a contained line
 * reports through its own ReferenceLineChanged event. The overridden Collection hooks subscribe
 * the collection to a line when it enters the list and unsubscribe it when it leaves, so only
 * lines still held are forwarded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    /// <summary>
    /// The reference lines of a gauge: a list that raises ListChanged when a line is added, removed
    /// or changed, or when the list is cleared.
    /// </summary>
    [Serializable]
    public class ReferenceLineCollection : Collection<ReferenceLine>
    {
        public delegate void ReferenceLineListChangedEventHandler(object sender, ListChangedEventArgs e);

        /// <summary>
        /// The subscribers are kept out of serialization, so a deserialized collection starts with
        /// no ListChanged handlers.
        /// </summary>
        [field: NonSerialized]
        public event ReferenceLineListChangedEventHandler ListChanged;

        protected override void InsertItem(int index, ReferenceLine item)
        {
            // The base insert runs first, so an index that Collection rejects throws before the
            // line is subscribed or any event is raised.
            base.InsertItem(index, item);
            item.ReferenceLineChanged += ReferenceLineChanged;
            // The event is raised after the list is updated, so handlers already see the new line
            // at its index.
            OnListChanged(ListChangedType.ItemAdded, item);
        }

        protected override void RemoveItem(int index)
        {
            // The line is read before the base removal, because afterwards the index no longer
            // refers to it.
            ReferenceLine item = this[index];
            item.ReferenceLineChanged -= ReferenceLineChanged;
            base.RemoveItem(index);
            OnListChanged(ListChangedType.ItemDeleted, item);
        }

        protected override void SetItem(int index, ReferenceLine item)
        {
            // The outgoing line is unsubscribed first, so setting the same line again leaves it
            // with exactly one handler.
            this[index].ReferenceLineChanged -= ReferenceLineChanged;
            base.SetItem(index, item);
            item.ReferenceLineChanged += ReferenceLineChanged;
            OnListChanged(ListChangedType.ItemChanged, item);
        }

        protected override void ClearItems()
        {
            // Every line is unsubscribed before the base clear, because afterwards the list no
            // longer holds them.
            foreach (ReferenceLine item in this)
            {
                item.ReferenceLineChanged -= ReferenceLineChanged;
            }
            base.ClearItems();
            // A reset concerns the whole list, so no line is passed.
            OnListChanged(ListChangedType.Reset, null);
        }

        private void ReferenceLineChanged(ReferenceLine line)
        {
            OnListChanged(ListChangedType.ItemChanged, line);
        }

        private void OnListChanged(ListChangedType type, ReferenceLine item)
        {
            // With no subscribers nothing is raised.
            ListChanged?.Invoke(this, new ListChangedEventArgs(type, item));
        }
    }

    /// <summary>
    /// What changed in a reference line list, and the line concerned (none on a reset).
    /// </summary>
    public class ListChangedEventArgs : EventArgs
    {
        public ListChangedEventArgs(ListChangedType type, ReferenceLine item)
        {
            ListChangedType = type;
            ReferenceLineItem = item;
        }

        public ListChangedType ListChangedType { get; }

        public ReferenceLine ReferenceLineItem { get; }
    }
}
