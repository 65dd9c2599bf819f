using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using System.IO;

namespace Obtanix.ToolKit.Wizard
{

    /// <summary>
    /// Used for selecting a file in the <see cref="IWizardUI"/>.
    /// </summary>
    public class FileSelectionPanel : UserControl
    {
		#region Nested Types heading
		/// <summary>
		/// Different types of file dialogs.
		/// </summary>
		public enum FileDialogType
		{
			/// <summary>
			/// An open file dialog. I.e. the file must currently exist.
			/// </summary>
			OpenFile,
			/// <summary>
			/// A save file dialog. I.e. the file does not currently exist, but must exist after this dialog completes.
			/// </summary>
			SaveFile
		}
		#endregion

		#region Public FileSelectionEventHandler Events heading
		/// <summary>
		/// Raised when the file selected is changed.
		/// </summary>
		public event FileSelectionEventHandler FileNameChanged;
		#endregion

        #region Private Fields heading
        Button _browseButton;
        Container _components;
        Label _errorLabel;
        Label _errorImageLabel;
        string _fileFilter = string.Empty;
        OrientableLabel _orientableLabel1;
        Label _messageLabel;
        string _initialDirectory = string.Empty;
        CheckBox _defaultDirCheckBox;
        FileDialogType _dialogType;
        #endregion
        

        #region Constructor heading
        ///<summary>
		/// Initializes a new instance of the <see cref="FileSelectionPanel"/> class.
        /// </summary>
        public FileSelectionPanel()
        {
            InitializeComponent();

            _orientableLabel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            _orientableLabel1.TextFormat = OrientableLabel.StringFormats.NoWrap;
            // Copies the message label's anchoring so the file name label stretches with the panel
            // the same way the message does.
            _orientableLabel1.Anchor = _messageLabel.Anchor;
        }
        #endregion

        #region Private Methods heading
        private void InitializeComponent()
        {
            this._browseButton = new System.Windows.Forms.Button();
            this._messageLabel = new System.Windows.Forms.Label();
            this._errorLabel = new System.Windows.Forms.Label();
            this._errorImageLabel = new System.Windows.Forms.Label();
            this._orientableLabel1 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._defaultDirCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _browseButton
            // 
            this._browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._browseButton.Location = new System.Drawing.Point(272, 88);
            this._browseButton.Name = "_browseButton";
            this._browseButton.TabIndex = 1;
            this._browseButton.Text = "&Browse...";
            this._browseButton.Click += new System.EventHandler(this._browseButton_Click);
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Location = new System.Drawing.Point(8, 16);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(256, 64);
            this._messageLabel.TabIndex = 2;
            this._messageLabel.Text = "Click browse to select a file.";
            this._messageLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            //
            // _errorLabel
            // 
            this._errorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this._errorLabel.Location = new System.Drawing.Point(48, 155);
            this._errorLabel.Name = "_errorLabel";
            this._errorLabel.Size = new System.Drawing.Size(296, 100);
            this._errorLabel.TabIndex = 3;
            // 
            // _errorImageLabel
            // 
            this._errorImageLabel.Location = new System.Drawing.Point(8, 155);
            this._errorImageLabel.Name = "_errorImageLabel";
            this._errorImageLabel.Size = new System.Drawing.Size(32, 32);
            this._errorImageLabel.TabIndex = 4;
            // 
            // _orientableLabel1
            // 
            this._orientableLabel1.Location = new System.Drawing.Point(8, 88);
            this._orientableLabel1.Name = "orientableLabel1";
            this._orientableLabel1.Size = new System.Drawing.Size(256, 23);
            this._orientableLabel1.TabIndex = 6;
            this._orientableLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._orientableLabel1.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoWrap;
            this._orientableLabel1.TextTrimming = System.Drawing.StringTrimming.EllipsisPath;
            this._orientableLabel1.UseMnemonic = false;
            // 
            // _defaultDirCheckBox
            // 
            this._defaultDirCheckBox.Location = new System.Drawing.Point(32, 116);
            this._defaultDirCheckBox.Name = "_defaultDirCheckBox";
            this._defaultDirCheckBox.Size = new System.Drawing.Size(312, 30);
            this._defaultDirCheckBox.TabIndex = 5;
            this._defaultDirCheckBox.Text = "Set selected directory as default directory";
            // 
            // FileSelectionPanel
            // 
            this.Controls.Add(this._defaultDirCheckBox);
            this.Controls.Add(this._orientableLabel1);
            this.Controls.Add(this._errorImageLabel);
            this.Controls.Add(this._errorLabel);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._browseButton);
            this.Name = "FileSelectionPanel";
            this.Size = new System.Drawing.Size(360, 264);
            this.ResumeLayout(false);

        }
        #endregion

