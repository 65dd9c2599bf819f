using System;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    partial class DataTypeDescriptorDefinition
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this._cbDataType = new System.Windows.Forms.ComboBox();
            this._sbOK = new System.Windows.Forms.Button();
            this._sbCancel = new System.Windows.Forms.Button();
            this._displayPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Data Type";
            // 
            // _cbDataType
            // 
            this._cbDataType.FormattingEnabled = true;            
            this._cbDataType.Location = new System.Drawing.Point(77, 13);
            this._cbDataType.Name = "_cbDataType";
            this._cbDataType.Size = new System.Drawing.Size(145, 21);
            this._cbDataType.TabIndex = 1;
            this._cbDataType.SelectedIndexChanged += new System.EventHandler(this._cbDataType_SelectedIndexChanged);
            // 
            // _sbOK
            // 
            this._sbOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._sbOK.DialogResult = System.Windows.Forms.DialogResult.OK;            
            this._sbOK.Location = new System.Drawing.Point(122, 359);
            this._sbOK.Name = "_sbOK";
            this._sbOK.Size = new System.Drawing.Size(75, 23);
            this._sbOK.TabIndex = 2;
            this._sbOK.Text = "OK";
            this._sbOK.UseVisualStyleBackColor = true;
            this._sbOK.Click += new System.EventHandler(this._sbOK_Click);
            // 
            // _sbCancel
            // 
            this._sbCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._sbCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._sbCancel.Location = new System.Drawing.Point(203, 359);
            this._sbCancel.Name = "_sbCancel";
            this._sbCancel.Size = new System.Drawing.Size(75, 23);
            this._sbCancel.TabIndex = 3;
            this._sbCancel.Text = "Cancel";
            this._sbCancel.UseVisualStyleBackColor = true;            
            // 
            // _displayPanel
            // 
            this._displayPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._displayPanel.Location = new System.Drawing.Point(16, 57);
            this._displayPanel.Name = "_displayPanel";
            this._displayPanel.Size = new System.Drawing.Size(262, 282);
            this._displayPanel.TabIndex = 4;
            // 
            // DataTypeDescriptorDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(289, 394);
            this.Controls.Add(this._displayPanel);
            this.Controls.Add(this._sbCancel);
            this.Controls.Add(this._sbOK);
            this.Controls.Add(this._cbDataType);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataTypeDescriptorDefinition";
            this.Text = "Data Type Descriptor Definition";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label label1;
        private ComboBox _cbDataType;
        private Button _sbOK;
        private Button _sbCancel;
        private Panel _displayPanel;
    }
}
