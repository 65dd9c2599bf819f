/*
 * Carries the kind of list change and the affected item, which callers read as either a Bar or a
 * Threshold.
 */
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
    public class ListChangedEventArgs : EventArgs
    {
        private readonly ListChangedType _changeType;
        private readonly object _item;

        public ListChangedEventArgs(ListChangedType type, Object newItem)
        {
            _item = newItem;
            _changeType = type;

        }
        public Bar BarItem
        {
            get
            {
                // Returns null when the item is not a Bar, including when it is a Threshold or
                // null.
                return _item as Bar;
            }
        }

        public Threshold ThresholdItem
        {
            get
            {
                return _item as Threshold;
            }
        }

        public ListChangedType ListChangedType
        {
            get { return _changeType;}
        }
    }
}