        #region Public Properties heading
		/// <summary>
		/// Gets or sets the file name selected.
		/// </summary>
		/// <value>The name of a file that exists. Can be <see cref="string.Empty"/>.</value>
		public string FileNameSelected
		{
			// Returns whatever the label shows; the label is the only store of the selected path.
			get { return _orientableLabel1.Text; }
			set
			{
				// Null or empty passes straight through and clears the label without raising
				// FileNameChanged.
				if (string.IsNullOrEmpty(value) == false)
				{
					// A path that no longer exists is dropped silently, so a stale remembered file
					// leaves the selection empty and Next stays disabled.
					if (File.Exists(value) == false)
					{
						_orientableLabel1.Text = string.Empty;
						return;
					}

					// The label text changes before the event is raised, so a handler reading
					// FileNameSelected here sees the new value.
					_orientableLabel1.Text = value;
					if (FileNameChanged != null)
					{
						FileNameChanged();
					}
				}

				_orientableLabel1.Text = value;
			}
		}

        /// <summary>
        /// Sets the file filter.
        /// </summary>
        /// <value>A filter to be used with the file dialog. Such as "Application Files (*.wapp, *.scp)|*.wapp;*.scp"</value>
        public string FileFilter
        {
            // Passed unchanged as the dialog Filter; a malformed filter string makes the dialog
            // throw when Browse is clicked.
            set { _fileFilter = value; }
        }

        /// <summary>
        /// Gets or sets the initial directory to be used with the file dialog.
        /// </summary>
        /// <value>The initial directory.</value>
        public string InitialDirectory
        {
            get { return _initialDirectory; }
            set { _initialDirectory = value; }
        }

        /// <summary>
        /// Sets the type of dialog used.
        /// </summary>
        /// <value>The type of the dialog.</value>
        public FileDialogType DialogType
        {
            // Any value other than OpenFile gets a save dialog.
            set { _dialogType = value; }
        }

        /// <summary>
        /// Gets or sets the message that is displayed to the user.
        /// </summary>
        /// <value>The message to user, such as "Browse to the desired file.".</value>
        public string Message
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether to use the path where the current file resides
		/// as the default directory when browsing for files.
		/// </summary>
		/// <value>
		///		<see langword="true"/> if the path where the current file resides
		///		should be used as the default directory when browsing for files.
		///		Otherwise, <see langword="false"/>.
		/// </value>
		public bool UseAsDefaultDirectory
		{
			get { return _defaultDirCheckBox.Checked; }
			set { _defaultDirCheckBox.Checked = value; }
		}
        #endregion

        #region Public Methods heading
        /// <summary>
		/// Shows an error message along with the error icon.
        /// </summary>
        /// <param name="message">Error message to be displayed to the user.</param>
        public void ShowErrorMessage(string message)
        {
            _errorLabel.Text = message;
            // The error stays visible until a new file is picked with Browse, which clears both
            // the text and the icon.
            _errorImageLabel.Image = SystemIcons.Error.ToBitmap();
        }
        #endregion

        #region Protected Methods heading
        ///<summary>
        /// Releases the unmanaged resources used by the <see cref="FileSelectionPanel"/> and optionally releases the managed resources.
        ///</summary>
        ///
        ///<remarks>
        ///
        ///<para>
        /// This method is called by the public <see cref="Dispose()"></see> method and the Finalize method.
        /// Dispose() invokes the protected Dispose(Boolean) method with the disposing parameter set to true.
        /// Finalize invokes Dispose with disposing set to false.
		///</para>
		///
        ///<para>
        /// When the disposing parameter is true, this method releases all resources held by any managed objects that this <see cref="FileSelectionPanel"></see> references.
        /// This method invokes the Dispose() method of each referenced object.
        ///</para>
        ///
        ///</remarks>
        ///<param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        ///</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Event Handlers heading



        private void _browseButton_Click(object sender, EventArgs e)
        {
            if (_dialogType == FileDialogType.OpenFile)
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = _fileFilter;
                dlg.InitialDirectory = _initialDirectory;
                // Only Cancel is treated as no selection; any other result takes the dialog's
                // FileName.
                if (dlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }
                // Set straight on the label, bypassing FileNameSelected's existence check, so a
                // save dialog may yield a path that does not exist yet.
                _orientableLabel1.Text = dlg.FileName;
            }
            else
            {
                var dlg = new SaveFileDialog();
                dlg.Filter = _fileFilter;
                dlg.InitialDirectory = _initialDirectory;
                if (dlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }
                _orientableLabel1.Text = dlg.FileName;
            }

            // A new choice clears any earlier invalid or incompatible file message.
            _errorLabel.Text = string.Empty;
            _errorImageLabel.Image = null;

			// Raised after the label holds the new path, as in the property setter.
			if (FileNameChanged != null)
			{
				FileNameChanged();
			}
        }
        #endregion
    }
}
