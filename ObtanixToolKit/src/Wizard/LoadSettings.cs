/*
 * Drives the wizard UI for loading a settings file into a device by reacting to stage events
 * raised by a LoadSettingsProcedure. The constructor builds the procedure and subscribes to its
 * events, and Start begins the load. Each handler swaps in a message, progress or conversion panel
 * and sets the Next and Cancel buttons. When a stage needs the user's acknowledgement, the handler
 * stores a continuation in _nextAction and enables Next, so the Next click resumes the procedure
 * at that point. The instance passes itself to the procedure, and EditSettings shows an input
 * panel and routes the next Next click to the edit callback.
 */
namespace Obtanix.ToolKit.Wizard
{
    using System;
    using System.Collections;
    using System.Drawing;
	using System.Windows.Forms;

	using DataAccess;
    using Obtanix.Settings;
    using Obtanix.ToolKit.Settings;
    using Sid;
    using Sid.Descriptors;

    public class LoadSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// Starts as the file passed in and is replaced by the converted file in SettingsConverted,
        /// so later steps such as the progress header and the difference comparison use the
        /// converted one.
        /// </summary>
        private SettingsFile _settingsFile;
        /// <summary>
        /// Device-side settings filled one value at a time after Resolve Differences; its File
        /// becomes the device side of the resolution form.
        /// </summary>
        private IDeviceSettings _deviceSettings;
        private readonly IWizardUI _wizardForm;
        /// <summary>
        /// Created on the first Resolve Differences and kept unless its dialog is cancelled; the
        /// mismatch continuation reads its NewTargetSettingsFile, or passes null when no form
        /// exists.
        /// </summary>
        private SettingsResolutionForm _settingsResolutionForm;
        /// <summary>
        /// Edit callback from EditSettings; invoked on the following Next and then cleared, so it
        /// runs at most once.
        /// </summary>
        private Action _editSettingsFinished;
        private readonly LoadSettingsProcedure _loadProcedure;
        /// <summary>
        /// Continuation run by the Next button; each stage that waits for the user sets it before
        /// enabling Next.
        /// </summary>
        private Action _nextAction;
        private Action<string> _loadFailed;
        private ProgressPanel _progressPanel = new ProgressPanel();
        private MessagePanel _messagePanel = new MessagePanel();
        private SettingsConversionUserMessagesPanel _settingsConversionUserMessagesPanel = new SettingsConversionUserMessagesPanel();
        private SettingsInputPanel _settingsInputPanel = new SettingsInputPanel();

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadSettings"/> class.
        /// </summary>
        /// <param name="settingsFile">The settings file.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <param name="wizardForm">The form that will contain the panels needed to run this wizard.</param>
        /// <param name="loadFinished">Executed when the settings file loading has finished successfully.</param>
        /// <param name="loadFailed">Executed when the settings file loading failed.</param>
        public LoadSettings(SettingsFile settingsFile, IParameterDocument parameterDocument, IWizardUI wizardForm,
            Action loadFinished, Action<string> loadFailed)
        {
            _settingsFile = settingsFile;
            _loadFailed = loadFailed;
            // loadFinished goes only to the procedure, while loadFailed is also kept locally so an
            // error reading the resolution form's result can be reported directly.
            _loadProcedure = new LoadSettingsProcedure(settingsFile, parameterDocument, wizardForm, loadFinished,
                loadFailed, this, ToolKitApplication.SettingsConversionDirectory, true, true);
            _wizardForm = wizardForm;
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked += _wizardForm_CancelButtonClicked;
            // Each procedure stage event maps to one handler; subscribing here, before Start,
            // means events raised once the procedure runs reach these handlers.
            _loadProcedure.WaitingForPreloadMessageAcknowledge += ShowPreloadMessage;
            _loadProcedure.SpecificationMismatch += SpecificationMismatch;
            _loadProcedure.ReadyToConvert += ReadyToConvert;
            _loadProcedure.Converted += SettingsConverted;
            _loadProcedure.GettingRunStatus += GettingRunStatus;
            _loadProcedure.ShutdownWarning += ShutdownWarning;
            _loadProcedure.ShuttingDown += ShuttingDown;
            _loadProcedure.ExecutingPreLoadFunction += ExecutingPreLoadFunction;
            _loadProcedure.SettingWritten += SettingWritten;
            _loadProcedure.Saving += Saving;
            _loadProcedure.Resetting += Resetting;
            _loadProcedure.ExecutingPostLoadFunction += ExecutingPostLoadFunction;

            // Both buttons stay disabled and the form busy until Start, which re-enables only
            // Cancel.
            _wizardForm.NextButtonEnabled = false;
            _wizardForm.CancelButtonEnabled = false;
            _wizardForm.ShowBusyState();
        }

