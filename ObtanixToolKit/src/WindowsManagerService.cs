using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Keeps the program's modeless Windows Forms windows (the settings editors) beside the main
    /// window: a form added stays listed until it closes.
    /// </summary>
    public class WindowsManagerService
    {
        private readonly Window _mainWindow;
        private readonly List<Form> _forms = new List<Form>();

        public WindowsManagerService(Window mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// The open forms, in the order they were added. A snapshot: forms may close while it is
        /// walked.
        /// </summary>
        public IEnumerator<Form> WindowsEnumerator
        {
            get { return new List<Form>(_forms).GetEnumerator(); }
        }

        public void AddForm(Form form)
        {
            if (_forms.Contains(form))
            {
                return;
            }
            _forms.Add(form);
            form.FormClosed += FormClosed;
        }

        /// <summary>
        /// Closes the form; false when it refused to close (the user cancelled).
        /// </summary>
        public bool CloseForm(Form form)
        {
            form.Close();
            return !_forms.Contains(form);
        }

        private void FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            form.FormClosed -= FormClosed;
            _forms.Remove(form);
            if (_forms.Count == 0 && _mainWindow != null)
            {
                ActivateMainWindow();
            }
        }

        private void ActivateMainWindow()
        {
            _mainWindow.Activate();
        }
    }
}
