/*
 * Runs a wizard that saves a device's settings to a file as a small state machine. The steps are
 * choosing a file, choosing a device, running the save with group selection and notes, and showing
 * a finished message. Each step reassigns _nextAction and _cancelAction, so the same Next and
 * Cancel handlers do different things at each stage. CreateFile builds the SettingsFile, and
 * DeviceSelector then calls back into DeviceSelectionFinished, which starts a
 * SaveSettingsProcedure whose events drive the progress, group and notes panels. Failures from the
 * selector, the procedure and Cancel all go through SaveFailed, and closing disposes this instance
 * together with the wizard UI.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Obtanix.Settings;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// This class provides the user interface for saving a device's
    /// settings to a settings file.  User interface for gathering openParameterSets
    /// from the device and writing them to the file can be in another class.
    /// </summary>
    public class SettingsSaver : IDisposable
    {
        /// <summary>
        /// Records which response the wizard is waiting for; SaveFailed and NotifyConnectionLost
        /// branch on it.
        /// </summary>
        private enum State
        {
            WaitForFileSelectResponse,
            WaitForDeviceSelectResponse,
            WaitForSaveReply,
            WaitForUserFinishResponse
        }
        public delegate void StateCallback();

        private IWizardUI _wizardUI;
        private INetwork _network;
        private ISession _session;
        private IParameterDocument _parameterDocument;
        private FileSelectionPanel _fileSelectionPanel = new FileSelectionPanel();
        private ProgressPanel _progressPanel = new ProgressPanel();
        private TextBoxPanel _textBoxPanel = new TextBoxPanel();
        private MessagePanel _messagePanel = new MessagePanel();
        private State _currentState = State.WaitForFileSelectResponse;
        private SettingsFile _settingsFile;
        private SettingsSelector _groupSelector;
        private SaveSettingsProcedure _saveSettingsProcedure;
        private DeviceSelector _deviceSelector;
        /// <summary>
        /// What Next does at the current step; null makes Next do nothing, as after CreateFile or
        /// AssignNotes until a later step sets it again.
        /// </summary>
        private Action _nextAction;
        /// <summary>
        /// What Cancel does at the current step: Close before the save starts, Cancel during the
        /// save, and Close again on the finished panel.
        /// </summary>
        private Action _cancelAction;
        /// <summary>
        /// Used here only to pass on to DeviceSelector.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly IServiceProvider _serviceProvider;
        
        /// <summary>
        /// Builds this instance.
        /// </summary>
        /// <param name="wizardUI">The wizard UI.</param>
        /// <param name="network">Network to build on.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="synchronizer">Object used to synchronize threads.</param>
        public SettingsSaver(IWizardUI wizardUI, INetwork network, IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _wizardUI = wizardUI;
            _network = network;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;

            _wizardUI.NextButtonClicked += this.NextButtonClick;
            _wizardUI.CancelButtonClicked += this.CancelButtonClick;
            // Until SaveSettings replaces it, cancelling just disposes the wizard, because nothing
            // has been started on the device yet.
            _cancelAction = Close;
            
            // Called last so that the fields and button handlers are ready before the first panel
            // is shown.
            PromptForFile();
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Releases helpers in whatever state the wizard stopped; each one is null-checked
            // because a cancel can arrive before the session, selectors or procedure exist.
            if (_saveSettingsProcedure != null)
            {
                _saveSettingsProcedure.Dispose();
                _saveSettingsProcedure = null;
            }

            if (_network != null)
            {
                _network = null;
            }

            if (_session != null)
            {
                // Detaches the handlers added in DeviceSelectionFinished, so a later reconnect or
                // abort cannot reach a disposed wizard.
                _session.Aborted -= this.SessionAborted;
                _session.Reconnecting -= this.DeviceReconnecting;
                _session = null;
            }

            if (_deviceSelector != null)
            {
                _deviceSelector.Dispose();
                _deviceSelector = null;
            }

            _wizardUI.NextButtonClicked -= this.NextButtonClick;
            _wizardUI.CancelButtonClicked -= this.CancelButtonClick;

            if (_groupSelector != null)
            {
                _groupSelector.Dispose();
                _groupSelector = null;
            }

            _fileSelectionPanel.Dispose();
            _messagePanel.Dispose();
            _progressPanel.Dispose();
            // The wizard UI is disposed here as well, so after Close this instance cannot be
            // reused.
            _wizardUI.Dispose();
        }

        /// <summary>
        /// Gets or sets the initial directory where the file select dialog will open
        /// to when the dialog is brought up.  Set this before starting the asynchronous
        /// save.
        /// </summary>
        /// <value>The initial directory.</value>
        public string InitialDirectory
        {
            get { return _fileSelectionPanel.InitialDirectory; }
            set { _fileSelectionPanel.InitialDirectory = value; }
        }
        
        private void DeviceReconnecting(ISession session)
        {
            NotifyConnectionLost();
        }

        private void SessionAborted(ISession session)
        {
            NotifyConnectionLost();
        }

        private void NotifyConnectionLost()
        {
            // Connection events are ignored while a device is still being chosen. In any other
            // state they end the save with the lost-connection message.
            if (_currentState != State.WaitForDeviceSelectResponse)
            {
                SaveFailed("Connection with the device was lost.  The device settings were not saved.");
            }
        }

        private void Close()
        {
            Dispose();
        }

        private void PromptForFile()
        {
            // Next stays disabled until FileSelectionPanelFileNameChanged sees a non-empty file
            // name.
            _currentState = State.WaitForFileSelectResponse;
            _fileSelectionPanel.DialogType = FileSelectionPanel.FileDialogType.SaveFile;
            _fileSelectionPanel.FileFilter = "Device Settings (*.wset)|*.wset";
            _fileSelectionPanel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _fileSelectionPanel.Message = "Click 'Browse' to select or create the file.";
            _wizardUI.SwitchPanel(_fileSelectionPanel, "Settings File Selection", "Select or create the settings file to save the settings to.");
            _wizardUI.NextButtonEnabled = false;
            _nextAction = CreateFile;
            // Removed again in CreateFile, so later name changes no longer touch the Next button.
            _fileSelectionPanel.FileNameChanged += this.FileSelectionPanelFileNameChanged;
        }

        private void FileSelectionPanelFileNameChanged()
        {
            _wizardUI.NextButtonEnabled = _fileSelectionPanel.FileNameSelected.Length > 0;
        }

        private void CreateFile()
        {
            // Clearing the action and disabling Next keeps a double click from creating the file
            // twice.
            _nextAction = null;
            _wizardUI.NextButtonEnabled = false;

            string filePath = _fileSelectionPanel.FileNameSelected;
            // Adds the extension when it is missing, so "settings" becomes "settings.wset" and
            // "settings.wset" is left as is; the check is case-sensitive.
            if (!filePath.EndsWith(".wset"))
            {
                filePath += ".wset";
            }
            _settingsFile = new SettingsFile(filePath);
            _fileSelectionPanel.FileNameChanged -= this.FileSelectionPanelFileNameChanged;

            if (_fileSelectionPanel.UseAsDefaultDirectory)
            {
                // Takes the directory from the name as typed, before the extension is added; both
                // give the same directory.
                ApplicationProperties.Singleton.SettingsFileDirectory = Path.GetDirectoryName(_fileSelectionPanel.FileNameSelected);
            }
            SelectDevice();
        }

        private void SelectDevice()
        {
            _currentState = State.WaitForDeviceSelectResponse;
            // DeviceSelectionFinished is the success callback and SaveFailed the failure callback,
            // so selection errors reach the finished panel through the usual path.
            _deviceSelector = new DeviceSelector(_network, false, _wizardUI, _progressPanel, true, _serviceProvider, DeviceSelectionFinished, SaveFailed, _synchronizer);
        }

        private void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _network = network;
            _session = session;
            // Subscribed only once a session exists; Dispose removes both handlers.
            _session.Reconnecting += this.DeviceReconnecting;
            _session.Aborted += this.SessionAborted;
            _parameterDocument = parameterDocument;
            SaveSettings();
        }

        private void SaveSettings()
        {
            _wizardUI.NextButtonEnabled = false;
            _currentState = State.WaitForSaveReply;
            _wizardUI.SwitchPanel(_progressPanel, "Saving Settings", "Please wait");
            // From here on, failures and cancels go to the procedure through SaveFailed while the
            // state is WaitForSaveReply, instead of going straight to the finished panel.
            _saveSettingsProcedure = new SaveSettingsProcedure(_parameterDocument, _settingsFile, true, false, SaveSettingsFinished, SaveFailed);
            _cancelAction = Cancel;
            // The procedure raises these events while it runs; SelectGroup and PromptForNotes
            // answer by calling ContinueSaveWithGroups and ContinueSaveWithNotes.
            _saveSettingsProcedure.ReadyForGroups += this.SelectGroup;
            _saveSettingsProcedure.SaveStarted += this.SaveStarted;
            _saveSettingsProcedure.SettingRead += SettingRead;
            _saveSettingsProcedure.ReadyForNotes += this.PromptForNotes;
            _saveSettingsProcedure.Start();
        }

        private void SelectGroup(IParameterDocument parameterDocument)
        {
            _groupSelector = new SettingsSelector(_wizardUI, parameterDocument, GroupSelectionFinished);
            _groupSelector.SelectGroups();
        }

        private void GroupSelectionFinished()
        {
            // Hands the chosen groups back so the paused procedure can go on.
            _saveSettingsProcedure.ContinueSaveWithGroups(_groupSelector.SelectedGroups);
        }

        private void SaveStarted(int numberOfSettings)
        {
            // Sizes the bar to the setting count so each SettingRead report maps one to one onto
            // Value.
            _progressPanel.ProgressBar.Minimum = 0;
            _progressPanel.ProgressBar.Maximum = numberOfSettings;
            _progressPanel.ProgressBar.Step = 1;
            _progressPanel.Message = "Saving Settings...";
            _wizardUI.SwitchPanel(_progressPanel, "Saving Settings", "Please wait");
        }

        private void SettingRead(int saveCount)
        {
            // The count is shown one ahead, so with a Maximum of 10 a report of 3 reads "Saving 4
            // of 10". At 10 the message is left unchanged, and Math.Min keeps Value from going
            // past Maximum, which a ProgressBar rejects.
            if (saveCount < _progressPanel.ProgressBar.Maximum)
            {
                _progressPanel.Message = "Saving Settings...\n\n" +
                    "Saving " + (saveCount + 1) + " of " + _progressPanel.ProgressBar.Maximum + " settings.";
            }
            _progressPanel.ProgressBar.Value = Math.Min(saveCount, _progressPanel.ProgressBar.Maximum);
        }

        private void PromptForNotes()
        {
            _wizardUI.SwitchPanel(_textBoxPanel, "Settings File Notes", "Enter optional notes for this settings file and press Next.");
            // Notes are optional, so Next is enabled at once even with an empty text box.
            _wizardUI.NextButtonEnabled = true;
            _nextAction = AssignNotes;
        }

        private void AssignNotes()
        {
            _wizardUI.NextButtonEnabled = false;
            _nextAction = null;
            // The wizard UI is passed along with the notes text.
            _saveSettingsProcedure.ContinueSaveWithNotes(_textBoxPanel.TextBoxText, _wizardUI);
        }

        private void SaveSettingsFinished()
        {
            _currentState = State.WaitForUserFinishResponse;
            DisplayFinishedStep("Device settings saved successfully.", true);
        }

        private void SaveSettingsFailed(string failure)
        {
            System.Diagnostics.Trace.WriteLine("Save settings failed: " + failure, "Settings Saver");
            SaveFailed("An error occurred while saving the settings.  See the diagnostics log for more information.");
        }

        private void UnexpectedAction()
        {
            System.Diagnostics.Trace.WriteLine("UnexpectedAction called in Settings Saver state machine.", "Settings Saver");
            SaveFailed("An error occurred while saving the settings.");
        }

        private void Cancel()
        {
            SaveFailed("Settings saving cancelled.");
        }

        private void NoAction()
        {
        }

        private void NextButtonClick(object sender, EventArgs e)
        {
            if (_nextAction != null)
            {
                _nextAction();
            }
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            if (_cancelAction != null)
            {
                _cancelAction();
            }
        }

        private void SaveFailed(string message)
        {
            // Setting the state before Cancel means that if the procedure reports failure back
            // through SaveFailed, that call takes the other branch and shows the message instead
            // of cancelling again.
            if (_currentState == State.WaitForSaveReply)
            {
                _currentState = State.WaitForUserFinishResponse;
                _saveSettingsProcedure.Cancel(message);
            }
            else
            {
                _currentState = State.WaitForUserFinishResponse;
                DisplayFinishedStep(message, false);
            }
        }

        private void DisplayFinishedStep(string message, bool succeeded)
        {
            // Both buttons now close the wizard. Cancel is hidden, so the Next button, relabelled
            // Close, is the visible way out.
            _cancelAction = Close;
            _nextAction = Close;
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            _messagePanel.Message = message;
            // The icon reflects the outcome: the information icon only on success, and the warning
            // icon for failures and cancels.
            _messagePanel.Icon = succeeded ? SystemIcons.Information : SystemIcons.Warning;
            _wizardUI.SwitchPanel(_messagePanel, "Finished", string.Empty);
        }
    }
}
