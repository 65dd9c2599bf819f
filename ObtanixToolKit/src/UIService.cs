/*
 * Implements the Windows Forms designer's IUIService for the program. Errors and plain messages go
 * to the IUserInteraction given, while dialogs and button message boxes are owned by the window
 * given. Styles holds a dialog font and a highlight colour, set once in the constructor. Component
 * editors and tool windows are not supported, so those calls report false, and SetUIDirty does
 * nothing.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The design surface's user interface: its messages and errors go through the program's
    /// user interaction, its dialogs are owned by the main window.
    /// </summary>
    public class UIService : IUIService
    {
        private readonly IWin32Window _owner;
        private readonly IUserInteraction _userInteraction;
        private readonly Hashtable _styles = new Hashtable();

        public UIService(IWin32Window owner, IUserInteraction userInteraction)
        {
            _owner = owner;
            _userInteraction = userInteraction;
            // Styles hands out this same Hashtable, so whatever a caller changes there is seen by
            // every later reader.
            _styles["DialogFont"] = Control.DefaultFont;
            _styles["HighlightColor"] = System.Drawing.SystemColors.Highlight;
        }

        public IDictionary Styles
        {
            get { return _styles; }
        }

        public bool CanShowComponentEditor(object component)
        {
            return false;
        }

        public bool ShowComponentEditor(object component, IWin32Window parent)
        {
            return false;
        }

        public IWin32Window GetDialogOwnerWindow()
        {
            return _owner;
        }

        public void SetUIDirty()
        {
        }

        public DialogResult ShowDialog(Form form)
        {
            return form.ShowDialog(_owner);
        }

        public void ShowError(string message)
        {
            // Errors are shown with no caption: null goes where the caption would be.
            _userInteraction.DisplayError(null, message);
        }

        public void ShowError(Exception ex)
        {
            _userInteraction.DisplayError(null, ex.Message);
        }

        public void ShowError(Exception ex, string message)
        {
            // The caller's message comes first, then the exception's on the next line, e.g. "Save
            // failed", a line break, then "Access denied".
            _userInteraction.DisplayError(null, message + Environment.NewLine + ex.Message);
        }

        public void ShowMessage(string message)
        {
            _userInteraction.InformUser(null, message);
        }

        public void ShowMessage(string message, string caption)
        {
            // InformUser takes the caption first, the reverse of this method's parameter order.
            _userInteraction.InformUser(caption, message);
        }

        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            // Unlike the other messages, this one goes straight to a message box owned by the
            // window, so the button pressed can be returned.
            return MessageBox.Show(_owner, message, caption, buttons);
        }

        public bool ShowToolWindow(Guid toolWindow)
        {
            return false;
        }
    }
}
