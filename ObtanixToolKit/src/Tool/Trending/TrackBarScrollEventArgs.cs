/*
 * Carries the times before and after a HistoricalTrackBar value change, passed with its Scroll
 * event.
 */
using System;

namespace Obtanix.ToolKit.Tool.Trending
{
    public class TrackBarScrollEventArgs : EventArgs
    {
        DateTime _newValue;
        DateTime _oldValue;

        public TrackBarScrollEventArgs(DateTime oldValue, DateTime newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public DateTime NewValue
        {
            get { return _newValue; }
        }

        public DateTime OldValue
        {
            get { return _oldValue; }
        }
    }
}
