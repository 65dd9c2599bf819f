using System.Collections.Generic;

namespace Obtanix.Utility
{
    /// <summary>
    /// A queue that hands out the item with the lowest priority number first; items of equal
    /// priority come out in the order they went in.
    /// </summary>
    public class PriorityQueue<T>
    {
        private readonly List<KeyValuePair<int, T>> _items = new List<KeyValuePair<int, T>>();

        public int Count => _items.Count;

        public void Enqueue(T item, int priority)
        {
            int index = _items.Count;
            while (index > 0 && _items[index - 1].Key > priority)
            {
                index--;
            }
            _items.Insert(index, new KeyValuePair<int, T>(priority, item));
        }

        /// <summary>
        /// Throws InvalidOperationException when the queue is empty.
        /// </summary>
        public T Dequeue()
        {
            if (_items.Count == 0)
            {
                throw new System.InvalidOperationException("The queue is empty.");
            }
            T item = _items[0].Value;
            _items.RemoveAt(0);
            return item;
        }

        /// <summary>
        /// Removes the first entry of the item; false when it is not queued.
        /// </summary>
        public bool Remove(T item)
        {
            int index = _items.FindIndex(entry => EqualityComparer<T>.Default.Equals(entry.Value, item));
            if (index < 0)
            {
                return false;
            }
            _items.RemoveAt(index);
            return true;
        }
    }
}
