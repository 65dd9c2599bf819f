/*
 * Guides the user through choosing a network, a device, an optional SID file and any login, by
 * answering requests from a DeviceBuilder built and started in the constructor. Each builder event
 * (network selection, SID document, device selection, reconnecting, security login, credentials)
 * switches the wizard to a matching panel, and the Next button sends the user's choice back
 * through one of the builder's Continue methods. The panels, the network panel controller and the
 * networks handed over by the builder are kept in fields so that Next, the status handlers and
 * Dispose can reach them. Dispose unhooks the Next handler and each network's status handler, then
 * disposes the builder and the panels that were created.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// An object that interfaces with the user and guides them through
    /// the device selection and login process.
    /// </summary>
    public class DeviceSelector : IDisposable
    {
        private ProgressPanel _progressPanel;
        
        /// <summary>
        /// Shared wizard host: its CurrentPanel decides what Next does, and the panel and button
        /// state set here is what the user sees.
        /// </summary>
        private IWizardUI _wizardUI;

        private DeviceSelectionPanel _deviceSelectionPanel = null;
        private NetworkSelectionPanel _networkSelectionPanel = null;
        /// <summary>
        /// Created only when the builder asks for network selection; until then it is null, which
        /// NetworkStatusChanged and the NetworkSelectionEnabled setter check for.
        /// </summary>
        private NetworkSelectionPanelController _networkSelectionPanelController = null;
		private readonly ISynchronizeInvoke _synchronizer;
		private SidSelectionPanel _sidSelectionPanel;
        private bool _loadingApplication;
		private readonly DeviceBuilder _deviceBuilder;
		private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Set by RequestForNetworkSelection; Dispose unhooks each network's StatusChanged handler
        /// and disposes each network.
        /// </summary>
        private NetworkCollection _networks;
        /// <summary>
        /// Remembers the first device that asked for credentials, so a second, different device can
        /// be refused.
        /// </summary>
        private PreconnectionSecurityLogin _preconnectionSecurityLogin;
        private Action<string> _failed;
        /// <summary>
        /// Starts true and holds the latest value even while no controller exists;
        /// RequestForNetworkSelection applies it once the controller is made.
        /// </summary>
        private bool _networkSelectionEnabled = true;

        /// <summary>
        /// Creates a new DeviceSelector object.
        /// </summary>
        /// <param name="network">The Network to connect with.</param>
        /// <param name="loadingApplication">True if this device selector is being used for 
        /// selection of a live device to which to upload an application, false if this device 
        /// selector is being used for some other reason.</param>
        /// <param name="wizardUI">A wizard UI object for this selector to talk to.</param>
        /// <param name="progressPanel">A UserControl that will show the progress of the search.</param>
        /// <param name="provideParameters">A value passed on to the device builder indicating whether parameters should be provided.</param>
        /// <param name="serviceProvider">A service provider.</param>
        /// <param name="finished">A delegate to invoke when the task is finished.</param>
        /// <param name="failed">A delegate to invoke when the task fails to complete.</param>
        /// <param name="synchronizer">A method synchronizer.</param>
        public DeviceSelector(INetwork network, bool loadingApplication, IWizardUI wizardUI, 
            ProgressPanel progressPanel, bool provideParameters, IServiceProvider serviceProvider, 
			DeviceBuilder.DeviceBuilderFinishedDelegate finished, Action<string> failed, ISynchronizeInvoke synchronizer)
        {
            _wizardUI = wizardUI;
            _progressPanel = progressPanel;
            _loadingApplication = loadingApplication;
            _serviceProvider = serviceProvider;
            _failed = failed;
			_synchronizer = synchronizer;

            // Next is the single path by which network and device choices reach the builder.
            _wizardUI.NextButtonClicked += NextButtonClicked;

			_deviceBuilder = new DeviceBuilder(network, provideParameters, finished, failed, _serviceProvider, synchronizer);
			_deviceBuilder.RequestForNetworkSelection += RequestForNetworkSelection;
			_deviceBuilder.RequestForSidDocument += RequestForSidDocument;
			_deviceBuilder.RequestToSelectDevice += RequestToSelectDevice;
			_deviceBuilder.DeviceReconnecting += DeviceReconnecting;
			_deviceBuilder.RequestForSecurityLogin += RequestForSecurityLogin;
            _deviceBuilder.CredentialsRequested += GetConnectionCredentials;
            // Started last, so every builder event already has its handler attached.
            _deviceBuilder.Build();
        }

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= NextButtonClicked;
			
            if (_networks != null)
            {
                foreach (INetwork n in _networks)
                {
                    n.StatusChanged -= NetworkStatusChanged;
                    n.Dispose();
                }

                _networks = null;
            }

			_deviceBuilder.Dispose();
            
			if (_deviceSelectionPanel != null) 
			{
				_deviceSelectionPanel.Dispose();
				_deviceSelectionPanel = null;
			}

            if (_networkSelectionPanelController != null)
            {
                _networkSelectionPanelController.ConnectionAllowedChanged -= _networkSelectionPanelController_ConnectionAllowedChanged;
                _networkSelectionPanelController.Dispose();
                _networkSelectionPanelController = null;
            }

            if (_networkSelectionPanel != null)
            {
                _networkSelectionPanel.Dispose();
                _networkSelectionPanel = null;
            }
        }

		public void ClearPreviouslyUsedDeviceNetworkId()
		{
			// Null means the builder has no remembered device network id; NextButtonClicked sets
			// it each time a device is chosen.
			_deviceBuilder.PreviouslyUsedDeviceNetworkId = null;
		}

        private void ShowError(string message)
        {
            _wizardUI.ShowMessageBox(message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Which builder step runs depends only on the panel being shown; on any other panel Next
        /// does nothing here.
        /// </summary>
        private void NextButtonClicked(object sender, EventArgs e)
        {
            if (_wizardUI.CurrentPanel == _networkSelectionPanel)
            {
                // Next stays disabled while connecting, so a second click cannot start another
                // connection.
                _wizardUI.NextButtonEnabled = false;
                _progressPanel.HeaderMessage = "Connecting on " + _networkSelectionPanelController.SelectedNetwork.ToString() + ".";
                _wizardUI.SwitchPanel(_progressPanel, "Connecting", "Connecting to device.");
                _progressPanel.Message = "Connecting...";
                _deviceBuilder.ContinueWithNetwork(_networkSelectionPanelController.SelectedNetwork);
            }
            else if (_wizardUI.CurrentPanel == _deviceSelectionPanel)
            {
				// Stored before continuing, so the builder holds the network id of the device that
				// was chosen.
				_deviceBuilder.PreviouslyUsedDeviceNetworkId = _deviceSelectionPanel.SelectedDevice.Session.DeviceNetworkId;
                DeviceSelected(_deviceSelectionPanel.SelectedDevice);
            }
        }

		private void RequestForNetworkSelection(NetworkCollection networks)
		{
            _networks = networks;

            // Status changes of every offered network are watched, but NetworkStatusChanged acts
            // only on the selected one.
            foreach (INetwork n in _networks)
            {
                n.StatusChanged += NetworkStatusChanged;
            }

			_wizardUI.NextButtonEnabled = false;
			_wizardUI.CancelButtonEnabled = true;
			InitializeNetworkSelectionPanel();
			_wizardUI.SwitchPanel(_networkSelectionPanel, "Network Selection", "Select the network to connect with.");
			// Set once the panel is shown: it tells whether Next may connect on the network picked.
			_networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
			_wizardUI.ShowReadyState();
		}

        private void InitializeNetworkSelectionPanel()
        {
            _networkSelectionPanel = new NetworkSelectionPanel();
            _networkSelectionPanelController = 
                new NetworkSelectionPanelController(_networkSelectionPanel, _networks, _loadingApplication);    
            _networkSelectionPanelController.ConnectionAllowedChanged += _networkSelectionPanelController_ConnectionAllowedChanged;
        }

        private void _networkSelectionPanelController_ConnectionAllowedChanged(bool allowConnection)
        {
            // Ignored on other panels, so a late status change cannot turn Next on while a
            // different step is showing.
            if (_wizardUI.CurrentPanel == _networkSelectionPanel)
            {
                _wizardUI.NextButtonEnabled = allowConnection;
            }
        }

        /// <summary>
        /// Only one secure device is allowed per selector: a request for a different session
        /// identifier fails the whole task and shows no prompt, while a repeat request for the same
        /// identifier prompts again with a new login object.
        /// </summary>
        private void GetConnectionCredentials(ISession session, Action<AccountBasedSecurityCredentials> credentialSupplied)
        {
            if (_preconnectionSecurityLogin != null && _preconnectionSecurityLogin.DeviceId != session.Identifier)
            {
                _failed("Cannot connect to multiple secure devices. Try again and only select one device to connect to.");
                return;
            }

            _preconnectionSecurityLogin = new PreconnectionSecurityLogin(session.Identifier, _wizardUI, credentialSupplied);
            _preconnectionSecurityLogin.PromptForCredentials();
        }

		/// <summary>
		/// Next is turned off here; the choice reaches the builder through the panel's SidSelected
		/// event rather than through Next.
		/// </summary>
		private void RequestForSidDocument(ISession session)
		{
			_sidSelectionPanel = new SidSelectionPanel(session.ApplicationId, _serviceProvider);
			_sidSelectionPanel.SidSelected += SidSelectionPanelSidSelected;
			_wizardUI.SwitchPanel(_sidSelectionPanel, "SID File Selection", "Select the SID file to use.");
			_wizardUI.NextButtonEnabled = false;
		}

		private void SidSelectionPanelSidSelected()
		{
				_deviceBuilder.ContinueWithSidDocument(_sidSelectionPanel.Sid);
		}
			
		/// <summary>
		/// If the device list is already showing, it is refreshed in place so the user stays on the
		/// panel; otherwise a new panel is made and shown.
		/// </summary>
		private void RequestToSelectDevice(INetwork network)
        {
            if (_wizardUI.CurrentPanel == _deviceSelectionPanel)
            {
                _deviceSelectionPanel.UpdateDevices(network.Sessions, network);
            }
            else
            {
                _deviceSelectionPanel = new DeviceSelectionPanel(network.Sessions, DeviceSelectionChanged, DeviceDoubleClicked);
                _wizardUI.SwitchPanel(_deviceSelectionPanel, "Select Device", "Select the device to work with and press Next.");
            }
        }

        private void DeviceSelectionChanged(bool selected)
        {
            _wizardUI.NextButtonEnabled = selected;
        }

        /// <summary>
        /// A double click acts as a click on Next, which on the device panel continues with the
        /// selected device.
        /// </summary>
        private void DeviceDoubleClicked()
        {
            _wizardUI.NextButtonPerformClick();
        }

        private void DeviceSelected(DeviceBinding binding)
        {
			_deviceBuilder.ContinueWithDevice(binding);
        }

        /// <summary>
        /// Shows the same connecting texts as a Next click on the network panel, with the network's
        /// name in the header.
        /// </summary>
        private void DeviceReconnecting(INetwork network)
        {
            _progressPanel.HeaderMessage = "Connecting on " + network.ToString() + ".";
            _wizardUI.SwitchPanel(_progressPanel, "Connecting", "Connecting to device.");
            _progressPanel.Message = "Connecting...";
        }

        private void RequestForSecurityLogin(Device device)
        {
            // The login object is handed the builder's ContinueWithSecurity, so the builder
            // resumes once the login ends.
            SecurityLogin securityLogin = new SecurityLogin(device, _wizardUI, _deviceBuilder.ContinueWithSecurity);
            securityLogin.BeginLogIn();
        }

        private void NetworkStatusChanged(INetwork network)
        {
            if (_networkSelectionPanelController != null && network == _networkSelectionPanelController.SelectedNetwork)
            {
                // Selection stays enabled only for a network that can connect and has no sessions;
                // for example CanConnect true with 2 sessions gives false here while
                // AllowNewConnections is still set to true.
                NetworkSelectionEnabled = network.CanConnect && network.Sessions.Length == 0;
                _networkSelectionPanelController.AllowNewConnections = network.CanConnect;
            }
        }

        private bool NetworkSelectionEnabled
        {
            get
            {
                return _networkSelectionEnabled;
            }
            set
            {
                // Stored first so the value survives until a controller exists, then pushed to the
                // controller if there is one.
                _networkSelectionEnabled = value;

                if (_networkSelectionPanelController != null)
                {
                    _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
                }
            }
        }
    }
}
