using System;
using System.Runtime.Serialization;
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

        public SwitchablePanel(string name)
        {
            _name = name;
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
