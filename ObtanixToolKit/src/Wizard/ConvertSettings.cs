namespace Obtanix.ToolKit.Wizard
{
    using System;
    using System.Windows.Forms;

    using Obtanix.Settings;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Properties;
    using Obtanix.ToolKit.Settings;
    using Obtanix.ToolKit.SidSelection;
    using Obtanix.ToolKit.Wizard;

    /// <summary>
    /// This class is used to convert a ToolKit Settings file from one version
    /// of IOSuite system to another version.
    /// </summary>
    public class ConvertSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// The original or user chosen settings file.
        /// </summary>
        private SettingsFile _originalSettings;

        /// <summary>
        /// This is the form that this object uses to communicate with.
        /// </summary>
        private readonly IWizardUI _wizardForm;

        /// <summary>
        /// The settings resolution form used to resolve settings differences.
        /// </summary>
        private SettingsResolutionForm _settingsResolutionForm;

        /// <summary>
        /// The sid selector panel used in sid selection for conversion.
        /// </summary>
        private SidSpecSelectorPanel _sidSelectorPanel;

        /// <summary>
        /// The SID document to convert to.
        /// </summary>
        private ISidDocument _targetSidDocument;

        /// <summary>
        /// The delegate to invoke when settings editing is finished.
        /// </summary>
        private Action _editSettingsFinished;

        /// <summary>
        /// The settings will be converted in this object.
        /// </summary>
        private ConvertSettingsProcedure _convertProcedure;

        /// <summary>
        /// The set of messages to be displayed to the user.
        /// </summary>
        private SettingsConversionUserMessagesPanel _settingsConversionUserMessagesPanel = new SettingsConversionUserMessagesPanel();

        /// <summary>
        /// The message panel.
        /// </summary>
        private MessagePanel _messagePanel = new MessagePanel();

        /// <summary>
        /// The next action to perform when Next button is clicked.
        /// </summary>
        private Action _nextAction;

        /// <summary>
        /// This panel is used to for editing settings in order to convert the settings
        /// to a new system.
        /// </summary>
        /// <remarks> This panel is used when some settings did not get copied when the
        /// settings file was converted from one version to another.</remarks>
        private SettingsInputPanel _settingsInputPanel = new SettingsInputPanel();

        /// <summary>
        /// The method to invoke when conversion is finished.
        /// </summary>
        private readonly Action<SettingsFile> _conversionFinished;

        /// <summary>
        /// This method is called when the conversion fails.
        /// </summary>
        private readonly Action<string> _conversionFailed;

        /// <summary>
        /// The updated settings from the procedure.
        /// </summary>
        private SettingsFile _targetSettings;

        /// <summary>
        /// The application identifier used to get the correct SID document.
        /// If this is null the user should be prompted for an application.
        /// </summary>
        private readonly ApplicationIdentifier _applicationIdentifier;

        /// <summary>
        /// Provides access to services.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertSettings"/> class.
        /// </summary>
        /// <param name="settingsFile">The settings file to convert.</param>
        /// <param name="applicationIdentifier">The application required to convert the settings file to.</param>
        /// <param name="wizardForm">The form to communicate with.</param>
        /// <param name="serviceProvider">Provides access to services.</param>
        /// <param name="conversionFinished">This method will be called when the conversion finished.</param>
        /// <param name="conversionFailed">This method will be called when the conversion fails.</param>
        public ConvertSettings(SettingsFile settingsFile, ApplicationIdentifier applicationIdentifier, IWizardUI wizardForm, IServiceProvider serviceProvider, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
        {
            this._originalSettings = settingsFile;
            this._applicationIdentifier = applicationIdentifier;
            this._serviceProvider = serviceProvider;
            this._conversionFinished = conversionFinished;
            this._conversionFailed = conversionFailed;
            this._sidSelectorPanel = new SidSpecSelectorPanel(this._serviceProvider, null);
            this._wizardForm = wizardForm;
            this._wizardForm.NextButtonClicked += new EventHandler(this._wizardForm_NextButtonClicked);
            this._wizardForm.CancelButtonClicked += new EventHandler(this._wizardForm_CancelButtonClicked);
            // Next stays disabled until a step assigns _nextAction; clicking Next before that
            // would invoke a null delegate.
            this._wizardForm.NextButtonEnabled = false;
            this._wizardForm.CancelButtonEnabled = false;

            // The busy state is left on until StartConversionProcedure shows the ready state or a
            // failure callback takes over.
            this._wizardForm.ShowBusyState();
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The procedure exists only once StartConversionProcedure has run, so it may be null
            // when the user failed or cancelled during application selection.
            if (this._convertProcedure != null)
            {
                this._convertProcedure.SpecificationMismatch -= new Action<string>(this.SpecificationMismatch);
                this._convertProcedure.ReadyToConvert -= new Action<string>(this.ReadyToConvert);
                this._convertProcedure.Dispose();
                this._convertProcedure = null;
            }

            this._wizardForm.NextButtonClicked -= new EventHandler(this._wizardForm_NextButtonClicked);
            this._wizardForm.CancelButtonClicked -= new EventHandler(this._wizardForm_CancelButtonClicked);
            this._sidSelectorPanel.Dispose();
            this._settingsConversionUserMessagesPanel.Dispose();
            this._settingsInputPanel.Dispose();
            this._messagePanel.Dispose();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Begins the settings conversion process.
        /// </summary>
        public void Start()
        {
            this.DisplayConversionMessage();
            // _targetSidDocument is never set before Start in this class, so in practice the SID
            // is always looked up or prompted for first.
            if (this._targetSidDocument == null)
            {
                this.FindSid();
            }
            else
            {
                this.StartConversionProcedure();
            }
        }

        private void StartConversionProcedure()
        {
            // This object is passed as the ISettingsEditor, so the procedure can call back into
            // EditSettings to ask the user for values that did not convert.
            this._convertProcedure = new ConvertSettingsProcedure(this._originalSettings, ToolKitApplication.SettingsConversionDirectory, this, this._targetSidDocument, this.SettingsConverted, this.NotifyConversionFailed, this._wizardForm);
            // Handlers are attached after construction, so any event raised by the constructor
            // itself would not reach them; Start is what drives the events.
            this._convertProcedure.SpecificationMismatch += new Action<string>(this.SpecificationMismatch);
            this._convertProcedure.ReadyToConvert += new Action<string>(this.ReadyToConvert);
            this._convertProcedure.Start();
            this._wizardForm.CancelButtonEnabled = true;
            this._wizardForm.ShowReadyState();
        }

        private void FindSid()
        {
            // A null application identifier means no target was given, so the user must choose
            // one.
            if(this._applicationIdentifier == null)
            {
                this.PromptForSid();
            }
            else
            {
                ISidDocumentProvider sidDocumentProvider = (ISidDocumentProvider)this._serviceProvider.GetService(typeof(ISidDocumentProvider));
                this._targetSidDocument = sidDocumentProvider.GetSidDocument(this._applicationIdentifier);
                
                if(this._targetSidDocument == null)
                {
                    // Reporting failure here detaches the Next and Cancel handlers, so the wizard
                    // no longer drives this object.
                    this.NotifyConversionFailed("The required sid document for the settings conversion could not be found.");
                }
                else
                {
                    this.StartConversionProcedure();
                }
            }
        }

        private void PromptForSid()
        {
            this._sidSelectorPanel.Message = "Select the application that you wish to associate the selected settings with.";
            this._wizardForm.SwitchPanel(this._sidSelectorPanel, "Application Selection", string.Empty);
            this._wizardForm.NextButtonEnabled = false;
            // Both the Next button and a SidSelected event lead to NextAction_SetSid, so either
            // confirms the choice.
            this._nextAction = this.NextAction_SetSid;
            this._sidSelectorPanel.SidSelected += new Action<ISidDocument>(this._sidSelectorPanel_SidSelected);
            this._sidSelectorPanel.SidSelectionChanged += new Action<bool>(this._sidSelectorPanel_SidSelectionChanged);
            this._sidSelectorPanel.SidCreationError += new Action<string>(this.NotifyConversionFailed);
        }

        private void _sidSelectorPanel_SidSelectionChanged(bool validSelection)
        {
            this._wizardForm.NextButtonEnabled = validSelection;
        }

        private void _sidSelectorPanel_SidSelected(ISidDocument selectedSid)
        {
            this.NextAction_SetSid();
        }

        private void NextAction_SetSid()
        {
            this._targetSidDocument = this._sidSelectorPanel.SidDocument;
            // Converting to the specification the file already targets is treated as a failure
            // rather than a no-op conversion.
            if (this._targetSidDocument.Specification.Equals(this._originalSettings.SidSpecification))
            {
                this.NotifyConversionFailed(System.IO.Path.GetFileNameWithoutExtension(this._originalSettings.FilePath) + " is already targeted for " + this._targetSidDocument.ApplicationDescription + ".");
            }
            else
            {
                this.StartConversionProcedure();
            }
        }

        private void SpecificationMismatch(string message)
        {
            // Next now finishes with the current file, or with the resolved file if the resolution
            // dialog was accepted.
            this._nextAction = this.NextAction_ContinueWithSpecificationMisMatch;
            this._wizardForm.NextButtonEnabled = true;
            this._messagePanel.Icon = System.Drawing.SystemIcons.Warning;
            this._messagePanel.ButtonText = "Resolve Differences";
            // This handler is added each time a mismatch is reported and is never removed, so
            // repeated mismatches would run DifferencesButtonClicked more than once per click.
            this._messagePanel.ButtonClickEventHandler += this.DifferencesButtonClicked;
            this._messagePanel.Message = "Device application difference.\n\nThe selected file is intended for application: " + this._originalSettings.SidSpecification + ".\n\nSome settings in the file may not match settings in the current device application.\n\nTo view or resolve the differences press Resolve Differences. To continue press Next.  Otherwise, press Cancel";
            this._wizardForm.SwitchPanel(this._messagePanel, "Settings Differences", string.Empty);
        }

        private void ReadyToConvert(string message)
        {
            this.DisplayConversionMessage();
            // User messages collected during conversion go into the messages panel, which
            // SettingsConverted then reads to decide the outcome.
            this._convertProcedure.ConvertSettings(this._settingsConversionUserMessagesPanel.UserMessages);
        }

        private void NextAction_NotifySettingsEditFinished()
        {
            if (this._editSettingsFinished != null)
            {
                this._editSettingsFinished();
                // Cleared after one call so that a second Next click cannot report the same edit
                // as finished twice.
                this._editSettingsFinished = null;
            }
            this.DisplayConversionMessage();
        }

        private void DisplayConversionMessage()
        {
            this._messagePanel.Message = "Please wait while settings are being converted...";
            this._wizardForm.SwitchPanel(this._messagePanel, "Converting Settings", string.Empty);
            this._wizardForm.NextButtonEnabled = false;
        }

        private void SettingsConverted(SettingsFile convertedSettings)
        {
            // When saving is not allowed the procedure is cancelled, but the code below still runs
            // and shows the messages panel with a failure header.
            if (!this._settingsConversionUserMessagesPanel.AllowSave)
            {
                this._convertProcedure.Cancel("There were errors converting settings file: " + this._settingsConversionUserMessagesPanel.ErrorMessages);
            }
            // With no messages the converted file is returned at once; otherwise the user must
            // read the messages and press Next.
            if (this._settingsConversionUserMessagesPanel.ConversionCompletedWithoutMessages)
            {
                this.NotifyConversionFinished(convertedSettings);
            }
            else
            {
                // The converted file replaces the original so that
                // NextAction_ContinueAfterConversion returns the converted result.
                this._originalSettings = convertedSettings;
                this._nextAction = this.NextAction_ContinueAfterConversion;
                this._wizardForm.NextButtonEnabled = true;

                this._settingsConversionUserMessagesPanel.PopulateMessages();
                string headerText = this._settingsConversionUserMessagesPanel.AllowSave ? "Settings Conversion Finished" : "Settings Conversion Failed";
                this._wizardForm.SwitchPanel(this._settingsConversionUserMessagesPanel, headerText, string.Empty);
            }
        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            // Whichever step ran last decides what Next does; each panel switch sets _nextAction
            // to match.
            this._nextAction();
        }

        private void NextAction_ContinueWithSpecificationMisMatch()
        {
            // Without an accepted resolution dialog the file is returned unchanged; a cancelled
            // dialog is disposed and set to null, so cancelling discards its mappings.
            SettingsFile result = this._settingsResolutionForm == null ? this._originalSettings : this._settingsResolutionForm.NewTargetSettingsFile;
            this.NotifyConversionFinished(result);
        }

        private void NextAction_ContinueAfterConversion()
        {
            this.NotifyConversionFinished(this._originalSettings);
        }

        private void _wizardForm_CancelButtonClicked(object sender, EventArgs e)
        {
            // Cancel runs only once; the handler detaches itself so repeated clicks do not cancel
            // the procedure again.
            this._convertProcedure.Cancel("The settings load was cancelled");
            this._wizardForm.CancelButtonClicked -= new EventHandler(this._wizardForm_CancelButtonClicked);
        }

        private void DifferencesButtonClicked()
        {
            this._messagePanel.ButtonEnabled = false;
            this._wizardForm.ShowBusyState();
            // The original file is read again before the target defaults are built, so the dialog
            // compares against its current contents.
            this._originalSettings.Read();
            try
            {
                this._targetSettings = new SettingsFile(this._targetSidDocument);
                this._targetSettings.FilePath = this._targetSidDocument.Identifier + " Default Settings";
            }
            catch(System.Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("Error creating settings file from sid: " + exception.Message);
                this.NotifyConversionFailed("Settings File could not be created. See the Diagnostic Log for more information.");
                return;
            }

            // The dialog is queued with BeginInvoke so it opens after the button click handler
            // returns instead of nesting inside it.
            this._wizardForm.BeginInvoke(new Action(this.ShowSettingsResolutionDialog), null);
        }

        private void ShowSettingsResolutionDialog()
        {
            // An accepted dialog is kept and reopened with its earlier mappings; only a cancelled
            // dialog is discarded.
            if(this._settingsResolutionForm == null)
            {
                this._settingsResolutionForm = new SettingsResolutionForm(this._targetSettings, this._targetSidDocument, this._originalSettings, SettingsResolutionForm.DifferenceModes.Retarget);
                this._settingsResolutionForm.Message = "Some settings in the file do not exist in the device application.  If you would like to use the value from the settings file you must select a parameter in each list below and click the Map button. Otherwise, the device value will not be changed.";
            }
            if (this._settingsResolutionForm.ShowDialog(this._wizardForm) == System.Windows.Forms.DialogResult.Cancel)
            {
                this._settingsResolutionForm.Dispose();
                this._settingsResolutionForm = null;
            }

            // The ready state and button are restored however the dialog closed.
            this._wizardForm.ShowReadyState();
            this._messagePanel.ButtonEnabled = true;
        }

        #endregion

        #region ISettingsEditor implementation
        
        public void EditSettings(SettingsFile settings, System.Collections.ArrayList descriptors, Action editSettingsFinished)
        {
            this._editSettingsFinished = editSettingsFinished;
            this._settingsInputPanel.EditSettings(settings, descriptors);
            this._wizardForm.SwitchPanel(this._settingsInputPanel, "Edit Settings", string.Empty);
            this._wizardForm.NextButtonEnabled = true;
            // Pressing Next invokes the procedure's callback and then shows the converting message
            // again while conversion continues.
            this._nextAction = this.NextAction_NotifySettingsEditFinished;
        }

        #endregion

        #region Notifications

        private void NotifyConversionFinished(SettingsFile settingsFile)
        {
            // Both wizard handlers are detached before the callback runs, so the caller can reuse
            // the form without events still arriving here.
            this._wizardForm.NextButtonClicked -= new EventHandler(this._wizardForm_NextButtonClicked);
            this._wizardForm.CancelButtonClicked -= new EventHandler(this._wizardForm_CancelButtonClicked);
            this._conversionFinished(settingsFile);
        }

        private void NotifyConversionFailed(string failure)
        {
            this._wizardForm.NextButtonClicked -= new EventHandler(this._wizardForm_NextButtonClicked);
            this._wizardForm.CancelButtonClicked -= new EventHandler(this._wizardForm_CancelButtonClicked);
            this._conversionFailed(failure);
        }

        #endregion
    }
}
