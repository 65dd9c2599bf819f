namespace Obtanix.ToolKit.Wizard
{
	partial class SettingsSelectionPanel
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && _components != null )
			{
				_components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._allSettingsRadioButton = new System.Windows.Forms.RadioButton();
			this._selectedGroupRadioButton = new System.Windows.Forms.RadioButton();
			this._groupsListBox = new System.Windows.Forms.CheckedListBox();
			this._nonCheckedGroupsListBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// _allSettingsRadioButton
			// 
			this._allSettingsRadioButton.Checked = true;
			this._allSettingsRadioButton.Location = new System.Drawing.Point(24, 18);
			this._allSettingsRadioButton.Name = "_allSettingsRadioButton";
			this._allSettingsRadioButton.Size = new System.Drawing.Size(288, 24);
			this._allSettingsRadioButton.TabIndex = 2;
			this._allSettingsRadioButton.TabStop = true;
			this._allSettingsRadioButton.Text = "All Settings";
			// 
			// _selectedGroupRadioButton
			// 
			this._selectedGroupRadioButton.Location = new System.Drawing.Point(24, 42);
			this._selectedGroupRadioButton.Name = "_selectedGroupRadioButton";
			this._selectedGroupRadioButton.Size = new System.Drawing.Size(288, 24);
			this._selectedGroupRadioButton.TabIndex = 3;
			this._selectedGroupRadioButton.Text = "Selected Groups";
			this._selectedGroupRadioButton.CheckedChanged += new System.EventHandler(this._selectedGroupRadioButton_CheckedChanged);
			// 
			// _groupsListBox
			// 
			this._groupsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._groupsListBox.BackColor = System.Drawing.SystemColors.Control;
			this._groupsListBox.CheckOnClick = true;
			this._groupsListBox.Enabled = false;
			this._groupsListBox.Location = new System.Drawing.Point(40, 74);
			this._groupsListBox.Name = "_groupsListBox";
			this._groupsListBox.Size = new System.Drawing.Size(272, 124);
			this._groupsListBox.TabIndex = 6;
			this._groupsListBox.SelectedIndexChanged += new System.EventHandler(this._groupsListBox_SelectedIndexChanged);
			this._groupsListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._groupsListBox_ItemCheck);
			// 
			// _nonCheckedGroupsListBox
			// 
			this._nonCheckedGroupsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._nonCheckedGroupsListBox.FormattingEnabled = true;
			this._nonCheckedGroupsListBox.Location = new System.Drawing.Point(40, 18);
			this._nonCheckedGroupsListBox.Name = "_nonCheckedGroupsListBox";
			this._nonCheckedGroupsListBox.Size = new System.Drawing.Size(272, 186);
			this._nonCheckedGroupsListBox.TabIndex = 7;
			this._nonCheckedGroupsListBox.Visible = false;
			this._nonCheckedGroupsListBox.SelectedIndexChanged += new System.EventHandler(this._nonCheckedGroupsListBox_SelectedIndexChanged);
			this._nonCheckedGroupsListBox.DoubleClick += new System.EventHandler(this._nonCheckedGroupsListBox_DoubleClick);
			// 
			// SettingsSelectionPanel
			// 
			this.Controls.Add(this._groupsListBox);
			this.Controls.Add(this._selectedGroupRadioButton);
			this.Controls.Add(this._allSettingsRadioButton);
			this.Controls.Add(this._nonCheckedGroupsListBox);
			this.Name = "SettingsSelectionPanel";
			this.Size = new System.Drawing.Size(360, 264);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
