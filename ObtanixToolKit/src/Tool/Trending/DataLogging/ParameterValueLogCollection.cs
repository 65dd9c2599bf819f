/*
 * Presents one container node's children as a typed list of parameter value logs, keeping no items
 * of its own. Every read and change goes straight to that node, so the list and the node's
 * children always match. Serialization stores only the node, and the deserializing constructor
 * restores it. Reads cast each child to ParameterValueLog, so the node is expected to hold only
 * such logs.
 */
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    [Serializable]
    class ParameterValueLogCollection : IList<ParameterValueLog>, ISerializable
    {
        private readonly Node _containerNode = null;

        public ParameterValueLogCollection(Node containerNode)
        {
            _containerNode = containerNode;
        }

        #region ISerializable Members

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the container node is saved; the logs are saved as that node's children.
            info.AddValue("_containerNode", this._containerNode);
        }

        public ParameterValueLogCollection(SerializationInfo info, StreamingContext context)
        {
            this._containerNode = (Node)info.GetValue("_containerNode", typeof(Node));
        }

        #endregion

        /// <summary>
        /// Returns the first log with an equal name, or null if there is none.
        /// </summary>
        public ParameterValueLog GetLogWithName(ToolParameterName toolParameterName)
        {
            // foreach picks the public non-generic enumerator, casting each child as it is
            // reached; with duplicate names the earliest child wins.
            foreach (ParameterValueLog log in this)
            {
                if (log.ToolParameterName.Equals(toolParameterName))
                    return log;
            }

            return null;
        }

        public void Remove(ParameterValueLog item)
        {
            // Removing a log that is not in the list does nothing.
            if (!Contains(item)) 
                return;

            // Contains and IndexOf each search the children, so a present item is found twice
            // before it is removed.
            RemoveAt(IndexOf(item));
        }

        #region IList<ParameterValueLog> Members

        public int IndexOf(ParameterValueLog item)
        {
            return _containerNode.IndexOf(item);
        }

        public void Insert(int index, ParameterValueLog item)
        {
            // The node's InsertChild takes the item before the index, the opposite of IList order.
            _containerNode.InsertChild(item, index);
        }

        public void RemoveAt(int index)
        {
            _containerNode.RemoveChildAt(index);
        }

        /// <summary>
        /// The explicit indexer just forwards to the public one.
        /// </summary>
        ParameterValueLog IList<ParameterValueLog>.this[int index]
        {
            get { return this[index]; }
            set { this[index] = value; }
        }

        public ParameterValueLog this[int index]
        {
            get { return (ParameterValueLog)_containerNode.Children[index]; }
            // The setter writes into the child list directly rather than through AddChild or
            // InsertChild.
            set { _containerNode.Children[index] = value; }
        }

        #endregion

        #region ICollection<ParameterValueLog> Members

        public void Add(ParameterValueLog parameterValueLog)
        {
            _containerNode.AddChild(parameterValueLog);
        }

        public void Clear()
        {
            // Clearing empties the child list directly rather than calling RemoveChild for each
            // log.
            _containerNode.Children.Clear();
        }

        public int Count
        {
            get { return _containerNode.Children.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Contains(ParameterValueLog item)
        {
            return _containerNode.Children.Contains(item);
        }

        public void CopyTo(ParameterValueLog[] array, int arrayIndex)
        {
            _containerNode.Children.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Unlike the public Remove, this reports whether anything was removed: false when the item
        /// is absent, true after RemoveChild.
        /// </summary>
        bool ICollection<ParameterValueLog>.Remove(ParameterValueLog item)
        {
            if (!_containerNode.Children.Contains(item))
                return false;
            _containerNode.RemoveChild(item);
            return true;
        }

        #endregion

        #region IEnumerable<ParameterValueLog> Members

        /// <summary>
        /// Casting happens lazily, so a child of another type throws only when the enumeration
        /// reaches it.
        /// </summary>
        IEnumerator<ParameterValueLog> IEnumerable<ParameterValueLog>.GetEnumerator()
        {
            foreach (object child in _containerNode.Children)
                yield return (ParameterValueLog)child;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the node's own enumerator, which yields untyped children.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _containerNode.Children.GetEnumerator();
        }

        #endregion
    }
}
