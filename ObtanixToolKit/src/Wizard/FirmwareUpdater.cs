/*
 * Runs the wizard that loads an application file into a device by answering the callbacks of a
 * FirmwareUpdateProcedure and switching wizard panels. Each step records the awaited reply in
 * _currentState, enables or disables Next, and stores in _nextAction the method the Next button
 * will run, so NextButtonClick always dispatches to whichever step is pending. The flow starts
 * with a safety warning and then file selection; StartLoadProcedure then creates the procedure,
 * subscribes every handler and starts it with the chosen file. The procedure then raises events
 * such as the preserve prompt, network request, product check, settings groups, security login,
 * SID document and settings load, and each handler either answers directly or shows a panel whose
 * completion calls a ContinueLoad method. The run ends in NotifyUserExit, whose Close button runs
 * Dispose, or in LoadCancelled, which disposes at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Obtanix.DataAccess;
using Obtanix.ToolKit.Security;
using Obtanix.Sid;
using Obtanix.Settings;
using System.ComponentModel;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Steps through the application file loading procedure.
    /// </summary>
    public class FirmwareUpdater : IDisposable
    {
        /// <summary>
        /// The reply or user response currently awaited. FileNameSelected, PreserveSelected and
        /// SettingRead check it through VerifyCurrentStateIs, and RequestForSidDocument picks its
        /// answer from it.
        /// </summary>
        enum State
        {
            WaitForWarningResponse,
            WaitForFileSelectResponse,
            WaitForPreserveResponse,
            WaitForNetworkSelectResponse,
            WaitForSidIdentifierReply,
            WaitForProdIdReply,
            WaitForProdIdMismatchResponse,
            WaitForSettingsGroupSelectResponse,
            WaitForSettingsSaveReply,
            FirmwareLoadingInitializing,
            WaitForBootConnectReply,
            QueryingBootSecurity,
            WaitForBootLogIn,
            WaitForFirmwareLoadReply,
            WaitForSettingsLoadReply,
            WaitForUserFinishResponse,
        }

        /// <summary>
        /// These panels are created once per updater and reused. _messagePanel serves the warning,
        /// the product mismatch and the final page; _progressPanel serves every progress step, with
        /// its bar range reset by each step.
        /// </summary>
        FileSelectionPanel _fileSelectionPanel = new FileSelectionPanel();
        PreserveSettingsPanel _preserveSettingsPanel = new PreserveSettingsPanel();
        ProgressPanel _progressPanel = new ProgressPanel();
        MessagePanel _messagePanel = new MessagePanel();

        /// <summary>
        /// Created in StartLoadProcedure on the first Next from file selection and disposed either
        /// in NotifyUserExit or in Dispose. While it exists, Cancel is passed to it rather than
        /// disposing the updater.
        /// </summary>
        FirmwareUpdateProcedure _firmwareUpdateProcedure;
        ConvertSettings _convertSettings;

        /// <summary>
        /// Holds the network from the second constructor. _createdNetwork is false only when that
        /// network is not null, and GetNetworkAndSession then decides whether to hand it to the
        /// device selector.
        /// </summary>
        Obtanix.DataAccess.INetwork _originalNetwork;
        bool _createdNetwork = true;

        /// <summary>
        /// Gets or sets the initial directory.
        /// </summary>
        /// <value>The initial directory.</value>
        public string InitialDirectory
        {
            // Forwarded to the file selection panel, which passes it to the open or save dialog as
            // the starting folder.
            get { return _fileSelectionPanel.InitialDirectory; }
            set { _fileSelectionPanel.InitialDirectory = value; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdater"/> class.
        /// When this constructor is used, a network to comunicate to the device is created.
        /// </summary>
        /// <param name="wizardUI">The wizard component provided by the ToolKit.</param>
        /// <param name="synchronizer"></param>
        /// <param name="serviceProvider">Provides access to services that may be use in this loader.
        /// See <see cref="Obtanix.ToolKit.Tool.ServiceLocator"/>.</param>
        public FirmwareUpdater(IWizardUI wizardUI, System.ComponentModel.ISynchronizeInvoke synchronizer, IServiceProvider serviceProvider)
        {
            // The fields are set before InitializeWizardUI and DisplayWarning because both use
            // _wizardUI right away.
            _wizardUI = wizardUI;
            _synchronizer = synchronizer;
            _serviceProvider = serviceProvider;

            // Subscribing in the constructor means the warning shown next already reacts to Next,
            // which runs PromptForFile.
            InitializeWizardUI();
            DisplayWarning();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdater"/> class.
        /// When this constructor is used, the network provided is used for the firmware update.
        /// The network is assumed to be connected (i.e. a cable is attached to the device).
        /// </summary>
        /// <param name="wizardUI"></param>
        /// <param name="network">The network to update.</param>
        /// <param name="synchronizer"></param>
        /// <param name="serviceProvider">Provides access to services that may be use in this loader.
        /// See <see cref="Obtanix.ToolKit.Tool.ServiceLocator"/>.</param>
        public FirmwareUpdater(IWizardUI wizardUI, INetwork network, System.ComponentModel.ISynchronizeInvoke synchronizer, IServiceProvider serviceProvider)
        {
            _wizardUI = wizardUI;
            _synchronizer = synchronizer;
            _serviceProvider = serviceProvider;

            InitializeWizardUI();

            // Passing a null network makes this constructor behave like the first one, because
            // _createdNetwork stays true.
            _originalNetwork = network;
			_createdNetwork = (_originalNetwork == null);
			
			DisplayWarning();
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="FirmwareUpdater"/> and optionally releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            // Runs on Cancel before any procedure exists, and as the Close action on the final
            // page. Each optional helper is set to null after disposal, so a later call skips it.
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.Dispose();
                _firmwareUpdateProcedure = null;
            }
            if (_deviceSelector != null)
            {
                _deviceSelector.Dispose();
                _deviceSelector = null;
            }
            if (_loadSettings != null)
            {
                _loadSettings.Dispose();
                _loadSettings = null;
            }
            if (_convertSettings != null)
            {
                _convertSettings.Dispose();
                _convertSettings = null;
            }

            // The button handlers are removed before the wizard UI is disposed, so no click can
            // reach this updater once it is torn down.
            _wizardUI.NextButtonClicked -= NextButtonClick;
            _wizardUI.CancelButtonClicked -= CancelButtonClick;

            _fileSelectionPanel.Dispose();
            _messagePanel.Dispose();
            _progressPanel.Dispose();
            if (_seedKeyLoginPanel != null)
            {
                _seedKeyLoginPanel.Dispose();
                _seedKeyLoginPanel = null;
            }

            // The wizard UI given to the constructor is disposed here as well, so its lifetime
            // ends with the load.
            _wizardUI.Dispose();
            _settingsFile = null;
        }

        #endregion

        #region Private Methods heading

        private void InitializeWizardUI()
        {
            _wizardUI.NextButtonClicked += NextButtonClick;
            _wizardUI.CancelButtonClicked += CancelButtonClick;
        }

        /// <summary>
        /// A null _nextAction makes Next do nothing. Steps that wait for a device reply use this
        /// while Next is also disabled.
        /// </summary>
        private void NextButtonClick(object sender, EventArgs e)
        {
            if (_nextAction != null)
            {
                _nextAction();
            }
        }

        /// <summary>
        /// Once the load procedure exists, cancellation goes to it. Before that, during the warning
        /// or file steps, LoadCancelled disposes the updater at once.
        /// </summary>
        private void CancelButtonClick(object sender, EventArgs e)
        {
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.UserCancelled();
            }
            else
            {
                LoadCancelled();
            }
        }

        /// <summary>
        /// This is the first step. Next is enabled immediately because the user only needs to
        /// acknowledge the message.
        /// </summary>
        private void DisplayWarning()
        {
            _currentState = State.WaitForWarningResponse;
            _wizardUI.NextButtonEnabled = true;
            _nextAction = PromptForFile;

            _messagePanel.Icon = SystemIcons.Warning;
            _messagePanel.Message = "The device will be shutdown while the application is loaded.  Verify" +
                " that the device and what it is controlling is in a safe state before proceeding.\n" +
                "\n" +
                "Failure to do so may result in personal injury or damage to equipment.";

            _wizardUI.SwitchPanel(_messagePanel,
                "Loading Application", "Please acknowledge the following safety warning.");

        }

        /// <summary>
        /// Next starts disabled and is enabled through FileNameChanged. The subscription must come
        /// before FileNameSelected is set: assigning the last used file raises FileNameChanged only
        /// when that file still exists, which enables Next at once. A missing file leaves the label
        /// empty, and Next stays off until the user browses.
        /// </summary>
        private void PromptForFile()
        {
            _currentState = State.WaitForFileSelectResponse;
            _wizardUI.NextButtonEnabled = false;
            _nextAction = FileNameSelected;

			_fileSelectionPanel.FileNameChanged += FileSelectionPanelFileNameChanged;
            _fileSelectionPanel.FileFilter = "Application Files (*.wapp, *.scp)|*.wapp;*.scp";
			_fileSelectionPanel.FileNameSelected = ApplicationProperties.Singleton.LastUsedAppFile;
            _fileSelectionPanel.Message = "Click 'Browse' to select the file.";
            
            _wizardUI.SwitchPanel(_fileSelectionPanel,
                "Application File Selection", "Select the application file to load.");
        }

		/// <summary>
		/// The panel raises this only for an existing file assigned through its setter, or after
		/// the user confirms a dialog, so Next is enabled only when a path is present.
		/// </summary>
		private void FileSelectionPanelFileNameChanged()
		{
			_wizardUI.NextButtonEnabled = true;
		}

		/// <summary>
		/// The handler is removed so that browsing while the load runs no longer changes the Next
		/// button.
		/// </summary>
		private void FileNameSelected()
		{
			_wizardUI.NextButtonEnabled = false;
			VerifyCurrentStateIs(State.WaitForFileSelectResponse);
			_fileSelectionPanel.FileNameChanged -= FileSelectionPanelFileNameChanged;
			
			if(_fileSelectionPanel.UseAsDefaultDirectory)
			{
				// For a selection such as C:\apps\a.wapp, Path.GetDirectoryName stores C:\apps.
				ApplicationProperties.Singleton.ApplicationFileDirectory = Path.GetDirectoryName(_fileSelectionPanel.FileNameSelected);
			}

			// PromptForFile reads this back to preselect the file the next time the wizard runs.
			ApplicationProperties.Singleton.LastUsedAppFile = _fileSelectionPanel.FileNameSelected;
			StartLoadProcedure();
		}

        /// <summary>
        /// The handlers are subscribed only when the procedure is first created. When
        /// FirmwareFileIncompatible arms FileNameSelected again, this method only calls Start again
        /// with the panel's current file, and no handler is added twice.
        /// </summary>
        private void StartLoadProcedure()
        {
            if (_firmwareUpdateProcedure == null)
            {
                _firmwareUpdateProcedure = new FirmwareUpdateProcedure(
                    LoadFinished, LoadFailed, LoadCancelled, IsResettingDuringSettingLoad, _synchronizer);

            _firmwareUpdateProcedure.ClearCachedDeviceNetworkId 
                += ClearCachedDeviceNetworkId;

            _firmwareUpdateProcedure.FirmwareFileInvalid 
                += FirmwareFileInvalid;

            _firmwareUpdateProcedure.FirmwareFileIncompatible 
                += FirmwareFileIncompatible;

            _firmwareUpdateProcedure.RequestForSettingsPreserve 
                += PromptForPreserve;

            _firmwareUpdateProcedure.RequestForNetworkAndSession 
                += GetNetworkAndSession;

            _firmwareUpdateProcedure.GettingProductInformation 
                += GettingProductInformation;

            _firmwareUpdateProcedure.ProductIdMismatch 
                += ProductIdMismatch;

            _firmwareUpdateProcedure.ReadyForSettingsGroups 
                += PromptForSettingsGroups;

            _firmwareUpdateProcedure.SaveSettingsStarted 
                += SaveSettingsStarted;

            _firmwareUpdateProcedure.SettingRead 
                += SettingRead;

            _firmwareUpdateProcedure.RequestToConvertSettings
                += RequestToConvertSettings;

            _firmwareUpdateProcedure.FirmwareLoadingStarted 
                += FirmwareLoadingStarted;

            _firmwareUpdateProcedure.FirmwareLoadingStateChange 
                += FirmwareLoadingStateChange;

            _firmwareUpdateProcedure.RequestForProgrammingLoginCredentials 
                += RequestForProgrammingLoginCredentials;

            _firmwareUpdateProcedure.ProgrammingLoginFailed 
                += SecurityLoginFailed;

            _firmwareUpdateProcedure.FirmwareWrite 
                += FirmwareWrite;

            _firmwareUpdateProcedure.RequestForSidDocument 
                += RequestForSidDocument;

            _firmwareUpdateProcedure.RequestForSecurityLogin 
                += RequestForSecurityLogin;

            _firmwareUpdateProcedure.RequestToLoadSettings
                += RequestToLoadSettings;
            }

            _firmwareUpdateProcedure.Start(_fileSelectionPanel.FileNameSelected);
        }

        /// <summary>
        /// Success and failure both end on the same final page and differ only in the message and
        /// the icon.
        /// </summary>
        private void LoadFinished()
        {
            NotifyUserExit("Application loaded successfully.", true);
        }

        private void LoadFailed(string failure)
        {
            NotifyUserExit(failure, false);
        }

        /// <summary>
        /// Cancelling skips the final page and releases everything immediately, including the
        /// wizard UI.
        /// </summary>
        private void LoadCancelled()
        {
            Dispose();
        }

        /// <summary>
        /// The procedure and the settings loader are disposed first, and Close is armed to run
        /// Dispose, which releases the remaining helpers. The Cancel button is hidden, and the
        /// ampersand in "&amp;Close" makes C the access key.
        /// </summary>
        private void NotifyUserExit(string message, bool successfull)
        {
            _currentState = State.WaitForUserFinishResponse;
            _nextAction = Dispose;

            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.Dispose();
                _firmwareUpdateProcedure = null;
            }
            if (_loadSettings != null)
            {
                _loadSettings.Dispose();
                _loadSettings = null;
            }

            _wizardUI.CancelButtonVisible = false;
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            _messagePanel.Message = message;
            if (successfull)
            {
                _messagePanel.Icon = SystemIcons.Information;
            }
            else
            {
                _messagePanel.Icon = SystemIcons.Warning;
            }

            _wizardUI.SwitchPanel(_messagePanel,
                "Finished", string.Empty);
        }

        /// <summary>
        /// The device selector exists only after GetNetworkAndSession, so this call does nothing
        /// earlier in the flow.
        /// </summary>
        private void ClearCachedDeviceNetworkId()
        {
            if (_firmwareUpdateProcedure != null && _deviceSelector != null)
            {
                _deviceSelector.ClearPreviouslyUsedDeviceNetworkId();
            }
        }

        /// <summary>
        /// The error appears on the file selection panel, and both buttons are re-enabled after
        /// ShowReadyState. _nextAction is left as it is here.
        /// </summary>
        private void FirmwareFileInvalid()
        {
            _wizardUI.ShowReadyState();
            _fileSelectionPanel.ShowErrorMessage("The file selected is not a valid application file.  " +
                "Choose another file and try again.");

            _wizardUI.NextButtonEnabled = true;
            _wizardUI.CancelButtonEnabled = true;
        }

        /// <summary>
        /// Next is re-armed to run FileNameSelected. A newly browsed file restarts the procedure
        /// through StartLoadProcedure, and browsing also clears the error shown here.
        /// </summary>
        private void FirmwareFileIncompatible()
        {
            _wizardUI.ShowReadyState();
            _nextAction = FileNameSelected;

            _fileSelectionPanel.ShowErrorMessage("The file selected is not compatible with " +
			   "this device.  Choose another file and try again.");

            _wizardUI.NextButtonEnabled = true;
            _wizardUI.CancelButtonEnabled = true;
        }

        /// <summary>
        /// The preserve panel's choice is read again later in GetNetworkAndSession and passed to
        /// the device selector.
        /// </summary>
        private void PromptForPreserve()
        {
            _currentState = State.WaitForPreserveResponse;            
            _wizardUI.NextButtonEnabled = true;
            _nextAction = PreserveSelected;

            _wizardUI.SwitchPanel(_preserveSettingsPanel,
                "Restore Settings", "What do you want to do?");
        }

        /// <summary>
        /// After the choice is sent, Next stays inert until the procedure raises its next event.
        /// </summary>
        private void PreserveSelected()
        {
            VerifyCurrentStateIs(State.WaitForPreserveResponse);
            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;

            if (_preserveSettingsPanel.PreserveSettings)
            {
                _firmwareUpdateProcedure.ContinueLoadWithSettingsPreserve();
            }
            else
            {
                _firmwareUpdateProcedure.ContinueLoadWithoutSettingsPreserve();
            }
        }

        /// <summary>
        /// The device selector gets null unless a supplied network supports application loading. A
        /// supplied network that does not is disconnected first. The selector reports back through
        /// DeviceSelectionFinished or through the procedure's Cancel.
        /// </summary>
        private void GetNetworkAndSession()
        {
            _currentState = State.WaitForNetworkSelectResponse;
            _wizardUI.NextButtonEnabled = false;

            INetwork network = null;

            if (_createdNetwork == false)
            {
                if (_originalNetwork.SupportsApplicationLoading == true)
                    network = _originalNetwork;
                else
                    _originalNetwork.Disconnect();
                }

            _deviceSelector = new DeviceSelector(network, true, _wizardUI, _progressPanel,
                _preserveSettingsPanel.PreserveSettings, _serviceProvider,
                DeviceSelectionFinished, _firmwareUpdateProcedure.Cancel, _synchronizer);

        }

        /// <summary>
        /// Only the network and the session are passed on to the procedure.
        /// </summary>
        void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _firmwareUpdateProcedure.ContinueLoadWithNetworkAndSession(network, session);
        }

        /// <summary>
        /// The byte total is kept in _totalBytes because SaveSettingsStarted later changes the
        /// bar's Maximum to a settings count. FirmwareLoadingStarted restores the byte range from
        /// this field.
        /// </summary>
        private void GettingProductInformation(int totalBytes)
        {
            _currentState = State.WaitForProdIdReply;
            _totalBytes = totalBytes;

            _progressPanel.ProgressBar.Minimum = 0;
            _progressPanel.ProgressBar.Maximum = _totalBytes;
            _progressPanel.Message = "Reading Product Information...";

            _wizardUI.SwitchPanel(_progressPanel,
                "Loading Application", "Please wait");
        }

        /// <summary>
        /// Next continues despite the mismatch. Cancel follows the normal cancel path through the
        /// procedure.
        /// </summary>
        private void ProductIdMismatch()
        {
            _currentState = State.WaitForProdIdMismatchResponse;
            _nextAction = ContinueWithProductIdMismatch;
            _wizardUI.NextButtonEnabled = true;

            _messagePanel.Icon = SystemIcons.Warning;
            _messagePanel.Message = "The product identifier of the script file and the product identifier" +
                " of the device do not match.  The application you are loading may not be compatible with" +
                " the device.\n" +
                "\n" +
                "To continue anyway press Next.  Otherwise, press Cancel";

            _wizardUI.SwitchPanel(_messagePanel,
                "Product Identifier Mismatch", "What do you want to do?");
        }

        /// <summary>
        /// Next is disabled before the procedure continues, so a second click cannot acknowledge
        /// the mismatch twice.
        /// </summary>
        private void ContinueWithProductIdMismatch()
        {
            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;
            
            _firmwareUpdateProcedure.ContinueLoadAfterProductIdAcknowledge();
        }

        /// <summary>
        /// The selector drives its own wizard panels and calls GroupSelectionFinished when done. It
        /// is kept in a field so that callback can read SelectedGroups.
        /// </summary>
        private void PromptForSettingsGroups(IParameterDocument parameterDocument)
        {
            _currentState = State.WaitForSettingsGroupSelectResponse;
            _groupSelector = new SettingsSelector(_wizardUI,
                parameterDocument, GroupSelectionFinished);
            _groupSelector.SelectGroups();
        }

        private void GroupSelectionFinished()
        {
            _firmwareUpdateProcedure.ContinueLoadWithGroups(_groupSelector.SelectedGroups);
        }

        /// <summary>
        /// The bar is measured in settings here, not bytes, with one step per setting.
        /// </summary>
        private void SaveSettingsStarted(int numberOfSettings)
        {
            _wizardUI.NextButtonEnabled = false;
            _currentState = State.WaitForSettingsSaveReply;

            _progressPanel.ProgressBar.Minimum = 0;
            _progressPanel.ProgressBar.Maximum = numberOfSettings;
            _progressPanel.ProgressBar.Step = 1;
            _progressPanel.Message = "Saving Settings...";

            _wizardUI.SwitchPanel(_progressPanel,
                "Saving Settings", "Please wait");
        }

        /// <summary>
        /// saveCount is the number of settings already read, and the message shows the next one:
        /// with Maximum 40 and saveCount 3 it reads "Saving 4 of 40 settings." At 40 or more the
        /// message is left unchanged. Math.Min keeps Value within the bar's range, because
        /// ProgressBar throws when Value exceeds Maximum.
        /// </summary>
        private void SettingRead(int saveCount)
        {
            VerifyCurrentStateIs(State.WaitForSettingsSaveReply);

            if (saveCount < _progressPanel.ProgressBar.Maximum)
            {
                _progressPanel.Message = "Saving Settings..." +
                    "\n\nSaving " + (saveCount + 1) + " of " + _progressPanel.ProgressBar.Maximum +
                    " settings.";
            }

            _progressPanel.ProgressBar.Value = Math.Min(saveCount, _progressPanel.ProgressBar.Maximum);
        }

        /// <summary>
        /// The converter finishes through SettingsConversionFinished or reports errors through
        /// LoadFailed, which ends the wizard on the failure page.
        /// </summary>
        void RequestToConvertSettings(SettingsFile settingsFile, ApplicationIdentifier appId)
        {
            _convertSettings = new ConvertSettings(settingsFile, appId, _wizardUI,
                _serviceProvider, SettingsConversionFinished, LoadFailed);
            _convertSettings.Start();
        }

        /// <summary>
        /// The file at the target's current path is deleted, and the settings get a new name in the
        /// settings directory. That name is the SID file name, a space, the local time and ".wset".
        /// The time uses the year, the current culture's abbreviated month name and the day,
        /// followed by hours.minutes.seconds with dots, since colons cannot appear in Windows file
        /// names.
        /// </summary>
        void SettingsConversionFinished(SettingsFile targetSettings)
        {
            File.Delete(targetSettings.FilePath);
            _settingsFile = targetSettings;
            _settingsFile.FilePath = ApplicationProperties.Singleton.SettingsFileDirectory + "\\" +
                _settingsFile.SidIdentifier.AsFilenameWithoutExtension + " " +
                DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset";
            _settingsFile.Save(SettingsFileSaved, LoadFailed, _synchronizer);
        }

        /// <summary>
        /// The saved file is kept in _settingsFile until Dispose clears it.
        /// </summary>
        void SettingsFileSaved()
        {
            _firmwareUpdateProcedure.ContinueLoadWithConvertedSettings(_settingsFile);
        }

        /// <summary>
        /// Value is reset to 0 before Maximum is restored to the byte total, and 0 is valid under
        /// any earlier range because Minimum is 0.
        /// </summary>
        private void FirmwareLoadingStarted()
        {
            _currentState = State.FirmwareLoadingInitializing;

            _progressPanel.ProgressBar.Value = 0;
            _progressPanel.ProgressBar.Minimum = 0;
            _progressPanel.ProgressBar.Maximum = _totalBytes;
            _progressPanel.Message = string.Empty;

            _wizardUI.SwitchPanel(_progressPanel,
                "Loading Application", "Please wait");
        }

        /// <summary>
        /// The progress panel is switched in again on every state change, so it comes back to the
        /// front if another panel, such as a login, was shown in between.
        /// </summary>
        private void FirmwareLoadingStateChange(string state)
        {
            _progressPanel.Message = state;

            _wizardUI.SwitchPanel(_progressPanel,
                "Loading Application", "Please wait");
        }

        /// <summary>
        /// The login panel is built from the device's seed and session. Next sends the code, and
        /// Enter can also send it through SeedKeyLoginPanelStatusChanged.
        /// </summary>
        private void RequestForProgrammingLoginCredentials(byte[] seed, ISession session)
        {
            _seedKeyLoginPanel = new SeedKeySecurityLoginPanel(session, seed);
            _seedKeyLoginPanel.StatusChanged += SeedKeyLoginPanelStatusChanged;

            _nextAction = ContinueLoadWithSecurityLogin;

            _wizardUI.SwitchPanel(_seedKeyLoginPanel,
                "Security Login", "This device is secured.  Please log in.");

            _currentState = State.WaitForBootLogIn;
        }

        /// <summary>
        /// Next follows the availability of a code. Pressing Enter with a code ready continues
        /// without waiting for Next.
        /// </summary>
        private void SeedKeyLoginPanelStatusChanged(SeedKeySecurityLoginPanel bootLoginPanel)
        {
            _wizardUI.NextButtonEnabled = _seedKeyLoginPanel.AuthorizationCodeAvailable;

            if (_seedKeyLoginPanel.AuthorizationCodeAvailable 
                && _seedKeyLoginPanel.EnterPressed)
            {
                ContinueLoadWithSecurityLogin();
            }
        }

        /// <summary>
        /// Next is disarmed and disabled before the code is sent, so the same code cannot be
        /// submitted twice while the device answers.
        /// </summary>
        private void ContinueLoadWithSecurityLogin()
        {
            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;
            _firmwareUpdateProcedure.ContinueLoadWithSecurityLogin(
                _seedKeyLoginPanel.AuthorizationCode);
        }

        private void SecurityLoginFailed(byte[] seed, ISession session)
        {
            //this allows another attempt
            _nextAction = ContinueLoadWithSecurityLogin;
            // The panel is given the new seed so the next code is computed against it.
            _seedKeyLoginPanel.LogInFailed(seed);
        }

        /// <summary>
        /// Bytes are shown in KB using integer division by 1000: byteCount 123456 with Maximum
        /// 500000 reads "123 KB of 500 KB". Value is not clamped here, unlike SettingRead, so
        /// byteCount must stay within 0 and _totalBytes.
        /// </summary>
        private void FirmwareWrite(int byteCount)
        {
            _currentState = State.WaitForFirmwareLoadReply;

            //progress panel may have been switched
            if (_wizardUI.CurrentPanel != _progressPanel)
            {
                _wizardUI.SwitchPanel(_progressPanel,
                    "Loading Application", "Please wait");
            }

            _progressPanel.Message = "Writing to Memory...\n\n"
                + byteCount / 1000 + " KB of " + _progressPanel.ProgressBar.Maximum / 1000
                + " KB";
			_progressPanel.ProgressBar.Value = byteCount;
        }

        /// <summary>
        /// In WaitForBootConnectReply the answer is a NullSidDocument for the session's application
        /// ID. In WaitForFirmwareLoadReply a real SID document is searched for. In any other state
        /// no answer is given.
        /// </summary>
        private void RequestForSidDocument(ISession session)
        {
            if (_currentState == State.WaitForBootConnectReply)
            {
                _firmwareUpdateProcedure.ContinueLoadWithSidDocument(
                    new NullSidDocument(session.ApplicationId));
            }
            else if (_currentState == State.WaitForFirmwareLoadReply)
            {
                FindSidFile(session);
            }
        }

        /// <summary>
        /// The SID document is looked up in order: first from the registered provider by
        /// application ID, then from the device itself, where a true result ends this method, and
        /// finally from a user selection panel with Next disabled. Any exception disposes a
        /// document already obtained, is traced, and cancels the procedure with the message plus
        /// the application ID.
        /// </summary>
        private void FindSidFile(ISession session)
        {
            var _newSidService = (ISidDocumentProvider)_serviceProvider.GetService(
                typeof(ISidDocumentProvider));

            ISidDocument tmpSidDocument = null;
            try
            {
                tmpSidDocument = _newSidService.GetSidDocument(session.ApplicationId);
                if (tmpSidDocument != null)
                {
                    _firmwareUpdateProcedure.ContinueLoadWithSidDocument(tmpSidDocument);
                    return;
                }

                if (session.GetSidFromDevice(_newSidService, _firmwareUpdateProcedure.Cancel) == true)
                {
                    return;
                }

                _sidSelectionPanel = new SidSelectionPanel(session.ApplicationId, _serviceProvider);
                _sidSelectionPanel.SidSelected += SidSelectionPanelSidSelected;

                _wizardUI.SwitchPanel(_sidSelectionPanel,
                    "SID File Selection", "Select the SID file to use.");
                _wizardUI.NextButtonEnabled = false;

            }
            catch (Exception ex)
            {
                if (tmpSidDocument != null)
                {
                    tmpSidDocument.Dispose();
                }
                System.Diagnostics.Trace.WriteLine(ex.ToString());

                _firmwareUpdateProcedure.Cancel(ex.Message + "\nApplication ID: " + session.ApplicationId);
            }
        }

        /// <summary>
        /// The panel calls this once the user picks a SID document, and its Sid is passed on to the
        /// procedure.
        /// </summary>
        private void SidSelectionPanelSidSelected()
        {
            _firmwareUpdateProcedure.ContinueLoadWithSidDocument(
                _sidSelectionPanel.Sid);
        }

        /// <summary>
        /// The login object reports only through SecurityLoginFinished, whose security object is
        /// passed on to the procedure.
        /// </summary>
        private void RequestForSecurityLogin(Device device)
        {
            var securityLogin = new SecurityLogin(device, _wizardUI,
                SecurityLoginFinished);
            securityLogin.BeginLogIn();
        }

        private void SecurityLoginFinished(ISecurity security)
        {
            _firmwareUpdateProcedure.ContinueLoadWithSecurity(security);
        }

        /// <summary>
        /// The loader is given the procedure's own finished callback and its Cancel. It is kept in
        /// a field so IsResettingDuringSettingLoad can query it and NotifyUserExit or Dispose can
        /// release it.
        /// </summary>
        private void RequestToLoadSettings(SettingsFile settingsFile,
            IParameterDocument parameterDocument, System.Action finished)
        {
            _currentState = State.WaitForSettingsLoadReply;
            _wizardUI.SwitchPanel(_progressPanel,
                "Loading Settings", "Please wait");
            _wizardUI.NextButtonEnabled = false;

            _loadSettings = new LoadSettings(settingsFile, parameterDocument,
                _wizardUI, finished, _firmwareUpdateProcedure.Cancel);
            _loadSettings.Start();
        }

        /// <summary>
        /// The procedure asks this through its constructor callback. The answer is false whenever
        /// no settings loader exists.
        /// </summary>
        private bool IsResettingDuringSettingLoad()
        {
            return (_loadSettings != null && _loadSettings.IsResetting);
        }

        /// <summary>
        /// A step run out of order throws an InvalidOperationException with no message.
        /// </summary>
        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Before DisplayWarning runs, this defaults to the first State value,
        /// WaitForWarningResponse.
        /// </summary>
        State _currentState;

        IWizardUI _wizardUI;

        DeviceSelector _deviceSelector;

        readonly ISynchronizeInvoke _synchronizer;
        readonly IServiceProvider _serviceProvider;

        SidSelectionPanel _sidSelectionPanel;

        SettingsSelector _groupSelector;

        Obtanix.ToolKit.Security.SeedKeySecurityLoginPanel _seedKeyLoginPanel;
        /// <summary>
        /// This is the step the Next button runs next. A null value leaves Next inert.
        /// </summary>
        System.Action _nextAction;

        /// <summary>
        /// Byte total from GettingProductInformation, used as the progress Maximum during the
        /// firmware write.
        /// </summary>
        int _totalBytes;

        LoadSettings _loadSettings;

        /// <summary>
        /// The converted settings are held here from conversion until SettingsFileSaved passes them
        /// on, and Dispose clears the field.
        /// </summary>
        SettingsFile _settingsFile;
        #endregion
    }
}
