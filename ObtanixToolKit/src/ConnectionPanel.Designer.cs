namespace Obtanix.ToolKit
{
    partial class ConnectionPanel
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
            this._connectPanel = new System.Windows.Forms.Panel();
            this._alwaysConnectCheckBox = new System.Windows.Forms.CheckBox();
            this._connectButton = new System.Windows.Forms.Button();
            this._networkSelectionPanel = new Obtanix.ToolKit.Communications.NetworkSelectionPanel();
            this._connectPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _connectPanel
            // 
            this._connectPanel.BackColor = System.Drawing.SystemColors.Control;
            this._connectPanel.Controls.Add(this._alwaysConnectCheckBox);
            this._connectPanel.Controls.Add(this._connectButton);
            this._connectPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._connectPanel.Location = new System.Drawing.Point(5, 534);
            this._connectPanel.Name = "_connectPanel";
            this._connectPanel.Size = new System.Drawing.Size(283, 56);
            this._connectPanel.TabIndex = 7;
            // 
            // _alwaysConnectCheckBox
            // 
            this._alwaysConnectCheckBox.AutoSize = true;
            this._alwaysConnectCheckBox.Location = new System.Drawing.Point(3, 6);
            this._alwaysConnectCheckBox.Name = "_alwaysConnectCheckBox";
            this._alwaysConnectCheckBox.Size = new System.Drawing.Size(235, 17);
            this._alwaysConnectCheckBox.TabIndex = 1;
            this._alwaysConnectCheckBox.Text = "Always connect to my last selected network.";
            this._alwaysConnectCheckBox.UseVisualStyleBackColor = true;
            this._alwaysConnectCheckBox.CheckedChanged += new System.EventHandler(this._alwaysConnectCheckBox_CheckedChanged);
            // 
            // _connectButton
            // 
            this._connectButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this._connectButton.Enabled = false;
            this._connectButton.Image = Obtanix.ToolKit.Properties.Resources.Connect;
            this._connectButton.Location = new System.Drawing.Point(104, 30);
            this._connectButton.Name = "_connectButton";
            this._connectButton.Size = new System.Drawing.Size(75, 23);
            this._connectButton.TabIndex = 0;
            this._connectButton.Text = "&Connect";
            this._connectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._connectButton.UseVisualStyleBackColor = true;
            this._connectButton.Click += new System.EventHandler(this._connectButton_Click);
            // 
            // _networkSelectionPanel
            // 
            this._networkSelectionPanel.BackColor = System.Drawing.SystemColors.Control;
            this._networkSelectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._networkSelectionPanel.Location = new System.Drawing.Point(5, 5);
            this._networkSelectionPanel.Name = "_networkSelectionPanel";
            this._networkSelectionPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this._networkSelectionPanel.Size = new System.Drawing.Size(283, 529);
            this._networkSelectionPanel.TabIndex = 6;
            // 
            // ConnectionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this._networkSelectionPanel);
            this.Controls.Add(this._connectPanel);
            this.MaximumSize = new System.Drawing.Size(295, 600);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "ConnectionPanel";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(293, 595);
            this._connectPanel.ResumeLayout(false);
            this._connectPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private Obtanix.ToolKit.Communications.NetworkSelectionPanel _networkSelectionPanel;
        private System.Windows.Forms.Panel _connectPanel;
        private System.Windows.Forms.Button _connectButton;
        private System.Windows.Forms.CheckBox _alwaysConnectCheckBox;
    }
}
