/*
 * A modal dialog that lets the user pick which settings editor opens a file. It lists SettingsView
 * entries and, in the no-compatible-editor case, a leading generic-editor string. The OK button
 * starts disabled and is enabled by the list's selection handler once an item is selected. OK, or
 * a double-click on a selected item, closes the dialog with DialogResult.OK. SelectedEditor then
 * gives the chosen view, or null for the generic entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
	public class EditorSelectionMessageBox : Form
	{
		#region Fields...
		private static string _genericEditor = "Generic Editor";
		private Button _okButton;
		private Label _warningLabel;
		private ListBox _editorsListBox;
		private System.ComponentModel.Container _components;
		#endregion

		#region Constructors...
		public EditorSelectionMessageBox(List<SettingsView> settingsViews,
			string applicationDescription)
		{
			InitializeComponent();

			_warningLabel.Text =
				"The selected file is associated with device application: \n" +
				applicationDescription + ".\n\nThere are no compatible" +
				" editors in this tool.  Some settings may be unavailable." +
				"\n\nSelect the editor you wish to open the file in.";
			
            _editorsListBox.Items.Add(_genericEditor);
            // Preselecting the generic entry means that if the user keeps it, SelectedEditor
            // yields null, since that entry is a string and not a SettingsView.
            _editorsListBox.SelectedItem = _genericEditor;

			foreach(SettingsView editorInfo in settingsViews)
			{
				_editorsListBox.Items.Add(editorInfo);
			}
		}

		/// <summary>
		/// Used when several editors fit; nothing is preselected, so OK stays disabled until the
		/// user selects an item.
		/// </summary>
		public EditorSelectionMessageBox(List<SettingsView> settingsViews)
		{
			InitializeComponent();

			_warningLabel.Text =
				"There is more than one compatible editor in this tool for " +
				"this Settings file.\n\nSelect the editor you wish to open " +
				"the file in.";

			foreach(SettingsView editorInfo in settingsViews)
			{
				_editorsListBox.Items.Add(editorInfo);
			}
		}
		#endregion

		#region Methods...

		#region Protected Methods...
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (_components != null) 
				{
					_components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}
		#endregion

		#region Private Methods...
		private void InitializeComponent()
		{
			this._okButton = new System.Windows.Forms.Button();
			this._warningLabel = new System.Windows.Forms.Label();
			this._editorsListBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Enabled = false;
			this._okButton.Location = new System.Drawing.Point(130, 249);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(90, 23);
			this._okButton.TabIndex = 1;
			this._okButton.Text = "&OK";
			// 
			// _warningLabel
			// 
			this._warningLabel.Location = new System.Drawing.Point(12, 12);
			this._warningLabel.Name = "_warningLabel";
			this._warningLabel.Size = new System.Drawing.Size(327, 107);
			this._warningLabel.TabIndex = 6;
			this._warningLabel.Text = "There are no compatible editors in this tool.  Some settings may be unavailable." +
				"";
			// 
			// _editorsListBox
			// 
			this._editorsListBox.FormattingEnabled = true;
			this._editorsListBox.Location = new System.Drawing.Point(12, 122);
			this._editorsListBox.Name = "_editorsListBox";
			this._editorsListBox.Size = new System.Drawing.Size(327, 121);
			this._editorsListBox.TabIndex = 8;
			this._editorsListBox.SelectedIndexChanged += new System.EventHandler(this._editorsListBox_SelectedIndexChanged);
			this._editorsListBox.DoubleClick += new System.EventHandler(this._editorsListBox_DoubleClick);
			// 
			// EditorSelectionMessageBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(351, 282);
			this.ControlBox = false;
			this.Controls.Add(this._editorsListBox);
			this.Controls.Add(this._warningLabel);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditorSelectionMessageBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Settings Editor";
			this.ResumeLayout(false);
		}
		#endregion

		#endregion

		#region Properties...

		public SettingsView SelectedEditor
		{
			// The as cast returns null both for the generic-editor string and when nothing is
			// selected.
			get{ return _editorsListBox.SelectedItem as SettingsView;}
		}
		#endregion

		#region Event handling...

		private void _editorsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_okButton.Enabled = (_editorsListBox.SelectedItem != null);
		}

		/// <summary>
		/// Double-click closes with DialogResult OK; the ControlBox is off, so OK or a
		/// double-click are the only ways out.
		/// </summary>
		private void _editorsListBox_DoubleClick(object sender, EventArgs e)
		{
			if (_editorsListBox.SelectedItem != null)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		#endregion
	}
}
