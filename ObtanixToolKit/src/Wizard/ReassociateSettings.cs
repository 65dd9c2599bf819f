/*
 * Runs a wizard that retargets a saved settings file to another device application and saves the
 * result under a new name. A table-driven state machine controls it: _currentState picks a row of
 * _stateTable, the Next or Cancel click picks the column, and DispatchEvent runs the chosen
 * callback, turning any exception into a finish message. The steps go original file, application,
 * target file, then conversion through a built SettingsConversion or, when none can convert and
 * strict conversion is not enforced, a default-based copy with optional mapping. Outcomes end in
 * WaitForUserFinishResponse, where Next closes the wizard.
 */
using System;
using System.Collections; //System.Collections.ArrayList
using System.IO; //System.IO.Path
using System.Drawing; //System.Drawing.SystemIcons
using System.Diagnostics; //System.Diagnostics.Trace
using System.Windows; //System.Windows.Window;
using System.Windows.Forms; //System.Windows.Forms.DialogResult

using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;


namespace Obtanix.ToolKit.Wizard
{
    public class ReassociateSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// Values are column indexes into _stateTable, so their order must match the table's
        /// columns.
        /// </summary>
        private enum Event
        {
            UserClickedNext,
            UserCancelled
        };

        /// <summary>
        /// Values are row indexes into _stateTable, so their order must match the rows built in the
        /// constructor.
        /// </summary>
        private enum State
        {
            WaitForFileSelectResponse,
            WaitForSidSelectResponse,
            WaitForTargetFileSelectResponse,
            WaitForConversion,
            WaitForEditSettings,
            WaitForUserFinishResponse
        };

        #region Instance Variables
        private FileSelectionPanel _fileSelectionPanel = new FileSelectionPanel();
        private SettingsInputPanel _settingsInputPanel = new SettingsInputPanel();
        private MessagePanel _messagePanel = new MessagePanel();
        SettingsConversionUserMessagesPanel _settingsConversionUserMessagesPanel =
            new SettingsConversionUserMessagesPanel();
        /// <summary>
        /// The file being reassociated, set in OpenOriginalSettings.
        /// </summary>
        private SettingsFile _originalSettings;
        private ISidDocument _targetSidDocument;
        /// <summary>
        /// Save path from the target file step, used by both conversion routes.
        /// </summary>
        private string _newFileName;
        private SettingsFile _newSettingsFile;
        /// <summary>
        /// Kept so NotifyUserExit can clear its listeners and Dispose can release it.
        /// </summary>
        private Obtanix.Settings.SettingsConversion _settingsConversion;
        private delegate void StateCallback();
        /// <summary>
        /// Six rows by two columns, indexed [state, event].
        /// </summary>
        private StateCallback[,] _stateTable;
        private SidSpecSelectorPanel _sidSelectorPanel;
        private State _currentState;
        private IWizardUI _wizardUI;
        private Action _editSettingsFinished;
        #endregion

        public ReassociateSettings(IWizardUI wizardUI, System.IServiceProvider serviceProvider, Window owner)
        {
            _sidSelectorPanel = new SidSpecSelectorPanel(serviceProvider, owner);
            _wizardUI = wizardUI;
            _wizardUI.NextButtonClicked += _nextButton_Click;
            _wizardUI.CancelButtonClicked += _cancelButton_Click;
            // Example: in WaitForSidSelectResponse Next runs SetSid and Cancel runs Close; in
            // WaitForConversion and WaitForEditSettings Cancel shows the cancelled message instead
            // of closing; in the final state Next closes and Cancel does nothing.
            _stateTable = new StateCallback[6, 2] 
            {
                // Event: Next,			                Event: Cancel
                {new StateCallback(OpenOriginalSettings),           new StateCallback(this.Close)},
                {new StateCallback(SetSid),                         new StateCallback(this.Close)},
                {new StateCallback(SaveTargetFileName),             new StateCallback(this.Close)},
                {new StateCallback(DisplayConversionMessage),       new StateCallback(Cancel)},
                {new StateCallback(NotifySettingsEditFinished),     new StateCallback(Cancel)},
                {new StateCallback(Close),                          new StateCallback(NoAction)}
            };

            // The wizard shows the original file prompt as soon as it is built.
            PromptForOriginalSettings();
        }

