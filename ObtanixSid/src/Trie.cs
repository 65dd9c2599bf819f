using System;
using System.Collections.Generic;

namespace Obtanix.Sid
{
    /// <summary>
    /// Values stored under keys of several levels, such as the levels of parameter names, so that
    /// the values sharing a first level can be visited together.
    /// </summary>
    public class Trie<T>
    {
        private readonly List<KeyValuePair<string, Trie<T>>> _children = new List<KeyValuePair<string, Trie<T>>>();
        private bool _hasValue;
        private T _value;

        /// <summary>
        /// Throws ArgumentException when the key already holds a value.
        /// </summary>
        public void Add(string[] key, T value)
        {
            Trie<T> node = this;
            foreach (string level in key)
            {
                int index = node._children.FindIndex(child => child.Key == level);
                if (index < 0)
                {
                    node._children.Add(new KeyValuePair<string, Trie<T>>(level, new Trie<T>()));
                    index = node._children.Count - 1;
                }
                node = node._children[index].Value;
            }
            if (node._hasValue)
            {
                throw new ArgumentException("The key " + string.Join(".", key) + " already holds a value.");
            }
            node._hasValue = true;
            node._value = value;
        }

        /// <summary>
        /// Visits the levels in the order they were added. A level that holds a value is visited
        /// with it; a level with deeper levels is entered, its levels visited, and left.
        /// </summary>
        public void TraversePreOrder(Action<string> enter, Action<string, T> visit, Action<string> leave)
        {
            foreach (KeyValuePair<string, Trie<T>> child in _children)
            {
                if (child.Value._hasValue)
                {
                    visit(child.Key, child.Value._value);
                }
                if (child.Value._children.Count > 0)
                {
                    enter(child.Key);
                    child.Value.TraversePreOrder(enter, visit, leave);
                    leave(child.Key);
                }
            }
        }
    }
}
