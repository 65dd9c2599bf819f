/*
 * A dialog that builds a function's parameter list: the user drags parameter descriptors from a
 * tree into a list box, and the selected entry is edited in a property grid. The constructor fills
 * the tree from the document's parameter descriptors and fills the list from the dictionary it is
 * given. Drops and Delete change that dictionary in place, keyed by descriptor Name, so the caller
 * sees the edits. The list box and the dictionary hold the same descriptor objects, so grid edits
 * reach the caller too. The form also serves as the grid's site and returns the two documents as
 * services.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
	/// <summary>
	/// Editing dialog for a function's parameter list. It acts as the site of its property grid, so
	/// editors in the grid can ask it for the document services.
	/// </summary>
	internal class FunctionParametersEditorForm : Form,
                                                   ISite,
                                                   IServiceProvider
    {
        /// <summary>
        /// The caller's dictionary of name to SpecItemDescriptor. The list box mirrors its values,
        /// and every add or remove must touch both so they stay equal.
        /// </summary>
        private IDictionary _functionParams = null;
        private Obtanix.ToolKit.DelimitedNameTreeView _delimitedNameTreeView;
        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.Label _label2;
        private System.Windows.Forms.Label _label3;
        private System.Windows.Forms.ListBox _functionParamsListBox;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.ImageList _imageList1;
        private System.Windows.Forms.ImageList _treeViewImageList;
        private System.ComponentModel.IContainer _components;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        private SidSpecDocument _sidSpecDocument = null;
        private ISidDocument _sidDocument = null;

        /// <summary>
        /// FunctionParametersEditorForm.
        /// Constructor.
        /// </summary>
        /// <param name="descriptors"></param>
        public FunctionParametersEditorForm(IDictionary descriptors, ISidDocument sidDocument,
                                            SidSpecDocument sidSpecDocument)
        {
            // InitializeComponent must run first because it creates the tree, list box and grid
            // used below; before it those fields are null.
            InitializeComponent();

            // descriptors is a dictionary of SpecItemDescriptors.
            _functionParams = descriptors;

            _sidSpecDocument = sidSpecDocument;
            _sidDocument = sidDocument;

            // Add the parameter descriptors to the delimited name tree
            foreach (ParameterDescriptor parameterDescriptor in sidDocument.ParameterDescriptors.Values)
            {
                _delimitedNameTreeView.AddNode(parameterDescriptor);
            }

            // Add all items in the function parameters dictionary to the function parameters list box
            foreach (SpecItemDescriptor descriptor in _functionParams.Values)
            {
                // The list order follows the dictionary's enumeration order, which IDictionary
                // does not fix.
                _functionParamsListBox.Items.Add(descriptor);
            }

            // Gives the grid this form as its site, through which GetService below is reached.
            _itemPropertyGrid.Site = this;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Both image lists were created with _components, so disposing the container also
            // releases them.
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
            this._components = new System.ComponentModel.Container ();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (FunctionParametersEditorForm));
            this._delimitedNameTreeView = new Obtanix.ToolKit.DelimitedNameTreeView ();
            this._treeViewImageList = new System.Windows.Forms.ImageList (this._components);
            this._label1 = new System.Windows.Forms.Label ();
            this._label2 = new System.Windows.Forms.Label ();
            this._label3 = new System.Windows.Forms.Label ();
            this._functionParamsListBox = new System.Windows.Forms.ListBox ();
            this._imageList1 = new System.Windows.Forms.ImageList (this._components);
            this._okButton = new System.Windows.Forms.Button ();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid ();
            this.SuspendLayout ();
            // 
            // _delimitedNameTreeView
            // 
            this._delimitedNameTreeView.HideSelection = false;
            this._delimitedNameTreeView.ImageIndex = 0;
            this._delimitedNameTreeView.ImageList = this._treeViewImageList;
            this._delimitedNameTreeView.Location = new System.Drawing.Point (7, 53);
            this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
            this._delimitedNameTreeView.PathSeparator = ".";
            this._delimitedNameTreeView.SelectedImageIndex = 0;
            this._delimitedNameTreeView.Size = new System.Drawing.Size (198, 290);
            this._delimitedNameTreeView.Sorted = true;
            this._delimitedNameTreeView.TabIndex = 3;
            this._delimitedNameTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler (this._delimitedNameTreeView_ItemDrag);
            this._delimitedNameTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler (this._delimitedNameTreeView_MouseDown);
            // 
            // _treeViewImageList
            // 
            this._treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("_treeViewImageList.ImageStream")));
            this._treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            this._treeViewImageList.Images.SetKeyName (0, "");
            this._treeViewImageList.Images.SetKeyName (1, "");
            this._treeViewImageList.Images.SetKeyName (2, "");
            this._treeViewImageList.Images.SetKeyName (3, "");
            this._treeViewImageList.Images.SetKeyName (4, "");
            this._treeViewImageList.Images.SetKeyName (5, "");
            this._treeViewImageList.Images.SetKeyName (6, "");
            this._treeViewImageList.Images.SetKeyName (7, "");
            this._treeViewImageList.Images.SetKeyName (8, "");
            this._treeViewImageList.Images.SetKeyName (9, "");
            this._treeViewImageList.Images.SetKeyName (10, "");
            this._treeViewImageList.Images.SetKeyName (11, "");
            this._treeViewImageList.Images.SetKeyName (12, "");
            // 
            // _label1
            // 
            this._label1.Location = new System.Drawing.Point (5, 9);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size (366, 16);
            this._label1.TabIndex = 4;
            this._label1.Text = "Drag and drop items into the function parameters list box.";
            // 
            // _label2
            // 
            this._label2.Location = new System.Drawing.Point (9, 33);
            this._label2.Name = "label2";
            this._label2.Size = new System.Drawing.Size (100, 16);
            this._label2.TabIndex = 5;
            this._label2.Text = "Items:";
            // 
            // _label3
            // 
            this._label3.Location = new System.Drawing.Point (217, 33);
            this._label3.Name = "label3";
            this._label3.Size = new System.Drawing.Size (154, 16);
            this._label3.TabIndex = 6;
            this._label3.Text = "Function Parameters:";
            // 
            // _functionParamsListBox
            // 
            this._functionParamsListBox.AllowDrop = true;
            this._functionParamsListBox.Location = new System.Drawing.Point (217, 53);
            this._functionParamsListBox.Name = "_functionParamsListBox";
            this._functionParamsListBox.Size = new System.Drawing.Size (220, 290);
            this._functionParamsListBox.TabIndex = 7;
            this._functionParamsListBox.DragEnter += new System.Windows.Forms.DragEventHandler (this._functionParamsListBox_DragEnter);
            this._functionParamsListBox.DragDrop += new System.Windows.Forms.DragEventHandler (this._functionParamsListBox_DragDrop);
            this._functionParamsListBox.SelectedIndexChanged += new System.EventHandler (this._functionParamsListBox_SelectedIndexChanged);
            this._functionParamsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler (this._functionParamsListBox_KeyDown);
            // 
            // _imageList1
            // 
            this._imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("imageList1.ImageStream")));
            this._imageList1.TransparentColor = System.Drawing.Color.Magenta;
            this._imageList1.Images.SetKeyName (0, "");
            this._imageList1.Images.SetKeyName (1, "");
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point (540, 371);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size (75, 23);
            this._okButton.TabIndex = 10;
            this._okButton.Text = "&OK";
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point (453, 53);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size (175, 292);
            this._itemPropertyGrid.TabIndex = 29;
            // 
            // FunctionParametersEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size (644, 406);
            this.Controls.Add (this._itemPropertyGrid);
            this.Controls.Add (this._okButton);
            this.Controls.Add (this._functionParamsListBox);
            this.Controls.Add (this._label3);
            this.Controls.Add (this._label2);
            this.Controls.Add (this._label1);
            this.Controls.Add (this._delimitedNameTreeView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FunctionParametersEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Function Parameters";
            this.ResumeLayout (false);
        }
        #endregion

        #region Private Event Handlers
        private void _functionParamsListBox_DragEnter(object sender, DragEventArgs e)
        {
            // Only Copy is accepted, even though ItemDrag offers Copy or Move, so a drop never
            // counts as a move from the tree.
            e.Effect = e.Data.GetDataPresent(typeof(ArrayList)) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void _functionParamsListBox_DragDrop(object sender, DragEventArgs e)
        {       
            // Only an ArrayList, as built in ItemDrag, is accepted; DragEnter refuses data of
            // another type.
            ArrayList descriptors = (ArrayList)e.Data.GetData(typeof(ArrayList));

            SpecItemDescriptor functionParameterDescriptor;

            // Each element is cast to ParameterDescriptor, so a leaf Tag of another type throws
            // here. An empty list adds nothing.
            foreach (ParameterDescriptor descriptor in descriptors)
            {
                // An existing spec descriptor with the same name is reused in preference to a new
                // one, so its settings carry over.
                if (_sidSpecDocument.FunctionParameterDescriptors.ContainsKey(descriptor.Name))
                {
                    // The reused descriptor is the same object held by the spec document, so grid
                    // edits made here also change that document's entry.
                    functionParameterDescriptor =
                        _sidSpecDocument.FunctionParameterDescriptors[descriptor.Name];
                }
                else
                {
                    functionParameterDescriptor = new SpecItemDescriptor(descriptor,
                                                                         _sidSpecDocument);
                }

                // A parameter already in the list is skipped, so dropping a branch twice adds no
                // duplicates.
                if (_functionParams.Contains(functionParameterDescriptor.Name))
                {
                    // For example, dropping branch A with leaves A.x and A.y while A.x is already
                    // listed adds only A.y.
                    continue;
                }

                _functionParamsListBox.Items.Add(functionParameterDescriptor);
                // The list box and dictionary are updated together, keeping them in step; the
                // dictionary key is the spec descriptor's Name, the same key Delete uses.
                _functionParams.Add(functionParameterDescriptor.Name, functionParameterDescriptor);
            }
        }

        /// <summary>
        /// Collects the Tag of every leaf below the node, depth-first; a node with children adds
        /// only its leaves, never itself.
        /// </summary>
        private void AddLeafDescriptors(ArrayList descriptors, TreeNode node)
        {
            // For a node with children B and C, where C has child D, the result is B then D; a
            // single leaf yields just its own Tag.
            if (node.Nodes.Count > 0)
            {
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    this.AddLeafDescriptors(descriptors, node.Nodes[i]);
                }
                return;
            }
            descriptors.Add(node.Tag);
        }

        private void _delimitedNameTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {        
            ArrayList descriptors = new ArrayList();
            // The selected node is used rather than e.Item, which is why MouseDown selects the
            // node under the cursor first.
            this.AddLeafDescriptors(descriptors, _delimitedNameTreeView.SelectedNode);

            // The payload is a plain ArrayList, matching the type DragEnter and DragDrop test for.
            _delimitedNameTreeView.DoDragDrop(descriptors, DragDropEffects.Copy | DragDropEffects.Move);
        }

        private void _delimitedNameTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            _delimitedNameTreeView.Focus();

            TreeNode node = _delimitedNameTreeView.GetNodeAt(e.X, e.Y);

            // A click on empty space leaves the earlier selection as it was, so a drag started
            // there carries the previously selected node.
            if (node == null)
            {
                return;
            }

            _delimitedNameTreeView.SelectedNode = node;
        }

        private void _functionParamsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && _functionParamsListBox.SelectedItem != null)
            {
                // The name is removed from the dictionary before the item leaves the list box,
                // since SelectedItem is read again on the next line.
                _functionParams.Remove(((SpecItemDescriptor)_functionParamsListBox.SelectedItem).Name);
                _functionParamsListBox.Items.Remove(_functionParamsListBox.SelectedItem);
            }
        }

        private void _functionParamsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A null SelectedItem clears the grid. Otherwise the grid edits the very object stored
            // in the dictionary.
            _itemPropertyGrid.SelectedObject = _functionParamsListBox.SelectedItem;
        }
        #endregion

        #region ISite Interface
        IComponent ISite.Component
        {
            // The grid itself is reported as the sited component.
            get { return _itemPropertyGrid; }
        }

        bool ISite.DesignMode
        {
            get { return false; }
        }
        #endregion

        #region IServiceProvider Interface
        /// <summary>
        /// Only the two document services are provided; any other type gets null.
        /// </summary>
        object IServiceProvider.GetService(System.Type serviceType)
        {
            // The test is exact type equality, so a request for a base or derived type gets null.
            if (serviceType == typeof (ISidDocument))
            {
                return _sidDocument;
            }
            else if (serviceType == typeof (SidSpecDocument))
            {
                return _sidSpecDocument;
            }

            return null;
        }

        #endregion

        #region ISite Interface
        IContainer ISite.Container
        {
            // Component.Container reads through the form's own site, so this is null unless the
            // form is itself sited.
            get { return this.Container; }
        }

        string ISite.Name
        {
            get { return this.Name; }
            // Setting the site's Name renames the form itself.
            set { this.Name = value; }
        }
        #endregion
    } // class
} // namespace
