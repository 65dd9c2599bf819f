namespace Obtanix.ToolKit.Tool
{
	partial class ColorizableGroupPanel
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._bodyRectangle = new Obtanix.ToolKit.Tool.RectangleControl();
			this._headerRectangle = new Obtanix.ToolKit.Tool.RectangleControl();
			this._bodyRectangle.SuspendLayout();
			this.SuspendLayout();
			// 
			// _bodyRectangle
			// 
			this._bodyRectangle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this._bodyRectangle.BackColor = System.Drawing.Color.Transparent;
			this._bodyRectangle.BorderColor = System.Drawing.SystemColors.InactiveBorder;
			this._bodyRectangle.Controls.Add(this._headerRectangle);
			this._bodyRectangle.FillColor = System.Drawing.SystemColors.Control;
			this._bodyRectangle.Location = new System.Drawing.Point(0, 0);
			this._bodyRectangle.Name = "_bodyRectangle";
			this._bodyRectangle.Size = new System.Drawing.Size(208, 295);
			this._bodyRectangle.TabIndex = 3;
			this._bodyRectangle.TextColor = System.Drawing.SystemColors.HotTrack;
			this._bodyRectangle.TextString = "";
			// 
			// _headerRectangle
			// 
			this._headerRectangle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._headerRectangle.BackColor = System.Drawing.Color.Transparent;
			this._headerRectangle.BorderColor = System.Drawing.Color.Transparent;
			this._headerRectangle.FillColor = System.Drawing.SystemColors.ControlDark;
			this._headerRectangle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._headerRectangle.Location = new System.Drawing.Point(8, -6);
			this._headerRectangle.Name = "_headerRectangle";
			this._headerRectangle.Size = new System.Drawing.Size(192, 40);
			this._headerRectangle.TabIndex = 4;
			this._headerRectangle.TextColor = System.Drawing.SystemColors.Window;
			this._headerRectangle.TextString = "Title";
			// 
			// ColorizableGroupPanel
			// 
			this.Controls.Add(this._bodyRectangle);
			this.Name = "ColorizableGroupPanel";
			this.Size = new System.Drawing.Size(208, 295);
			this._bodyRectangle.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		
		#endregion

		private RectangleControl _headerRectangle;
		private RectangleControl _bodyRectangle;
	}
}
