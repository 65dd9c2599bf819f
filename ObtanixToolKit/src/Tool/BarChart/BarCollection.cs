using System;
using System.Collections;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Collection of Bar-objects. This collection subclasses CollectionBase to provide a
    /// collection of specific items, Bar. The collection is a fully featured collection,
    /// and can be enumerated, bound, edited etc.
    /// </summary>
    public class BarCollection : CollectionBase 
    {
        /// <summary>
        /// Used to notify listeners when this collection of Bar's changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void BarListChangedEventHandler(object sender, ListChangedEventArgs e);
        
        /// <summary>
        /// Handlers are called one by one through OnListChanged, where any exception they throw is
        /// swallowed.
        /// </summary>
        private BarListChangedEventHandler _onListChanged;

        /// <summary>
        /// Constructor. Creates a new, empty collection.
        /// </summary>
        public BarCollection() : base() 
        {
        }

        /// <summary>
        /// The default indexer for this collection.
        /// </summary>
        public Bar this[int index] 
        {
            get	
            {
                return (Bar)List[index];
            }
            set	
            {
                List[index] = value;
            }
        }

        public event BarListChangedEventHandler ListChanged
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

        /// <summary>
        /// Adds a Bar to the collection.
        /// </summary>
        /// <param name="value">An instance of a Bar</param>
        /// <returns>The index where the instance of a Bar was added.</returns>
        public int Add(Bar value) 
        {
            // Bars added with Add report their own edits as ItemChanged; bars put in by Insert or
            // the indexer are not subscribed.
            value.BarChanged += new Action<Bar>(BarChanged);
            return List.Add(value);
        }

        /// <summary>
        /// Retrieves the index of the specified Bar.
        /// </summary>
        /// <param name="value">An instance of a Bar</param>
        /// <returns>The index of that Bar.</returns>
        public int IndexOf(Bar value) 
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Inserts a Bar instance in the specified index.
        /// </summary>
        /// <param name="index">Index to insert Bar instance.</param>
        /// <param name="value">An instance of a Bar</param>
        public void Insert(int index, Bar value) 
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified instance from the collection.
        /// </summary>
        /// <param name="value">An instance of a Bar</param>
        public void Remove(Bar value) 
        {
            value.BarChanged -= new Action<Bar>(BarChanged);
            List.Remove(value);
        }

        /// <summary>
        /// Determines wether the instance of Bar is contained in the collections.
        /// </summary>
        /// <param name="value">An instance of a Bar</param>
        /// <returns>True if the Bar is in the collection, false if not.</returns>
        public bool Contains(Bar value) 
        {
            return List.Contains(value);
        }

        internal void BarChanged(Bar bar)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, bar));
        }

        protected override void OnInsert(int index, object value) 
        {
            // An exact type check: subclasses of Bar are refused as well.
            if (value.GetType() != typeof(Bar))
            {
                throw new ArgumentException("value must be of type Bar.", "value");
            }
        }

        protected override void OnRemove(int index, object value) 
        {
            if (value.GetType() != typeof(Bar))
            {
                throw new ArgumentException("value must be of type Bar.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue) 
        {
            if (newValue.GetType() != typeof(Bar))
            {
                throw new ArgumentException("newValue must be of type Bar.", "newValue");
            }
        }

        protected override void OnValidate(object value) 
        {
            if (value.GetType() != typeof(Bar)) 
            {
                throw new ArgumentException("value must be of type Bar.", "value");
            }
        }

        protected override void OnClearComplete()
        {
            // Clear does not unsubscribe the removed bars from BarChanged; only Remove does.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, null));
            base.OnClearComplete();
        }

        protected override void OnInsertComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, value));
            base.OnInsertComplete(index, value);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, value));
            base.OnRemoveComplete(index, value);
        }

        /// <summary>
        /// A failing listener cannot stop the collection change or the remaining work.
        /// </summary>
        private void OnListChanged(ListChangedEventArgs ev)
        {
            if (this._onListChanged != null)
            {
                try
                {
                    this._onListChanged(this, ev);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Equal when both hold the same number of bars and every bar here is found there; order is
        /// ignored, and duplicates are not counted exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            BarCollection bars = obj as BarCollection;
            if ((bars == null) || (List.Count != bars.List.Count))
            {
                return false;
            }
            foreach (Bar bar in List)
            {
                if (bars.List.Contains(bar) == false)
                {
                    return false;
                }
            }
            return true;
        }


        public override int GetHashCode()
        {
            // Falls back to reference hashing, so two collections that Equals calls equal can
            // still hash differently.
            return base.GetHashCode();
        }
    }
}
