namespace Obtanix.ToolKit
{
    partial class CurrentCommunicationsPanel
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
            this._communicationsPanel = new Obtanix.ToolKit.Communications.CommunicationsPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this._saveValuesButton = new System.Windows.Forms.Button();
            this._logoutButton = new System.Windows.Forms.Button();
            this._loginButton = new System.Windows.Forms.Button();
            this._disconnectButton = new System.Windows.Forms.Button();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // _communicationsPanel
            // 
            this._communicationsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._communicationsPanel.Location = new System.Drawing.Point(3, 3);
            this._communicationsPanel.Name = "_communicationsPanel";
            this._communicationsPanel.Size = new System.Drawing.Size(722, 120);
            this._communicationsPanel.TabIndex = 8;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._saveValuesButton);
            this.panel2.Controls.Add(this._logoutButton);
            this.panel2.Controls.Add(this._loginButton);
            this.panel2.Controls.Add(this._disconnectButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(3, 123);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(722, 29);
            this.panel2.TabIndex = 9;
            // 
            // _saveValuesButton
            // 
            this._saveValuesButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._saveValuesButton.Enabled = false;
            this._saveValuesButton.Image = global::Obtanix.ToolKit.Properties.Resources.SaveValues;
            this._saveValuesButton.Location = new System.Drawing.Point(474, 3);
            this._saveValuesButton.Name = "_saveValuesButton";
            this._saveValuesButton.Size = new System.Drawing.Size(92, 23);
            this._saveValuesButton.TabIndex = 4;
            this._saveValuesButton.Text = "&Save Values";
            this._saveValuesButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._saveValuesButton.UseVisualStyleBackColor = true;
            this._saveValuesButton.Click += new System.EventHandler(this._saveValuesButton_Click);
            // 
            // _logoutButton
            // 
            this._logoutButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._logoutButton.Enabled = false;
            this._logoutButton.Image = global::Obtanix.ToolKit.Properties.Resources.Lock;
            this._logoutButton.Location = new System.Drawing.Point(368, 3);
            this._logoutButton.Name = "_logoutButton";
            this._logoutButton.Size = new System.Drawing.Size(92, 23);
            this._logoutButton.TabIndex = 3;
            this._logoutButton.Text = "L&og Out";
            this._logoutButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._logoutButton.UseVisualStyleBackColor = true;
            this._logoutButton.Click += new System.EventHandler(this._logoutButton_Click);
            // 
            // _loginButton
            // 
            this._loginButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._loginButton.Enabled = false;
            this._loginButton.Image = global::Obtanix.ToolKit.Properties.Resources.OpenLock;
            this._loginButton.Location = new System.Drawing.Point(262, 3);
            this._loginButton.Name = "_loginButton";
            this._loginButton.Size = new System.Drawing.Size(92, 23);
            this._loginButton.TabIndex = 2;
            this._loginButton.Text = "&Log In";
            this._loginButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._loginButton.UseVisualStyleBackColor = true;
            this._loginButton.Click += new System.EventHandler(this._loginButton_Click);
            // 
            // _disconnectButton
            // 
            this._disconnectButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._disconnectButton.Enabled = false;
            this._disconnectButton.Image = global::Obtanix.ToolKit.Properties.Resources.Disconnect;
            this._disconnectButton.Location = new System.Drawing.Point(156, 3);
            this._disconnectButton.Name = "_disconnectButton";
            this._disconnectButton.Size = new System.Drawing.Size(92, 23);
            this._disconnectButton.TabIndex = 1;
            this._disconnectButton.Text = "&Disconnect";
            this._disconnectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._disconnectButton.UseVisualStyleBackColor = true;
            this._disconnectButton.Click += new System.EventHandler(this._disconnectButton_Click);
            // 
            // CurrentCommunicationsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this._communicationsPanel);
            this.Controls.Add(this.panel2);
            this.Name = "CurrentCommunicationsPanel";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(728, 155);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Communications.CommunicationsPanel _communicationsPanel;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button _saveValuesButton;
        private System.Windows.Forms.Button _logoutButton;
        private System.Windows.Forms.Button _loginButton;
        private System.Windows.Forms.Button _disconnectButton;

    }
}
