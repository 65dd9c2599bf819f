/*
 * Wizard page showing a header, a progress bar and a message underneath it. The text properties
 * write straight through to their labels, and callers drive the bar itself through the ProgressBar
 * property.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
	public class ProgressPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label _messageLabel;
		private System.Windows.Forms.ProgressBar _progressBar;
		private System.Windows.Forms.Label _headerLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components;

		public ProgressPanel()
		{
			InitializeComponent();
		}

		public string HeaderMessage
		{
			get { return _headerLabel.Text; }
			set { _headerLabel.Text = value; }
		}

		public string Message
		{
			get { return _messageLabel.Text; }
			set { _messageLabel.Text = value; }
		}

		/// <summary>
		/// Returns the live control, so callers set Minimum, Maximum and Value on it directly.
		/// </summary>
		public ProgressBar ProgressBar
		{
			get { return _progressBar; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (_components != null) )
			{
				_components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this._messageLabel = new System.Windows.Forms.Label();
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this._headerLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _messageLabel
			// 
			this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._messageLabel.Location = new System.Drawing.Point(18, 136);
			this._messageLabel.Name = "_messageLabel";
			this._messageLabel.Size = new System.Drawing.Size(320, 96);
			this._messageLabel.TabIndex = 0;
			// 
			// _progressBar
			// 
			this._progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._progressBar.Location = new System.Drawing.Point(18, 112);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Size = new System.Drawing.Size(325, 23);
			this._progressBar.TabIndex = 1;
			// 
			// _headerLabel
			// 
			this._headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._headerLabel.Location = new System.Drawing.Point(18, 16);
			this._headerLabel.Name = "_headerLabel";
			this._headerLabel.Size = new System.Drawing.Size(320, 88);
			this._headerLabel.TabIndex = 2;
			this._headerLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// ProgressPanel
			// 
			this.Controls.Add(this._headerLabel);
			this.Controls.Add(this._progressBar);
			this.Controls.Add(this._messageLabel);
			this.Name = "ProgressPanel";
			this.Size = new System.Drawing.Size(360, 264);
			this.ResumeLayout(false);
		}
	}
}
