using System.Collections;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Tcp
{
    /// <summary>
    /// Builds parameter documents using whichever protocol factory TcpNetwork set last; that must
    /// happen before the first document is created.
    /// </summary>
    internal class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        private ITcpApplicationProtocolFactory _applicationProtocolFactory;
        
        public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            // Only Modbus non-volatile storage tracks changes; other protocols use the shared
            // no-op status.
            IChangeStatus parameterDocumentChangeStatus = NullChangeStatus.SINGLETON;
            if (session.SidDocument.NonVolatileProtocol == NonVolatileProtocolType.Modbus)
            {
                parameterDocumentChangeStatus = new ChangeStatus();
            }

            return new ParameterDocument(toolDeviceToSpecificationsMap.ToolDevice, session, _applicationProtocolFactory.ParameterBuilder,
                _applicationProtocolFactory.CreateSaveValuesOperation, CreateDeviceSettings, parameterDocumentChangeStatus);
        }
        
        public ITcpApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory; }
            set { _applicationProtocolFactory = value; }
        }

        /// <summary>
        /// Passed to ParameterDocument as a callback, so it reads the factory current at call time,
        /// not at document creation.
        /// </summary>
        private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, ISession session)
        {
            SettingsSaver settingsSaver = new SettingsSaver(
                parameters.Values,
                arrayParameters.Values,
                lookupTableParameters.Values,
                logicManagerParameters.Values,
                structureParameters.Values, 
                session, 
                _applicationProtocolFactory);

            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters, sidDocument, settingsSaver);
        }
    }
}
