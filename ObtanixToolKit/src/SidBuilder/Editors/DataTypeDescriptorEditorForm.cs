/*
 * Modal dialog for choosing whether a data type descriptor is edited as an integer, an enumeration
 * or a set of bit fields. The constructor builds all three editor panels around the same
 * descriptor and shows the one matching its runtime type. The radio buttons then swap panels
 * through SwitchPanel, which keeps one editor in the right-hand slot. After the dialog closes,
 * callers read Descriptor, which takes its result from whichever panel is showing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    internal class DataTypeDescriptorEditorForm : Form
    {
        /// <summary>
        /// Descriptor as passed in; Descriptor returns it when the current panel does not implement
        /// IDataTypeDescriptorPanel.
        /// </summary>
        private Obtanix.Sid.Descriptors.IDataTypeDescriptor _descriptor;
        private Button _okButton;
        private ImageList _imageList1;
        private ImageList _treeViewImageList;
        private RadioButton _bitFieldRadioButton;
        private RadioButton _enumerationRadioButton;
        private Label _label1;
        private RadioButton _integerRadioButton;
        private Panel _selectionPanel;
        private Panel _defaultPanel;
        private Label _label2;
        private IContainer _components;
        /// <summary>
        /// Control now filling the right-hand slot; starts as _defaultPanel, whose bounds and
        /// anchor every later panel inherits.
        /// </summary>
        private Control _currentPanel;
        private IntegerPanel _integerPanel;
        private EnumerationPanel _enumerationPanel;
        private Panel _panel1;
        private Tool.Separator _separator1;
        private Tool.Separator _separator2;
        private BitFieldsPanel _bitFieldsPanel;

        public DataTypeDescriptorEditorForm(Obtanix.Sid.Descriptors.IDataTypeDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            InitializeComponent();

            _descriptor = descriptor;

            _currentPanel = _defaultPanel;
            _integerPanel = new IntegerPanel(_descriptor);
            _enumerationPanel = new EnumerationPanel(_descriptor, sidSpecDocument);
            _enumerationPanel.EnumerationAdded += _enumerationPanel_EnumerationAdded;
            _bitFieldsPanel = new BitFieldsPanel(_descriptor, sidSpecDocument);

            // The first matching type test decides the panel. Setting Checked raises
            // CheckedChanged, whose handler switches panels and sets the OK button state; the
            // explicit SwitchPanel then reinstalls the same panel.
            if (_descriptor is EnumeratedIntegerDescriptor)
            {
                _enumerationRadioButton.Checked = true;
                SwitchPanel(_enumerationPanel);
            }
            else if (_descriptor is BitFieldsDescriptor)
            {
                _bitFieldRadioButton.Checked = true;
                SwitchPanel(_bitFieldsPanel);
            }
            else if (_descriptor is Obtanix.Sid.Descriptors.IntegerDescriptor)
            {
                _integerRadioButton.Checked = true;
                SwitchPanel(_integerPanel);
            }
            else
            {
                // Other descriptor types cannot be edited: the choice column is hidden and the
                // default panel with its message stays.
                _selectionPanel.Visible = false;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null) { _components.Dispose(); }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTypeDescriptorEditorForm));
            _treeViewImageList = new ImageList(_components);
            _imageList1 = new ImageList(_components);
            _okButton = new Button();
            _bitFieldRadioButton = new RadioButton();
            _enumerationRadioButton = new RadioButton();
            _label1 = new Label();
            _integerRadioButton = new RadioButton();
            _selectionPanel = new Panel();
            _defaultPanel = new Panel();
            _label2 = new Label();
            _panel1 = new Panel();
            _separator1 = new Tool.Separator();
            _separator2 = new Tool.Separator();
            _selectionPanel.SuspendLayout();
            _defaultPanel.SuspendLayout();
            _panel1.SuspendLayout();
            SuspendLayout();
            // 
            // treeViewImageList
            // 
            _treeViewImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("_treeViewImageList.ImageStream")));
            _treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            _treeViewImageList.Images.SetKeyName(0, "");
            _treeViewImageList.Images.SetKeyName(1, "");
            _treeViewImageList.Images.SetKeyName(2, "");
            _treeViewImageList.Images.SetKeyName(3, "");
            _treeViewImageList.Images.SetKeyName(4, "");
            _treeViewImageList.Images.SetKeyName(5, "");
            _treeViewImageList.Images.SetKeyName(6, "");
            _treeViewImageList.Images.SetKeyName(7, "");
            _treeViewImageList.Images.SetKeyName(8, "");
            _treeViewImageList.Images.SetKeyName(9, "");
            _treeViewImageList.Images.SetKeyName(10, "");
            _treeViewImageList.Images.SetKeyName(11, "");
            _treeViewImageList.Images.SetKeyName(12, "");
            // 
            // imageList1
            // 
            _imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            _imageList1.TransparentColor = System.Drawing.Color.Magenta;
            _imageList1.Images.SetKeyName(0, "");
            _imageList1.Images.SetKeyName(1, "");
            // 
            // _okButton
            // 
            _okButton.Anchor = (((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right)));
            _okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            _okButton.Location = new System.Drawing.Point(389, 11);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 10;
            _okButton.Text = "&OK";
            // 
            // _bitFieldRadioButton
            // 
            _bitFieldRadioButton.AutoSize = true;
            _bitFieldRadioButton.Location = new System.Drawing.Point(26, 56);
            _bitFieldRadioButton.Name = "_bitFieldRadioButton";
            _bitFieldRadioButton.Size = new System.Drawing.Size(67, 17);
            _bitFieldRadioButton.TabIndex = 17;
            _bitFieldRadioButton.TabStop = true;
            _bitFieldRadioButton.Text = "Bit Fields";
            _bitFieldRadioButton.UseVisualStyleBackColor = true;
            _bitFieldRadioButton.CheckedChanged += new System.EventHandler(_bitFieldRadioButton_CheckedChanged);
            // 
            // _enumerationRadioButton
            // 
            _enumerationRadioButton.AutoSize = true;
            _enumerationRadioButton.Location = new System.Drawing.Point(26, 79);
            _enumerationRadioButton.Name = "_enumerationRadioButton";
            _enumerationRadioButton.Size = new System.Drawing.Size(84, 17);
            _enumerationRadioButton.TabIndex = 18;
            _enumerationRadioButton.TabStop = true;
            _enumerationRadioButton.Text = "Enumeration";
            _enumerationRadioButton.UseVisualStyleBackColor = true;
            _enumerationRadioButton.CheckedChanged += new System.EventHandler(_enumerationRadioButton_CheckedChanged);
            // 
            // label1
            // 
            _label1.Location = new System.Drawing.Point(5, 11);
            _label1.Name = "label1";
            _label1.Size = new System.Drawing.Size(122, 16);
            _label1.TabIndex = 15;
            _label1.Text = "DataType:";
            // 
            // _integerRadioButton
            // 
            _integerRadioButton.AutoSize = true;
            _integerRadioButton.Location = new System.Drawing.Point(26, 33);
            _integerRadioButton.Name = "_integerRadioButton";
            _integerRadioButton.Size = new System.Drawing.Size(58, 17);
            _integerRadioButton.TabIndex = 16;
            _integerRadioButton.TabStop = true;
            _integerRadioButton.Text = "Integer";
            _integerRadioButton.UseVisualStyleBackColor = true;
            _integerRadioButton.CheckedChanged += new System.EventHandler(_integerRadioButton_CheckedChanged);
            // 
            // _selectionPanel
            // 
            _selectionPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left)));
            _selectionPanel.Controls.Add(_bitFieldRadioButton);
            _selectionPanel.Controls.Add(_integerRadioButton);
            _selectionPanel.Controls.Add(_enumerationRadioButton);
            _selectionPanel.Controls.Add(_label1);
            _selectionPanel.Location = new System.Drawing.Point(12, 9);
            _selectionPanel.Name = "_selectionPanel";
            _selectionPanel.Size = new System.Drawing.Size(131, 325);
            _selectionPanel.TabIndex = 19;
            // 
            // _defaultPanel
            // 
            _defaultPanel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            _defaultPanel.Controls.Add(_label2);
            _defaultPanel.Location = new System.Drawing.Point(149, 9);
            _defaultPanel.Name = "_defaultPanel";
            _defaultPanel.Size = new System.Drawing.Size(315, 325);
            _defaultPanel.TabIndex = 20;
            // 
            // label2
            // 
            _label2.AutoSize = true;
            _label2.Location = new System.Drawing.Point(3, 139);
            _label2.Name = "label2";
            _label2.Size = new System.Drawing.Size(160, 13);
            _label2.TabIndex = 0;
            _label2.Text = "This data type cannot be edited.";
            // 
            // panel1
            // 
            _panel1.Controls.Add(_separator1);
            _panel1.Controls.Add(_okButton);
            _panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            _panel1.Location = new System.Drawing.Point(0, 344);
            _panel1.Name = "panel1";
            _panel1.Size = new System.Drawing.Size(474, 44);
            _panel1.TabIndex = 21;
            // 
            // separator1
            // 
            _separator1.Dock = System.Windows.Forms.DockStyle.Top;
            _separator1.Location = new System.Drawing.Point(0, 0);
            _separator1.Name = "separator1";
            _separator1.Size = new System.Drawing.Size(474, 10);
            _separator1.TabIndex = 11;
            _separator1.TabStop = false;
            // 
            // separator2
            // 
            _separator2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left)));
            _separator2.Location = new System.Drawing.Point(141, 9);
            _separator2.Name = "separator2";
            _separator2.Orientation = Tool.Separator.Directions.Vertical;
            _separator2.Size = new System.Drawing.Size(4, 326);
            _separator2.TabIndex = 22;
            _separator2.TabStop = false;
            // 
            // DataTypeDescriptorEditorForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(474, 388);
            ControlBox = false;
            Controls.Add(_separator2);
            Controls.Add(_panel1);
            Controls.Add(_defaultPanel);
            Controls.Add(_selectionPanel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DataTypeDescriptorEditorForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Edit DataType";
            _selectionPanel.ResumeLayout(false);
            _selectionPanel.PerformLayout();
            _defaultPanel.ResumeLayout(false);
            _defaultPanel.PerformLayout();
            _panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Read after the dialog closes; with the default panel still showing it returns the
        /// original descriptor.
        /// </summary>
        public Obtanix.Sid.Descriptors.IDataTypeDescriptor Descriptor
        {
            get
            {
                if (_currentPanel is IDataTypeDescriptorPanel)
                {
                    return ((IDataTypeDescriptorPanel)_currentPanel).Descriptor;
                }
                return _descriptor;
            }
        }

        /// <summary>
        /// Swaps the current panel for a new panel
        /// </summary>
        /// <param name="panel">Panel to switch to</param>
        private void SwitchPanel(Control panel)
        {
            // panel needs to be in the same position and anchored the same as the old
            // panel

            Rectangle rect = _currentPanel.Bounds;
            // Copying bounds and anchor makes the new panel resize with the form exactly as the
            // default panel did.
            panel.Anchor = _currentPanel.Anchor;

            // The old panel is removed before the new one is added, so only one editor occupies
            // the slot.
            this.Controls.Remove(_currentPanel);

            _currentPanel = panel;
            _currentPanel.Bounds = rect;
            this.Controls.Add(_currentPanel);
            Invalidate();
        }

        private void _integerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SwitchPanel(_integerPanel);
            _okButton.Enabled = true;
        }

        private void _enumerationRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SwitchPanel(_enumerationPanel);
            // OK stays disabled until the enumeration panel has a descriptor to return.
            _okButton.Enabled = _enumerationPanel.Descriptor != null;
        }

        private void _bitFieldRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SwitchPanel(_bitFieldsPanel);
            _okButton.Enabled = true;
        }

        private void _enumerationPanel_EnumerationAdded(object sender, EventArgs e)
        {
            // Re-evaluated after an enumeration is added, enabling OK once the panel reports a
            // descriptor.
            _okButton.Enabled = _enumerationPanel.Descriptor != null;
        }
    }
}
