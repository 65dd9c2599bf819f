using Obtanix.DataAccess;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    /// <summary>
    /// The device path of the wizard: the device selector hands over the connected session.
    /// </summary>
    internal partial class SidBuildWizard
    {
        private void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _network = network;
            _session = (Obtanix.Servlink.ISession)session;
            // Exit removes these again.
            _session.Aborted += SessionAborted;
            _session.Reconnecting += DeviceReconnecting;
            _wizardUI.ShowReadyState();
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.SessionConnected]);
        }
    }
}
