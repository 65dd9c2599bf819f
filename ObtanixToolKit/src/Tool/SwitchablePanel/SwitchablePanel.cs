using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    /// <summary>
    /// One of the panels of a switchable panel view: a named node whose children are the controls
    /// shown while the view's parameter selects this panel. Saved in tool files.
    /// </summary>
    [Serializable]
    public class SwitchablePanel : Node, ISerializable
    {
        private string _name;

        /// <summary>
        /// A control of the panel was added (through AddControl).
        /// </summary>
        [field: NonSerialized]
        public event Action<Control> ControlAdded;

        /// <summary>
        /// A control of the panel was removed (through RemoveControl).
        /// </summary>
        [field: NonSerialized]
        public event Action<Control> ControlRemoved;

        public SwitchablePanel(string name)
        {
            _name = name;
        }

        /// <summary>
        /// A panel of the same name with the controls of the other, copied or shared.
        /// </summary>
        private SwitchablePanel(SwitchablePanel other, bool isDeepCopy)
        {
            _name = other._name;
            foreach (IControlDescriptor control in other.Children)
            {
                AddChild(isDeepCopy ? (Node)control.DeepCopy() : (Node)control);
            }
        }

        protected SwitchablePanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _name = info.GetString("_name");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
        }

        public string Name
        {
            get { return _name; }
        }

        public SwitchablePanel DeepCopy()
        {
            return new SwitchablePanel(this, true);
        }

        /// <summary>
        /// A panel that shares the controls of this one.
        /// </summary>
        public Node ShallowCopy(Control control)
        {
            return new SwitchablePanel(this, false);
        }

        /// <summary>
        /// New controls for the panel's children, in their order.
        /// </summary>
        public Control[] GetContents(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            var controls = new Control[Children.Count];
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i] = ((IControlDescriptor)Children[i]).CreateControl(isInDesignMode, serviceProvider);
            }
            return controls;
        }

        /// <summary>
        /// The control's descriptor (its Tag) becomes a child; one already there is left.
        /// </summary>
        public void AddControl(Control control)
        {
            Node node = control.Tag as Node;
            if (node != null && !Children.Contains(node))
            {
                AddChild(node);
                ControlAdded?.Invoke(control);
            }
        }

        public void RemoveControl(Control control)
        {
            Node node = control.Tag as Node;
            if (node != null && Children.Contains(node))
            {
                RemoveChild(node);
                ControlRemoved?.Invoke(control);
            }
        }

        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var results = new List<SearchResultItem>();
            foreach (Node node in Children)
            {
                ISearchable searchable = node as ISearchable;
                if (searchable != null)
                {
                    results.AddRange(searchable.SearchText(searchExpression, options, parameterDocument));
                }
            }
            return results;
        }

        public override string ToString()
        {
            return _name;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderSwitchablePanel(_name);
        }
    }
}
