/*
 * Lets the user choose an integer parameter that invokes a post-build function, then edit the
 * function's name, invoke value and error messages. The constructor stores the descriptor and both
 * documents, and UpdateComponents copies the descriptor into the controls. Picking a parameter
 * builds a fresh descriptor and refreshes the controls again. Text changes toggle OK, and OK
 * writes the edited values back into the shared descriptor before closing. Delete and Cancel close
 * only through their preset DialogResult values (Abort and Cancel), so the caller decides what
 * each result means.
 */
namespace Obtanix.ToolKit.SidBuilder
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
    using Obtanix.ToolKit.SidBuilder.EventStatusDefinition;
    using Obtanix.ToolKit.SidBuilder.Specification;
    using System.Globalization;
    using FunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.FunctionDescriptor;

    /// <summary>
    /// Edits a post-build function. With a null descriptor, every editing control stays disabled
    /// until an invoke parameter is picked.
    /// </summary>
    internal class FunctionDialog : Form
    {
        public FunctionDialog(FunctionDescriptor functionDescriptor, ISidDocument sidDocument, SidSpecDocument sidSpecDocument, String title, String defaultFunctionName)
        {
            this.InitializeComponent();

            // Set after InitializeComponent, which assigns its own designer text and would
            // otherwise replace the caller's title.
            this.Text = title;
            _functionDescriptor = functionDescriptor;
            _sidDocument = sidDocument;
            _sidSpecDocument = sidSpecDocument;
            _defaultFunctionName = defaultFunctionName;

            // Runs after the fields are set, because it reads the descriptor.
            this.UpdateComponents();
        }

        /// <summary>
        /// Gets the function that was created.
        /// </summary>
        public FunctionDescriptor Function
        {
            // Choosing a parameter replaces this descriptor at once, even if the dialog is later
            // cancelled.
            get { return _functionDescriptor; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK has no preset DialogResult, so it closes the form only through OkButton_Click. The
        /// error message panel starts with messages read from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionDialog));
            this._deleteButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._invokeParameterLabel = new System.Windows.Forms.Label();
            this._invokeParameterTextBox = new System.Windows.Forms.TextBox();
            this._functionNameLabel = new System.Windows.Forms.Label();
            this._functionNameTextBox = new System.Windows.Forms.TextBox();
            this._invokeParameterButton = new System.Windows.Forms.Button();
            this._invokeValueLabel = new System.Windows.Forms.Label();
            this._invokeValueTextBox = new System.Windows.Forms.TextBox();
            this._errorMessageslabel = new System.Windows.Forms.Label();
            this._functionErrorMessagesEditorPanel = new FunctionErrorMessagesEditorPanel();
            this.separator1 = new Obtanix.ToolKit.Tool.Separator();
            this.SuspendLayout();
            // 
            // _deleteButton
            // 
            this._deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._deleteButton.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this._deleteButton.Location = new System.Drawing.Point(153, 296);
            this._deleteButton.Name = "_deleteButton";
            this._deleteButton.Size = new System.Drawing.Size(75, 23);
            this._deleteButton.TabIndex = 0;
            this._deleteButton.Text = "&Delete";
            this._deleteButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.Location = new System.Drawing.Point(234, 296);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 1;
            this._okButton.Text = "&OK";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(315, 296);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _invokeParameterLabel
            // 
            this._invokeParameterLabel.AutoSize = true;
            this._invokeParameterLabel.Location = new System.Drawing.Point(8, 15);
            this._invokeParameterLabel.Name = "_invokeParameterLabel";
            this._invokeParameterLabel.Size = new System.Drawing.Size(94, 13);
            this._invokeParameterLabel.TabIndex = 3;
            this._invokeParameterLabel.Text = "Invoke Parameter:";
            // 
            // _invokeParameterTextBox
            // 
            this._invokeParameterTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._invokeParameterTextBox.Location = new System.Drawing.Point(108, 12);
            this._invokeParameterTextBox.Name = "_invokeParameterTextBox";
            this._invokeParameterTextBox.ReadOnly = true;
            this._invokeParameterTextBox.Size = new System.Drawing.Size(251, 20);
            this._invokeParameterTextBox.TabIndex = 4;
            // 
            // _functionNameLabel
            // 
            this._functionNameLabel.AutoSize = true;
            this._functionNameLabel.Location = new System.Drawing.Point(20, 51);
            this._functionNameLabel.Name = "_functionNameLabel";
            this._functionNameLabel.Size = new System.Drawing.Size(82, 13);
            this._functionNameLabel.TabIndex = 5;
            this._functionNameLabel.Text = "Function Name:";
            // 
            // _functionNameTextBox
            // 
            this._functionNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._functionNameTextBox.Location = new System.Drawing.Point(108, 48);
            this._functionNameTextBox.Name = "_functionNameTextBox";
            this._functionNameTextBox.Size = new System.Drawing.Size(251, 20);
            this._functionNameTextBox.TabIndex = 6;
            this._functionNameTextBox.TextChanged += new System.EventHandler(this.FunctionNameTextBox_TextChanged);
            // 
            // _invokeParameterButton
            // 
            this._invokeParameterButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._invokeParameterButton.Location = new System.Drawing.Point(365, 10);
            this._invokeParameterButton.Name = "_invokeParameterButton";
            this._invokeParameterButton.Size = new System.Drawing.Size(25, 23);
            this._invokeParameterButton.TabIndex = 7;
            this._invokeParameterButton.Text = "...";
            this._invokeParameterButton.UseVisualStyleBackColor = true;
            this._invokeParameterButton.Click += new System.EventHandler(this.InvokeParameterButton_Click);
            // 
            // _invokeValueLabel
            // 
            this._invokeValueLabel.AutoSize = true;
            this._invokeValueLabel.Location = new System.Drawing.Point(29, 86);
            this._invokeValueLabel.Name = "_invokeValueLabel";
            this._invokeValueLabel.Size = new System.Drawing.Size(73, 13);
            this._invokeValueLabel.TabIndex = 8;
            this._invokeValueLabel.Text = "Invoke Value:";
            // 
            // _invokeValueTextBox
            // 
            this._invokeValueTextBox.Location = new System.Drawing.Point(108, 83);
            this._invokeValueTextBox.Name = "_invokeValueTextBox";
            this._invokeValueTextBox.Size = new System.Drawing.Size(100, 20);
            this._invokeValueTextBox.TabIndex = 9;
            this._invokeValueTextBox.TextChanged += new System.EventHandler(this.InvokeValueTextBox_TextChanged);
            this._invokeValueTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InvokeValueTextBox_KeyPress);
            // 
            // _errorMessageslabel
            // 
            this._errorMessageslabel.AutoSize = true;
            this._errorMessageslabel.Location = new System.Drawing.Point(13, 116);
            this._errorMessageslabel.Name = "_errorMessageslabel";
            this._errorMessageslabel.Size = new System.Drawing.Size(83, 13);
            this._errorMessageslabel.TabIndex = 12;
            this._errorMessageslabel.Text = "Error Messages:";
            // 
            // _functionErrorMessagesEditorPanel
            // 
            this._functionErrorMessagesEditorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._functionErrorMessagesEditorPanel.ErrorMessages = ((Dictionary<int, string>)(resources.GetObject("_functionErrorMessagesEditorPanel.ErrorMessages")));
            this._functionErrorMessagesEditorPanel.Location = new System.Drawing.Point(11, 135);
            this._functionErrorMessagesEditorPanel.Name = "_functionErrorMessagesEditorPanel";
            this._functionErrorMessagesEditorPanel.Size = new System.Drawing.Size(379, 149);
            this._functionErrorMessagesEditorPanel.TabIndex = 10;
            // 
            // separator1
            // 
            this.separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(12, 287);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(377, 10);
            this.separator1.TabIndex = 11;
            this.separator1.TabStop = false;
            // 
            // FunctionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(402, 332);
            this.Controls.Add(this._errorMessageslabel);
            this.Controls.Add(this._functionErrorMessagesEditorPanel);
            this.Controls.Add(this._invokeValueTextBox);
            this.Controls.Add(this._invokeValueLabel);
            this.Controls.Add(this._invokeParameterButton);
            this.Controls.Add(this._functionNameTextBox);
            this.Controls.Add(this._functionNameLabel);
            this.Controls.Add(this._invokeParameterTextBox);
            this.Controls.Add(this._invokeParameterLabel);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._deleteButton);
            this.Controls.Add(this.separator1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(375, 150);
            this.Name = "FunctionDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Post Build Function";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void UpdateComponents()
        {
            // When the descriptor is null, the error message panel keeps its resource-loaded
            // messages.
            _functionNameTextBox.Enabled = (_functionDescriptor != null);
            _invokeValueTextBox.Enabled = (_functionDescriptor != null);
            _deleteButton.Enabled = (_functionDescriptor != null);
            _okButton.Enabled = (_functionDescriptor != null);
            // Setting these texts raises TextChanged, which reruns SetOkButtonStatus. A descriptor
            // with an empty name therefore leaves OK disabled, even though it was just enabled
            // above.
            _functionNameTextBox.Text = (_functionDescriptor == null) ? string.Empty : _functionDescriptor.Name.DisplayName;
            // An existing descriptor may have no invoke parameter, and then the box shows empty
            // text.
            _invokeParameterTextBox.Text = (_functionDescriptor == null || _functionDescriptor.InvokeParameterDescriptor == null) ? string.Empty : _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName;
            _invokeValueTextBox.Text = (_functionDescriptor == null) ? string.Empty : _functionDescriptor.InvokeValue.ToString();
            if (_functionDescriptor != null)
            {
                _functionErrorMessagesEditorPanel.ErrorMessages = _functionDescriptor.ErrorMessages;
            }
        }

        private void InvokeParameterButton_Click(object sender, EventArgs e)
        {
            // The filter offers only integer parameters, which matches the unsigned invoke value
            // parsed on OK.
            IParameterDescriptorFilter filter = new IntegerParameterDescriptorFilter();
            using (ParameterSelectionForm parameterSelectionForm = new ParameterSelectionForm(filter, _sidDocument))
            {
                if (parameterSelectionForm.ShowDialog(this) == DialogResult.OK)
                {
                    // The selection form returns only a name, so the descriptor is looked up in
                    // the SID document.
                    ParameterDescriptor invokeArgument = _sidDocument.ParameterDescriptors[parameterSelectionForm.ParameterName] as ParameterDescriptor;

                    string functionName = (_functionDescriptor == null) ? _defaultFunctionName : _functionDescriptor.Name.DisplayName;

                    // A new descriptor replaces any existing one. It keeps the current or default
                    // name and the panel's messages, and starts with invoke value 1.
                    _functionDescriptor = new FunctionDescriptor(functionName, new SpecItemDescriptor(invokeArgument, _sidSpecDocument), 1u, null);
                    // Carries over messages edited before the parameter was chosen, so they are
                    // not lost with the old descriptor.
                    _functionDescriptor.ErrorMessages = _functionErrorMessagesEditorPanel.ErrorMessages;
                }
            }

            // Runs even when parameter selection was cancelled.
            this.UpdateComponents();
        }

        private void FunctionNameTextBox_TextChanged(object sender, EventArgs e)
        {
            this.SetOkButtonStatus();
        }

        private void InvokeValueTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Make sure input is valid for the invoke parameter
            string text = _invokeValueTextBox.Text.Remove(_invokeValueTextBox.SelectionStart, _invokeValueTextBox.SelectionLength);
            // Checks the text as it would be after the keystroke. With text "12", the caret at 1
            // and nothing selected, key '5' gives "152".
            text = text.Insert(_invokeValueTextBox.SelectionStart, e.KeyChar.ToString());
            // Backspace (8) is exempt from the data type check, and a leading '0' is always rejected. The
            // descriptor is non-null here because the box is disabled without one.
            if ((_functionDescriptor.InvokeParameterDescriptor.DataTypeDescriptor.IsPartialInputValid(new TextValue(text, CultureInfo.CurrentCulture)) == false && e.KeyChar != 8) || (e.KeyChar == '0' && text.StartsWith("0", StringComparison.Ordinal)))
            {
                // Marking the key handled discards it, so the rejected character never reaches the
                // text box.
                e.Handled = true;
            }
        }

        private void InvokeValueTextBox_TextChanged(object sender, EventArgs e)
        {
            this.SetOkButtonStatus();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Values are written back only when the messages validate and the invoke value is a
            // valid unsigned 32-bit value. Otherwise the dialog stays open.
            uint invokeValue;
            // ValidateMessages runs first, and the parse runs only if it passes. For the parse,
            // 4294967295 is accepted and 4294967296 is not.
            if (_functionErrorMessagesEditorPanel.ValidateMessages(this) && uint.TryParse(_invokeValueTextBox.Text, out invokeValue))
            {
                _functionDescriptor.Name = new ParameterName(_functionNameTextBox.Text);
                _functionDescriptor.InvokeValue = invokeValue;
                _functionDescriptor.ErrorMessages = _functionErrorMessagesEditorPanel.ErrorMessages;

                // Setting DialogResult on a modal form closes it, and ShowDialog returns OK to the
                // caller.
                this.DialogResult = DialogResult.OK;
            }
        }

        private void SetOkButtonStatus()
        {
            // Enabled only while both the name and the invoke value are non-empty.
            _okButton.Enabled = (_invokeValueTextBox.Text.Length > 0 && _functionNameTextBox.Text.Length > 0);
        }

        #region Fields

        /// <summary>
        /// Nothing here assigns this container, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _deleteButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Label _invokeParameterLabel;
        private System.Windows.Forms.TextBox _invokeParameterTextBox;
        private System.Windows.Forms.Label _functionNameLabel;
        private System.Windows.Forms.TextBox _functionNameTextBox;
        private System.Windows.Forms.Button _invokeParameterButton;
        private System.Windows.Forms.Label _invokeValueLabel;
        private System.Windows.Forms.TextBox _invokeValueTextBox;
        private FunctionErrorMessagesEditorPanel _functionErrorMessagesEditorPanel;
        private Obtanix.ToolKit.Tool.Separator separator1;
        private System.Windows.Forms.Label _errorMessageslabel;

        /// <summary>
        /// Null until a descriptor is passed in or a parameter is chosen. It is read through
        /// Function after the dialog closes.
        /// </summary>
        private FunctionDescriptor _functionDescriptor;
        private readonly ISidDocument _sidDocument;
        private readonly SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Used only when a parameter is chosen while no descriptor exists yet.
        /// </summary>
        private readonly string _defaultFunctionName;

        #endregion
    }
}
