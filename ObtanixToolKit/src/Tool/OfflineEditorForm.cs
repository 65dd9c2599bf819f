/*
 * Shows a device's settings pages in a list on the left and the chosen page in a PageView on the
 * right. The page's controls take their parameters from a registry that is handed the parameter
 * document. Closing runs through OnFormClosing. When there is a session and saving or resetting is
 * asked for, the first close is cancelled, and the save runs with callbacks that lead to Reset and
 * then Finish. Finish closes the form again, and that close is let through.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The designed settings editor of an offline editor button: its settings pages listed on the
    /// left, the one chosen shown on the right with its controls on the device's parameter
    /// document. On closing it can have the device save its values to non-volatile memory and then
    /// reset, as the button asks.
    /// </summary>
    public class OfflineEditorForm : Form
    {
        private readonly ListBox _pageList = new ListBox();
        private readonly PageView _pageView = new PageView();
        private readonly Button _closeButton = new Button();
        private readonly IParameterDocument _parameterDocument;
        private readonly bool _executeShutdownAndReset;
        private readonly bool _executeSaveValues;
        private readonly ParameterDocumentUserRegistry _registry = new ParameterDocumentUserRegistry();
        /// <summary>
        /// _finishing is set once the save and reset sequence has started; _finished is set by
        /// Finish, so the final Close passes OnFormClosing.
        /// </summary>
        private bool _finishing;
        private bool _finished;

        public OfflineEditorForm(PageCollection pages, Page defaultPage, LocalizedString title, IParameterDocument parameterDocument,
                                 bool executeShutdownAndReset, bool executeSaveValues)
        {
            _parameterDocument = parameterDocument;
            _executeShutdownAndReset = executeShutdownAndReset;
            _executeSaveValues = executeSaveValues;

            Text = Convert.ToString(title);
            ClientSize = new System.Drawing.Size(760, 520);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            _pageList.Dock = DockStyle.Left;
            _pageList.Width = 160;
            // A selected item that is not a Page gives null, which empties the view.
            _pageList.SelectedIndexChanged += (sender, e) => _pageView.GoToPage(_pageList.SelectedItem as Page);
            _closeButton.Text = "Close";
            _closeButton.Dock = DockStyle.Bottom;
            _closeButton.Click += (sender, e) => Close();
            _pageView.Dock = DockStyle.Fill;
            _pageView.ParameterDocumentUserRegistry = _registry;
            Controls.Add(_pageView);
            Controls.Add(_pageList);
            Controls.Add(_closeButton);
            CancelButton = _closeButton;

            if (parameterDocument != null)
            {
                // Done before a page is selected below, which is when the page's controls register
                // with the registry.
                _registry.ParametersAvailable(parameterDocument);
            }
            foreach (Page page in pages)
            {
                _pageList.Items.Add(page);
            }
            // The default page is used only if it is one of the listed pages; otherwise the first
            // page is used. With no pages nothing is selected and the view stays empty.
            if (defaultPage != null && _pageList.Items.Contains(defaultPage))
            {
                _pageList.SelectedItem = defaultPage;
            }
            else if (_pageList.Items.Count > 0)
            {
                _pageList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The page shown.
        /// </summary>
        public Page CurrentPage
        {
            get { return _pageView.CurrentPage; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (_finished || _parameterDocument == null || _parameterDocument.Session == null || (!_executeSaveValues && !_executeShutdownAndReset))
            {
                return;
            }
            // Every other close is cancelled here; Finish closes the form again when the sequence
            // ends.
            e.Cancel = true;
            // A close asked for while saving or resetting, such as another click on Close, is only
            // cancelled.
            if (_finishing)
            {
                return;
            }
            _finishing = true;
            UseWaitCursor = true;
            // Save is passed Reset to call on success and SaveFailed on failure. Without saving,
            // Reset is called directly, and it may only call Finish.
            if (_executeSaveValues && _parameterDocument.SupportsSaveValues)
            {
                _parameterDocument.Save(Reset, SaveFailed, this);
            }
            else
            {
                Reset();
            }
        }

        private void SaveFailed(string failure)
        {
            MessageBox.Show(this, "The device is unable to save values: " + failure, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // After a failed save the reset is not carried out; the form just closes.
            Finish();
        }

        private void Reset()
        {
            if (_executeShutdownAndReset)
            {
                // The callback's result is not examined; BeginInvoke queues Finish on the form's
                // thread, so Close runs there whatever thread calls back.
                _parameterDocument.Session.Reset(result => BeginInvoke(new Action(Finish)));
            }
            else
            {
                Finish();
            }
        }

        private void Finish()
        {
            // Set before Close, so OnFormClosing lets this close through.
            _finished = true;
            UseWaitCursor = false;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Leaving the page unregisters and disposes its controls while the registry is
                // still alive.
                _pageView.GoToPage(null);
                _registry.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
