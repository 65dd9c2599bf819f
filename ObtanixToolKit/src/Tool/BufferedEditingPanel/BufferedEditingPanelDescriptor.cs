/*
 * Holds the saved model of a buffered editing panel: its title, its bounds, and its child control
 * descriptors. CreateControl builds a panel from the descriptor and its children. In design mode
 * it also binds the panel's Title, Location and Size to the descriptor and listens for content
 * changes, so controls added to or removed from the panel are added to or removed from the
 * children. The bindings and handlers are removed when the panel is disposed, when the descriptor
 * is disposed, or when DeepCopy moves them to a copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.BufferedEditingPanel
{
    /// <summary>
    /// The saved model of a buffered editing panel: its title and bounds; the controls in it are
    /// its children. In design mode, controls put in or taken out of the panel are kept in step.
    /// </summary>
    [Serializable]
    internal class BufferedEditingPanelDescriptor : Node, IControlDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// The default 300×200 size matches the panel's own default size.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 300, 200);
        private LocalizedString _title = new LocalizedString("Buffered Editing");
        /// <summary>
        /// Has one entry per panel created in design mode; each entry holds the property bindings
        /// of that panel.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        public event PropertyChangedEventHandler PropertyChanged;

        public BufferedEditingPanelDescriptor()
        {
        }

        /// <summary>
        /// Copies the bounds, the title and deep copies of the children; bindings are not copied.
        /// </summary>
        private BufferedEditingPanelDescriptor(BufferedEditingPanelDescriptor other)
        {
            _bounds = other._bounds;
            _title = new LocalizedString(other._title);
            foreach (IControlDescriptor child in other.Children)
            {
                AddChild((Node)child.DeepCopy());
            }
        }

        protected BufferedEditingPanelDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keys must match those written by GetObjectData.
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _title = (LocalizedString)info.GetValue("_title", typeof(LocalizedString));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_title", _title);
        }

        /// <summary>
        /// Every panel still bound has its handlers removed and its bindings disposed before the
        /// dictionary is cleared.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                Unhook((BufferedEditingPanel)pair.Key);
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set { _bounds.Location = value; SignalPropertyChanged("Location"); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; SignalPropertyChanged("Size"); }
        }

        public LocalizedString Title
        {
            get { return _title; }
            set { _title = value; SignalPropertyChanged("Title"); }
        }

        /// <summary>
        /// Raises PropertyChanged for the bindings, then notifies the node of the change.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            NotifyChanged();
        }

        public IControlDescriptor DeepCopy()
        {
            return new BufferedEditingPanelDescriptor(this);
        }

        /// <summary>
        /// When the control is bound to this descriptor, its bindings are moved to the copy, so
        /// later design edits on the panel change the copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var copy = new BufferedEditingPanelDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings((BufferedEditingPanel)control);
                copy.AddBindings((BufferedEditingPanel)control);
            }
            return copy;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            // Initializing keeps the children added below from raising ContentAdded back into this
            // descriptor.
            var panel = new BufferedEditingPanel { Tag = this, Bounds = _bounds, Title = _title, Initializing = true };
            foreach (IControlDescriptor child in Children)
            {
                panel.AddControl(child.CreateControl(isInDesignMode, serviceProvider));
            }
            panel.Initializing = false;
            if (isInDesignMode)
            {
                AddBindings(panel);
            }
            return panel;
        }

        private void AddBindings(BufferedEditingPanel panel)
        {
            panel.Disposed += PanelDisposed;
            panel.ContentAdded += ContentAdded;
            panel.ContentRemoved += ContentRemoved;
            // Binds the properties Title, Location and Size between the descriptor and the panel.
            _bindings.Add(panel, new BindingCollection(this, panel, "Title", "Location", "Size"));
        }

        private void RemoveBindings(BufferedEditingPanel panel)
        {
            Unhook(panel);
            _bindings[panel].Dispose();
            _bindings.Remove(panel);
        }

        private void Unhook(BufferedEditingPanel panel)
        {
            panel.Disposed -= PanelDisposed;
            panel.ContentAdded -= ContentAdded;
            panel.ContentRemoved -= ContentRemoved;
        }

        /// <summary>
        /// Takes the node from the control's Tag. A control with no node, or one already among the
        /// children, is ignored.
        /// </summary>
        private void ContentAdded(Control control)
        {
            Node node = control.Tag as Node;
            if (node != null && !Children.Contains(node))
            {
                AddChild(node);
            }
        }

        private void ContentRemoved(Control control)
        {
            Node node = control.Tag as Node;
            if (node != null && Children.Contains(node))
            {
                RemoveChild(node);
            }
        }

        /// <summary>
        /// A disposed panel loses its handlers and bindings, so it is not kept in the dictionary.
        /// </summary>
        private void PanelDisposed(object sender, EventArgs e)
        {
            RemoveBindings((BufferedEditingPanel)sender);
        }
    }
}
