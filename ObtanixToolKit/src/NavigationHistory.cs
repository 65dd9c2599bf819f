using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The pages visited, oldest first, and the one shown now. Visiting a page after going back
    /// drops the entries that were ahead; going back and forward moves along the list.
    /// </summary>
    public class NavigationHistory
    {
        private readonly List<IHistoryItem> _items = new List<IHistoryItem>();
        private int _current = -1;

        public event Action Changed;

        public IHistoryItem[] EntireHistory
        {
            get { return _items.ToArray(); }
        }

        public IHistoryItem Current
        {
            get { return _current < 0 ? null : _items[_current]; }
        }

        public bool CanGoBack
        {
            get { return _current > 0; }
        }

        public bool CanGoForward
        {
            get { return _current < _items.Count - 1; }
        }

        public void Add(IHistoryItem item)
        {
            _items.RemoveRange(_current + 1, _items.Count - _current - 1);
            _items.Add(item);
            _current = _items.Count - 1;
            Changed?.Invoke();
        }

        public IHistoryItem GoBack()
        {
            return CanGoBack ? MoveTo(_current - 1) : null;
        }

        public IHistoryItem GoForward()
        {
            return CanGoForward ? MoveTo(_current + 1) : null;
        }

        /// <summary>
        /// Makes an entry of the list the current one.
        /// </summary>
        public IHistoryItem GoTo(IHistoryItem item)
        {
            int index = _items.IndexOf(item);
            return index < 0 ? null : MoveTo(index);
        }

        /// <summary>
        /// Drops the entries for which the predicate holds (pages that are gone).
        /// </summary>
        public void Remove(Predicate<IHistoryItem> match)
        {
            IHistoryItem current = Current;
            if (_items.RemoveAll(match) == 0)
            {
                return;
            }
            _current = current == null ? -1 : _items.IndexOf(current);
            if (_current < 0)
            {
                _current = _items.Count - 1;
            }
            Changed?.Invoke();
        }

        public void Clear()
        {
            _items.Clear();
            _current = -1;
            Changed?.Invoke();
        }

        private IHistoryItem MoveTo(int index)
        {
            _current = index;
            Changed?.Invoke();
            return _items[index];
        }
    }
}
