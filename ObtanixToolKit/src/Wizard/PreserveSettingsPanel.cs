/*
 * Wizard page whose check box mirrors the application-wide PreserveDeviceSettings option. The
 * constructor reads the option into the box, and each change of the box writes Preserve or
 * Overwrite back and shows the data-loss warning whenever preservation is off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
	/// <summary>
	/// Panel for the user to choose whether to preserve settings or not
	/// </summary>
	public class PreserveSettingsPanel : System.Windows.Forms.UserControl
	{
		public delegate void CheckChangedDelegate( );
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;
		private System.Windows.Forms.Label _messageLabel;
		private System.Windows.Forms.CheckBox _preserveCheckBox;
		private System.Windows.Forms.Label _label1;

		public PreserveSettingsPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_messageLabel.Image = SystemIcons.Warning.ToBitmap();

			// Only Preserve checks the box, while Overwrite and None both leave it unchecked.
			// Since the box starts unchecked, None raises no CheckedChanged, so the option stays
			// None and IsOptionChosen stays false until the user toggles the box.
			_preserveCheckBox.Checked = ApplicationProperties.Singleton.PreserveDeviceSettings == ApplicationProperties.SettingsPreservationOption.Preserve;
			_messageLabel.Visible = !_preserveCheckBox.Checked;
		}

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

		private void InitializeComponent()
		{
			this._messageLabel = new System.Windows.Forms.Label();
			this._label1 = new System.Windows.Forms.Label();
			this._preserveCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// _messageLabel
			// 
			this._messageLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._messageLabel.Location = new System.Drawing.Point(44, 90);
			this._messageLabel.Name = "_messageLabel";
			this._messageLabel.Size = new System.Drawing.Size(237, 32);
			this._messageLabel.TabIndex = 5;
			this._messageLabel.Text = "The device\'s current settings may be lost.";
			this._messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._messageLabel.Visible = false;
			// 
			// _label1
			// 
			this._label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._label1.Location = new System.Drawing.Point(16, 16);
			this._label1.Name = "label1";
			this._label1.Size = new System.Drawing.Size(343, 23);
			this._label1.TabIndex = 7;
			this._label1.Text = "What do you want to do with the device\'s settings?";
			// 
			// _preserveCheckBox
			// 
			this._preserveCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._preserveCheckBox.Location = new System.Drawing.Point(19, 52);
			this._preserveCheckBox.Name = "_preserveCheckBox";
			this._preserveCheckBox.Size = new System.Drawing.Size(340, 18);
			this._preserveCheckBox.TabIndex = 8;
			this._preserveCheckBox.Text = "Restore the device\'s current settings after loading the application.";
			this._preserveCheckBox.UseVisualStyleBackColor = true;
			this._preserveCheckBox.CheckedChanged += new System.EventHandler(this._preserveCheckBox_CheckedChanged);
			// 
			// PreserveSettingsPanel
			// 
			this.Controls.Add(this._label1);
			this.Controls.Add(this._preserveCheckBox);
			this.Controls.Add(this._messageLabel);
			this.Name = "PreserveSettingsPanel";
			this.Size = new System.Drawing.Size(375, 264);
			this.ResumeLayout(false);

		}

		public bool PreserveSettings
		{
			get
			{
				return ApplicationProperties.Singleton.PreserveDeviceSettings == ApplicationProperties.SettingsPreservationOption.Preserve;
			}
		}

		public bool IsOptionChosen
		{
			get
			{
				return ApplicationProperties.Singleton.PreserveDeviceSettings != ApplicationProperties.SettingsPreservationOption.None;
			}
		}

		private void _preserveCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Once the box has changed, the option can no longer be None.
			ApplicationProperties.Singleton.PreserveDeviceSettings = (_preserveCheckBox.Checked ?
				ApplicationProperties.SettingsPreservationOption.Preserve :
				ApplicationProperties.SettingsPreservationOption.Overwrite);

			_messageLabel.Visible = !_preserveCheckBox.Checked;
		}
	}
}
