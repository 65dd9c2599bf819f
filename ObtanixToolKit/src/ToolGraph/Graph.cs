/*
 * Tracks whether a tree of nodes under one hidden root has changed. The graph listens to the
 * root's Changed event and sets a dirty flag unless notifications are being ignored. After
 * deserialization it resets the flag and subscribes again, and Dispose unsubscribes.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.ToolGraph
{
    [Serializable]
    public class Graph : IDisposable
    {
        private Node _rootNode;
        private bool _hasChanges;
        private bool _ignoreChangeNotification;

        public Graph()
        {
            _rootNode = new Node();
            _rootNode.Changed += new Node.ChangedDelegate(RootNodeChanged);
        }

        [OnDeserialized()]
        private void Deserialized(StreamingContext context)
        {
            // A freshly deserialized graph counts as unchanged, and the handler is attached again
            // so later edits set the flag.
            _hasChanges = false;
            _rootNode.Changed += new Node.ChangedDelegate(RootNodeChanged);
        }

        public void Dispose()
        {
            // A new delegate with the same target and method equals the attached one, so this
            // removes the handler.
            _rootNode.Changed -= new Node.ChangedDelegate(RootNodeChanged);
        }

        public IServiceProvider ServiceProvider
        {
            get { return _rootNode.ServiceProvider; }
            set { _rootNode.ServiceProvider = value; }
        }

        public void Add(Node node)
        {
            _rootNode.AddChild(node);
        }

        public void Remove(Node node)
        {
            _rootNode.RemoveChild(node);
        }

        public Node RootNode { get { return _rootNode; } }

        public bool HasChanges { get { return _hasChanges; } }

        public void ClearHasChanges()
        {
            _hasChanges = false;
        }

        public bool IgnoreChangeNotification
        {
            get { return _ignoreChangeNotification; }
            set { _ignoreChangeNotification = value; }
        }

        private void RootNodeChanged()
        {
            // While IgnoreChangeNotification is true, changes are dropped rather than queued, so
            // nothing becomes dirty when it is turned off again.
            if (!_ignoreChangeNotification)
            {
                _hasChanges = true;
            }
        }
    }
}
