/*
 * Shows every parameter descriptor of a SID document in a tree and lets the user pick one by
 * clicking it, returning the choice as a spec descriptor. The constructor fills the tree and, when
 * a descriptor is passed in, preselects its node and enables OK. The mouse-down handler replaces
 * the current choice each time a parameter node is clicked. The choice is the spec document's own
 * entry when it already has one with that name; otherwise it is a new descriptor wrapping the
 * clicked parameter. OK closes the dialog with an OK result, after which callers read
 * ParameterDescriptor.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    internal class FunctionEditorForm : System.Windows.Forms.Form
    {
        private Obtanix.ToolKit.DelimitedNameTreeView _delimitedNameTreeView;
        private SpecItemDescriptor _parameterDescriptor;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.ImageList _treeViewImageList;
        private SidSpecDocument _sidSpecDocument;
        private System.ComponentModel.IContainer _components;

        public FunctionEditorForm(SpecItemDescriptor parameterDescriptor, ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
        {
            InitializeComponent();
            _parameterDescriptor = parameterDescriptor;
            _sidSpecDocument = sidSpecDocument;

            foreach (ParameterDescriptor descriptor in sidDocument.ParameterDescriptors.Values)
            {
                _delimitedNameTreeView.AddNode(descriptor);
            }
            if (_parameterDescriptor != null)
            {
                // The node is found by the passed descriptor's name in the SID document, so the
                // node selected holds the SID document's descriptor object, not the spec
                // descriptor itself.
                _delimitedNameTreeView.SelectNode(sidDocument.ParameterDescriptors[_parameterDescriptor.Name]);
                // OK starts disabled in InitializeComponent; enabling it here lets the user
                // confirm an existing choice without clicking the tree.
                _okButton.Enabled = true;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (_components != null)
                {
                    _components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionEditorForm));
            this._treeViewImageList = new System.Windows.Forms.ImageList(this._components);
            this._okButton = new System.Windows.Forms.Button();
            this._delimitedNameTreeView = new Obtanix.ToolKit.DelimitedNameTreeView();
            this.SuspendLayout();
            // 
            // _treeViewImageList
            // 
            this._treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_treeViewImageList.ImageStream")));
            this._treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            this._treeViewImageList.Images.SetKeyName(0, "");
            this._treeViewImageList.Images.SetKeyName(1, "");
            this._treeViewImageList.Images.SetKeyName(2, "");
            this._treeViewImageList.Images.SetKeyName(3, "");
            this._treeViewImageList.Images.SetKeyName(4, "");
            this._treeViewImageList.Images.SetKeyName(5, "");
            this._treeViewImageList.Images.SetKeyName(6, "");
            this._treeViewImageList.Images.SetKeyName(7, "");
            this._treeViewImageList.Images.SetKeyName(8, "");
            this._treeViewImageList.Images.SetKeyName(9, "");
            this._treeViewImageList.Images.SetKeyName(10, "");
            this._treeViewImageList.Images.SetKeyName(11, "");
            this._treeViewImageList.Images.SetKeyName(12, "");
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(128, 312);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 10;
            this._okButton.Text = "&OK";
            // 
            // _delimitedNameTreeView
            // 
            this._delimitedNameTreeView.HideSelection = false;
            this._delimitedNameTreeView.ImageIndex = 0;
            this._delimitedNameTreeView.ImageList = this._treeViewImageList;
            this._delimitedNameTreeView.Location = new System.Drawing.Point(8, 8);
            this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
            this._delimitedNameTreeView.PathSeparator = ".";
            this._delimitedNameTreeView.SelectedImageIndex = 0;
            this._delimitedNameTreeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_delimitedNameTreeView.SelectedNodes")));
            this._delimitedNameTreeView.Size = new System.Drawing.Size(324, 290);
            this._delimitedNameTreeView.Sorted = true;
            this._delimitedNameTreeView.TabIndex = 3;
            this._delimitedNameTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._delimitedNameTreeView_MouseDown);
            // 
            // FunctionEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(342, 343);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._delimitedNameTreeView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FunctionEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Function Parameter";
            this.ResumeLayout(false);

		}
        #endregion


        /// <summary>
        /// Gets the FunctionParameter object associated with the form.
        /// </summary>
        public SpecItemDescriptor ParameterDescriptor
        {
            get { return _parameterDescriptor; }
        }
        #region private methods

        
        /// <summary>
        /// Recusively get the leaf nodes of the tree.
        /// </summary>
        private void AddLeafDescriptors(ArrayList descriptors, TreeNode node)
        {
            // Walks the subtree depth first and appends the Tag of each node that has no children,
            // so only leaves contribute; a childless node passed in adds just its own Tag.
            if (node.Nodes.Count > 0)
            {
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    AddLeafDescriptors(descriptors, node.Nodes[i]);
                }
            }
            else
            {
                descriptors.Add(node.Tag);
            }
        }
        #endregion

        #region private methods
        private void _delimitedNameTreeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _delimitedNameTreeView.Focus();
            // GetNodeAt returns null for a click on empty space, and then the current choice is
            // left as it was.
            TreeNode node = _delimitedNameTreeView.GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                // Clicks on nodes whose Tag is not a ParameterDescriptor change neither the choice
                // nor the OK button.
                if (node.Tag is ParameterDescriptor)
                {
                    ParameterDescriptor parameterDescriptor = (ParameterDescriptor)node.Tag;

                    // An existing spec entry of the same name is returned, so the dialog does not
                    // produce a second descriptor for a name the spec document already holds.
                    if (_sidSpecDocument.ParameterDescriptors.ContainsKey(parameterDescriptor.Name))
                    {
                        _parameterDescriptor = _sidSpecDocument.ParameterDescriptors[parameterDescriptor.Name];
                     
                    }
                    else
                    {
                        // The new descriptor is bound to the spec document but is not added to its
                        // ParameterDescriptors here.
                        _parameterDescriptor = new SpecItemDescriptor(parameterDescriptor, _sidSpecDocument);
                    }
                    // Keeps the tree's highlight on the node whose descriptor will be returned.
                    _delimitedNameTreeView.SelectedNode = node; // highlight tree node
                    _okButton.Enabled = true;
                }
            }
        }

        #endregion
    }
}
