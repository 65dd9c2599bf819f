/*
 * Shows a modal dialog that lists, in a tree, the SID document's parameter descriptors that the
 * filter allows, and hands back the one the user clicks. The constructor stores the filter and the
 * document and sets the label text. The Shown event then fills the tree. A click on a leaf node
 * selects it, sets the result to OK and closes the form, after which the caller reads
 * ParameterName.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{

    //------------------------------------------------------------------
    internal class ParameterSelectionForm : Form
    {
        #region Constructors
        //------------------------------------------------------------------
        public ParameterSelectionForm(IParameterDescriptorFilter filter, ISidDocument sidDocument)
        {
            // The filter is used within the constructor itself for the label text, so it must not
            // be null here; the document is not read until the tree is filled.
            _filter = filter;
            _sidDocument = sidDocument;

            InitializeComponent();

            // This replaces the designer's "<type>" placeholder with the filter's descriptor type.
            _selectLabel.Text = String.Format("Select from the following list of {0} parameters:", _filter.DescriptorTypeString);
        }

        #endregion Constructors

        #region Methods - Protected
        //------------------------------------------------------------------
        protected override void Dispose( bool disposing )
        {
            // The designer's container is disposed only on an explicit dispose; base.Dispose runs
            // in both cases.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion Methods - Protected
        #region Methods - Private
        //------------------------------------------------------------------
        #region Methods - Windows Form Designer generated code

        //------------------------------------------------------------------
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterSelectionForm));
            this._cancelButton = new System.Windows.Forms.Button();
            this._selectLabel = new System.Windows.Forms.Label();
            this._treeView = new Obtanix.ToolKit.DelimitedNameTreeView();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(274, 270);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _selectLabel
            // 
            this._selectLabel.AutoSize = true;
            this._selectLabel.Location = new System.Drawing.Point(12, 9);
            this._selectLabel.Name = "_selectLabel";
            this._selectLabel.Size = new System.Drawing.Size(242, 13);
            this._selectLabel.TabIndex = 3;
            this._selectLabel.Text = "Select from the following list of <type> parameters:";
            // 
            // _treeView
            // 
            this._treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._treeView.ImageIndex = 0;
            this._treeView.Location = new System.Drawing.Point(12, 35);
            this._treeView.Name = "_treeView";
            this._treeView.SelectedImageIndex = 0;
            this._treeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_treeView.SelectedNodes")));
            this._treeView.Size = new System.Drawing.Size(337, 228);
            this._treeView.TabIndex = 0;
            // 
            // ParameterSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(361, 305);
            this.ControlBox = false;
            this.Controls.Add(this._selectLabel);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._treeView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParameterSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select A Parameter";
            this.Shown += new System.EventHandler(this.ParameterSelectionForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion Methods - Private
        #region Properties - Public

        //------------------------------------------------------------------
        public ParameterName ParameterName
        {
            get
            {
                // This is null when nothing is selected, or when the selected node's Tag is not a
                // ParameterDescriptor.
                return (_treeView.SelectedNode != null 
                     && _treeView.SelectedNode.Tag is ParameterDescriptor)
                     ? ((ParameterDescriptor)_treeView.SelectedNode.Tag).Name : null;
            }
        }

        #endregion Properties - Public

        #region Methods - Private
        //------------------------------------------------------------------
        private void ParameterSelectionForm_Shown(object sender, EventArgs e)
        {
            // The tree is filled once the form is visible, so the wait cursor shows during
            // loading. Shown fires once per form, so the click handler is attached once.
            FillTree();
        }

        //------------------------------------------------------------------
        private void FillTree()
        {
            // The handler is attached before the try block, so leaf clicks still end the dialog
            // even if filling fails partway.
            _treeView.NodeMouseClick += TreeViewNodeClicked;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                _treeView.BeginUpdate();

                // The loop does not depend on the order of the values, because Sort below orders
                // the finished tree.
                foreach (ParameterDescriptor param in _sidDocument.ParameterDescriptors.Values)
                {
                    // Descriptors the filter rejects get no node. A filter that allows none leaves
                    // an empty tree, and then only Cancel or Escape can close the dialog.
                    if (_filter.Allows(param))
                    {
                        _treeView.AddNode(param);
                    }
                }
                _treeView.Sort();
            }
            catch (Exception e)
            {
                // Failures are only traced. The dialog stays open and shows whatever nodes were
                // added before the error.
                Trace.WriteLine(e);
            }
            finally
            {
                // EndUpdate and the cursor reset run even after a failure.
                _treeView.EndUpdate();
                this.Cursor = Cursors.Default;
            }
        }

        //------------------------------------------------------------------
        private void TreeViewNodeClicked(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The cast assumes the event comes from a DelimitedNameTreeView, and this handler is
            // attached only to _treeView.
            Obtanix.ToolKit.DelimitedNameTreeView treeView = (Obtanix.ToolKit.DelimitedNameTreeView)sender;
            // Only a leaf ends the dialog; clicks on nodes with children do nothing here. The
            // handler is detached first, so only one click can complete the dialog.
            if (e.Node.Nodes.Count == 0)
            {
                treeView.NodeMouseClick -= TreeViewNodeClicked;
                // Selecting the clicked leaf is what ParameterName reads once the dialog has
                // closed.
                treeView.SelectedNode = e.Node;

                // This is the only path that returns OK. The Cancel button returns Cancel.
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        #endregion Methods - Private
        #region Member Variables - Private
        /// <summary>
        /// The filter and the document are set once in the constructor and are never replaced.
        /// </summary>
        private ISidDocument _sidDocument;
        private IParameterDescriptorFilter _filter;
        private System.ComponentModel.IContainer components;
        private Obtanix.ToolKit.DelimitedNameTreeView _treeView;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Label _selectLabel;
        #endregion
    }
}
