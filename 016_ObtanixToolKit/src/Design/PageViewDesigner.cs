using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Root designer of a page view: the page designed takes only the controls its page can
    /// hold, and the tool's toolbox items placed on it put their rows in a parameter group.
    /// </summary>
    public class PageViewDesigner : DocumentDesigner
    {
        public override bool CanParent(Control control)
        {
            Page page = ((PageView)Control).CurrentPage;
            return base.CanParent(control) && (page == null || page.CanParent(control.GetType().FullName));
        }

        protected override IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
        {
            ToolKitToolboxItem toolKitItem = tool as ToolKitToolboxItem;
            if (toolKitItem != null)
            {
                toolKitItem.ControlDesigner = this;
            }
            return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
        }
    }
}
