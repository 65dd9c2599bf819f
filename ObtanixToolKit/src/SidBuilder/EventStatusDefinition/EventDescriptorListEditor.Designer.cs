namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    partial class EventDescriptorListEditor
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

        private void InitializeComponent()
        {
            this._sbClose = new System.Windows.Forms.Button();
            this.separator1 = new Obtanix.ToolKit.Tool.Separator();
            this._sbRemove = new System.Windows.Forms.Button();
            this._sbAdd = new System.Windows.Forms.Button();
            this._objectProperty = new System.Windows.Forms.PropertyGrid();
            this._lbObjectList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // _sbClose
            // 
            this._sbClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._sbClose.Location = new System.Drawing.Point(360, 378);
            this._sbClose.Name = "_sbClose";
            this._sbClose.Size = new System.Drawing.Size(75, 23);
            this._sbClose.TabIndex = 11;
            this._sbClose.Text = "Close";
            this._sbClose.UseVisualStyleBackColor = true;
            this._sbClose.Click += new System.EventHandler(this._sbClose_Click);
            // 
            // separator1
            // 
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(6, 358);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(429, 14);
            this.separator1.TabIndex = 10;
            this.separator1.TabStop = false;
            // 
            // _sbRemove
            // 
            this._sbRemove.Enabled = false;
            this._sbRemove.Location = new System.Drawing.Point(102, 328);
            this._sbRemove.Name = "_sbRemove";
            this._sbRemove.Size = new System.Drawing.Size(75, 23);
            this._sbRemove.TabIndex = 9;
            this._sbRemove.Text = "Remove";
            this._sbRemove.UseVisualStyleBackColor = true;
            this._sbRemove.Click += new System.EventHandler(this._sbRemove_Click);
            // 
            // _sbAdd
            // 
            this._sbAdd.Location = new System.Drawing.Point(21, 328);
            this._sbAdd.Name = "_sbAdd";
            this._sbAdd.Size = new System.Drawing.Size(75, 23);
            this._sbAdd.TabIndex = 8;
            this._sbAdd.Text = "Add";
            this._sbAdd.UseVisualStyleBackColor = true;
            this._sbAdd.Click += new System.EventHandler(this._sbAdd_Click);
            // 
            // _objectProperty
            // 
            this._objectProperty.Location = new System.Drawing.Point(199, 12);
            this._objectProperty.Name = "_objectProperty";
            this._objectProperty.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this._objectProperty.Size = new System.Drawing.Size(236, 340);
            this._objectProperty.TabIndex = 7;
            this._objectProperty.ToolbarVisible = false;
            this._objectProperty.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._objectProperty_PropertyValueChanged);
            // 
            // _lbObjectList
            // 
            this._lbObjectList.FormattingEnabled = true;
            this._lbObjectList.Location = new System.Drawing.Point(6, 12);
            this._lbObjectList.Name = "_lbObjectList";
            this._lbObjectList.Size = new System.Drawing.Size(186, 303);
            this._lbObjectList.TabIndex = 6;
            this._lbObjectList.SelectedIndexChanged += new System.EventHandler(this._lbObjectList_SelectedIndexChanged);
            // 
            // EventDescriptorListEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._sbClose;
            this.ClientSize = new System.Drawing.Size(441, 408);
            this.Controls.Add(this._sbClose);
            this.Controls.Add(this.separator1);
            this.Controls.Add(this._sbRemove);
            this.Controls.Add(this._sbAdd);
            this.Controls.Add(this._objectProperty);
            this.Controls.Add(this._lbObjectList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventDescriptorListEditor";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Event Descriptor List Editor";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button _sbClose;
        private Obtanix.ToolKit.Tool.Separator separator1;
        private System.Windows.Forms.Button _sbRemove;
        private System.Windows.Forms.Button _sbAdd;
        private System.Windows.Forms.PropertyGrid _objectProperty;
        private System.Windows.Forms.ListBox _lbObjectList;
    }
}
