/*
 * Builds a fixed-size dialog from three docked panels: a header with title, subtitle and image; a
 * body holding one step panel at a time; and a bar with the Next and Cancel buttons, whose clicks
 * it raises as its own events. Next's enabled state combines two values: the state asked for
 * through NextButtonEnabled, and a busy flag set by ShowBusyState and cleared by ShowReadyState. A
 * page can therefore enable Next while busy, and the button comes on when ready. SwitchPanel swaps
 * the body's content and records it as CurrentPanel, which pages compare with their own panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The wizard window: a header with the step's title, subtitle and the wizard's image, the
    /// current step's panel, and the Next and Cancel buttons. The wizard logic drives it through
    /// <see cref="IWizardUI"/>.
    /// </summary>
    public class WizardUI : Form, IWizardUI
    {
        private readonly Label _titleLabel = new Label();
        private readonly Label _subtitleLabel = new Label();
        private readonly PictureBox _pictureBox = new PictureBox();
        private readonly Panel _headerPanel = new Panel();
        private readonly Panel _bodyPanel = new Panel();
        private readonly Panel _buttonPanel = new Panel();
        private readonly Button _nextButton = new Button();
        private readonly Button _cancelButton = new Button();
        private Control _currentPanel;
        /// <summary>
        /// The state asked for Next, kept apart from the button, so ShowReadyState can restore it
        /// after a busy spell.
        /// </summary>
        private bool _nextEnabled = true;
        private bool _busy;

        public event EventHandler NextButtonClicked;
        public event EventHandler CancelButtonClicked;

        public WizardUI(string title, Image image)
        {
            Text = title;
            // The header's 64 pixels and the button bar's 44 leave 380 - 64 - 44 = 272 pixels of
            // height for the step panel.
            ClientSize = new Size(500, 380);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _pictureBox.Image = image;
            _pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            _pictureBox.Dock = DockStyle.Right;
            // 64 wide to match the header's 64-pixel height, so the image sits in a square at the
            // header's right.
            _pictureBox.Width = 64;
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _titleLabel.Name = "_titleLabel";
            _titleLabel.SetBounds(10, 8, 410, 18);
            _subtitleLabel.SetBounds(20, 28, 400, 30);
            _headerPanel.Dock = DockStyle.Top;
            _headerPanel.Height = 64;
            _headerPanel.BackColor = SystemColors.Window;
            _headerPanel.Controls.AddRange(new Control[] { _titleLabel, _subtitleLabel, _pictureBox });

            _nextButton.Text = "&Next >";
            _nextButton.Name = "_nextButton";
            _nextButton.SetBounds(320, 10, 80, 24);
            // Relays the click with the form as sender, so handlers receive the WizardUI rather
            // than the button.
            _nextButton.Click += delegate { if (NextButtonClicked != null) NextButtonClicked(this, EventArgs.Empty); };
            _cancelButton.Text = "Cancel";
            _cancelButton.SetBounds(410, 10, 80, 24);
            _cancelButton.Click += delegate { if (CancelButtonClicked != null) CancelButtonClicked(this, EventArgs.Empty); };
            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.Height = 44;
            _buttonPanel.Controls.AddRange(new Control[] { _nextButton, _cancelButton });

            _bodyPanel.Dock = DockStyle.Fill;
            _bodyPanel.Padding = new Padding(8);
            // The Fill body is added first, so it is laid out last and takes only the space the
            // header and button bar leave.
            Controls.Add(_bodyPanel);
            Controls.Add(_buttonPanel);
            Controls.Add(_headerPanel);
            // Pressing Enter in the form clicks Next and so raises NextButtonClicked.
            AcceptButton = _nextButton;
        }

        public bool NextButtonEnabled
        {
            get { return _nextEnabled; }
            set
            {
                _nextEnabled = value;
                // For example, setting true while busy keeps the button off, but the value is
                // stored, and ShowReadyState then turns the button on.
                _nextButton.Enabled = value && !_busy;
            }
        }

        public string NextButtonText
        {
            get { return _nextButton.Text; }
            set { _nextButton.Text = value; }
        }

        public bool CancelButtonEnabled
        {
            get { return _cancelButton.Enabled; }
            set { _cancelButton.Enabled = value; }
        }

        public bool CancelButtonVisible
        {
            get { return _cancelButton.Visible; }
            set { _cancelButton.Visible = value; }
        }

        public Control CurrentPanel
        {
            get { return _currentPanel; }
        }

        public void ShowBusyState()
        {
            _busy = true;
            _nextButton.Enabled = false;
            // Cancel is turned off too, and ShowReadyState turns it back on whatever
            // CancelButtonEnabled was set to before.
            _cancelButton.Enabled = false;
            Cursor = Cursors.WaitCursor;
        }

        public void ShowReadyState()
        {
            _busy = false;
            _nextButton.Enabled = _nextEnabled;
            _cancelButton.Enabled = true;
            Cursor = Cursors.Default;
        }

        public void NextButtonPerformClick()
        {
            // PerformClick does nothing while the button is disabled, so a busy or disabled Next
            // raises no event.
            _nextButton.PerformClick();
        }

        public void SwitchPanel(Control panel, string title, string subtitle)
        {
            _bodyPanel.SuspendLayout();
            // Clearing removes the old panel without disposing it; its owner disposes it, as
            // PreconnectionSecurityLogin does.
            _bodyPanel.Controls.Clear();
            panel.Dock = DockStyle.Fill;
            _bodyPanel.Controls.Add(panel);
            _bodyPanel.ResumeLayout();
            _currentPanel = panel;
            _titleLabel.Text = title;
            _subtitleLabel.Text = subtitle;
        }

        public void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The form owns the message box, and the form's caption is the box's title.
            MessageBox.Show(this, text, Text, buttons, icon);
        }
    }
}
