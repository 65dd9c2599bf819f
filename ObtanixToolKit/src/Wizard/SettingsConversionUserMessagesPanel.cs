using System.Windows.Forms;
using Obtanix.SettingsConversion;

namespace Obtanix.ToolKit.Wizard
{
	public partial class SettingsConversionUserMessagesPanel : UserControl
	{
		public SettingsConversionUserMessagesPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The messages panel itself is handed out so the converter writes its messages straight
		/// into it.
		/// </summary>
		public Obtanix.Sid.IUserMessages UserMessages
		{
			get { return messagesPanel; }
		}

		// If conversion completed with no messages, return true
		public bool ConversionCompletedWithoutMessages
		{
			get { return !messagesPanel.ContainsMessages; }
		}

		// If the panel contains no error messages, return true (ok to show save panel)
		public bool AllowSave
		{
			// Warnings and information do not block saving; any error does.
			get { return (messagesPanel.ErrorCount == 0); }
		}

		// Returns a string of all error messages
		public string ErrorMessages
		{
			get { return messagesPanel.ErrorsAsString;  }
		}

		// Called by the wizard to cause the settings converter to fill the message panel with whatever messages
		// are necessary.
		public void PopulateMessages()
		{
			this.messagesPanel.DisplayMessages();

			// The label is chosen after the messages are shown, and a single error selects the
			// failure text.
			if (messagesPanel.ErrorCount > 0)
				_informationLabel.Text = "Settings reassociation failed due to the following errors:";
			else
				_informationLabel.Text = "Settings reassociated successfully.\n\nPlease review the following warnings and/or information:";
		}
	}
}
