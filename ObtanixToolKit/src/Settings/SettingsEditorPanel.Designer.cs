namespace Obtanix.ToolKit.Settings
{
	partial class SettingsEditorPanel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this._parameterGroup = new Obtanix.ToolKit.Tool.ParameterGroup();
			this.SuspendLayout();
			// 
			// _parameterGroup
			// 
			this._parameterGroup.Location = new System.Drawing.Point(0, 0);
			this._parameterGroup.Size = new System.Drawing.Size(200, 100);
			// 
			// SettingsEditorPanel
			// 
			this.AutoScroll = true;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._parameterGroup);
			this.Name = "SettingsEditorPanel";
			this.ResumeLayout(false);
		}

		#endregion

		private Obtanix.ToolKit.Tool.ParameterGroup _parameterGroup;
	}
}
