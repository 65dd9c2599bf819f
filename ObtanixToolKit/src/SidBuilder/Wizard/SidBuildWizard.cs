/*
 * Runs a Next/Cancel wizard that builds a SID project document either from an object file or from
 * parameter data read off a connected device. Each button click looks up a callback in a
 * two-dimensional table indexed by the current State and the Event. The callbacks move the wizard
 * on by setting _currentState and switching the panel shown in the wizard UI. Panels, the warning
 * list and the resulting document are shared fields, so later steps read what earlier panels
 * collected, such as the project file name. Every path ends in NotifyUserExit, which enters the
 * finish state, where Next becomes Close and runs Exit to release the session, network and UI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.DataAccess;
using System.ComponentModel;
using System.Threading;
using Obtanix.Servlink;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    internal partial class SidBuildWizard : IDisposable
    {
        private ProjectFileSelectionPanel _projFileSelectionPanel = new ProjectFileSelectionPanel();
        private FileSelectionPanel _fileSelectionPanel = new FileSelectionPanel();
        private SidSourceSelectionPanel _sidSourceSelectionPanel = new SidSourceSelectionPanel();
        private ProgressPanel _progressPanel = new ProgressPanel();
        private ListBoxPanel _listBoxPanel = new ListBoxPanel();
        private MessagePanel _messagePanel = new MessagePanel();
        /// <summary>
        /// Warnings gathered while the object file or device is read. NotifyUserExit lists them on
        /// the finish page when there are any and the run was not cancelled.
        /// </summary>
        private List<string> _warningMessages = new List<string>();

        // Dispatch table entries
        private enum Event
        {
            UserClickedNext,
            UserCancelled,
            SessionConnected
        };

        /// <summary>
        /// Member order must match the rows of _stateTable, as Event's order must match its
        /// columns, because both are cast to int to index the table.
        /// </summary>
        private enum State
        {
            WaitForIntroResponse,
            WaitForProjFileSelectResponse,
            WaitForSidSourceResponse,
            WaitForFileSelectResponse,
            WaitForDeviceSelectResponse,
            WaitForSidCreation,
            WaitForUserFinishResponse
        };

        /// <summary>
        /// Signature of every table entry; entries take no arguments and work only through the
        /// shared fields.
        /// </summary>
        private delegate void StateCallback();
        private const string ObjectFilesFilter = "Object files (*.cof;*.out;*.abs)|*.cof;*.out;*.abs";
        private const string SidProjectFileFilter = "SID project files (*.wsid_prj;*.sid_spec)|*.wsid_prj;*.sid_spec";

        private INetwork _network;
        private Obtanix.Servlink.ISession _session;
        private StateCallback[,] _stateTable;
        /// <summary>
        /// Starts at WaitForIntroResponse, the enum's default value, since the constructor never
        /// assigns it.
        /// </summary>
        private State _currentState;
        private SidProjectDocument _sidProjectDocument;
        /// <summary>
        /// Set by Cancel clicks and by NotifyUserError, exposed through Cancelled, and returned to
        /// the device reader from UpdateProgress.
        /// </summary>
        private bool _cancelled = false;
        /// <summary>
        /// Count passed to the previous UpdateProgress call, used to turn absolute counts into step
        /// sizes.
        /// </summary>
        private int _progressPreviousCount;
        private IWizardUI _wizardUI;
        private DeviceSelector _deviceSelector;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly IServiceProvider _serviceProvider;

        public SidBuildWizard(IWizardUI wizardUI, IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _wizardUI = wizardUI;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;

            _progressPanel.ProgressBar.Minimum = 0;

            _progressPanel.HeaderMessage = "Acquiring parameter information from the device.";

            _messagePanel.Icon = SystemIcons.Information;
            _messagePanel.Message = "This wizard will guide you in creating or editing a SID project from device parameter information.\n\nClick Next to continue.";
            // Shows the welcome page; the first Next then maps, through the WaitForIntroResponse
            // row, to PromptForProjFile.
            _wizardUI.SwitchPanel(_messagePanel, "SID Builder", "Welcome to the SID Builder Wizard.");

            _wizardUI.NextButtonClicked += _nextButton_Click;
            _wizardUI.CancelButtonClicked += _cancelButton_Click;

            // Row i handles State i and column j handles Event j. Example: Next in
            // WaitForFileSelectResponse (row 3) runs ParseObjectFile. SessionConnected is acted on
            // only in WaitForDeviceSelectResponse, where it starts AcquireSid. Cancel before the
            // device step runs Exit; from the device step on, it runs Cancel.
            _stateTable = new StateCallback[,]  // [state, event]
            {   // UserClickedNext     UserCancelled      SessionConnected
                { PromptForProjFile,   Exit,               UnexpectedAction },
                { PromptForSidSource,  Exit,               UnexpectedAction },
                { GetSidSource,        Exit,               UnexpectedAction },
                { ParseObjectFile,     Exit,               UnexpectedAction },
                { NoAction,            Cancel,             AcquireSid },
                { NoAction,            Cancel,             UnexpectedAction },
                { Exit,                UnexpectedAction,   NoAction }
            };
        }

        public void Dispose()
        {
            // Exit runs first, then the panels are disposed. Exit skips any field an earlier Close
            // already released.
            Exit();

            _projFileSelectionPanel.Dispose();
            _sidSourceSelectionPanel.Dispose();
            _fileSelectionPanel.Dispose();
            // A DeviceSelector exists only after the device path was taken.
            if (_deviceSelector != null)
            {
                _deviceSelector.Dispose();
                _deviceSelector = null;
            }
            _messagePanel.Dispose();
            _progressPanel.Dispose();
            _listBoxPanel.Dispose();
        }

        public SidProjectDocument SidSpecFileModel
        {
            get
            {
                return _sidProjectDocument;
            }
        }

        public bool Cancelled
        {
            get
            {
                return _cancelled;
            }
        }

        public string ProjectFileName
        {
            get
            {
                return _projFileSelectionPanel.FileNameSelected;
            }
        }

        private void DeviceReconnecting(Obtanix.DataAccess.ISession session)
        {
            // This will get called when the device gets disconnected or when it is attempting to reconnect
            NotifyConnectionLost();
        }

        private void SessionAborted(Obtanix.DataAccess.ISession session)
        {
            // This will get called when the device gets disconnected or when it is attempting to reconnect
            NotifyConnectionLost();
        }

        private void NotifyConnectionLost()
        {
            NotifyUserError("Connection with the device was lost.  The parameter information could not be read from the device.");
        }

        private void PromptForProjFile()
        {
            // The state is set first so the next Next click reaches the row that runs
            // PromptForSidSource.
            _currentState = State.WaitForProjFileSelectResponse;
            _wizardUI.NextButtonEnabled = false;
            _projFileSelectionPanel.FileFilter = SidProjectFileFilter;
            // These handlers re-evaluate whether Next is enabled as the user changes the option or
            // the file name.
            _projFileSelectionPanel.CheckChanged += _projFileSelectionPanel_CheckChanged;
            _projFileSelectionPanel.FileNameChanged += _projFileSelectionPanel_FileNameChanged;
            _projFileSelectionPanel.FileNameSelected = "junk.fl";
            // Next starts enabled only when an option is already chosen and a file name is
            // present.
            _wizardUI.NextButtonEnabled = _projFileSelectionPanel.IsOptionChosen && !String.IsNullOrEmpty(_projFileSelectionPanel.FileNameSelected);
            _wizardUI.SwitchPanel(_projFileSelectionPanel, "Select Project", "Would you like to create a new project file or open an existing SID project file?");
        }

        private void PromptForSidSource()
        {
            _currentState = State.WaitForSidSourceResponse;
            ApplicationProperties.Singleton.LastUsedSidProjFile = _projFileSelectionPanel.FileNameSelected;
            _wizardUI.NextButtonEnabled = _sidSourceSelectionPanel.IsOptionChosen;
            _sidSourceSelectionPanel.CheckChanged += _sidSourceSelectionPanel_CheckChanged;
            _wizardUI.SwitchPanel(_sidSourceSelectionPanel, "Select SID Source", "Select the source of the device application's parameter information.");
        }

        /// <summary>
        /// Runs on Next from the source page and does not set the state itself. PromptForFile and
        /// SelectDevice each set their own state, and any other option ends the wizard with an
        /// error.
        /// </summary>
        private void GetSidSource()
        {
            // Move on to the appropriate next step
            if (_sidSourceSelectionPanel.OptionChosen == ApplicationProperties.SidSourceOption.ObjectFile)
            {
                PromptForFile();
            }
            else if (_sidSourceSelectionPanel.OptionChosen == ApplicationProperties.SidSourceOption.Device)
            {
                SelectDevice();
            }
            else
            {
                NotifyUserError("Unexpected option chosen for the SID source.");
            }
        }

        private void AcquireSid()
        {
            // Entered on SessionConnected after device selection. In WaitForSidCreation, Next does
            // nothing and Cancel ends the wizard with a message.
            _currentState = State.WaitForSidCreation;
            _wizardUI.NextButtonEnabled = false;
            // A device that already provides its SID, or one without symbol table support, ends
            // the wizard with an explanation instead of being read.
            if (_session.IsSidAvailable)
            {
                NotifyUserError("It is not necessary to use SID Builder to acquire parameter information from the device. The device contains parameter information in a format that can be automatically retrieved at the time of connection.");
            }
            else if (!_session.IsSymbolTableSupported)
            {
                NotifyUserError("The device you are connecting to does not support reading parameter information.");
            }
            else
            {
                try
                {
                    _wizardUI.SwitchPanel(_progressPanel, "Acquiring Parameter Information", "Please wait.");
                    // Exceptions thrown while starting the read are traced and shown as an error.
                    // UpdateProgress, ReadFinished and ReadError are passed in to receive progress
                    // counts, the finished document, or an error message.
                    ServlinkSidDocument.CreateSidFromSymbolTable(_session, UpdateProgress, ReadFinished, ReadError);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString(), "SidBuilder");
                    NotifyUserError("Error reading parameter information from device.");
                }
            }
        }

        private void PromptForFile()
        {
            // Next stays disabled until the file panel raises FileNameChanged.
            _currentState = State.WaitForFileSelectResponse;
            _wizardUI.NextButtonEnabled = false;
            _fileSelectionPanel.Message = "Click 'Browse' to select the file.";
            _fileSelectionPanel.FileFilter = ObjectFilesFilter;
            _fileSelectionPanel.FileNameChanged += _fileSelectionPanel_FileNameChanged;
            // Pre-fills the last object file used; ParseObjectFile stores the new choice back.
            _fileSelectionPanel.FileNameSelected = ApplicationProperties.Singleton.LastUsedObjectFile;
            _wizardUI.SwitchPanel(_fileSelectionPanel, "Object File Selection", "Select the object file to build with");
        }

        private void ParseObjectFile()
        {
            _currentState = State.WaitForSidCreation;
            _wizardUI.NextButtonEnabled = false;
            ApplicationProperties.Singleton.LastUsedObjectFile = _fileSelectionPanel.FileNameSelected;
            _progressPanel.HeaderMessage = "Reading parameter information from object file:\n\n" + _fileSelectionPanel.FileNameSelected;
            _progressPanel.Message = "Reading...";
            // Three-step bar: the jumpstart below moves it to 1, and InitializeModel moves it to 2
            // before the finish page replaces the panel.
            _progressPanel.ProgressBar.Maximum = 3;
            _progressPanel.ProgressBar.Step = 1;
            _wizardUI.SwitchPanel(_progressPanel, "Acquiring Parameter Information", "Please wait.");
            // Jumpstart progress bar
            _progressPanel.ProgressBar.PerformStep();
            // Queued so that this Next handler returns first; InitializeModel then marshals itself
            // back onto the UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(InitializeModel);
        }

        private void InitializeModel(object state)
        {
            // On a pool thread InvokeRequired is true, so the method re-posts itself with the same
            // state and returns. The document build and all panel updates therefore run on the UI
            // thread.
            if (_wizardUI.InvokeRequired)
            {
                _wizardUI.BeginInvoke(new WaitCallback(InitializeModel), new object[] { state });
                return;
            }

            _wizardUI.ShowBusyState();
            try
            {
                // The inner finally restores the ready state whether or not Create throws. The
                // outer catch turns any failure, including one from PromptForFinish, into an error
                // page.
                try
                {
                    _progressPanel.ProgressBar.PerformStep();
                    // Create receives _warningMessages and can add to it; anything it adds is
                    // shown on the finish page.
                    _sidProjectDocument = SidProjectDocument.Create(_projFileSelectionPanel.FileNameSelected, _fileSelectionPanel.FileNameSelected, _warningMessages);
                }
                finally
                {
                    _wizardUI.ShowReadyState();
                }

                PromptForFinish("Parameter information successfully read from the object file.");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "SidBuilder");
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                NotifyUserError("Error opening file.");
            }
        }

        private void SelectDevice()
        {
            // Next stays disabled and the busy state is shown while the DeviceSelector drives the
            // UI. DeviceSelectionFinished and NotifyUserExit are passed to it as delegates.
            _currentState = State.WaitForDeviceSelectResponse;
            _wizardUI.ShowBusyState();
            _wizardUI.NextButtonEnabled = false;
            _deviceSelector = new DeviceSelector(
                _network,
                false,
                _wizardUI,
                _progressPanel,
                false,
                _serviceProvider,
                DeviceSelectionFinished,
                NotifyUserExit,
                _synchronizer);
        }

        /// <summary>
        /// Releases the session event handlers, the network connection, and the wizard UI with its
        /// button handlers. Each field is nulled after release, so a second call finds nothing left
        /// to release.
        /// </summary>
        private void Exit()
        {
            if (_session != null)
            {
                _session.Aborted -= SessionAborted;
                _session.Reconnecting -= DeviceReconnecting;
                _session = null;
            }

            if (_network != null)
            {
                _network.Disconnect();
                _network = null;
            }

            if (_wizardUI != null)
            {
                _wizardUI.NextButtonClicked -= _nextButton_Click;
                _wizardUI.CancelButtonClicked -= _cancelButton_Click;
                _wizardUI.Dispose();
                _wizardUI = null;
            }
        }

        /// <summary>
        /// Used for Cancel from the device step onward. _cancelled is already true from the click
        /// handler, so the finish page shows this message without the warning list.
        /// </summary>
        private void Cancel()
        {
            NotifyUserError("Parameter information acquisition cancelled.");
        }

        private void PromptForFinish(string message)
        {
            NotifyUserExit(message);
        }

        private void UnexpectedAction()
        {
            NotifyUserError("An error occurred while acquiring parameter information.\n\nDetails:\nUnexpectedAction in state machine.");
        }

        /// <summary>
        /// Table entry for events that a state ignores, such as Next while a read is running.
        /// </summary>
        private void NoAction()
        {
        }

        private void ReadError(string errorMsg)
        {
            NotifyUserError("Error reading parameter information from device:\n\n" + errorMsg);
        }

        /// <summary>
        /// Builds the project from the device document. The reader's warnings and those from Create
        /// are then appended to _warningMessages, so the finish page lists them together.
        /// </summary>
        private void ReadFinished(ISidDocument sidDocument, List<string> warnings)
        {
            var cesMessages = new List<string>();
            _sidProjectDocument = SidProjectDocument.Create(_projFileSelectionPanel.FileNameSelected, sidDocument, cesMessages);
            _warningMessages.AddRange(warnings);
            _warningMessages.AddRange(cesMessages);
            PromptForFinish("Parameter information successfully acquired from the device.");
        }

        /// <summary>
        /// Receives absolute counts; the step is the difference from the previous call. Example:
        /// counts of 40 and then 55 out of 200 set Maximum to 200 and Step to 15. Returns the
        /// cancel flag, so each call tells the reader whether the user has cancelled.
        /// </summary>
        private bool UpdateProgress(uint totalCount, int count)
        {
            _progressPanel.HeaderMessage = "Acquiring parameter information from the device.";
            _progressPanel.Message = "Reading " + count.ToString() + " of " + totalCount + " parameters.";
            _progressPanel.ProgressBar.Maximum = (int)totalCount;
            _progressPanel.ProgressBar.Step = count - _progressPreviousCount;
            _progressPanel.ProgressBar.PerformStep();
            _progressPreviousCount = count;

            return _cancelled;
        }

        private void _nextButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The current state selects the row and Next selects the column. The catch reports
                // anything that escapes DispatchEvent, such as a failure while it shows its own
                // error.
                DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserClickedNext]);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.ToString(), "SidBuilder");
                NotifyUserExit("An error occurred while opening the SID project.\n\nDetails:\n" + exception.Message);
            }
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            // The flag is set before dispatch, so the Cancel and Exit callbacks, and
            // UpdateProgress during a read, already see it.
            _cancelled = true;
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserCancelled]);
        }

        private void _projFileSelectionPanel_FileNameChanged()
        {
            _wizardUI.NextButtonEnabled = !String.IsNullOrEmpty(_projFileSelectionPanel.FileNameSelected);
        }

        private void _projFileSelectionPanel_CheckChanged()
        {
            // Choosing New enables Next and any other option disables it, until a file name change
            // re-enables it.
            _wizardUI.NextButtonEnabled = (_projFileSelectionPanel.OptionChosen == ProjectFileSelectionPanel.SidProjectDesignOption.New);
        }

        private void _fileSelectionPanel_FileNameChanged()
        {
            // Any name change enables Next, whether or not the name is empty.
            _wizardUI.NextButtonEnabled = true;
        }

        private void _sidSourceSelectionPanel_CheckChanged()
        {
            _wizardUI.NextButtonEnabled = _sidSourceSelectionPanel.IsOptionChosen;
        }

        private void _portSelectionPanel_PortSelectedIndexChanged(bool validPort)
        {
            _wizardUI.NextButtonEnabled = validPort;
        }

        private void _portSelectionPanel_PortDoubleClick()
        {
            _wizardUI.NextButtonPerformClick();
        }

        /// <summary>
        /// Runs one table callback and turns any exception it throws into a traced message on the
        /// finish page.
        /// </summary>
        private void DispatchEvent(StateCallback methodDelegate)
        {
            try
            {
                methodDelegate();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "SidBuilder");
                NotifyUserExit("An error occurred while acquiring parameter information.\n\nDetails:\n" + ex.Message);
            }
        }

        private void NotifyUserError(string message)
        {
            // NotifyUserExit runs before the flag is set, so its choice between the warning list
            // and the plain message uses the flag's earlier value.
            NotifyUserExit(message);
            _cancelled = true;
        }

        private void NotifyUserExit(string message)
        {
            // Configure for exit
            _currentState = State.WaitForUserFinishResponse;

            // In the finish state, Next (relabelled Close) maps to Exit. Cancel is hidden because
            // its cell there is UnexpectedAction.
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            // A run with warnings that was not cancelled shows them in the list panel; any other
            // run shows a plain message.
            if (_warningMessages.Count > 0 && !_cancelled)
            {
                _listBoxPanel.MessageImage = SystemIcons.Warning.ToBitmap();
                _listBoxPanel.MessageText = message + " But with the following warnings.";
                _listBoxPanel.Items.AddRange(_warningMessages.ToArray());
                _wizardUI.SwitchPanel(_listBoxPanel, "Finished", String.Empty);
            }
            else
            {
                _messagePanel.Message = message;
                _messagePanel.Icon = SystemIcons.Information;
                _wizardUI.SwitchPanel(_messagePanel, "Finished", String.Empty);
            }
        }
    }
}
