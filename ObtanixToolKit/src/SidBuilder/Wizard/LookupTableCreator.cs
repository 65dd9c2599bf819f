using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.ToolKit.Wizard;
using LookupTableDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
	/// <summary>
	/// Allows the user to create a lookup table through the wizard window interface.
	/// </summary>
	internal class LookupTableCreator : IDisposable
	{
		#region Fields

		/// <summary>
		/// The message panel is shared by the finish, cancel and error screens and is disposed with
		/// this creator.
		/// </summary>
		private readonly MessagePanel	_messagePanel = new MessagePanel();
		private SidSpecDocument			_sidSpecDocument;
		private StateCallback[,]		_stateTable;
		private ArraySelectionPanel		_arraySelectionPanel;
		private State					_currentState;
		private SpecItemDescriptor		_outputArray;
		private SpecItemDescriptor		_indexArray;
		private SpecItemDescriptor		_indexParameter;
		private bool					_cancelled  = false;
		IndexParameterSelectionPanel	_inputParamSelectionPanel;
		private IWizardUI				_wizardUI;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a lookupTableCreator instance and loads it into the wizard.
		/// </summary>
		/// <param name="wizardUI"></param>
		/// <param name="sidDocument"></param>
		/// <param name="sidSpecDocument"></param>
		public LookupTableCreator(IWizardUI wizardUI, ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
		{
			_wizardUI = wizardUI;
			_wizardUI.NextButtonClicked		+= new EventHandler(_nextButton_Click);
			_wizardUI.CancelButtonClicked	+= new EventHandler(_cancelButton_Click);

			_sidSpecDocument = sidSpecDocument;
			_arraySelectionPanel = new ArraySelectionPanel(sidDocument);
			_inputParamSelectionPanel = new IndexParameterSelectionPanel(sidDocument, sidSpecDocument);

			// Rows are indexed by State and columns by Event, so row order must match the State
			// enum and column order the Event enum. In the last state Next closes the UI and
			// Cancel does nothing.
			_stateTable = new StateCallback[,]  
			{
				{ new StateCallback(SetOutputArray),	new StateCallback(Cancel)},
				{ new StateCallback(SetIndexArray),		new StateCallback(Cancel)},
				{ new StateCallback(SetInput),			new StateCallback(Cancel)},
				{ new StateCallback(Close),				new StateCallback(NoAction)}
			};

			// The first panel is shown in the constructor, so the wizard is live once construction
			// returns.
			PromptForOutputArray();
		}

		#endregion

		#region IDisposable Implementation

		public void Dispose()
		{
			// The handlers are removed with new delegates that compare equal to the ones added, so
			// removal works.
			_wizardUI.NextButtonClicked		-= new EventHandler(_nextButton_Click);
			_wizardUI.CancelButtonClicked	-= new EventHandler(_cancelButton_Click);
			_messagePanel.Dispose();
			_arraySelectionPanel.Dispose();
			_inputParamSelectionPanel.Dispose();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Provides information on the lookup table created by this class.
		/// </summary>
		public LookupTableDescriptor LookupTableDescriptor 
		{
			// Throws if read before an index parameter was chosen, e.g. after a cancel, because
			// _indexParameter is still null.
			get { return new LookupTableDescriptor(_outputArray, new SpecItemDescriptor[] { _indexArray }, new ParameterName[]{_indexParameter.Name}); }
		}

		public bool Cancelled
		{
			get { return _cancelled; }
		}
		#endregion

		#region State Machine Methods

		/// <summary>
		/// Closes the wizard UI.
		/// </summary>
		private void Close()
		{
			// Next on the finish screen disposes the wizard UI; this creator does not dispose
			// itself here.
			_wizardUI.Dispose();
		}

		/// <summary>
		/// Prompts the user to select an array to be the output array for the lookup table being defined.
		/// </summary>
		private void PromptForOutputArray()
		{
			_currentState = State.WaitForOutputArraySelectResponse;
			// Next stays off until the panel reports a selection through the selection callback.
			_wizardUI.NextButtonEnabled = false;
			_arraySelectionPanel.Initialize(_sidSpecDocument);
			_arraySelectionPanel.ArraySelectionEventHandler = new ArraySelectionPanel.ArraySelectionDelegate(_arraySelectionPanel_ArraySelectionChange);
			_wizardUI.SwitchPanel(_arraySelectionPanel, "Output Array Selection", "Select the output array.");
        }

		/// <summary>
		/// Prompts the user to select an array to be the index array for the lookup table being defined.
		/// </summary>
		private void PromptForIndexArray()
		{
			_currentState = State.WaitForIndexArraySelectResponse;
			// The same array panel is reinitialized and reused for the index array step.
			_arraySelectionPanel.Initialize(_sidSpecDocument);
			_arraySelectionPanel.ArraySelectionEventHandler = new ArraySelectionPanel.ArraySelectionDelegate(_arraySelectionPanel_ArraySelectionChange);
			_wizardUI.SwitchPanel(_arraySelectionPanel, "Index Array Selection", "Select the index array.");
		}
		
		private void PromptForInputParam()
		{
			_currentState = State.WaitForInputSelectResponse;
			_inputParamSelectionPanel.ParamSelectionEventHandler = new IndexParameterSelectionPanel.ParamSelectionDelegate(_indexParamSelectionPanel_ParamSelected);
			_wizardUI.SwitchPanel(_inputParamSelectionPanel, "Lookup Input Selection", "Select the input parameter.");
		}

		/// <summary>
		/// Sets the output array for the lookup table being defined.
		/// </summary>
		private void SetOutputArray()
		{
			// verify uique name of output array
			if (_sidSpecDocument.LookupTableDescriptors[_arraySelectionPanel.SelectedArray.Name] != null)
			{
				_wizardUI.ShowMessageBox("Output Array has already been used in a Lookup Table.", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			_wizardUI.NextButtonEnabled = false;
			_outputArray = _arraySelectionPanel.SelectedArray;
			PromptForIndexArray();
		}

		/// <summary>
		/// Sets the index array for the lookup table being defined.
		/// </summary>
		private void SetIndexArray()
		{
			// The check is by reference; the same array cannot be both output and index.
			if ( _arraySelectionPanel.SelectedArray == _outputArray )
			{
				_wizardUI.ShowMessageBox("Output Array and Index Array cannot be the same.", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			_wizardUI.NextButtonEnabled = false;
			_indexArray = _arraySelectionPanel.SelectedArray;
			PromptForInputParam();
		}

		private void SetInput()
		{
			_wizardUI.NextButtonEnabled = false;
			// Only one index parameter is stored, matching the single index array in
			// LookupTableDescriptor.
			_indexParameter = _inputParamSelectionPanel.SelectedParameter;
			PromptForFinish();
		}

		/// <summary>
		/// Notifies the user of successful completion and gives the opportunity to close the UI.
		/// </summary>
		private void PromptForFinish()
		{
			NotifyUserExit("Lookup Table created successfully.");
		}

		/// <summary>
		/// Cancels the lookup table creation.
		/// </summary>
		private void Cancel()
		{
			// The flag lets callers tell a cancel apart from a finished table, since both end on
			// the same finish screen.
			_cancelled = true;
			NotifyUserExit("Lookup Table Creation cancelled.");
		}

		private void NoAction()
		{
		}

		#endregion

		#region Wiring Methods

		private void _nextButton_Click(object sender, EventArgs e)
		{
			// The current state and the button pick the handler from the table; each handler sets
			// the next state itself.
			DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserClickedNext]);
		}

		private void _cancelButton_Click(object sender, EventArgs e)
		{
			DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserCancelled]);
		}

		private void _arraySelectionPanel_ArraySelectionChange(bool arraySelected)
		{
			_wizardUI.NextButtonEnabled = arraySelected;
		}

		private void _indexParamSelectionPanel_ParamSelected(bool enabled)
		{
			_wizardUI.NextButtonEnabled = enabled;
		}

		#endregion

		#region Boilerplate Methods

		private void DispatchEvent(StateCallback methodDelegate)
		{
			// Any exception in a handler moves the wizard to the finish screen with the message,
			// so the user can always close it.
			try
			{
				methodDelegate();
			}
			catch (Exception exception)
			{
                System.Diagnostics.Trace.WriteLine("Exception calling method delegate in DispatchEvent().  Method name: " + methodDelegate.Method.Name, "Settings Loader");
                NotifyUserExit("An error occurred while saving settings.  The device settings may need to be resaved.\n\n" + exception.Message);
			}
			finally
			{
				// Runs after every dispatch, but NotifyUserExit hides the cancel button, so on the
				// finish screen it stays hidden even when enabled.
				_wizardUI.CancelButtonEnabled = true;
			}
		}

		private void NotifyUserExit(string message)
		{
			// Putting the state on the finish row means Next closes and Cancel does nothing from
			// here on.
			_currentState = State.WaitForUserFinishResponse;
			_wizardUI.CancelButtonVisible = false;
			_wizardUI.NextButtonText = "Close";
			_wizardUI.NextButtonEnabled = true;
			_messagePanel.Message = message;
			_messagePanel.ButtonText = null;
			_messagePanel.Icon = SystemIcons.Information;
			_wizardUI.SwitchPanel(_messagePanel, "Finished", string.Empty);
		}

		#endregion

		#region Types

		/// <summary>
		/// Defines the types of events that the Loader state machine will respond to.  For simplicity, each type
		/// is mapped to a user button click, to keep the state machine logic removed from the underlying UI implementation.
		/// </summary>
		private enum Event
		{
			/// <summary>
			/// The user clicked the Next button.
			/// </summary>
			UserClickedNext,
			/// <summary>
			/// The user clicked the cancel button.
			/// </summary>
			UserCancelled
		};

		/// <summary>
		/// Defines the valid states for the Loader state machine.
		/// </summary>
		private enum State
		{
			/// <summary>
			/// Waiting for user to respond to this question.
			/// </summary>
			WaitForOutputArraySelectResponse,
			/// <summary>
			/// Waiting for user to respond to this question.
			/// </summary>
			WaitForIndexArraySelectResponse,
			/// <summary>
			/// Waiting for user to respond to this question.
			/// </summary>
			WaitForInputSelectResponse,
			/// <summary>
			/// Waiting for user to respond to this question.
            /// </summary>
			WaitForUserFinishResponse
		};

		/// <summary>
		/// Delegate method type used to map events to state transitions.
		/// </summary>
		public delegate void StateCallback();

		#endregion

	}
}