        #region IDisposable Members

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= _nextButton_Click;
            _wizardUI.CancelButtonClicked -= _cancelButton_Click;
            _messagePanel.Dispose();
            _settingsInputPanel.Dispose();
            _fileSelectionPanel.Dispose();
            _sidSelectorPanel.Dispose();
            _settingsConversionUserMessagesPanel.Dispose();
            if (_settingsConversion != null)
            {
                _settingsConversion.Dispose();
                _settingsConversion = null;
            }
        }

        #endregion

        #region State Methods
        private void PromptForOriginalSettings()
        {
            // Next stays disabled until the panel reports a file name change.
            _currentState = State.WaitForFileSelectResponse;
            _fileSelectionPanel.DialogType = FileSelectionPanel.FileDialogType.OpenFile;
            _fileSelectionPanel.Message = "Click 'Browse' to select the file.";
            _fileSelectionPanel.FileFilter = "Device Settings (*.wset)|*.wset";
            _fileSelectionPanel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _wizardUI.SwitchPanel(_fileSelectionPanel, "Settings File Selection",
                "Select the settings file to reassociate.");
            _wizardUI.NextButtonEnabled = false;
            _fileSelectionPanel.FileNameChanged += _fileSelectionPanel_FileNameChanged;
        }

        /// <summary>
        /// If the service returns null, the state is unchanged and Next stays disabled until
        /// another file is picked.
        /// </summary>
        private void OpenOriginalSettings()
        {
            _wizardUI.NextButtonEnabled = false;
            var settingsManagerService = (SettingsManagerService)ToolKitApplication.Singleton.GetService(
                typeof(SettingsManagerService));
            _originalSettings = settingsManagerService.OpenSettingsFile(_wizardUI as Form,
                _fileSelectionPanel.FileNameSelected);
            if (_originalSettings == null)
                return;
            // Detached once the file opens, since PromptForTargetSettings adds the handler again.
            _fileSelectionPanel.FileNameChanged -= _fileSelectionPanel_FileNameChanged;
            if (_fileSelectionPanel.UseAsDefaultDirectory)
            {

                ApplicationProperties.Singleton.SettingsFileDirectory =
                    Path.GetDirectoryName(_fileSelectionPanel.FileNameSelected);
            }
            PromptForSid();
        }

        private void PromptForSid()
        {
            _currentState = State.WaitForSidSelectResponse;
            _sidSelectorPanel.Message = "Select the application that you wish to associate the selected settings with.";
            _wizardUI.SwitchPanel(_sidSelectorPanel, "Application Selection", String.Empty);
            _wizardUI.NextButtonEnabled = false;
            // SidSelected calls SetSid directly, so a selection can advance the wizard without
            // Next.
            _sidSelectorPanel.SidSelected += _sidSelectorPanel_SidSelected;
            _sidSelectorPanel.SidSelectionChanged += _sidSelectorPanel_SidSelectionChanged;
            _sidSelectorPanel.SidCreationError += _sidSelectorPanel_SidCreationError;
        }

        private void SetSid()
        {
            _targetSidDocument = _sidSelectorPanel.SidDocument;
            // Two checks end the wizard early: a target with the same specification as the file,
            // and a partial file aimed at a target that disallows partial settings.
            if (_targetSidDocument.Specification.Equals(_originalSettings.SidSpecification))
            {//it is possible that selected file is already at the current specification
                NotifyUserExit(Path.GetFileNameWithoutExtension(_originalSettings.FilePath) +
                               " is already targeted for " + _targetSidDocument.ApplicationDescription + ".");
                return;
            }

            if (_originalSettings.IsPartial && !_targetSidDocument.AllowPartialSettingsCreation)
            {
                NotifyUserExit(Path.GetFileNameWithoutExtension(_originalSettings.FilePath) +
                               " cannot be converted because it is a partial settings file and the target SID does not allow partial settings files.");
                return;
            }
            PromptForTargetSettings();
        }

		private void PromptForTargetSettings()
		{
			_currentState = State.WaitForTargetFileSelectResponse;
			// Reuses the file panel in save mode; clearing the selection keeps the original path
			// from being offered as the save target, and the default-directory option is reset.
			_fileSelectionPanel.DialogType = FileSelectionPanel.FileDialogType.SaveFile;
            _fileSelectionPanel.Message = "When associating a settings file to an application, you must specifiy a file to save to."
                + "\n\nClick browse to select file.";
            _fileSelectionPanel.FileFilter = "Device Settings (*.wset)|*.wset";
			_fileSelectionPanel.FileNameSelected = null; // Clear any previous selection
            _fileSelectionPanel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _fileSelectionPanel.UseAsDefaultDirectory = false;
            _wizardUI.SwitchPanel(_fileSelectionPanel, "New File Selection", "Select the settings file to save to.");
			_wizardUI.NextButtonEnabled = false;
            _fileSelectionPanel.FileNameChanged += _fileSelectionPanel_FileNameChanged;
        }

        /// <summary>
        /// Detaches the file name handler, optionally remembers the folder, then converts within
        /// this same Next dispatch.
        /// </summary>
        private void SaveTargetFileName()
        {
            _wizardUI.NextButtonEnabled = false;
            _newFileName = _fileSelectionPanel.FileNameSelected;
            _fileSelectionPanel.FileNameChanged -= _fileSelectionPanel_FileNameChanged;
            if (_fileSelectionPanel.UseAsDefaultDirectory)
            {
                ApplicationProperties.Singleton.SettingsFileDirectory =
                    Path.GetDirectoryName(_fileSelectionPanel.FileNameSelected);
            }
            Convert();
        }

        /// <summary>
        /// Used when conversion starts and after an edit; Next is disabled, and Next in this state
        /// would only redisplay this message.
        /// </summary>
        private void DisplayConversionMessage()
        {
            _messagePanel.Message = "Please wait while settings are being converted...";
            _currentState = State.WaitForConversion;
            _wizardUI.SwitchPanel(_messagePanel,
				"Converting Settings", String.Empty);
			_wizardUI.NextButtonEnabled = false;
        }

        private void NotifySettingsEditFinished()
        {
            if (_editSettingsFinished != null)
            {
                _editSettingsFinished();
                _editSettingsFinished = null;
            }
            DisplayConversionMessage();
        }

        /// <summary>
        /// A builder produces a SettingsConversion; when it exists and can convert, conversion runs
        /// with ConversionFinished and ConversionFailed as callbacks. Otherwise a target that
        /// enforces strict conversion ends the wizard and a non-strict one falls back to
        /// DefaultConversion.
        /// </summary>
        private void Convert()
        {
            _currentState = State.WaitForConversion;
	        DisplayConversionMessage();
			// The builder is disposed when the using block ends, while the built conversion stays
			// in _settingsConversion.
			using (var settingsConversionService = new SettingsConversionBuilder(_targetSidDocument, _originalSettings,
                this, ToolKitApplication.SettingsConversionDirectory, _wizardUI))
            {
                _settingsConversion = settingsConversionService.Build();

                if (_settingsConversion != null && _settingsConversion.CanConvert)
                {
                    try
                    {
                        Trace.WriteLine("Converting a settings file from " + _originalSettings.SidSpecification +
                                        " to " + _targetSidDocument.Specification);
                        _settingsConversion.Convert(_newFileName, _settingsConversionUserMessagesPanel.UserMessages, ConversionFinished,
                            ConversionFailed);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error converting settings file: " + ex.ToString());
                        NotifyUserExit("Settings File could not be converted. See the Diagnostic Log for more information.");
                    }
                    // Returns on both the started and the exception path, so the fallback below
                    // runs only when no usable conversion was built.
                    return;
                }
            }

            if (_targetSidDocument.EnforceStrictSettingsConversion)
            {
                Trace.WriteLine(String.Format("Could not convert {0} settings file to {1} specification because no conversion library found",
                                              _originalSettings.FilePath, _targetSidDocument.Specification));
                NotifyUserExit("This settings file could not be converted to match the device application.");
            }
            else
            {
                //No validation or conversion available
                DefaultConversion();
            }
        }

        /// <summary>
        /// Ignored once the wizard is in its final state, for example after Cancel during
        /// conversion. Otherwise the result is saved when AllowSave is true, and save completion
        /// chooses between the finish message and the messages panel.
        /// </summary>
        private void ConversionFinished(SettingsFile convertedSettings)
        {
            if (_currentState == State.WaitForUserFinishResponse)
            {
                return;
            }
            _newSettingsFile = convertedSettings;
            if (_settingsConversionUserMessagesPanel.AllowSave)
            {
                _newSettingsFile.Save(SaveSettingsFinished, SaveSettingsFailed, _wizardUI);
            }
            else // No messages were displayed if we cannot save
            {
                DisplayConversionMessages();
            }
        }

        private void SaveSettingsFinished()
        {
            if (_settingsConversionUserMessagesPanel.ConversionCompletedWithoutMessages)
            {
                PromptForFinish();
            }
            else
            {
                DisplayConversionMessages();
            }
        }

        private void DisplayConversionMessages()
        {
            // Hides Cancel and relabels Next as Close; the final state's row makes Next close the
            // wizard.
            _currentState = State.WaitForUserFinishResponse;
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            _settingsConversionUserMessagesPanel.PopulateMessages();
            _wizardUI.SwitchPanel(_settingsConversionUserMessagesPanel, "Conversion Information", String.Empty);
        }

        private void SaveSettingsFailed(string failure)
        {
            Trace.WriteLine("Error saving settings file: " + failure);
            NotifyUserExit("Settings File could not be saved. See the Diagnostic Log for more information.");
        }

        private void ConversionFailed(string failure)
        {
            if (_currentState == State.WaitForUserFinishResponse)
            {
                return;
            }
            Trace.WriteLine("Error converting settings file: " + failure);
            NotifyUserExit("Settings File could not be converted. See the Diagnostic Log for more information.");
        }

        /// <summary>
        /// Builds a file from the target's defaults with values copied from the source; if they are
        /// not compatible the user maps settings in a resolution form, where Cancel ends with the
        /// cancelled message. Any exception while creating ends the wizard; otherwise notes,
        /// association and path are set before saving.
        /// </summary>
        private void DefaultConversion()
        {
            try
            {
                var convertedSettings = SettingsFile.CreateSettingsFileFromDefaultsAndCopyValuesFromSource(
                    _originalSettings, _targetSidDocument, _targetSidDocument.Identifier + " Default Settings");
                if (!_originalSettings.IsCompatibleWith(convertedSettings))
                {
                    using (var settingsResolutionForm = new SettingsResolutionForm(convertedSettings, _targetSidDocument,
                        _originalSettings, SettingsResolutionForm.DifferenceModes.Retarget))
                    {
                        settingsResolutionForm.Message =
                            "Some settings in the file do not exist in the selected application.  If you would like " +
                            "to use the value from the settings file you must select a parameter in each list below and " +
                            "click the Map button. Otherwise, the default value will be used.";
                        if (settingsResolutionForm.ShowDialog(_wizardUI) == DialogResult.Cancel)
                        {
                            Cancel();
                            return;
                        }
                        _newSettingsFile = settingsResolutionForm.NewTargetSettingsFile;
                    }
                }
                else
                {
                    _newSettingsFile = convertedSettings;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error creating settings file from sid: " + e.Message);
                NotifyUserExit("Settings File could not be created. See the Diagnostic Log for more information.");
                return;
            }
            _newSettingsFile.Notes = _originalSettings.Notes;
            _newSettingsFile.AssociateWith(_targetSidDocument);
            _newSettingsFile.FilePath = _newFileName;
            _newSettingsFile.Save(SaveDefaultConversionSettingsFinished, SaveSettingsFailed, _wizardUI);
        }
        private void SaveDefaultConversionSettingsFinished()
        {
            PromptForFinish();
        }

        /// <summary>
        /// Disposes the wizard UI; reached by Next in the final state and by Cancel in the three
        /// selection states.
        /// </summary>
        private void Close()
        {
            _wizardUI.Dispose();
        }

        private void PromptForFinish()
        {
            _currentState = State.WaitForUserFinishResponse;
            NotifyUserExit("Settings reassociated successfully.");
        }

        private void UnexpectedAction()
        {
            Trace.WriteLine("UnexpectedAction called in Settings Reassociate state machine.", "Settings Reassociate");
            NotifyUserExit("An error occurred while reassociating the settings.");
        }

        private void Cancel()
        {
            NotifyUserExit("Settings reassociation cancelled.");
        }

        /// <summary>
        /// Cancel in the final state maps here, so a Cancel click then has no effect.
        /// </summary>
        private void NoAction()
        {
        }
        #endregion
        #region Event Handlers

        private void _nextButton_Click(object sender, EventArgs e)
        {
            // Casting the state and event enums gives the table's row and column.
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

        private void _sidSelectorPanel_SidSelectionChanged(bool validSelection)
        {
            _wizardUI.NextButtonEnabled = validSelection;
        }

        void _sidSelectorPanel_SidSelected(ISidDocument selectedSid)
        {
            SetSid();
        }

        void _sidSelectorPanel_SidCreationError(string error)
        {
            NotifyUserExit(error);
        }

        private void DispatchEvent(StateCallback methodDelegate)
        {
            // Any exception from a callback becomes a finish message with its text; the finally
            // block re-enables Cancel and shows the ready state after every dispatch.
            try
            {
                methodDelegate();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception calling method delegate in DispatchEvent().  Method name: "
                                + methodDelegate.Method.Name, "Settings Reassociating");
                NotifyUserExit("An error occurred while reassociating settings.\n\n" + exception.Message);
            }
            finally
            {
                _wizardUI.CancelButtonEnabled = true;
                _wizardUI.ShowReadyState();
            }
        }

        private void NotifyUserExit(string message)
        {
            // Clears listeners on a built conversion and enters the final state;
            // ConversionFinished and ConversionFailed also check that state and return.
            if (_settingsConversion != null)
            {
                _settingsConversion.ClearListeners();
            }
            _currentState = State.WaitForUserFinishResponse;

            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            
            _messagePanel.Message = message;
            _messagePanel.ButtonText = null;
            _messagePanel.Icon = SystemIcons.Information;
            _wizardUI.SwitchPanel(_messagePanel, "Finished", String.Empty);
        }

        /// <summary>
        /// Sets WaitForEditSettings so Next runs NotifySettingsEditFinished, which calls
        /// editSettingsFinished once and returns to the converting message.
        /// </summary>
        public void EditSettings(SettingsFile settings, ArrayList descriptors, Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;
            _currentState = State.WaitForEditSettings;
            _settingsInputPanel.EditSettings(settings, descriptors);
            _wizardUI.SwitchPanel(_settingsInputPanel, "Edit Settings", String.Empty);
            _wizardUI.NextButtonEnabled = true;
        }

        #endregion
    }
}
