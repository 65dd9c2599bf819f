namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    partial class IntegerDefinition
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._rb32Bit = new System.Windows.Forms.RadioButton();
            this._rb16Bit = new System.Windows.Forms.RadioButton();
            this._rb8Bit = new System.Windows.Forms.RadioButton();
            this._checkBoxSigned = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._rb32Bit);
            this.groupBox1.Controls.Add(this._rb16Bit);
            this.groupBox1.Controls.Add(this._rb8Bit);
            this.groupBox1.Location = new System.Drawing.Point(4, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(85, 99);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Integer Size";
            // 
            // _rb32Bit
            // 
            this._rb32Bit.AutoSize = true;
            this._rb32Bit.Location = new System.Drawing.Point(7, 66);
            this._rb32Bit.Name = "_rb32Bit";
            this._rb32Bit.Size = new System.Drawing.Size(52, 17);
            this._rb32Bit.TabIndex = 2;
            this._rb32Bit.TabStop = true;
            this._rb32Bit.Text = "32 Bit";
            this._rb32Bit.UseVisualStyleBackColor = true;
            // 
            // _rb16Bit
            // 
            this._rb16Bit.AutoSize = true;
            this._rb16Bit.Location = new System.Drawing.Point(7, 43);
            this._rb16Bit.Name = "_rb16Bit";
            this._rb16Bit.Size = new System.Drawing.Size(52, 17);
            this._rb16Bit.TabIndex = 1;
            this._rb16Bit.TabStop = true;
            this._rb16Bit.Text = "16 Bit";
            this._rb16Bit.UseVisualStyleBackColor = true;
            // 
            // _rb8Bit
            // 
            this._rb8Bit.AutoSize = true;
            this._rb8Bit.Location = new System.Drawing.Point(7, 20);
            this._rb8Bit.Name = "_rb8Bit";
            this._rb8Bit.Size = new System.Drawing.Size(46, 17);
            this._rb8Bit.TabIndex = 0;
            this._rb8Bit.TabStop = true;
            this._rb8Bit.Text = "8 Bit";
            this._rb8Bit.UseVisualStyleBackColor = true;
            // 
            // _checkBoxSigned
            // 
            this._checkBoxSigned.AutoSize = true;
            this._checkBoxSigned.Location = new System.Drawing.Point(95, 48);
            this._checkBoxSigned.Name = "_checkBoxSigned";
            this._checkBoxSigned.Size = new System.Drawing.Size(59, 17);
            this._checkBoxSigned.TabIndex = 1;
            this._checkBoxSigned.Text = "Signed";
            this._checkBoxSigned.UseVisualStyleBackColor = true;
            // 
            // IntegerDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._checkBoxSigned);
            this.Controls.Add(this.groupBox1);
            this.Name = "IntegerDefinition";
            this.Size = new System.Drawing.Size(166, 123);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton _rb32Bit;
        private System.Windows.Forms.RadioButton _rb16Bit;
        private System.Windows.Forms.RadioButton _rb8Bit;
        private System.Windows.Forms.CheckBox _checkBoxSigned;
    }
}
