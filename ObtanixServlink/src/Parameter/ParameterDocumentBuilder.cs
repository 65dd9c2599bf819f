/*
 * Creates a ParameterDocument for the map's tool device, wiring in the factory's ParameterBuilder
 * and save-values operation and a NullChangeStatus. Device settings are not built here:
 * CreateDeviceSettings is handed to the document as a delegate. When invoked, it passes the
 * parameter dictionaries' values to a SettingsSaver bound to the same session and factory. It then
 * wraps the dictionaries, SID document and saver in DeviceSettings.
 */
using System.Collections;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Builds the parameter documents of a Servlink network with its protocol factory; their
    /// settings are read and written through the same factory.
    /// </summary>
    public class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        private readonly ApplicationProtocolFactory _applicationProtocolFactory;

        public ParameterDocumentBuilder(ApplicationProtocolFactory applicationProtocolFactory)
        {
            _applicationProtocolFactory = applicationProtocolFactory;
        }

        public IParameterDocument CreateParameterDocument(Obtanix.DataAccess.ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            // CreateDeviceSettings is passed as a method, not called, so settings exist only once
            // the document invokes it.
            return new ParameterDocument(toolDeviceToSpecificationsMap.ToolDevice, session, _applicationProtocolFactory.ParameterBuilder,
                _applicationProtocolFactory.CreateSaveValuesOperation, CreateDeviceSettings, NullChangeStatus.SINGLETON);
        }

        private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters,
                                                     IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, Obtanix.DataAccess.ISession session)
        {
            // The saver gets each dictionary's values only; DeviceSettings below gets the
            // dictionaries themselves.
            var settingsSaver = new SettingsSaver(parameters.Values, arrayParameters.Values, lookupTableParameters.Values, logicManagerParameters.Values,
                structureParameters.Values, session, _applicationProtocolFactory);
            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters, sidDocument, settingsSaver);
        }
    }
}
