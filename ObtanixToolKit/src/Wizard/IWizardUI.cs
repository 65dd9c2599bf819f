using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Handler invoked for a file selection.
    /// </summary>
    public delegate void FileSelectionEventHandler();

    /// <summary>
    /// IWizardUI
    /// </summary>
    public interface IWizardUI : IWin32Window, IDisposable, System.ComponentModel.ISynchronizeInvoke
    {
        /// <summary>
        /// Enables or disables the Next button
        /// </summary>
        bool NextButtonEnabled { get; set; }

        /// <summary>
        /// Sets the text for the Next button, useful for setting the text to "Finish" or similar
        /// </summary>
        string NextButtonText { get; set; }

        /// <summary>
        /// Enables or disables the Cancel button. This could be used to prevent the user from doing anything dangerous while an operation is in progress.
        /// e.g. disconnecting while a device download is in progress.
        /// </summary>
        bool CancelButtonEnabled
        {
            // The getter lets a caller save and restore the state around an operation.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets CancelButtonVisible
        /// </summary>
        bool CancelButtonVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the cursor for the main UI
        /// </summary>
        Cursor Cursor
        {
            // Setting this changes the cursor for the whole wizard window, so a caller that sets a
            // wait cursor is responsible for putting the previous one back.
            get;
            set;
        }
        /// <summary>
        /// Shows the busy state for the UI. This consists of disabling the Next and Cancel buttons along with turning on the
        /// bike marquee with associated text.
        /// </summary>
        void ShowBusyState();

        /// <summary>
        /// Shows the ready state for the UI. This consists of enabling or disabling the Next button is enabled as desired,
        /// enabling the cancel button and removing the Marquee text.
        /// </summary>
        void ShowReadyState();

        /// <summary>
        /// Clicks the next button of the UI.
        /// </summary>
        void NextButtonPerformClick();

        /// <summary>
        /// Controls the switching of panels along with the associated Next and Cancel buttons
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="title"></param>
        /// <param name="subtitle"></param>
        void SwitchPanel(Control panel, string title, string subtitle);

        /// <summary>
        /// Current Panel
        /// </summary>
        Control CurrentPanel { get; }

        /// <summary>
        /// Next Button
        /// </summary>
        event EventHandler NextButtonClicked;

        /// <summary>
        /// Cancel Button
        /// </summary>
        event EventHandler CancelButtonClicked;

        /// <summary>
        /// Show the message dialog.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
