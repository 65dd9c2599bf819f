/*
 * Page view for settings that gives each instance its own ParameterDocumentUserRegistry and
 * supplies the null polling group to every registration. It forwards parameter document
 * availability changes from its callers to that registry.
 */
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using System.Windows.Forms;
using System.Media;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    public class SettingsPageView : PageView
    {
        public SettingsPageView() : base()
        {            
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
        }

        public SettingsPageView(IView view) :base(view)
        {
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
        }

        protected override ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupDelegate
        {
            get { return new ParameterDocumentUserRegistry.PollingGroupProviderDelegate(GetPollingGroup); }
        }

        private IParameterPollingGroup GetPollingGroup()
        {
            // Every request gets the shared null polling group, whichever user is registering.
            return NullParameterPollingGroup.Singleton;
        }

        public void NotifyParametersAvailable(IParameterDocument parameterDocument)
        {
            // The view learns of documents only through these two calls, which pass them straight
            // to the registry.
            ParameterDocumentUserRegistry.ParametersAvailable(parameterDocument);
        }

        public void NotifyParametersUnavailable(IParameterDocument parameterDocument)
        {
            ParameterDocumentUserRegistry.ParametersUnavailable(parameterDocument);
        }
    }
}