        #region IDisposable Members
        /// <summary>
        /// Releases all resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            // Detaches from the procedure, disposes it, detaches from the wizard form, then
            // disposes the panels this instance created.
            _loadProcedure.SpecificationMismatch -= SpecificationMismatch;
            _loadProcedure.ReadyToConvert -= ReadyToConvert;
            _loadProcedure.Converted -= SettingsConverted;
            _loadProcedure.GettingRunStatus -= GettingRunStatus;
            _loadProcedure.ShutdownWarning -= ShutdownWarning;
            _loadProcedure.ShuttingDown -= ShuttingDown;
            _loadProcedure.SettingWritten -= SettingWritten;
            _loadProcedure.Saving -= Saving;
            _loadProcedure.Resetting -= Resetting;
            _loadProcedure.Dispose();
            _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
			_settingsConversionUserMessagesPanel.Dispose();
            _settingsInputPanel.Dispose();
            _messagePanel.Dispose();
            _progressPanel.Dispose();
        }
        #endregion

        /// <summary>
        /// Begin reading the settings file.
        /// </summary>
        public void Start()
        {
            // Set before the procedure starts so the text is in place if the message panel is
            // shown while the file is read.
            _messagePanel.Message = "Reading settings file...";
            _loadProcedure.Start();
            // Cancel is enabled only after the procedure has been started, so a Cancel click has a
            // started procedure to cancel.
            _wizardForm.CancelButtonEnabled = true;
            _wizardForm.ShowReadyState();
        }

        public bool IsResetting
        {
            get { return _loadProcedure.IsResetting; }
        }

        private void ShowPreloadMessage(SettingsFile settingsFile)
        {
            // Next then resumes with ContinueLoadWithPreloadMessage. The title reads "Settings
            // File Warning" when ShowLoadMessageAsWarning is true and "Settings File Message"
            // otherwise.
            _nextAction = NextAction_ContinueLoadWithSettingsFileMessage;
            _wizardForm.NextButtonEnabled = true;
            _messagePanel.Icon = settingsFile.ShowLoadMessageAsWarning ? SystemIcons.Warning : SystemIcons.Information;
            _messagePanel.Message = settingsFile.LoadMessage + "\n\nTo continue press Next.  Otherwise, press Cancel";
            _wizardForm.SwitchPanel(_messagePanel, String.Format("Settings File {0}",
                settingsFile.ShowLoadMessageAsWarning ? "Warning" : "Message"), String.Empty);
        }

        private void SpecificationMismatch(string message)
        {
            // Next continues with whatever retarget result the resolution form holds; the extra
            // button lets the user open that form first.
            _nextAction = NextAction_ContinueLoadWithSpecificationMisMatch;
            _wizardForm.NextButtonEnabled = true;
            _messagePanel.Icon = SystemIcons.Warning;
            _messagePanel.ButtonText = "Resolve Differences";
            _messagePanel.ButtonClickEventHandler += DifferencesButtonClicked;
            _messagePanel.Message = "Device application difference." +
                "\n\nThe selected file is intended for application: " + _settingsFile.SidSpecification +
                ".\n\nSome settings in the file may not match settings in the current device application." +
                "\n\nTo view or resolve the differences press Resolve Differences. To continue press Next.  Otherwise, press Cancel";
            _wizardForm.SwitchPanel(_messagePanel, "Settings Differences", String.Empty);
        }

        /// <summary>
        /// Shows the waiting panel, then converts, passing the conversion panel's UserMessages so
        /// SettingsConverted can inspect what the conversion reported.
        /// </summary>
        private void ReadyToConvert(string message)
        {
            DisplayConversionMessage();
            _loadProcedure.ConvertSettings(_settingsConversionUserMessagesPanel.UserMessages);
        }

        /// <summary>
        /// Runs on Next after EditSettings: the edit callback is invoked once and cleared, then the
        /// converting panel returns with Next disabled.
        /// </summary>
        private void NextAction_NotifySettingsEditFinished()
        {
            if (_editSettingsFinished != null)
            {
                _editSettingsFinished();
                _editSettingsFinished = null;
            }
            DisplayConversionMessage();
        }

        private void DisplayConversionMessage()
        {
            _messagePanel.Message = "Please wait while settings are being converted...";
            _wizardForm.SwitchPanel(_messagePanel, "Converting Settings", String.Empty);
            _wizardForm.NextButtonEnabled = false;
        }

        private void SettingsConverted(SettingsFile convertedSettings)
        {
            // AllowSave false means the conversion reported errors; the load is cancelled with the
            // panel's collected ErrorMessages.
            if (!_settingsConversionUserMessagesPanel.AllowSave)
            {
                _loadProcedure.Cancel("There were errors converting settings file: " + _settingsConversionUserMessagesPanel.ErrorMessages);
            }

            _settingsFile = convertedSettings;
            // No messages means the load continues at once; otherwise the messages panel is shown,
            // titled by AllowSave, and Next resumes the load.
            if (_settingsConversionUserMessagesPanel.ConversionCompletedWithoutMessages)
            {
                _loadProcedure.ContinueLoadAfterConversion();
            }
            else
            {
                _nextAction = NextAction_ContinueLoadAfterConversion;
                _wizardForm.NextButtonEnabled = true;
                _settingsConversionUserMessagesPanel.PopulateMessages();
                string title = _settingsConversionUserMessagesPanel.AllowSave ?
                    "Settings Conversion Finished" : "Settings Conversion Failed";
                _wizardForm.SwitchPanel(_settingsConversionUserMessagesPanel, title, String.Empty);
            }
        }

        private void SettingWritten(int settingsWrittenCount)
        {
            // Example: with Maximum 120 and a count of 30 the text reads "Processing 30 of 120
            // settings" and the bar sits at 30. The count must stay within the 0..Maximum range
            // set in SetupProgressPanel, or the ProgressBar throws.
            _progressPanel.Message = "Loading Settings...\n\nProcessing "
                + settingsWrittenCount + " of " + _progressPanel.ProgressBar.Maximum + " settings.";
            _progressPanel.ProgressBar.Value = settingsWrittenCount;
        }

        /// <summary>
        /// Sets the bar range from the device's setting count so SettingWritten reports against it,
        /// and clears the message panel's button text so Resolve Differences does not carry over.
        /// </summary>
        private void SetupProgressPanel(int deviceSettingsCount)
        {
            _progressPanel.HeaderMessage = "Settings File: \n" + _settingsFile.FilePath;
            _progressPanel.ProgressBar.Minimum = 0;
            _progressPanel.ProgressBar.Maximum = deviceSettingsCount;
            _wizardForm.NextButtonEnabled = false;
            _messagePanel.ButtonText = null;
        }

        private void GettingRunStatus(int deviceSettingsCount)
        {
            // GettingRunStatus and ShuttingDown both reset the progress range, so whichever
            // arrives configures the bar.
            SetupProgressPanel(deviceSettingsCount);
            _progressPanel.Message = "Getting device run status...";
            _wizardForm.SwitchPanel(_progressPanel, "Loading Settings", "Please wait");
        }

        private void ShutdownWarning(string warning)
        {
            // Next acknowledges the safety warning and lets the procedure continue with the
            // shutdown.
            _nextAction = NextAction_ContinueLoadWithShutdown;
            _wizardForm.NextButtonEnabled = true;
            _messagePanel.Icon = SystemIcons.Warning;
            _messagePanel.Message = warning;
            _wizardForm.SwitchPanel(_messagePanel, "Load Settings", "Please acknowledge the following safety warning.");
        }

        private void NextAction_ContinueLoadWithShutdown()
        {
            _loadProcedure.ContinueLoadWithShutdown();
        }

        private void ShuttingDown(int deviceSettingsCount)
        {
            SetupProgressPanel(deviceSettingsCount);
            _progressPanel.Message = "Shutting down device...";
            _wizardForm.SwitchPanel(_progressPanel, "Loading Settings", "Please wait");
        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            _nextAction();
        }

        private void NextAction_ContinueLoadWithSettingsFileMessage()
        {
            _loadProcedure.ContinueLoadWithPreloadMessage();
        }

        private void NextAction_ContinueLoadWithSpecificationMisMatch()
        {
            // Reading NewTargetSettingsFile may throw; the error goes to loadFailed and the
            // procedure is not resumed.
            SettingsFile newTargetSettingsFile;
            try
            {
                newTargetSettingsFile = _settingsResolutionForm == null ? null : _settingsResolutionForm.NewTargetSettingsFile;
            }
            catch (Exception e)
            {
                _loadFailed(e.Message);
                return;
            }
            _loadProcedure.ContinueLoadWithSpecificationMismatch(newTargetSettingsFile);
        }

        private void NextAction_ContinueLoadAfterConversion()
        {
            _loadProcedure.ContinueLoadAfterConversion();
        }

        private void _wizardForm_CancelButtonClicked(object sender, EventArgs e)
        {
            _loadProcedure.Cancel("The settings load was cancelled");
            // Unsubscribed after the first click so further clicks do not cancel again.
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
        }

        private void DifferencesButtonClicked()
        {
            // Disables the button and shows busy, re-reads the file, then starts a chain:
            // SaveNextSetting is given DeviceSettingValueReceived as its callback, and that
            // callback calls it again until it returns false.
            _messagePanel.ButtonEnabled = false;
            _wizardForm.ShowBusyState();
            _settingsFile.Read();
            _deviceSettings = _loadProcedure.ParameterDocument.GetSettingsForWrite();
            // The device settings get a new SettingsFile built on the parameter document's
            // SidDocument, which later serves as the device side of the comparison.
            _deviceSettings.File = new SettingsFile("Device Settings",
                _loadProcedure.ParameterDocument.SidDocument);
            _deviceSettings.SaveNextSetting(DeviceSettingValueReceived);
        }

        private void DeviceSettingValueReceived(bool successful, ParameterName settingName)
        {
            // Stops quietly once the load has finished; a failed read cancels the whole load.
            if (_loadProcedure.Finished)
                return;

            if (!successful)
            {
                _loadProcedure.Cancel("Differences cannot be displayed due to a communications failure.\n\n Please see the diagnostics log for more information.");
                return;
            }
            // False from SaveNextSetting marks the end of the chain, and only then is the
            // resolution dialog opened.
            if (!_deviceSettings.SaveNextSetting(DeviceSettingValueReceived))
            {
                //Call back to GUI thread.
                _wizardForm.BeginInvoke(new Action(ShowSettingsResolutionDialog), null);
            }
        }

        void ShowSettingsResolutionDialog()
        {
            // The form is built once and reused on later Resolve Differences clicks; a Cancel
            // result disposes it so the mismatch continuation then passes null.
            if (_settingsResolutionForm == null)
            {
                _settingsResolutionForm = new SettingsResolutionForm((SettingsFile)_deviceSettings.File, 
                    _loadProcedure.ParameterDocument.SidDocument, _settingsFile, SettingsResolutionForm.DifferenceModes.Retarget);

                _settingsResolutionForm.Message =
                    "Some settings in the file do not exist in the device application.  If you would like " +
                    "to use the value from the settings file you must select a parameter in each list below and " +
                    "click the Map button. Otherwise, the device value will not be changed.";
            }

            if (_settingsResolutionForm.ShowDialog(_wizardForm) == DialogResult.Cancel)
            {
                _settingsResolutionForm.Dispose();
                _settingsResolutionForm = null;
            }

            // Restores the ready state and re-enables the button disabled in
            // DifferencesButtonClicked.
            _wizardForm.ShowReadyState();
            _messagePanel.ButtonEnabled = true;
        }

        /// <summary>
        /// Shows the input panel for the given settings and descriptors and points Next at
        /// NextAction_NotifySettingsEditFinished, which invokes editSettingsFinished.
        /// </summary>
        public void EditSettings(SettingsFile settings, ArrayList descriptors, Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;
            _settingsInputPanel.EditSettings(settings, descriptors);
            _wizardForm.SwitchPanel(_settingsInputPanel, "Edit Settings", String.Empty);
            _wizardForm.NextButtonEnabled = true;
            _nextAction = NextAction_NotifySettingsEditFinished;
        }

        /// <summary>
        /// The pre-load, save, reset and post-load steps only change the progress text and keep
        /// Next disabled; none of them switches panels.
        /// </summary>
        private void ExecutingPreLoadFunction(string functionName)
        {
            _wizardForm.NextButtonEnabled = false;
            _progressPanel.Message = string.Format("{0}...", functionName);
        }

        private void Saving()
        {
            _wizardForm.NextButtonEnabled = false;
            _progressPanel.Message = string.Format("Saving settings within device...");
        }

        private void Resetting()
        {
            _wizardForm.NextButtonEnabled = false;
            _progressPanel.Message = string.Format("Resetting device...");
        }

        private void ExecutingPostLoadFunction(string functionName)
        {
            _wizardForm.NextButtonEnabled = false;
            _progressPanel.Message = string.Format("{0}...", functionName);
        }

    }
}
