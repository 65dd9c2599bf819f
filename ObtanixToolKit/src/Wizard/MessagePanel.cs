using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
	public class MessagePanel : System.Windows.Forms.UserControl
	{

		public MessagePanel()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

		}

		public string Message
		{
			set { _messageLabel.Text = value;}
			get { return _messageLabel.Text;}
			
		}

		public string ButtonText
		{
			set 
			{
				_genericButton.Text = value;
				// Null or empty text hides the button. InitializeComponent creates it hidden, so
				// it stays hidden until non-empty text is set.
				_genericButton.Visible = !string.IsNullOrEmpty(value);

				// Before the control is created, the width is left as it is. OnCreateControl then
				// reassigns ButtonText, which applies the width at that point.
				if (this.Created)
				{
					Graphics g = _genericButton.CreateGraphics();
					// The width is the measured text width rounded up, plus 10 pixels. For
					// example, a measured width of 87.3 gives 88 + 10 = 98.
					int width = (int) Math.Ceiling(g.MeasureString(value, _genericButton.Font).Width) + 10;
					_genericButton.Width = width;
				}
			}
			get { return _genericButton.Text;}

		}

		public bool ButtonEnabled
		{
			set
			{
				_genericButton.Enabled = value;
			}
			get
			{
				return _genericButton.Enabled;
			}
		}


		public delegate void ButtonClickDelegate();
		private ButtonClickDelegate _buttonClickDelegate = null;

		public ButtonClickDelegate ButtonClickEventHandler
		{
			set{_buttonClickDelegate = value;}
			get{return _buttonClickDelegate;}
		}


		public System.Drawing.Icon Icon
		{
			// The icon is shown as a bitmap on the icon label. The property has no getter.
			set{_iconLabel.Image = value.ToBitmap();}
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._iconLabel = new System.Windows.Forms.Label();
			this._messageLabel = new System.Windows.Forms.Label();
			this._genericButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _iconLabel
			// 
			this._iconLabel.Location = new System.Drawing.Point(8, 16);
			this._iconLabel.Name = "_iconLabel";
			this._iconLabel.Size = new System.Drawing.Size(32, 32);
			this._iconLabel.TabIndex = 0;
			// 
			// _messageLabel
			// 
			this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._messageLabel.Location = new System.Drawing.Point(48, 16);
			this._messageLabel.Name = "_messageLabel";
			this._messageLabel.Size = new System.Drawing.Size(304, 192);
			this._messageLabel.TabIndex = 1;
			// 
			// _genericButton
			// 
			this._genericButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._genericButton.Location = new System.Drawing.Point(48, 224);
			this._genericButton.Name = "_genericButton";
			this._genericButton.Size = new System.Drawing.Size(104, 23);
			this._genericButton.TabIndex = 2;
			this._genericButton.Visible = false;
			this._genericButton.Click += new System.EventHandler(this._genericButton_Click);
			// 
			// MessagePanel
			// 
			this.Controls.Add(this._genericButton);
			this.Controls.Add(this._messageLabel);
			this.Controls.Add(this._iconLabel);
			this.Name = "MessagePanel";
			this.Size = new System.Drawing.Size(360, 264);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnCreateControl()
		{
			base.OnCreateControl ();
			// Runs the ButtonText setter again now that Created is true, so text set earlier gets
			// its measured width.
			ButtonText = ButtonText;
		}

		private void _genericButton_Click(object sender, System.EventArgs e)
		{
			// A click does nothing while no delegate is assigned.
			if (_buttonClickDelegate != null) _buttonClickDelegate();
		}

		private Label _iconLabel;
		private Label _messageLabel;
		private Button _genericButton;
		private System.ComponentModel.Container _components;
	}
}
