/*
 * Hosts an editor window for one settings file: a sorted tree of dotted name parts on the left, an
 * editor panel listing the parameters held by the selected tree node, a notes box below, and menus
 * for saving, export, precision, search and help. The constructor that takes a file runs OpenFile,
 * which fills the caption, notes and tree, and then hands the file to the editor panel. CloseFile,
 * reached from OnClosing, offers to save unsaved changes and can veto the close. Saving goes
 * through SaveFile, which refuses read-only targets, writes a backup and reads the outcome that
 * the file's Save reports through SaveFinished or SaveFailed. The form answers its own service
 * requests for write-constraint text, which it shows in the status bar, and for the parent window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// Summary description for SettingsEditorForm.
	/// </summary>
	public class SettingsEditorForm : System.Windows.Forms.Form, System.IServiceProvider, IWriteConstraintChangeService, IWin32WindowService
	{
		/// <summary>
		/// Used as the whole caption when no file is loaded, and CloseFile restores it. The
		/// loaded-file caption appends its own literal text instead of this constant.
		/// </summary>
		public const string FORM_CAPTION = "Settings Editor";
		/// <summary>
		/// Null means no file is loaded. It is set only by the file-taking constructor and cleared
		/// by CloseFile, and most handlers dereference it without a check.
		/// </summary>
		SettingsFile _settingsFile = null;
		/// <summary>
		/// Holds the most recent search window, or null once that window has closed.
		/// </summary>
		private Obtanix.ToolKit.Search.SearchView _searchView; 

		private System.Windows.Forms.StatusStrip _statusStrip;
		private System.Windows.Forms.TreeView _treeView;
		private System.Windows.Forms.TextBox _notesTextBox;
		private Obtanix.ToolKit.Tool.Separator _separator1;
		private System.Windows.Forms.ToolStripStatusLabel _countToolStripStatusLabel;
		private System.Windows.Forms.ToolStripStatusLabel _constraintToolStripStatusLabel;
		private System.Windows.Forms.ImageList _imageList;
		private System.Windows.Forms.Splitter _horzSplitter;
		private System.Windows.Forms.Splitter _vertSplitter;
		private ServiceProviderPanel _fillPanel;
		private System.Windows.Forms.Panel _footerPanel;
		private MenuStripEx _menuStrip1;
		private ToolStripEx _toolStrip1;
		private System.Windows.Forms.ToolStripMenuItem _fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator _fileToolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem _exportToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator _fileToolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem _exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _helpContentsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _precisionToolStripMenuItem;
		private System.Windows.Forms.ToolStripButton _saveToolStripButton;
		private System.Windows.Forms.ToolStripMenuItem _propertiesToolStripMenuItem;
		private SettingsEditorPanel _settingsEditorPanel;

		/// <summary>
		/// Indexes into _imageList, which depend on the order of the Images.Add calls in
		/// InitializeImageList.
		/// </summary>
		private static int _openFolderImageIndex = 1;
		private static int _closedFolderImageIndex = 0;
		private System.ComponentModel.IContainer _components;
		private System.Windows.Forms.ToolStripMenuItem _toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _searchToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog _openFileDialog;
		private System.Windows.Forms.SaveFileDialog _saveFileDialog;
		/// <summary>
		/// Written by the SaveFinished and SaveFailed callbacks during a save, then read by
		/// SaveFile once Save returns.
		/// </summary>
		private DialogResult _saveResult;
		private System.Windows.Forms.ToolStripMenuItem _createPartialToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _editToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _loadMessageToolStripMenuItem;

		#region standard code
		/// <summary>
		/// Sorts a tree node's descriptor list by name before the list is shown in the editor
		/// panel.
		/// </summary>
		private class ParameterDescriptorComparer : IComparer
		{
			/// <summary>
			/// Both arguments must implement IParameterDescriptor, or the casts throw
			/// InvalidCastException.
			/// </summary>
			public int Compare(object obj1, object obj2)
			{
				IParameterDescriptor pd1 = (IParameterDescriptor) obj1;
				IParameterDescriptor pd2 = (IParameterDescriptor) obj2;
				// Orders descriptors by name in ascending order, using the name's own CompareTo.
				return pd1.Name.CompareTo(pd2.Name);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public SettingsEditorForm()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// Set icon & image.
			Icon = Obtanix.ToolKit.Properties.Resources.ToolkitDocIcon;
			InitializeImageList();

			this.Text = FORM_CAPTION;

			this.SuspendLayout();
			this.ResumeLayout(false);
			// StartPosition is Manual in InitializeComponent, so the form appears where this call
			// places it and not at a Windows default location.
			WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.GenericSettingsWindowPosition);
		}

		/// <summary>
		/// Constructor.
		/// Creates a new model from the file and loads it in.
		/// </summary>
		/// <param name="settingsFile">The model to load in</param>
		public SettingsEditorForm(SettingsFile settingsFile)
			: this()
		{
			// Open the file.
			_settingsFile = settingsFile;
			// Sets the caption, notes and tree from the file, so _settingsFile must be assigned
			// before this call.
			OpenFile();

			// Create a new model from the file and load it in.
			_settingsEditorPanel.Settings = _settingsFile;
		}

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

				// The search window is a separate top-level window, so it has to be closed here
				// explicitly or it would outlive this form.
				if (_searchView != null)
				{
					_searchView.Close();
					_searchView = null;
				}

			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Docked controls are laid out in reverse order of addition. The menu strip, status strip,
		/// footer, horizontal splitter and tool strip therefore claim their edges before _fillPanel
		/// fills the remainder, and inside _fillPanel the tree docks left before the splitter and
		/// the editor panel. Reordering the Controls.Add calls changes the layout. The notes box
		/// starts disabled here, and OpenFile enables it.
		/// </summary>
		private void InitializeComponent()
		{
            this._components = new System.ComponentModel.Container();
            this._statusStrip = new System.Windows.Forms.StatusStrip();
            this._countToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._constraintToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._footerPanel = new System.Windows.Forms.Panel();
            this._separator1 = new Obtanix.ToolKit.Tool.Separator();
            this._notesTextBox = new System.Windows.Forms.TextBox();
            this._imageList = new System.Windows.Forms.ImageList(this._components);
            this._horzSplitter = new System.Windows.Forms.Splitter();
            this._menuStrip1 = new MenuStripEx();
            this._fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._createPartialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._fileToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._fileToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._precisionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpContentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._fillPanel = new ServiceProviderPanel();
            this._settingsEditorPanel = new SettingsEditorPanel();
            this._vertSplitter = new System.Windows.Forms.Splitter();
            this._treeView = new System.Windows.Forms.TreeView();
            this._toolStrip1 = new ToolStripEx();
            this._saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            this._openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this._saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this._editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._loadMessageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._statusStrip.SuspendLayout();
            this._footerPanel.SuspendLayout();
            this._menuStrip1.SuspendLayout();
            this._fillPanel.SuspendLayout();
            this._toolStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // _statusStrip
            //
            this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._countToolStripStatusLabel,
            this._constraintToolStripStatusLabel});
            this._statusStrip.Location = new System.Drawing.Point(0, 495);
            this._statusStrip.Name = "_statusStrip";
            this._statusStrip.RenderMode = ToolStripRenderMode.Professional;
            this._statusStrip.Size = new System.Drawing.Size(672, 22);
            this._statusStrip.TabIndex = 0;
            //
            // _countToolStripStatusLabel
            //
            this._countToolStripStatusLabel.AutoSize = false;
            this._countToolStripStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this._countToolStripStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this._countToolStripStatusLabel.Name = "_countToolStripStatusLabel";
            this._countToolStripStatusLabel.Size = new System.Drawing.Size(200, 17);
            this._countToolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // _constraintToolStripStatusLabel
            //
            this._constraintToolStripStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this._constraintToolStripStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this._constraintToolStripStatusLabel.Name = "_constraintToolStripStatusLabel";
            this._constraintToolStripStatusLabel.Size = new System.Drawing.Size(457, 17);
            this._constraintToolStripStatusLabel.Spring = true;
            this._constraintToolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // _footerPanel
            //
            this._footerPanel.Controls.Add(this._separator1);
            this._footerPanel.Controls.Add(this._notesTextBox);
            this._footerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._footerPanel.Location = new System.Drawing.Point(0, 431);
            this._footerPanel.Name = "_footerPanel";
            this._footerPanel.Size = new System.Drawing.Size(672, 64);
            this._footerPanel.TabIndex = 1;
            //
            // separator1
            //
            this._separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this._separator1.Location = new System.Drawing.Point(0, 0);
            this._separator1.Name = "separator1";
            this._separator1.Size = new System.Drawing.Size(672, 14);
            this._separator1.TabIndex = 4;
            this._separator1.TabStop = false;
            this._separator1.Text = "Notes";
            //
            // _notesTextBox
            //
            this._notesTextBox.AcceptsReturn = true;
            this._notesTextBox.AcceptsTab = true;
            this._notesTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._notesTextBox.Enabled = false;
            this._notesTextBox.Location = new System.Drawing.Point(8, 14);
            this._notesTextBox.Multiline = true;
            this._notesTextBox.Name = "_notesTextBox";
            this._notesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._notesTextBox.Size = new System.Drawing.Size(664, 48);
            this._notesTextBox.TabIndex = 1;
            this._notesTextBox.TabStop = false;
            //
            // _imageList
            //
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._imageList.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Empty;
            //
            // _horzSplitter
            //
            this._horzSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._horzSplitter.Location = new System.Drawing.Point(0, 428);
            this._horzSplitter.Name = "_horzSplitter";
            this._horzSplitter.Size = new System.Drawing.Size(672, 3);
            this._horzSplitter.TabIndex = 4;
            this._horzSplitter.TabStop = false;
            //
            // _menuStrip1
            //
            this._menuStrip1.ClickThrough = true;
            this._menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._fileToolStripMenuItem,
            this._editToolStripMenuItem,
            this._optionsToolStripMenuItem,
            this._toolsToolStripMenuItem,
            this._helpToolStripMenuItem});
            this._menuStrip1.Location = new System.Drawing.Point(0, 0);
            this._menuStrip1.Name = "menuStrip1";
            this._menuStrip1.Size = new System.Drawing.Size(672, 24);
            this._menuStrip1.TabIndex = 0;
            this._menuStrip1.Text = "menuStrip1";
            this._menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MenuStrip1_ItemClicked);
            //
            // _fileToolStripMenuItem
            //
            this._fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._saveToolStripMenuItem,
            this._saveAsToolStripMenuItem,
            this._createPartialToolStripMenuItem,
            this._fileToolStripSeparator1,
            this._propertiesToolStripMenuItem,
            this._exportToolStripMenuItem,
            this._fileToolStripSeparator2,
            this._exitToolStripMenuItem});
            this._fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this._fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this._fileToolStripMenuItem.Text = "&File";
            //
            // _saveToolStripMenuItem
            //
            this._saveToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.Save;
            this._saveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this._saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this._saveToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this._saveToolStripMenuItem.Text = "&Save...";
            this._saveToolStripMenuItem.Click += new System.EventHandler(this.SaveButton_Click);
            //
            // _saveAsToolStripMenuItem
            //
            this._saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this._saveAsToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this._saveAsToolStripMenuItem.Text = "Save &As...";
            this._saveAsToolStripMenuItem.Click += new System.EventHandler(this.SaveAsButton_Click);
            //
            // _createPartialToolStripMenuItem
            //
            this._createPartialToolStripMenuItem.Name = "createPartialToolStripMenuItem";
            this._createPartialToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this._createPartialToolStripMenuItem.Text = "&Create Partial...";
            this._createPartialToolStripMenuItem.Visible = false;
            this._createPartialToolStripMenuItem.Click += new System.EventHandler(this.CreatePartialToolStripMenuItem_Click);
            //
            // _fileToolStripSeparator1
            //
            this._fileToolStripSeparator1.Name = "fileToolStripSeparator1";
            this._fileToolStripSeparator1.Size = new System.Drawing.Size(160, 6);
            //
            // _propertiesToolStripMenuItem
            //
            this._propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this._propertiesToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this._propertiesToolStripMenuItem.Text = "&Properties...";
            this._propertiesToolStripMenuItem.Click += new System.EventHandler(this.PropertiesToolStripMenuItem_Click);
            //
            // _exportToolStripMenuItem
            //
            this._exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this._exportToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this._exportToolStripMenuItem.Text = "&Export...";
            this._exportToolStripMenuItem.Click += new System.EventHandler(this._exportButton_Click);
            //
            // _fileToolStripSeparator2
            //
            this._fileToolStripSeparator2.Name = "fileToolStripSeparator2";
            this._fileToolStripSeparator2.Size = new System.Drawing.Size(160, 6);
            //
            // _exitToolStripMenuItem
            //
            this._exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this._exitToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this._exitToolStripMenuItem.Text = "E&xit";
            this._exitToolStripMenuItem.Click += new System.EventHandler(this._exitButton_Click);
            //
            // _optionsToolStripMenuItem
            //
            this._optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._precisionToolStripMenuItem});
            this._optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this._optionsToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this._optionsToolStripMenuItem.Text = "&Options";
            //
            // _precisionToolStripMenuItem
            //
            this._precisionToolStripMenuItem.Name = "precisionToolStripMenuItem";
            this._precisionToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            this._precisionToolStripMenuItem.Text = "&Precision...";
            this._precisionToolStripMenuItem.Click += new System.EventHandler(this._precisionButton_Click);
            //
            // _toolsToolStripMenuItem
            //
            this._toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._searchToolStripMenuItem});
            this._toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this._toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this._toolsToolStripMenuItem.Text = "&Tools";
            //
            // _searchToolStripMenuItem
            //
            this._searchToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.Search;
            this._searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            this._searchToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this._searchToolStripMenuItem.Text = "&Search...";
            this._searchToolStripMenuItem.Click += new System.EventHandler(this.SearchToolStripMenuItem_Click_1);
            //
            // _helpToolStripMenuItem
            //
            this._helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._helpContentsToolStripMenuItem});
            this._helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this._helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this._helpToolStripMenuItem.Text = "&Help";
            //
            // _helpContentsToolStripMenuItem
            //
            this._helpContentsToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.HelpContents;
            this._helpContentsToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._helpContentsToolStripMenuItem.Name = "helpContentsToolStripMenuItem";
            this._helpContentsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this._helpContentsToolStripMenuItem.Text = "&Help Contents...";
            this._helpContentsToolStripMenuItem.Click += new System.EventHandler(this._helpContentsButton_Click);
            //
            // _fillPanel
            //
            this._fillPanel.Controls.Add(this._settingsEditorPanel);
            this._fillPanel.Controls.Add(this._vertSplitter);
            this._fillPanel.Controls.Add(this._treeView);
            this._fillPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._fillPanel.Location = new System.Drawing.Point(0, 49);
            this._fillPanel.Name = "_fillPanel";
            this._fillPanel.Size = new System.Drawing.Size(672, 379);
            this._fillPanel.TabIndex = 5;
            //
            // _settingsEditorPanel
            //
            this._settingsEditorPanel.AutoScroll = true;
            this._settingsEditorPanel.BackColor = System.Drawing.SystemColors.Control;
            this._settingsEditorPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._settingsEditorPanel.DisplayFullParameterName = false;
            this._settingsEditorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._settingsEditorPanel.Location = new System.Drawing.Point(195, 0);
            this._settingsEditorPanel.Name = "_settingsEditorPanel";
            this._settingsEditorPanel.Settings = null;
            this._settingsEditorPanel.Size = new System.Drawing.Size(477, 379);
            this._settingsEditorPanel.TabIndex = 0;
            //
            // _vertSplitter
            //
            this._vertSplitter.Location = new System.Drawing.Point(192, 0);
            this._vertSplitter.Name = "_vertSplitter";
            this._vertSplitter.Size = new System.Drawing.Size(3, 379);
            this._vertSplitter.TabIndex = 1;
            this._vertSplitter.TabStop = false;
            //
            // _treeView
            //
            this._treeView.Dock = System.Windows.Forms.DockStyle.Left;
            this._treeView.Location = new System.Drawing.Point(0, 0);
            this._treeView.Name = "_treeView";
            this._treeView.PathSeparator = ".";
            this._treeView.Size = new System.Drawing.Size(192, 379);
            this._treeView.Sorted = true;
            this._treeView.TabIndex = 0;
            this._treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._treeView_AfterSelect);
            //
            // _toolStrip1
            //
            this._toolStrip1.ClickThrough = true;
            this._toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._saveToolStripButton});
            this._toolStrip1.Location = new System.Drawing.Point(0, 24);
            this._toolStrip1.Name = "toolStrip1";
            this._toolStrip1.Size = new System.Drawing.Size(672, 25);
            this._toolStrip1.TabIndex = 1;
            this._toolStrip1.Text = "toolStrip1";
            this._toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ToolStrip1_ItemClicked);
            //
            // _saveToolStripButton
            //
            this._saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._saveToolStripButton.Image = global::Obtanix.ToolKit.Properties.Resources.Save;
            this._saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._saveToolStripButton.Name = "saveToolStripButton";
            this._saveToolStripButton.Size = new System.Drawing.Size(23, 22);
            this._saveToolStripButton.Text = "Save";
            this._saveToolStripButton.ToolTipText = "Save";
            this._saveToolStripButton.Click += new System.EventHandler(this.SaveButton_Click);
            //
            // _openFileDialog
            //
            this._openFileDialog.DefaultExt = "wset";
            this._openFileDialog.Filter = "Settings Files (*.wset)|*.wset";
            this._openFileDialog.Title = "Open Settings File";
            //
            // _saveFileDialog
            //
            this._saveFileDialog.DefaultExt = "wset";
            this._saveFileDialog.Filter = "Settings File (*.wset)|*.wset";
            this._saveFileDialog.Title = "Save Settings File";
            this._saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this._saveFileDialog_FileOk);
            //
            // _editToolStripMenuItem
            //
            this._editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._loadMessageToolStripMenuItem});
            this._editToolStripMenuItem.Name = "editToolStripMenuItem";
            this._editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this._editToolStripMenuItem.Text = "&Edit";
            //
            // _loadMessageToolStripMenuItem
            //
            this._loadMessageToolStripMenuItem.Name = "loadMessageToolStripMenuItem";
            this._loadMessageToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this._loadMessageToolStripMenuItem.Text = "Load Message...";
            this._loadMessageToolStripMenuItem.Click += new System.EventHandler(this.LoadMessageToolStripMenuItem_Click);
            //
            // SettingsEditorForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(672, 517);
            this.Controls.Add(this._fillPanel);
            this.Controls.Add(this._toolStrip1);
            this.Controls.Add(this._horzSplitter);
            this.Controls.Add(this._footerPanel);
            this.Controls.Add(this._statusStrip);
            this.Controls.Add(this._menuStrip1);
            this.MainMenuStrip = this._menuStrip1;
            this.Name = "SettingsEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Settings Editor";
            this._statusStrip.ResumeLayout(false);
            this._statusStrip.PerformLayout();
            this._footerPanel.ResumeLayout(false);
            this._footerPanel.PerformLayout();
            this._menuStrip1.ResumeLayout(false);
            this._menuStrip1.PerformLayout();
            this._fillPanel.ResumeLayout(false);
            this._toolStrip1.ResumeLayout(false);
            this._toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

		/// <summary>
		/// Gets the path of the loaded settings file, or null when none is loaded.
		/// </summary>
		public string FilePath
		{
			get { return (_settingsFile != null) ? _settingsFile.FilePath : null; }
		}

		/// <summary>
		/// Builds the image list for the tree list.
		/// </summary>
		private void InitializeImageList()
		{
			// Build the image list - the settings parameters don't have
			// any icons associated with them.
			_imageList.Images.Add(Obtanix.ToolKit.Properties.Resources.ClosedFolder);
			// Added second so that it lands at index 1, the index _openFolderImageIndex names.
			// Swapping the two Add calls would swap the open and closed icons on every node.
			_imageList.Images.Add(Obtanix.ToolKit.Properties.Resources.OpenFolder);

			// The list must be attached before PopulateTreeView creates nodes, because the nodes
			// refer to images only by index into it.
			_treeView.ImageList = _imageList;
		}

		/// <summary>
		/// Requires _settingsFile to be set, since it is dereferenced at once. The notes text is
		/// assigned before the TextChanged handler is attached, so loading the notes does not write
		/// them straight back into the file.
		/// </summary>
		private void OpenFile()
		{
			// Set window title.
			this.Text = Path.GetFileName(_settingsFile.FilePath) + " - Settings Editor";

			// Populate GUI with loaded items.
			_notesTextBox.Text = _settingsFile.Notes;

			// Wire up events.
			_notesTextBox.TextChanged += this.NotesTextBox_TextChanged;

			// Enable file menu items.
			SetFileMenuEnable(true);
			// The partial-settings item stays hidden unless the loaded file allows it. It is shown
			// only when a file is opened.
			_createPartialToolStripMenuItem.Visible = _settingsFile.PartialSettingsCreationAllowed;

			// Enable controls.
			_notesTextBox.Enabled = true;

			// Populate TreeView.
			PopulateTreeView();

			// Set focus.
			_treeView.Focus();
		}

		/// <summary>
		/// Returns false only when the user cancels the save prompt or a requested save ends in
		/// Cancel. OnClosing then vetoes the close. With no file loaded it returns true and changes
		/// nothing.
		/// </summary>
		private bool CloseFile()
		{
			if (_settingsFile == null)
			{
				return true;
			}

			// Prompt for changes.
			if (!CheckForChanges_SaveAndContinue())
			{
				return false;
			}

			// The wait cursor stays set until the finally block, even if clearing the panel or the
			// tree throws.
			this.Cursor = Cursors.WaitCursor;

			try
			{
				// Disable controls.
				_settingsEditorPanel.Clear();
				_treeView.Nodes.Clear();
				// The handler is detached before the text is cleared. Otherwise the clearing would
				// write an empty string into Notes, and _settingsFile is set to null just after.
				_notesTextBox.TextChanged -= this.NotesTextBox_TextChanged;
				_notesTextBox.Text = string.Empty;

				// Set window title.
				this.Text = FORM_CAPTION;

				// Set object.
				_settingsFile = null;

				// Disable file menu items.
				SetFileMenuEnable(false);

				// Disable controls.
				_notesTextBox.Enabled = false;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Returns true when there are no changes, when the user answers No and the changes are
		/// dropped, or when the user answers Yes and the save succeeds. A file that has never been
		/// saved has a null FilePath, so Yes leads through SaveFile into the Save As dialog, and
		/// dismissing that dialog also returns false.
		/// </summary>
		private bool CheckForChanges_SaveAndContinue()
		{
			if (_settingsFile.HasChanged)
			{
				DialogResult result = MessageBox.Show(
					this,
					"Do you want to save changes to the settings file?",
					Application.ProductName,
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				if (result == DialogResult.Cancel)
					return false;

				if (result == DialogResult.Yes)
				{
					if (SaveFile(_settingsFile.FilePath) == DialogResult.Cancel)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Switches the two Save entries, Save As and Export together. Properties, Create Partial,
		/// Load Message and Search are not touched here.
		/// </summary>
		private void SetFileMenuEnable(bool enabled)
		{
			_saveToolStripMenuItem.Enabled = enabled;
			_saveToolStripButton.Enabled = enabled;
			_saveAsToolStripMenuItem.Enabled = enabled;
			_exportToolStripMenuItem.Enabled = enabled;
		}

		/// <summary>
		/// Searches only the given collection, not deeper levels, and uses an exact, case-sensitive
		/// string comparison. It returns the first match, or null when nothing matches.
		/// </summary>
		private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Text.Equals(nodeName))
					return node;
			}
			return null;
		}

		/// <summary>
		/// The tree has Sorted set to true, so sibling nodes appear in alphabetical order whatever
		/// order the parameters are enumerated in. Clearing first allows the tree to be rebuilt
		/// from scratch.
		/// </summary>
		private void PopulateTreeView()
		{
			_treeView.Nodes.Clear();

			if (_settingsFile == null)
				return;

			try
			{
				_treeView.BeginUpdate();

				// The root node holds parameters whose name has a single part. Each deeper node
				// holds the descriptors of parameters whose name ends one level below it, so only
				// leaf names are listed in the editor panel, never folders.
				TreeNode rootNode = new TreeNode(_settingsFile.ApplicationDescription, _closedFolderImageIndex, _openFolderImageIndex);
				// Every node carries an ArrayList Tag, even when no descriptor is ever added to
				// it. _treeView_AfterSelect relies on this when it counts the settings.
				rootNode.Tag = new System.Collections.ArrayList();
				_treeView.Nodes.Add(rootNode);

				TreeNode node;
				TreeNodeCollection nodes;
				// Hidden parameters get no tree node and are never listed, but they are still
				// written on save and counted by FindMaximumNamespaceCount.
				foreach (IParameter parameter in _settingsFile)
				{
					if (parameter.IsHidden)
						continue;

					// Each element is one dotted part of the name, and the last element is the
					// parameter's own leaf name.
					string[] namespaceEntries = parameter.Name.AsArray;
					nodes = rootNode.Nodes;
					node = null;
					// A single-part name never enters the loop below, so it is attached to the
					// root. For a name of parts "A.B.C", the loop finds or creates "A" under the
					// root and then "B" under "A", and the descriptor lands in B's Tag list.
					if (namespaceEntries.Length == 1)
						node = rootNode;
					// The bound of Length - 1 stops before the leaf part, so no node is ever
					// created for a parameter itself.
					for (int i = 0; i < namespaceEntries.Length - 1 ; i++)
					{
						node = this.FindNode(namespaceEntries[i], nodes);
						if (node == null)
						{
							node = new TreeNode(namespaceEntries[i],
												_closedFolderImageIndex,
												_openFolderImageIndex);
							node.Tag = new System.Collections.ArrayList();
							nodes.Add(node);
						}
						// Moves one level down, so that the next part is looked up among the
						// children of the node just found or created.
						nodes = node.Nodes;
					}

					// The type chain is needed because each parameter interface or class exposes
					// its own Descriptor property. The order matters only if a parameter matches
					// more than one of the tested types, and then the first match wins.
					object parameterDesc;
					if (parameter is IBasicParameter)
					{
						parameterDesc = ((IBasicParameter)parameter).Descriptor;
					}
					else if (parameter is IArrayParameter)
					{
						parameterDesc = ((IArrayParameter)parameter).Descriptor;
					}
					else if (parameter is LookupTableParameter)
					{
						parameterDesc = ((LookupTableParameter)parameter).Descriptor;
					}
					else if (parameter is LogicManagerParameter)
					{
						parameterDesc = ((LogicManagerParameter)parameter).Descriptor;
					}
					else
					{
						// Any parameter type not matched above is cast to StructureParameter. A
						// new parameter type must be added to this chain, or the cast throws and
						// the tree stops filling partway through.
						parameterDesc = ((StructureParameter)parameter).Descriptor;
					}
					((ArrayList)node.Tag).Add(parameterDesc);
				}

				// Expanding only the root shows the first level of folders while the deeper levels
				// stay collapsed.
				rootNode.Expand();
			}
			finally
			{
				_treeView.EndUpdate();
			}
		}

		#region IServiceProvider Members
		/// <summary>
		/// Answers only for the two services this form implements, and returns null for any other
		/// type.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IWriteConstraintChangeService))
			{
				return this;
			}
			else if (serviceType == typeof(IWin32WindowService))
			{
				return this;
			}
			else return null;
		}
		#endregion

		#region IWriteConstraintChangeService Members
		/// <summary>
		/// The label has Spring set, so long constraint text can use whatever width the count label
		/// leaves free.
		/// </summary>
		public void WriteConstraintChanged(string displayableWriteConstraint)
		{
			_constraintToolStripStatusLabel.Text = displayableWriteConstraint;
		}
		#endregion

		#region IWin32WindowService Members
		public IWin32Window GetParentWindow()
		{
			return this;
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Returns the shared null polling group every time and creates no new group.
		/// </summary>
		private IParameterPollingGroup GetPollingGroup()
		{
			return NullParameterPollingGroup.Singleton;
		}

		/// <summary>
		/// The wait cursor covers the sort and the row creation for large nodes. The count label is
		/// cleared first, so an exception leaves no stale count showing.
		/// </summary>
		private void _treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				_countToolStripStatusLabel.Text = string.Empty;
				_settingsEditorPanel.Clear();
				// A node with no direct parameters, such as a folder that holds only subfolders,
				// shows an empty panel.
				if (e.Node.Tag == null || ((ArrayList)e.Node.Tag).Count == 0)
					return;

				((ArrayList)e.Node.Tag).Sort(new ParameterDescriptorComparer());
				_settingsEditorPanel.AddRows((ArrayList)e.Node.Tag);
			}
			finally
			{
				this.Cursor = Cursors.Default;
				// Runs even when the handler returns early for a node with an empty list. Every
				// node built by PopulateTreeView carries an ArrayList Tag, so a node with no
				// direct parameters shows "0 settings".
				_countToolStripStatusLabel.Text = ""+((ArrayList)e.Node.Tag).Count+" settings";
			}
		}

		/// <summary>
		/// Returns true only when the path exists and carries the read-only attribute, after the
		/// message has been shown. A path that does not exist yet returns false, so new files pass.
		/// </summary>
		private bool WarnReadOnlyFile(string filePath)
		{
			if (File.Exists(filePath))
			{
				// If read-only file attribute is set, cancel save.
				if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					MessageBox.Show(this, "Cannot save the file '" + Path.GetFileName(filePath)
						+ "'. The file exists and is marked Read-only. Save the file with a "
						+ "different file name or to another location.",
						Application.ProductName,
						MessageBoxButtons.OK,
						MessageBoxIcon.Asterisk);
					return true;
				}
			}
			return false;
		}

		private void BackupFile(string fileName)
		{
			// The suffix is appended rather than replacing the extension, so "a.wset" is backed up
			// as "a.wset.backup".
			FileInfo settingsFile = new FileInfo(fileName);
			if (settingsFile.Exists)
			{
				// Backup the existing settings file by simply copying it with a new name.
				File.Copy(fileName, fileName + ".backup", true);
			}
		}

		/// <summary>
		/// Returns OK or Cancel. A null path means the file has never been saved, so the call goes
		/// to the Save As dialog.
		/// </summary>
		private DialogResult SaveFile(string filePath)
		{
			// If this is the first time the file has been saved, instead call Save As.
			if (filePath == null)
			{
				return SaveFileAs();
			}

			// Ensure save destination is writable.
			if (WarnReadOnlyFile(filePath))
			{
				return DialogResult.Cancel;
			}

			try
			{
				// The previous file contents are copied to "<path>.backup" before being
				// overwritten, replacing any earlier backup. A file that does not exist yet gets
				// no backup.
				BackupFile(filePath);

				_settingsFile.Save(SaveFinished, SaveFailed, this);
			}
			catch (Exception ex)
			{
				// A failure thrown during the backup or the save goes through the same path as a
				// reported failure, so the caller sees Cancel either way.
				SaveFailed(ex.Message);
			}

			// The result comes from SaveFinished or SaveFailed being called during Save. If Save
			// returns without calling either, the value left over from the previous save is
			// returned.
			return _saveResult;
		}

		/// <summary>
		/// Success callback passed to Save.
		/// </summary>
		private void SaveFinished()
		{
			_saveResult = DialogResult.OK;
		}

		/// <summary>
		/// Failure callback. It reports the failure and turns the save result into Cancel, which
		/// CheckForChanges_SaveAndContinue and SaveFileAs read to stop their callers. After Save
		/// As, FilePath already holds the new path, so the message names the new file.
		/// </summary>
		private void SaveFailed(string failure)
		{
			MessageBox.Show(
				this,
				"Cannot save the file '" + Path.GetFileName(_settingsFile.FilePath) + "': \n\n"
				+ failure,
				Application.ProductName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Hand);
			_saveResult = DialogResult.Cancel;
		}

		/// <summary>
		/// An existing path pre-fills the dialog with that file. A new file opens the dialog in the
		/// configured settings directory instead. Returns Cancel when the dialog is dismissed or
		/// the save fails.
		/// </summary>
		private DialogResult SaveFileAs()
		{
			if (_settingsFile.FilePath != null)
			{
				_saveFileDialog.FileName = _settingsFile.FilePath;
			}
			else
			{
				_saveFileDialog.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
			}

			DialogResult result = _saveFileDialog.ShowDialog(this);
			if (result == DialogResult.OK)
			{
				// The path is assigned before saving, so a failed save still leaves the file
				// pointing at the new location.
				_settingsFile.FilePath = _saveFileDialog.FileName;

				// This goes through SaveFile, which checks for read-only files and makes a backup.
				// Because FilePath is no longer null, SaveFile does not call back into SaveFileAs.
				if (SaveFile(_saveFileDialog.FileName) == DialogResult.Cancel)
				{
					result = DialogResult.Cancel;
				}
				// The caption is refreshed even after a failed save, to match the FilePath that
				// was already changed.
				this.Text = Path.GetFileName(_settingsFile.FilePath) + " - Settings Editor";
			}

			return result;
		}

		/// <summary>
		/// Sets e.Cancel before calling base.OnClosing, so Closing event subscribers see the veto.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Dragging splitters will cause form closing to fire.
			if (!CanFocus)
			{
				e.Cancel = true;
			}

			// Prompt for unsaved changes, veto if save or save as canceled.
			else if (!CloseFile())
			{
				e.Cancel = true;
			}

			base.OnClosing(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
		}

		/// <summary>
		/// Copies the whole notes text into the file on every change, keystroke by keystroke.
		/// </summary>
		private void NotesTextBox_TextChanged(object sender, EventArgs e)
		{
			_settingsFile.Notes = _notesTextBox.Text;
		}

		/// <summary>
		/// The DialogResult is ignored here because SaveFailed has already shown any error to the
		/// user.
		/// </summary>
		private void SaveButton_Click(object sender, EventArgs e)
		{
			SaveFile(_settingsFile.FilePath);
		}

		private void SaveAsButton_Click(object sender, EventArgs e)
		{
			SaveFileAs();
		}

		/// <summary>
		/// The using block disposes the modal dialog once it closes.
		/// </summary>
		private void PropertiesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (SettingsFilePropertiesDialog dialog = new SettingsFilePropertiesDialog(_settingsFile))
				dialog.ShowDialog(this);
		}

		/// <summary>
		/// The suggested export name is the settings file name without its folder or extension, so
		/// "C:\s\a.wset" becomes "a". GetFileNameWithoutExtension returns null for a null path.
		/// </summary>
		private void _exportButton_Click(object sender, EventArgs e)
		{
			ExportFormatSelection exportFormatDialog = new ExportFormatSelection();
			exportFormatDialog.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
			exportFormatDialog.FileName = Path.GetFileNameWithoutExtension(_settingsFile.FilePath);
			DialogResult dr = exportFormatDialog.ShowDialog(this);

			if (dr == DialogResult.OK)
			{
				try
				{
					// Ensure write destination is writable.
					if (WarnReadOnlyFile(exportFormatDialog.SelectedFile))
					{
						return;
					}

					// Only the first filter index writes anything. Any other selection closes the
					// dialog without exporting.
					if (exportFormatDialog.FilterIndex == 1)
					{
						// FileMode.Create truncates an existing file. The stream is closed in the
						// finally block even if formatting throws.
						Stream exportStream = new FileStream(exportFormatDialog.SelectedFile, FileMode.Create);
						try
						{
							this.Cursor = Cursors.WaitCursor;

                            // Both formatters receive the current decimal precision as text. The
                            // table form also needs the folder depth so that it can size its name
                            // columns.
                            if (exportFormatDialog.ExportFormat.Equals(ExportFormat.Hierarchical))
                            {
                                _settingsFile.Export(
                                    new Obtanix.DataAccess.Formatters.HtmlFormatter(exportStream, new HtmlStyle()),
                                    ApplicationProperties.Singleton.DecimalPrecision.ToString());
                            }
                            else
                            {
                                _settingsFile.Export(
                                    new Obtanix.DataAccess.Formatters.HtmlTableFormatter(exportStream, new HtmlStyle(), FindMaximumNamespaceCount()),
                                    ApplicationProperties.Singleton.DecimalPrecision.ToString());
                            }
						}
						finally
						{
							exportStream.Close();
							this.Cursor = Cursors.Default;
						}	
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(this,
						"Unable to export settings.\n\n" + ex.Message,
						Application.ProductName,
						MessageBoxButtons.OK,
						MessageBoxIcon.Asterisk);
				}
			}
		}

        /// <summary>
        /// Counts every parameter, hidden ones included, so the depth can exceed that of any name
        /// visible in the tree.
        /// </summary>
        private int FindMaximumNamespaceCount()
        {
            IEnumerator enumerator = _settingsFile.GetEnumerator();
            int maxNamespaceCount = 0;
            while (enumerator.MoveNext())
            {
                if (maxNamespaceCount < ((IParameter)enumerator.Current).Name.AsArray.GetLength(0))
                {
                    maxNamespaceCount = ((IParameter)enumerator.Current).Name.AsArray.GetLength(0);
                }
            }

            // Returns the deepest name's part count minus one, i.e. the number of folder levels
            // above the leaf. For the deepest name "A.B.C" this is 2. With no parameters at all
            // the result is -1.
            return maxNamespaceCount - 1;
        }

		private void _exitButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The dialog opens without an owner. On OK the precision is stored in the shared
		/// application properties, which later exports use, and it is applied to the open editor
		/// panel. Cancel leaves both unchanged.
		/// </summary>
		private void _precisionButton_Click(object sender, EventArgs e)
		{
			PrecisionForm precisionDialog = new PrecisionForm(ApplicationProperties.Singleton.DecimalPrecision);
			if (precisionDialog.ShowDialog() == DialogResult.OK)
			{
				ApplicationProperties.Singleton.DecimalPrecision = precisionDialog.DecimalPrecision;
				_settingsEditorPanel.SetNumberFormat(precisionDialog.DecimalPrecision);
			}
		}

		private void _helpContentsButton_Click(object sender, EventArgs e)
		{
			// The help file is expected beside the executable and named after
			// Application.ProductName with a ".chm" extension.
			Help.ShowHelp(this, Path.GetDirectoryName(Application.ExecutablePath) + "\\" + Application.ProductName + ".chm", HelpNavigator.TableOfContents);
		}

		private void _saveFileDialog_FileOk(object sender, CancelEventArgs e)
		{
			// Keeps the Save dialog open when a read-only file is chosen, so the user can pick a
			// different name.
			e.Cancel = WarnReadOnlyFile(_saveFileDialog.FileName);
		}

		private void ToolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Forces the control being edited to validate before the command runs, so a pending
			// value is committed before Save or Export.
			this.Validate();
		}

		/// <summary>
		/// The same validation runs before any menu command, including those reached by shortcut
		/// keys such as Ctrl+S.
		/// </summary>
		private void MenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			this.Validate();
		}

		private void SearchToolStripMenuItem_Click_1(object sender, EventArgs e)
		{
			// Each click opens a new search window. Only the latest one is kept in _searchView,
			// and only that one is closed by Dispose.
			_searchView = new Obtanix.ToolKit.Search.SearchView();
			_searchView.Closed += new EventHandler(SearchClosed);
			Obtanix.ToolKit.Search.SearchViewModel searchViewModel = new Obtanix.ToolKit.Search.SearchViewModel(true);
			// The search helper gets the tree, the view model and the file, so the search window
			// can work on this form's content.
			Obtanix.ToolKit.Search.SearchGenericSettings searchGenericSettings = new Obtanix.ToolKit.Search.SearchGenericSettings(_treeView, searchViewModel,	_settingsFile);
			_searchView.DataContext = searchViewModel;
			_searchView.Show();
		}

		/// <summary>
		/// Subscribed to each search window, so closing an older window also clears the field, even
		/// while a newer window is still open.
		/// </summary>
		private void SearchClosed(object sender, EventArgs e)
		{
			// Clearing the field here keeps Dispose from closing a window that has already closed.
			_searchView = null;
		}
		#endregion

		private void CreatePartialToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The cast requires the application to register a SettingsManagerService. The form's
			// Owner is passed on, and it is null when the form has no owner.
			SettingsManagerService service = (SettingsManagerService)ToolKitApplication.Singleton.GetService(typeof(SettingsManagerService));
			service.CreatePartialSettings(this.Owner, _settingsFile);
		}

		private void LoadMessageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The dialog edits the loaded file directly, and the using block disposes it after it
			// closes.
			using (EditSettingsFileLoadMessageDialog dialog = new EditSettingsFileLoadMessageDialog(_settingsFile))
				dialog.ShowDialog(this);
		}
	}
}
