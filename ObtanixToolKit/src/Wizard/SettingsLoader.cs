/*
 * Loads a settings file onto a device as a wizard run by a small state machine. The Next button,
 * the Cancel button and the end of device selection each look up a callback in a table indexed by
 * the current state and the event, and run it through DispatchEvent. The steps run in order: the
 * file prompt, opening the file, device selection through a DeviceSelector, loading with a
 * LoadSettings object, and a finish page whose Next button closes the wizard. A failure at any
 * point, including a lost or aborted session, skips to the finish page with a warning.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Settings;
using Obtanix.Settings;
using System.ComponentModel;

namespace Obtanix.ToolKit.Wizard
{
    public class SettingsLoader : IDisposable
    {
        /// <summary>
        /// Values act as column indexes into the state table, so their order must match its
        /// columns.
        /// </summary>
        private enum Event
		{
            UserClickedNext,
            UserCancelled,
            SlMessageReply
        }

        /// <summary>
        /// Values act as row indexes into the state table, so their order must match its rows.
        /// </summary>
        private enum State
        {
            WaitForFileSelectResponse,
            WaitForDeviceSelectResponse,
            WaitForLoadReply,
            WaitForUserFinishResponse
        }

        private delegate void StateCallback();


        private SettingsFile _settingsFile = null;
        private INetwork _network = null;
		private ISession _session = null;
		private IParameterDocument _parameterDocument = null;

        /// <summary>
        /// Rows are states, columns are events; for example WaitForLoadReply (row 2) with
        /// UserCancelled (column 1) runs Cancel.
        /// </summary>
        private readonly StateCallback[,] _stateTable;
        private State _currentState;

        ProgressPanel _progressPanel = new ProgressPanel();
        FileSelectionPanel _fileSelectionPanel = new FileSelectionPanel();
        MessagePanel _messagePanel = new MessagePanel();
        LoadSettings _loadSettings = null;

        IWizardUI _wizardUI;
		DeviceSelector _deviceSelector;
        readonly ISynchronizeInvoke _synchronizer;
		readonly IServiceProvider _serviceProvider;
        
        public SettingsLoader(IWizardUI wizardUI, INetwork network, IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _wizardUI = wizardUI;
            _network = network;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;

            // Both buttons go through the state table, so their effect depends only on the current
            // state.
            _wizardUI.NextButtonClicked += new EventHandler(_nextButton_Click);
            _wizardUI.CancelButtonClicked += new EventHandler(_cancelButton_Click);

            _stateTable = new StateCallback[4, 3] 
            {
                // Move next,				User cancel,									SL message reply
                {CreateFile,                Close,                              NoAction},               // State == WaitForFileSelectResponse
                {NoAction,                  Close,                              LoadSettings},           // State == WaitForDeviceSelectResponse
                {NoAction,                  Cancel,                             NoAction},						 // State == WaitForLoadReply
                {Close,                     NoAction,                           NoAction}  									 // State == WaitForUserFinishResponse
            };

            PromptForFile();
        }

        public void Dispose()
        {
            DisposeLoadSettings();
            DisposeNetwork();

			if (_deviceSelector != null) 
			{
				_deviceSelector.Dispose();
				_deviceSelector = null;
			}

			// Delegates built from the same target and method compare equal, so these new handlers
			// remove the ones added in the constructor.
			_wizardUI.NextButtonClicked -= new EventHandler(_nextButton_Click);
			_wizardUI.CancelButtonClicked -= new EventHandler(_cancelButton_Click);

			_messagePanel.Dispose();
			_progressPanel.Dispose();
			_wizardUI.Dispose();
        }

        /// <summary>
        /// Only drops the references and unhooks the session handlers, so events from the old
        /// session no longer reach this loader.
        /// </summary>
        private void DisposeNetwork()
        {
            if (_network != null)
			{
				_network = null;
            }

			if (_session != null)
			{
				_session.Aborted -= SessionAborted;
				_session.Reconnecting -= DeviceReconnecting;
				_session = null;
			}
		}

		private void DisposeLoadSettings()
		{
			if (_loadSettings != null)
			{
				_loadSettings.Dispose();
				_loadSettings = null;
			}
		}

        /// <summary>
        /// A reconnect is tolerated only while settings are loading and the load reports that it is
        /// resetting; any other reconnect counts as a lost connection.
        /// </summary>
        private void DeviceReconnecting(ISession session)
        {
            if ( (_currentState != State.WaitForLoadReply) || (_loadSettings.IsResetting == false) )            
            {
                NotifyConnectionLost();
            }
        }

        private void SessionAborted(ISession session)
        {
            NotifyConnectionLost();
        }

        private void NotifyConnectionLost()
        {
            DisposeNetwork();
			LoadFailed("Connection with the device was lost.  The device settings may need to be reloaded.");
        }

        /// <summary>
        /// The session handlers are attached before dispatching, so a loss during loading is
        /// noticed; only WaitForDeviceSelectResponse maps this event to LoadSettings, and every
        /// other state ignores it.
        /// </summary>
        private void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _network = network;
            _session = session;
            _session.Aborted += SessionAborted;
            _session.Reconnecting += DeviceReconnecting;
            _parameterDocument = parameterDocument;

            DispatchEvent(_stateTable[(int)_currentState, (int)Event.SlMessageReply]);
        }

        private void PromptForFile()
        {
            _currentState = State.WaitForFileSelectResponse;

            _fileSelectionPanel.DialogType = FileSelectionPanel.FileDialogType.OpenFile;
            _fileSelectionPanel.FileFilter = "Device Settings (*.wset)|*.wset";
			_fileSelectionPanel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _fileSelectionPanel.Message = "Click 'Browse' to select the file.";
            _wizardUI.SwitchPanel(_fileSelectionPanel, "Settings File Selection", "Select the settings file to load.");
            _wizardUI.NextButtonEnabled = false;

            // The handler stays attached until CreateFile opens a file, so picking another name
            // can re-enable Next after a failed open.
            _fileSelectionPanel.FileNameChanged += new FileSelectionEventHandler(_fileSelectionPanel_FileNameChanged);
        }

        private void CreateFile()
        {
            _wizardUI.NextButtonEnabled = false;

            SettingsManagerService settingsManager = (SettingsManagerService)ToolKitApplication.Singleton.GetService(typeof(SettingsManagerService));
            // When no file is returned the method stops with Next disabled and the state
            // unchanged, so the user must pick a file name again.
            _settingsFile = settingsManager.OpenSettingsFile(_wizardUI as Form, _fileSelectionPanel.FileNameSelected);
			if (_settingsFile == null)
			{
				return;
			}

            _fileSelectionPanel.FileNameChanged -= new FileSelectionEventHandler(_fileSelectionPanel_FileNameChanged);

			if (_fileSelectionPanel.UseAsDefaultDirectory)
			{
				ApplicationProperties.Singleton.SettingsFileDirectory = System.IO.Path.GetDirectoryName(_fileSelectionPanel.FileNameSelected);
			}

            SelectDevice();
        }

        private void SelectDevice()
        {
            _currentState = State.WaitForDeviceSelectResponse;

			// False and true are passed on as loadingApplication and provideParameters; success
			// arrives in DeviceSelectionFinished and failure goes to LoadFailed.
			_deviceSelector = new DeviceSelector(_network, false, _wizardUI, _progressPanel, true, 
				_serviceProvider, DeviceSelectionFinished, LoadFailed, _synchronizer);
        }

        private void Close() 
        {
            this.Dispose();
        }

        private void LoadSettings() 
        {
            _wizardUI.NextButtonEnabled = false;
            // Set before the load starts so DeviceReconnecting can tell whether a reconnect
            // happens during loading.
            _currentState = State.WaitForLoadReply;

            _progressPanel.Message = "Reading settings file...";
            _wizardUI.SwitchPanel(_progressPanel, "Loading Settings", "Please wait");
            // Success calls PromptForFinish and failure calls LoadFailed; both set the state
            // directly instead of going through the table.
            _loadSettings = new LoadSettings(_settingsFile, _parameterDocument, _wizardUI, PromptForFinish, LoadFailed);
            _loadSettings.Start();
        }

        private void PromptForFinish()
        {
			DisplayFinishedStep("Device settings loaded successfully.", true);
        }

        private void Cancel()
        {
			LoadFailed("Settings loading cancelled.  The device settings were partially loaded and may not have been saved.");
        }

        private void NoAction(){}

        private void _nextButton_Click(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserClickedNext]);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserCancelled]);
        }

        private void _fileSelectionPanel_FileNameChanged()
        {
            _wizardUI.NextButtonEnabled = true;
        }

        /// <summary>
        /// Any exception from the callback becomes a failure page with its message, and the finally
        /// block turns Cancel back on and shows the ready state whatever happened.
        /// </summary>
        private void DispatchEvent(StateCallback methodDelegate)
        {
            try
			{
                methodDelegate.Invoke();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception calling method delegate in DispatchEvent().  Method name: " + methodDelegate.Method.Name, "Settings Loader");
                LoadFailed("An error occurred while loading settings.  The device settings may need to be reloaded.\n\n" + ex.Message);
            }
            finally
            {
                _wizardUI.CancelButtonEnabled = true;
                _wizardUI.ShowReadyState();
            }
        }

        private void LoadFailed(string message)
        {
            DisplayFinishedStep(message, false);
        }

        private void DisplayFinishedStep(string message, bool succeeded)
        {
            // The state is set first so that the next click on Next maps to Close in the table.
            _currentState = State.WaitForUserFinishResponse;
			DisposeLoadSettings();
			DisposeNetwork();

            // Cancel is hidden and Next is relabelled, leaving Close as the only way on from this
            // page.
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;

            _messagePanel.Message = message;
            _messagePanel.ButtonText = null;
			_messagePanel.Icon = succeeded ? System.Drawing.SystemIcons.Information : System.Drawing.SystemIcons.Warning;

            _wizardUI.SwitchPanel(_messagePanel, "Finished", string.Empty);
        }
    }
}
