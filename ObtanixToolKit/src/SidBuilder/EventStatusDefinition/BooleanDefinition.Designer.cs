namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    partial class BooleanDefinition
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton _rb8Bit;
        private System.Windows.Forms.RadioButton _rb1Bit;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._rb1Bit = new System.Windows.Forms.RadioButton();
            this._rb8Bit = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._rb1Bit);
            this.groupBox1.Controls.Add(this._rb8Bit);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(90, 72);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Boolean Size";
            // 
            // _rb1Bit
            // 
            this._rb1Bit.AutoSize = true;
            this._rb1Bit.Location = new System.Drawing.Point(6, 19);
            this._rb1Bit.Name = "_rb1Bit";
            this._rb1Bit.Size = new System.Drawing.Size(46, 17);
            this._rb1Bit.TabIndex = 1;
            this._rb1Bit.TabStop = true;
            this._rb1Bit.Text = "1 Bit";
            this._rb1Bit.UseVisualStyleBackColor = true;
            // 
            // _rb8Bit
            // 
            this._rb8Bit.AutoSize = true;
            this._rb8Bit.Location = new System.Drawing.Point(6, 40);
            this._rb8Bit.Name = "_rb8Bit";
            this._rb8Bit.Size = new System.Drawing.Size(46, 17);
            this._rb8Bit.TabIndex = 0;
            this._rb8Bit.TabStop = true;
            this._rb8Bit.Text = "8 Bit";
            this._rb8Bit.UseVisualStyleBackColor = true;
            // 
            // BooleanDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "BooleanDefinition";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
