using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Designer of the rows of a parameter group: the group stacks its rows, so a row can't be moved
    /// and is sized in width only; the property grid shows what the row itself declares (parameter,
    /// identifier, units, ...) besides its size.
    /// </summary>
    internal class RowDesigner : ShareableControlDesigner
    {
        public override SelectionRules SelectionRules
        {
            get { return SelectionRules.Visible | SelectionRules.LeftSizeable | SelectionRules.RightSizeable; }
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            OwnPropertiesFilter.Apply(properties, Component, "Size", "Width");
            base.PostFilterProperties(properties);
        }
    }

    /// <summary>
    /// Designer of a function button: its own properties (function, text, colours, confirmation
    /// message) with its place and size; its smart tag shares it.
    /// </summary>
    internal class FunctionButtonDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get { return _actionLists ?? (_actionLists = new DesignerActionListCollection { new SharingActionList(Component) }); }
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            OwnPropertiesFilter.Apply(properties, Component, "Location", "Size", "Height", "Width", "Top", "Left");
            base.PostFilterProperties(properties);
        }
    }

    /// <summary>
    /// Designer of a parameter group: rows are put into it and moved within it; its smart tag
    /// shares it.
    /// </summary>
    internal class ParameterGroupDesigner : ShareableParentControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get { return _actionLists ?? (_actionLists = new DesignerActionListCollection { new SharingActionList(Component) }); }
        }
    }

    /// <summary>
    /// The smart tag that shares a component with other pages and containers.
    /// </summary>
    internal class SharingActionList : Design.DesignerActionListEx
    {
        public SharingActionList(IComponent component)
            : base(component)
        {
        }

        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection items = new DesignerActionItemCollection();
            AddSharingItem(items);
            return items;
        }
    }

    /// <summary>
    /// Keeps in a property grid only the properties a component's own (ToolKit) class declares
    /// and the given ones of the control classes it derives from.
    /// </summary>
    internal static class OwnPropertiesFilter
    {
        public static void Apply(IDictionary properties, IComponent component, params string[] kept)
        {
            ArrayList remove = new ArrayList();
            foreach (DictionaryEntry entry in properties)
            {
                PropertyDescriptor property = entry.Value as PropertyDescriptor;
                bool own = property != null && property.ComponentType.Assembly == component.GetType().Assembly;
                if (!own && System.Array.IndexOf(kept, (string)entry.Key) < 0)
                {
                    remove.Add(entry.Key);
                }
            }
            foreach (object key in remove)
            {
                properties.Remove(key);
            }
        }
    }
}
