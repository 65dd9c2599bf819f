namespace Obtanix.ToolKit.Tool.Trending
{
	using System;
	using System.Collections.ObjectModel;
    using System.ComponentModel;

    using Obtanix.Sid;
    using Obtanix.Utility;

    /// <summary>
    /// A collection of plots.
    /// </summary>
    public class PlotCollection : Collection<Plot>
    {
        internal delegate void PlotListChangedEventHandler(object sender, PlotListChangedEventArgs e);

        private PlotListChangedEventHandler _onListChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotCollection"/> class.
        /// </summary>
        public PlotCollection()
            : base()
        {}

        #region Internal Properties

        /// <summary>
        /// Gets a value indicating whether any plots enabled.
        /// </summary>
        /// <value>True if any plots are enabled.  False if all plots are disabled.</value>
        internal bool AnyPlotsEnabled
        {
            get
            {
                foreach(Plot plot in this)
                {
                    // Only the Enabled state counts as enabled; any other state counts as
                    // disabled.
                    if(plot.State == DataLogging.ParameterValueLog.ParameterValueLogState.Enabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Internal Events

        internal event PlotListChangedEventHandler ListChanged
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

        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds all plots in the collection to this collection.
        /// </summary>
        /// <param name="other">The other.</param>
        internal void Add(PlotCollection other)
        {
            foreach(Plot plot in other)
            {
                this.Add(plot);
            }
        }

        /// <summary>
        /// Plotchanged method called from the plot's OnChange event.
        /// </summary>
        /// <param name="plot">The plot.</param>
        internal void PlotChanged(Plot plot)
        {
            // The plot is passed as both the new and old item because the same instance changed in
            // place.
            this.OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemChanged, plot, plot));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Clears all plots from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            foreach(Plot plot in this)
            {
                plot.PlotChanged -= this.PlotChanged;
            }
            base.ClearItems();
            this.OnListChanged(new PlotListChangedEventArgs(ListChangedType.Reset, null, null));
        }

        /// <summary>
        /// Inserts an item into the collection.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, Plot item)
        {
            base.InsertItem(index, item);
            // The collection subscribes to each inserted plot so that changes to a plot are
            // reported as ItemChanged on the list.
            item.PlotChanged += this.PlotChanged;

            this.OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemAdded, item, null));
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="index">The index.</param>
        protected override void RemoveItem(int index)
        {
            Plot item = this[index];
            base.RemoveItem(index);
            // Unsubscribing after removal stops a removed plot from still raising list events.
            item.PlotChanged -= this.PlotChanged;

            this.OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemDeleted, item));
        }

        /// <summary>
        /// Sets an item in the collection.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void SetItem(int index, Plot item)
        {
            // The replaced plot is unsubscribed, the new plot is subscribed, and the event reports
            // ItemChanged with the new and old items.
            Plot oldItem = this[index];
            base.SetItem(index, item);
            oldItem.PlotChanged -= this.PlotChanged;
            item.PlotChanged += this.PlotChanged;
            this.OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemChanged, item, oldItem));
        }

        #endregion

        void OnListChanged(PlotListChangedEventArgs ev)
        {
            if(_onListChanged != null)
            {
                // Exceptions from listeners are swallowed so a failing subscriber cannot break an
                // add, remove or clear.
                try
                {
                    _onListChanged(this, ev);
                }
                catch(System.Exception)
                { }
            }
        }

        public override bool Equals(object obj)
        {
            PlotCollection plotCollection = obj as PlotCollection;
            // Equality ignores order: two collections with equal counts match when every plot here
            // is contained in the other. Duplicates are not counted, so [a, a, b] equals [a, b,
            // b].
            if (plotCollection == null || this.Count != plotCollection.Count)
            {
                return false;
            }
            foreach (Plot plot in this)
            {
                if (!plotCollection.Contains(plot))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The hash code is the base identity hash, so collections that are Equal can still
            // hash differently.
            return base.GetHashCode();
        }
	}
}
