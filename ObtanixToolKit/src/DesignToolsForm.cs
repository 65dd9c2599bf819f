/*
 * Tool window with a header that shows the current view's name and four tabs: tool explorer,
 * components, properties and settings editors. The explorer and settings tabs are filled by panels
 * handed in from outside, while parts of the properties panel are exposed through pass-through
 * getters. The saved window position is applied on construction, and a close by the user hides the
 * form instead of disposing it, so the same instance and its panels can be shown again.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    public class DesignToolsForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TabControl _tabControl;
        private System.Windows.Forms.TabPage _componentsTabPage;
        private System.Windows.Forms.TabPage _propertiesTabPage;
        private System.Windows.Forms.ListBox _commandsListBox;
        
        private System.ComponentModel.IContainer _components;

        private System.Windows.Forms.TabPage _toolExplorerTabPage;
        private System.Windows.Forms.Panel _panel1;
        private Tool.OrientableLabel _currentViewOrientableLabel;
        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.TabPage _settingsEditorsTabPage;
        private Design.PropertiesPanel _propertiesPanel;
        private ComponentsPanel _componentsPanel;

        public DesignToolsForm()
        {
            InitializeComponent();

            // InitializeComponent sets StartPosition to Manual, so the position applied here is
            // kept when the form is shown.
            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.PropertiesWindowPosition);
            this.Icon = Properties.Resources.ToolboxIcon;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( _components != null ) )
            {
                _components.Dispose( );
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent( )
        {
            this._tabControl = new System.Windows.Forms.TabControl();
            this._toolExplorerTabPage = new System.Windows.Forms.TabPage();
            this._componentsTabPage = new System.Windows.Forms.TabPage();
            this._componentsPanel = new Obtanix.ToolKit.ComponentsPanel();
            this._propertiesTabPage = new System.Windows.Forms.TabPage();
            this._propertiesPanel = new Obtanix.ToolKit.Design.PropertiesPanel();
            this._settingsEditorsTabPage = new System.Windows.Forms.TabPage();
            this._commandsListBox = new System.Windows.Forms.ListBox();
            this._panel1 = new System.Windows.Forms.Panel();
            this._currentViewOrientableLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._label1 = new System.Windows.Forms.Label();
            this._tabControl.SuspendLayout();
            this._componentsTabPage.SuspendLayout();
            this._propertiesTabPage.SuspendLayout();
            this._panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._toolExplorerTabPage);
            this._tabControl.Controls.Add(this._componentsTabPage);
            this._tabControl.Controls.Add(this._propertiesTabPage);
            this._tabControl.Controls.Add(this._settingsEditorsTabPage);
            this._tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabControl.Location = new System.Drawing.Point(0, 48);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Size = new System.Drawing.Size(292, 614);
            this._tabControl.TabIndex = 0;
            // 
            // _toolExplorerTabPage
            // 
            this._toolExplorerTabPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._toolExplorerTabPage.Location = new System.Drawing.Point(4, 22);
            this._toolExplorerTabPage.Name = "_toolExplorerTabPage";
            this._toolExplorerTabPage.Padding = new System.Windows.Forms.Padding(3);
            this._toolExplorerTabPage.Size = new System.Drawing.Size(284, 588);
            this._toolExplorerTabPage.TabIndex = 2;
            this._toolExplorerTabPage.Text = "Tool Explorer";
            this._toolExplorerTabPage.UseVisualStyleBackColor = true;
            // 
            // _componentsTabPage
            // 
            this._componentsTabPage.Controls.Add(this._componentsPanel);
            this._componentsTabPage.Location = new System.Drawing.Point(4, 22);
            this._componentsTabPage.Name = "_componentsTabPage";
            this._componentsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this._componentsTabPage.Size = new System.Drawing.Size(284, 500);
            this._componentsTabPage.TabIndex = 0;
            this._componentsTabPage.Text = "Components";
            this._componentsTabPage.UseVisualStyleBackColor = true;
            // 
            // _componentsPanel
            // 
            this._componentsPanel.BackColor = System.Drawing.SystemColors.Window;
            this._componentsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._componentsPanel.Location = new System.Drawing.Point(3, 3);
            this._componentsPanel.Name = "_componentsPanel";
            this._componentsPanel.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this._componentsPanel.Size = new System.Drawing.Size(278, 494);
            this._componentsPanel.TabIndex = 0;
            // 
            // _propertiesTabPage
            // 
            this._propertiesTabPage.AutoScroll = true;
            this._propertiesTabPage.Controls.Add(this._propertiesPanel);
            this._propertiesTabPage.Location = new System.Drawing.Point(4, 22);
            this._propertiesTabPage.Name = "_propertiesTabPage";
            this._propertiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this._propertiesTabPage.Size = new System.Drawing.Size(284, 500);
            this._propertiesTabPage.TabIndex = 1;
            this._propertiesTabPage.Text = "Properties";
            this._propertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // _propertiesPanel
            // 
            this._propertiesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._propertiesPanel.Location = new System.Drawing.Point(3, 3);
            this._propertiesPanel.MinimumSize = new System.Drawing.Size(250, 450);
            this._propertiesPanel.Name = "_propertiesPanel";
            this._propertiesPanel.Size = new System.Drawing.Size(278, 494);
            this._propertiesPanel.TabIndex = 0;
            // 
            // _settingsEditorsTabPage
            // 
            this._settingsEditorsTabPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._settingsEditorsTabPage.Location = new System.Drawing.Point(4, 22);
            this._settingsEditorsTabPage.Name = "_settingsEditorsTabPage";
            this._settingsEditorsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this._settingsEditorsTabPage.Size = new System.Drawing.Size(284, 500);
            this._settingsEditorsTabPage.TabIndex = 3;
            this._settingsEditorsTabPage.Text = "Settings Editors";
            this._settingsEditorsTabPage.UseVisualStyleBackColor = true;
            // 
            // _commandsListBox
            // 
            this._commandsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._commandsListBox.Location = new System.Drawing.Point(0, 432);
            this._commandsListBox.Name = "_commandsListBox";
            this._commandsListBox.Size = new System.Drawing.Size(264, 43);
            this._commandsListBox.TabIndex = 10;
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._currentViewOrientableLabel);
            this._panel1.Controls.Add(this._label1);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this._panel1.Location = new System.Drawing.Point(0, 0);
            this._panel1.Name = "panel1";
            this._panel1.Size = new System.Drawing.Size(292, 48);
            this._panel1.TabIndex = 1;
            // 
            // _currentViewOrientableLabel
            // 
            this._currentViewOrientableLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._currentViewOrientableLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._currentViewOrientableLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._currentViewOrientableLabel.Location = new System.Drawing.Point(92, 13);
            this._currentViewOrientableLabel.Name = "_currentViewOrientableLabel";
            this._currentViewOrientableLabel.Size = new System.Drawing.Size(188, 23);
            this._currentViewOrientableLabel.TabIndex = 2;
            this._currentViewOrientableLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._currentViewOrientableLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoWrap;
            this._currentViewOrientableLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._currentViewOrientableLabel.UseMnemonic = false;
            // 
            // _label1
            // 
            this._label1.Location = new System.Drawing.Point(4, 13);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(82, 23);
            this._label1.TabIndex = 0;
            this._label1.Text = "Current View:";
            this._label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DesignToolsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 662);
            this.Controls.Add(this._tabControl);
            this.Controls.Add(this._panel1);
            this.MinimumSize = new System.Drawing.Size(275, 700);
            this.Name = "DesignToolsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Design Tools";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DesignToolsForm_FormClosing);
            this._tabControl.ResumeLayout(false);
            this._componentsTabPage.ResumeLayout(false);
            this._propertiesTabPage.ResumeLayout(false);
            this._panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Forwards to the properties panel so callers reach its editors without knowing the
        /// panel's layout.
        /// </summary>
        public ToolPropertiesEditorPanel ToolPropertiesEditorPanel
        {
            get { return _propertiesPanel.ToolPropertiesEditorPanel; }
        }

        public PropertyGrid ComponentPropertyGrid
        {
            get { return _propertiesPanel.ComponentPropertyGrid; }
        }

        public Tool.ImageLinkLabel SelectNextComponentLinkLabel
        {
            get { return _propertiesPanel.SelectNextComponentLinkLabel; }
        }

        public ComponentsPanel ComponentsPanel
        {
            get
            {
                return _componentsPanel;
            }
       }

        /// <summary>
        /// The label is set to no wrap with ellipsis trimming and mnemonics off, so a long name is
        /// cut with "..." and an '&amp;' shows literally.
        /// </summary>
        public void SetCurrentViewText( string text )
        {
            _currentViewOrientableLabel.Text = text;
        }

        /// <summary>
        /// The caller's control is added as is; its own Dock or size decides how it fills the tab.
        /// </summary>
        public void AddSettingsExplorerPanel( Control settingsExplorerPanel )
        {
            _settingsEditorsTabPage.Controls.Add( settingsExplorerPanel );
        }

        public void AddToolExplorerPanel( Control toolExplorerPanel )
        {
            _toolExplorerTabPage.Controls.Add( toolExplorerPanel );
        }

        void DesignToolsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Other close reasons, such as Windows shutting down or the application exiting, pass
            // through and let the form close.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            // Cancelling and hiding keeps the instance alive, so later code can show it again with
            // its state intact.
            e.Cancel = true;
            this.Hide();
        }
    }
}
