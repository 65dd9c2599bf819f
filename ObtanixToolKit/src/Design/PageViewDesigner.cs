using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Root designer of a page view: the page designed takes only the components its page can
    /// hold (known by their control's type, or before they are made by the type the toolbox item
    /// names), and the tool's toolbox items placed on it put their rows in a parameter group.
    /// </summary>
    public class PageViewDesigner : DocumentDesigner
    {
        private Page Page
        {
            get { return ((PageView)Control).CurrentPage; }
        }

        public override bool CanParent(Control control)
        {
            return base.CanParent(control) && (Page == null || Page.CanParent(control.GetType().FullName));
        }

        protected override IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
        {
            if (Page != null && !Page.CanParent(tool.TypeName ?? string.Empty))
            {
                return new IComponent[0];
            }
            ToolKitToolboxItem toolKitItem = tool as ToolKitToolboxItem;
            if (toolKitItem != null)
            {
                toolKitItem.ControlDesigner = this;
            }
            return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
        }
    }
}
