/*
 * Holds the thresholds of a bar chart in a type-checked list and raises one ListChanged event for
 * additions, removals, clearing and edits inside a threshold. Add subscribes the collection to the
 * threshold's ThresholdChanged event, which ThresholdChanged forwards as an ItemChanged
 * notification, and Remove unsubscribes it. The CollectionBase hooks reject any value that is not
 * exactly a Threshold and report completed insertions, removals and clears.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
	public class ThresholdCollection : CollectionBase
	{
        public delegate void ThresholdListChangedEventHandler(object sender, ListChangedEventArgs e);

        private ThresholdListChangedEventHandler _onListChanged;

        public ThresholdCollection()
		{
        }

        public Threshold this[int index]
        {
            get
            {
                return (Threshold)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public event ThresholdListChangedEventHandler ListChanged
        {
            add
            {
                _onListChanged += value;
            }
            remove
            {
                _onListChanged -= value;
            }
        }

        public int Add(Threshold value)
        {
            // Subscribing here routes the threshold's own edits into this collection's
            // ListChanged; the ItemAdded notification itself comes from OnInsertComplete.
            value.ThresholdChanged += this.ThresholdChanged;
            return List.Add(value);
        }

        public int IndexOf(Threshold value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, Threshold value)
        {
            List.Insert(index, value);
        }

        public void Remove(Threshold value)
        {
            value.ThresholdChanged -= this.ThresholdChanged;
            List.Remove(value);
        }

        public bool Contains(Threshold value)
        {
            return (List.Contains(value));
        }

        internal void ThresholdChanged(Threshold threshold)
        {
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, threshold));
        }

        protected override void OnInsert(int index, object value)
        {
            // The type comparison is exact, so a subclass of Threshold is rejected too; a null
            // value throws NullReferenceException at GetType.
            if (value.GetType() != typeof(Threshold))
                throw new ArgumentException("value must be of type Threshold.", "value");
        }

        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != typeof(Threshold))
                throw new ArgumentException("value must be of type Threshold.", "value");
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (newValue.GetType() != typeof(Threshold))
                throw new ArgumentException("newValue must be of type Threshold.", "newValue");
        }

        protected override void OnValidate(object value)
        {
            if (value.GetType() != typeof(Threshold))
                throw new ArgumentException("value must be of type Threshold.", "value");
        }

        protected override void OnClearComplete()
        {
            // Clear reports a single Reset with no item rather than one deletion per threshold.
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, null));
            base.OnClearComplete();
        }

        protected override void OnInsertComplete(int index, object value)
        {
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, value));
            base.OnInsertComplete(index, value);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, value));
            base.OnRemoveComplete(index, value);
        }

        private void OnListChanged(ListChangedEventArgs ev)
        {
            if (this._onListChanged != null)
            {
                try
                {
                    // Exceptions from subscribers are caught and dropped, so a failing listener
                    // cannot abort the list operation that raised the notification.
                    this._onListChanged(this, ev);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Equality ignores order and checks only the total length and membership. For example, [a,
        /// a, b] equals [a, b, b], because both hold three items and every item of the first is
        /// found in the second.
        /// </summary>
        public override bool Equals(object obj)
        {
            ThresholdCollection other = obj as ThresholdCollection;

            if (other == null || List.Count != other.List.Count)
            {
                return false;
            }

            foreach (Threshold threshold in List)
            {
                if (!other.List.Contains(threshold))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            //this must be overridden because of the overridden Equals method.
            return base.GetHashCode();
        }
    }
}
