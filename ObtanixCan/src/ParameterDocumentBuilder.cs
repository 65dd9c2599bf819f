/*
 * Gives each session's parameter document device settings backed by a SettingsSaver over the
 * document's parameter groups, with the factory in ApplicationProtocolFactory supplying the
 * parameter builder and save operation.
 */
using System.Collections;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Can
{
    /// <summary>
    /// Builds the parameter documents of a CAN network with the protocol factory the network chose
    /// when it connected; their settings are read and written through the same factory.
    /// </summary>
    internal class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        /// <summary>
        /// Read at each call rather than captured, so it must be set before a document is built; a
        /// null value makes CreateParameterDocument throw.
        /// </summary>
        public IApplicationProtocolFactory ApplicationProtocolFactory { get; set; }

        public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            return new ParameterDocument(toolDeviceToSpecificationsMap.ToolDevice, session, ApplicationProtocolFactory.ParameterBuilder,
                ApplicationProtocolFactory.CreateSaveValuesOperation, CreateDeviceSettings, NullChangeStatus.SINGLETON);
        }

        private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters,
                                                     IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, ISession session)
        {
            // The saver gets each dictionary's values, not its keys, along with the session and
            // the factory current at this call.
            var settingsSaver = new SettingsSaver(parameters.Values, arrayParameters.Values, lookupTableParameters.Values, logicManagerParameters.Values,
                structureParameters.Values, session, ApplicationProtocolFactory);
            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters, sidDocument, settingsSaver);
        }
    }
}
