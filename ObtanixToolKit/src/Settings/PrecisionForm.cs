/*
 * A modal dialog that lets the user pick the decimal places for a NumberFormat. The constructor
 * preselects "Auto" or the current precision in a fixed drop-down list. Clicking OK writes the
 * choice back into the same NumberFormat object, which the caller then reads through
 * DecimalPrecision. Cancel leaves that object unchanged.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;


namespace Obtanix.ToolKit.Settings
{
	public class PrecisionForm : Form
	{
		private NumberFormat _numberFormat;
		private System.Windows.Forms.ComboBox _comboBox;
		private System.Windows.Forms.Label _label1;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Panel _panel1;
		private System.Windows.Forms.Panel _panel2;
		private System.ComponentModel.Container _components;

		public PrecisionForm(NumberFormat numberFormat)
		{
			InitializeComponent();
			_numberFormat = numberFormat;
         // Selecting an entry raises SelectedIndexChanged, which is what enables OK for an
         // existing format. The precision is matched by its string form, so only values 0 to 12
         // have an entry.
         if ( _numberFormat.NumberFormatType == NumberFormat.NumberFormats.Auto )
            _comboBox.SelectedItem=NumberFormat.NumberFormats.Auto.ToString();
         else
            _comboBox.SelectedItem=_numberFormat.Precision.ToString();
         
		}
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
         this._comboBox = new System.Windows.Forms.ComboBox();
         this._label1 = new System.Windows.Forms.Label();
         this._okButton = new System.Windows.Forms.Button();
         this._cancelButton = new System.Windows.Forms.Button();
         this._panel1 = new System.Windows.Forms.Panel();
         this._panel2 = new System.Windows.Forms.Panel();
         this._panel1.SuspendLayout();
         this._panel2.SuspendLayout();
         this.SuspendLayout();
         // 
         // _comboBox
         // 
         this._comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this._comboBox.Items.AddRange(new object[] {
            "Auto",
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12"});
         this._comboBox.Location = new System.Drawing.Point(122, 27);
         this._comboBox.Name = "_comboBox";
         this._comboBox.Size = new System.Drawing.Size(96, 21);
         this._comboBox.TabIndex = 0;
         this._comboBox.SelectedIndexChanged += new System.EventHandler(this._comboBox_SelectedIndexChanged);
         // 
         // _label1
         // 
         this._label1.Location = new System.Drawing.Point(9, 27);
         this._label1.Name = "label1";
         this._label1.Size = new System.Drawing.Size(100, 23);
         this._label1.TabIndex = 1;
         this._label1.Text = "Decimal Places:";
         this._label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // _okButton
         // 
         this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
         this._okButton.Enabled = false;
         this._okButton.Location = new System.Drawing.Point(36, 5);
         this._okButton.Name = "_okButton";
         this._okButton.Size = new System.Drawing.Size(75, 23);
         this._okButton.TabIndex = 2;
         this._okButton.Text = "&OK";
         this._okButton.Click += new System.EventHandler(this._okButton_Click);
         // 
         // _cancelButton
         // 
         this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this._cancelButton.Location = new System.Drawing.Point(116, 5);
         this._cancelButton.Name = "_cancelButton";
         this._cancelButton.Size = new System.Drawing.Size(75, 23);
         this._cancelButton.TabIndex = 3;
         this._cancelButton.Text = "&Cancel";
         // 
         // _panel1
         // 
         this._panel1.Controls.Add(this._label1);
         this._panel1.Controls.Add(this._comboBox);
         this._panel1.Dock = System.Windows.Forms.DockStyle.Fill;
         this._panel1.Location = new System.Drawing.Point(0, 0);
         this._panel1.Name = "panel1";
         this._panel1.Size = new System.Drawing.Size(226, 111);
         this._panel1.TabIndex = 4;
         // 
         // _panel2
         // 
         this._panel2.Controls.Add(this._okButton);
         this._panel2.Controls.Add(this._cancelButton);
         this._panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
         this._panel2.Location = new System.Drawing.Point(0, 76);
         this._panel2.Name = "panel2";
         this._panel2.Size = new System.Drawing.Size(226, 35);
         this._panel2.TabIndex = 5;
         // 
         // PrecisionForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(226, 111);
         this.ControlBox = false;
         this.Controls.Add(this._panel2);
         this.Controls.Add(this._panel1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.Name = "PrecisionForm";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Decimal Precision";
         this._panel1.ResumeLayout(false);
         this._panel2.ResumeLayout(false);
         this.ResumeLayout(false);

		}

      public NumberFormat DecimalPrecision
      {
         get
         {
            return _numberFormat;
         }
      }
      private void _okButton_Click(object sender, System.EventArgs e)
      {
         // The match on NumberFormats.Auto.ToString() relies on it equalling the "Auto" list
         // entry. For Auto, Precision is reset to 0. Otherwise an entry such as "3" parses to 3
         // and the type switches to Fixed.
         if ( _comboBox.SelectedItem.Equals(NumberFormat.NumberFormats.Auto.ToString()))
         {
            _numberFormat.NumberFormatType = NumberFormat.NumberFormats.Auto;
            _numberFormat.Precision =0;
         }
         else
         {
            uint index = UInt32.Parse((String)_comboBox.SelectedItem);
            _numberFormat.NumberFormatType = NumberFormat.NumberFormats.Fixed;
            _numberFormat.Precision = index;
         }
      }

      private void _comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         // OK stays disabled until some entry is selected, so the parse in the OK handler always
         // gets one of the numeric entries or "Auto".
         _okButton.Enabled = _comboBox.SelectedIndex > -1;
      }
	}
}
