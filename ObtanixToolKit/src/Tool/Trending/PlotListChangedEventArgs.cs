using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// What changed in a plot collection: the kind of change, the plot added, changed or removed,
    /// and for a change the plot before it. Given one plot (a removal), the plot is both.
    /// </summary>
    public class PlotListChangedEventArgs : EventArgs
    {
        public PlotListChangedEventArgs(ListChangedType listChangedType, Plot newPlot)
            : this(listChangedType, newPlot, newPlot)
        {
        }

        public PlotListChangedEventArgs(ListChangedType listChangedType, Plot newPlot, Plot oldPlot)
        {
            ListChangedType = listChangedType;
            NewPlot = newPlot;
            OldPlot = oldPlot;
        }

        public ListChangedType ListChangedType { get; private set; }

        public Plot NewPlot { get; private set; }

        public Plot OldPlot { get; private set; }
    }
}
