/*
 * Keeps a graph in which each node lists both its children and its parents, and every link is
 * stored on both ends. Adding or removing a link on one side calls the matching method on the
 * other node. The early return on an existing or absent link stops these mutual calls after one
 * round. Change and child-added notices travel up through parents, while parent-change notices
 * travel down. Only children are serialized, and parent lists are rebuilt when document
 * deserialization finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolGraph
{
	[Serializable]
	public class Node : ISerializable, IDisposable, IServiceProvider
	{
		public delegate void ChangedDelegate();
		public event ChangedDelegate Changed;

		private Collection<Node> _children;
		private Collection<Node> _parents;

		public Node()
		{
			_children = new Collection<Node>();
			_parents = new Collection<Node>();
		}

		public virtual void Dispose()
		{
			// Each RemoveChild call also drops the matching entry here through RemoveParent, so
			// the loop shrinks the list to empty; the children loop below works the same way.
			while (_parents.Count > 0)
			{
				_parents[0].RemoveChild(this);
			}

			while (_children.Count > 0)
			{
				this.RemoveChild(_children[0]);
			}
		}

        public Node(SerializationInfo info, StreamingContext context)
            : this()
		{
			if (info.Exists("_children"))
			{
				_children = (Collection<Node>)info.GetValue("_children", typeof(Collection<Node>));
			}

            // Parents are not stored, so they are rebuilt in DeserializationFinished, which is
            // subscribed only when the context carries a DocumentSerializationContext.
            DataAccess.DocumentSerializationContext serializationContext = context.Context as DataAccess.DocumentSerializationContext;

            if (serializationContext != null)
            {
                serializationContext.DeserializationFinished += DeserializationFinished;
            }
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (_children.Count > 0)
			{
				info.AddValue("_children", _children);
			}
		}

        private void DeserializationFinished(DataAccess.DocumentSerializationContext context)
        {
            foreach (Node child in _children)
            {
                // AddParent records this node and calls AddChild, which returns at once because
                // the child is already listed.
                child.AddParent(this);
            }
        }

		[Browsable(false)]
		public Collection<Node> Children
		{
			get
			{
				return _children;
			}
		}

		[Browsable(false)]
		public Collection<Node> Parents
		{
			get
			{
				return _parents;
			}
		}

		[Browsable(false)]
		public virtual IServiceProvider ServiceProvider { get; set; }

		/// <summary>
		/// Children are visited before the node itself, and a node reachable through two parents is
		/// visited once per path.
		/// </summary>
		public void ForEachNodeInGraph<T>(Action<T> nodeAction) where T : class
		{
			foreach (Node child in this._children)
			{
				child.ForEachNodeInGraph(nodeAction);
			}

			if (typeof(T).IsInstanceOfType(this))
			{
				nodeAction(this as T);
			}
		}

		public int IndexOf(Node child)
		{
			return _children.IndexOf(child);
		}

		public void AddChild(Node child)
		{
			if (_children.Any(node => node == child))
			{
				return;
			}

			// The child is listed here before AddParent runs, so AddParent's call back into
			// AddChild finds it and returns.
			_children.Add(child);
			child.AddParent(this);
			NotifyChildAdded(child);

			NotifyChanged();
		}

		internal void AddParent(Node parent)
		{
			if (_parents.Any(node => node == parent))
			{
				return;
			}

			this._parents.Add(parent);
			parent.AddChild(this);
			NotifyParentsChanged();
		}

		public Node InsertChild(Node child, int index)
		{
			if (_children.Any(node => node == child))
			{
				return child;
			}

			_children.Insert(index, child);
			child.AddParent(this);
			NotifyChildAdded(child);

			NotifyChanged();

			return child;
		}

		public void MoveChild(Node node, int destinationIndex)
		{
			// The insert happens before the removal, so both indexes allow for the extra copy. For
			// example, with children A,B,C, moving A to 2 gives insertIndex 3 and removeIndex 0,
			// so A,B,C,A becomes B,C,A. Parent links are not touched.
			int insertIndex = destinationIndex > _children.IndexOf(node) ? destinationIndex + 1 : destinationIndex;
			int removeIndex = destinationIndex > _children.IndexOf(node) ? _children.IndexOf(node) : _children.IndexOf(node) + 1;

			_children.Insert(insertIndex, node);

			_children.RemoveAt(removeIndex);

			NotifyChanged();
		}

		public void RemoveChild(Node child)
		{
			if (!_children.Any(node => node == child))
			{
				return;
			}

			_children.Remove(child);
			child.RemoveParent(this);
			NotifyChanged();
		}

		public void RemoveChildAt(int index)
		{
			// Changed is raised once inside RemoveChild and again here.
			this.RemoveChild(_children[index]);
			NotifyChanged();
		}

		public void ReplaceChild(Node child, Node replacement)
		{
			// Inserting at the child's index pushes the child one slot later, so once it is
			// removed the replacement sits where it was. If the replacement is already a child,
			// only the removal happens.
			int index = _children.IndexOf(child);

			this.InsertChild(replacement, index);
			this.RemoveChild(child);
		}

		protected virtual void RemoveParent(Node parent)
		{
			if (!_parents.Any(node => node == parent))
			{
				return;
			}

			this._parents.Remove(parent);
			parent.RemoveChild(this);
			NotifyParentsChanged();
		}

		public bool ChildrenEqual(Node otherNode)
		{
			if (otherNode.Children.Count != this.Children.Count)
			{
				return false;
			}
			for (int i = 0; i < Children.Count; i++)
			{
				if (this.Children[i] != otherNode.Children[i])
				{
					return false;
				}
			}
			return true;
		}

		public void NotifyChanged()
		{
			if (_parents != null)
			{
				// Each ancestor hears the change before this node's own Changed event fires, and
				// an ancestor reached by two paths is notified once per path.
				foreach (Node parent in _parents)
				{
					if (parent != null)
					{
						parent.NotifyChanged();
					}
				}
			}

			if (Changed != null)
			{
				Changed();
			}
		}

		public virtual void NotifyChildAdded(Node newChild)
		{
			if (_parents != null)
			{
				foreach (Node parent in _parents)
				{
					if (parent != null)
					{
						parent.NotifyChildAdded(newChild);
					}
				}
			}
		}

		public virtual void NotifyParentsChanged()
		{
			if (_children != null)
			{
				foreach (Node child in _children)
				{
					if (child != null)
					{
						child.NotifyParentsChanged();
					}
				}
			}
		}

		[Browsable(false)]
		public virtual bool ChildrenCanBeMoved
		{
			get { return false; }
		}

		[Browsable(false)]
		public bool IsShared
		{
			get
			{
				return _parents.Count > 1;
			}
		}

		[Browsable(false)]
		public bool IsSharedAtAnyLevel
		{
			get
			{
				if (_parents.Count == 0)
				{
					return false;
				}
				else
				{
					if (IsShared)
					{
						return true;
					}
					else
					{
						// Only the first parent's chain is followed, so sharing higher up through
						// another parent is not seen.
						return _parents[0].IsSharedAtAnyLevel;
					}
				}
			}
		}

		public object GetService(Type serviceType)
		{
			if (ServiceProvider != null)
			{
				object toReturn = ServiceProvider.GetService(serviceType);
				if (toReturn != null)
				{
					return toReturn;
				}
			}

			// The node's own provider wins. Otherwise the request climbs through first parents,
			// and a root with no result returns null.
			if (_parents.Count == 0)
			{
				return null;
			}
			else
			{
				return _parents[0].GetService(serviceType);
			}
		}

		public virtual void Specify(IGraphRenderer formatter)
		{
			formatter.RenderUnsupportedControl(this);
		}
	}
}
