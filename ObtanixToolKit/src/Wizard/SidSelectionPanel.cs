/*
 * Shown when the SID file for a device application cannot be found. The panel names the missing
 * application identifier and offers a Browse button, which opens SidBrowseDialog. A document
 * chosen there is kept in Sid and announced through SidSelected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.Sid;
using Obtanix.ToolKit.SidSelection;

namespace Obtanix.ToolKit.Wizard
{
    public class SidSelectionPanel : UserControl
    {
        private Button _browseButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;
        private Label _messageLabel;
        private ApplicationIdentifier _sidIdentifier;
        private ISidDocument _sidDoc;
        private readonly IServiceProvider _serviceProvider;

        public delegate void SidSelectedDelegate();

        public SidSelectionPanel(ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            _sidIdentifier = sidIdentifier;
            _serviceProvider = serviceProvider;

            // The identifier is inserted using its ToString text.
            _messageLabel.Text =
                    "Unable to locate the correct SID file for device application:\n\n" +
                    sidIdentifier +
                    "\n\nSelect the browse button to browse for the SID file.";
        }

        private void InitializeComponent()
        {
            this._browseButton = new Button();
            this._messageLabel = new Label();
            this.SuspendLayout();
			// 
			// browseButton
			// 
			this._browseButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this._browseButton.Location = new Point(208, 112);
			this._browseButton.Name = "_browseButton";
			this._browseButton.TabIndex = 1;
			this._browseButton.Text = "&Browse...";
			this._browseButton.Click += this._browseButton_Click;
			// 
			// messageLabel
			// 
			this._messageLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this._messageLabel.Location = new Point(8, 16);
			this._messageLabel.Name = "_messageLabel";
			this._messageLabel.Size = new Size(344, 80);
			this._messageLabel.TabIndex = 2;
			this._messageLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // SidSelectionPanel
            // 
            this.Controls.Add(_messageLabel);
            this.Controls.Add(_browseButton);
            this.Name = "SidSelectionPanel";
            this.Size = new Size(360, 264);
            this.ResumeLayout(false);
        }

        #region Public Properties and Events
        public ISidDocument Sid
        {
            get
            {
                return _sidDoc;
            }
        }

        public event SidSelectedDelegate SidSelected;
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void _browseButton_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled or throws, Sid keeps its previous value; an exception is
            // traced and shown in a message box instead of being passed on.
            SidBrowseDialog dialog = new SidBrowseDialog(_sidIdentifier, _serviceProvider);
            try
            {
                if (!dialog.ShowDialog())
                    return;
            }
            catch(Exception ex)
            {
                Trace.WriteLine("SidSelectionPanel:  Sid Creation Error\n" + ex);
                MessageBox.Show(this, ex.Message,
                    Application.ProductName, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Sid takes the dialog's document even when it is null, but SidSelected is raised only
            // for a non-null document.
            _sidDoc = dialog.SidDocument;
            if (_sidDoc != null && SidSelected != null)
                SidSelected();
        }
    }
}
