/*
 * Panel that forwards service requests to its parent control, letting child controls reach
 * services offered further up.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
    public class LookupTablePanel : Panel, System.IServiceProvider
    {
        public LookupTablePanel()
        {

        }

        #region IServiceProvider Members

        public object GetService(System.Type serviceType)
        {
            // Returns null when the parent is missing or offers no services.
            if (this.Parent is System.IServiceProvider)
            {
                return ((System.IServiceProvider)this.Parent).GetService(serviceType);
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
