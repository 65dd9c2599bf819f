/*
 * Shows a two-tab picker in which the user chooses one index parameter, either a plain parameter
 * descriptor from the SID document or a computed descriptor from the spec document. The
 * constructor fills one sorted tree per tab. The tree AfterSelect handlers and the tab-switch
 * handler each tell the caller, through a single stored callback, whether the current choice can
 * be used. Each AfterSelect handler also clears the other tree. SelectedParameter then wraps the
 * chosen node's Tag in a new SpecItemDescriptor. Nothing is reported until a callback is assigned
 * through ParamSelectionEventHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    /// <summary>
    /// Panel for selecting a tree element
    /// </summary>
    internal class IndexParameterSelectionPanel : UserControl
    {
        /// <summary>
        /// Called with true when the current selection is a usable parameter, for enabling a wizard
        /// step.
        /// </summary>
        public delegate void ParamSelectionDelegate(bool enabled);
        /// <summary>
        /// Only one callback is held, so assigning ParamSelectionEventHandler replaces any earlier
        /// one; while it is null every handler skips reporting.
        /// </summary>
        ParamSelectionDelegate _paramSelectionDelegate;
        ISidDocument _sidDocument;
        SidSpecDocument _sidSpecDocument;
        IContainer _components;
        Obtanix.ToolKit.DelimitedNameTreeView _paramsTreeView;
        TabControl _tabControl1;
        TabPage _availableParameters;
        TabPage _computedParameters;
        DelimitedNameTreeView _computedParameterTreeView;
        ImageList _treeViewImageList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sidDocument"></param>
        public IndexParameterSelectionPanel(ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
        {
            // This must run before the loops below, because the tree views it creates are null
            // until then.
            InitializeComponent();
            _sidDocument = sidDocument;
            _sidSpecDocument = sidSpecDocument;

            // Populate tree with available parameters
            _paramsTreeView.Nodes.Clear();
            // Plain parameters go on the first tab, computed ones on the second, each in a sorted
            // tree.
            foreach (IParameterDescriptor paramDescriptor in _sidDocument.ParameterDescriptors.Values)
            {
                _paramsTreeView.AddNode(paramDescriptor);
            }

            // Populate tree with available computed parameters
            _computedParameterTreeView.Nodes.Clear();
            foreach (SpecItemDescriptor paramDescriptor in _sidSpecDocument.ComputedParamDescriptors.Values)
            {
                // Computed descriptors are added under their Name as the tree path.
                _computedParameterTreeView.AddNode(paramDescriptor, paramDescriptor.Name);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guards against disposing the components container twice.
            if (!this.IsDisposed)
            {
                // With disposing false, only the base class runs, and the managed container is
                // left alone.
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get/set parameter selection update delegate
        /// </summary>
        public ParamSelectionDelegate ParamSelectionEventHandler
        {
            get { return _paramSelectionDelegate; }
            set { _paramSelectionDelegate = value; }
        }

        /// <summary>
        /// Get the selected parameter
        /// </summary>
        public SpecItemDescriptor SelectedParameter
        {
            // The plain tree is checked first; the two AfterSelect handlers clear the other tree
            // so that at most one holds a selection.
            get
            {
                // The cast throws if the selected node is a folder whose Tag is not a
                // ParameterDescriptor.
                if (_paramsTreeView.SelectedNode != null)
                    return new SpecItemDescriptor((ParameterDescriptor)_paramsTreeView.SelectedNode.Tag, _sidSpecDocument);
                // Returns a new SpecItemDescriptor made from the selected one rather than the
                // tree's own object.
                if (_computedParameterTreeView.SelectedNode != null)
                    return new SpecItemDescriptor((SpecItemDescriptor)_computedParameterTreeView.SelectedNode.Tag);
                // This is reached before any node has been clicked, because neither tree holds a
                // selection yet.
                return null;
            }
        }

        /// <summary>
        /// The image list is created with _components as its container, so Dispose releases it with
        /// them. Both trees use "." as the path separator and keep their nodes sorted. Only the
        /// plain tree is given the image list.
        /// </summary>
        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IndexParameterSelectionPanel));
            this._treeViewImageList = new System.Windows.Forms.ImageList(this._components);
            this._tabControl1 = new System.Windows.Forms.TabControl();
            this._availableParameters = new System.Windows.Forms.TabPage();
            this._paramsTreeView = new Obtanix.ToolKit.DelimitedNameTreeView();
            this._computedParameters = new System.Windows.Forms.TabPage();
            this._computedParameterTreeView = new DelimitedNameTreeView();
            this._tabControl1.SuspendLayout();
            this._availableParameters.SuspendLayout();
            this._computedParameters.SuspendLayout();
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
            // _tabControl1
            // 
            this._tabControl1.Controls.Add(this._availableParameters);
            this._tabControl1.Controls.Add(this._computedParameters);
            this._tabControl1.Location = new System.Drawing.Point(3, 3);
            this._tabControl1.Name = "tabControl1";
            this._tabControl1.SelectedIndex = 0;
            this._tabControl1.Size = new System.Drawing.Size(343, 232);
            this._tabControl1.TabIndex = 2;
            this._tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1_SelectedIndexChanged);
            // 
            // _availableParameters
            // 
            this._availableParameters.Controls.Add(this._paramsTreeView);
            this._availableParameters.Location = new System.Drawing.Point(4, 22);
            this._availableParameters.Name = "_availableParameters";
            this._availableParameters.Padding = new System.Windows.Forms.Padding(3);
            this._availableParameters.Size = new System.Drawing.Size(335, 206);
            this._availableParameters.TabIndex = 0;
            this._availableParameters.Text = "Available Parameters";
            this._availableParameters.UseVisualStyleBackColor = true;
            // 
            // _paramsTreeView
            // 
            this._paramsTreeView.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._paramsTreeView.ImageIndex = 0;
            this._paramsTreeView.ImageList = this._treeViewImageList;
            this._paramsTreeView.Location = new System.Drawing.Point(3, 3);
            this._paramsTreeView.Name = "_paramsTreeView";
            this._paramsTreeView.PathSeparator = ".";
            this._paramsTreeView.SelectedImageIndex = 0;
            this._paramsTreeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_paramsTreeView.SelectedNodes")));
            this._paramsTreeView.Size = new System.Drawing.Size(329, 200);
            this._paramsTreeView.Sorted = true;
            this._paramsTreeView.TabIndex = 1;
            this._paramsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._paramsTreeView_AfterSelect);
            // 
            // _computedParameters
            // 
            this._computedParameters.Controls.Add(this._computedParameterTreeView);
            this._computedParameters.Location = new System.Drawing.Point(4, 22);
            this._computedParameters.Name = "_computedParameters";
            this._computedParameters.Padding = new System.Windows.Forms.Padding(3);
            this._computedParameters.Size = new System.Drawing.Size(335, 206);
            this._computedParameters.TabIndex = 1;
            this._computedParameters.Text = "Computed";
            this._computedParameters.UseVisualStyleBackColor = true;
            // 
            // _computedParameterTreeView
            // 
            this._computedParameterTreeView.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._computedParameterTreeView.ImageIndex = 0;
            this._computedParameterTreeView.Location = new System.Drawing.Point(3, 3);
            this._computedParameterTreeView.Name = "_computedParameterTreeView";
            this._computedParameterTreeView.PathSeparator = ".";
            this._computedParameterTreeView.SelectedImageIndex = 0;
            this._computedParameterTreeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_computedParameterTreeView.SelectedNodes")));
            this._computedParameterTreeView.Size = new System.Drawing.Size(329, 200);
            this._computedParameterTreeView.Sorted = true;
            this._computedParameterTreeView.TabIndex = 2;
            this._computedParameterTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._computedTreeView_AfterSelect);
            // 
            // IndexParameterSelectionPanel
            // 
            this.Controls.Add(this._tabControl1);
            this.Name = "IndexParameterSelectionPanel";
            this.Size = new System.Drawing.Size(360, 264);
            this._tabControl1.ResumeLayout(false);
            this._availableParameters.ResumeLayout(false);
            this._computedParameters.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The value sent is true only for a node whose Tag is a ParameterDescriptor, which is the
        /// same type that SelectedParameter casts to.
        /// </summary>
        private void _paramsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Reports false for folder nodes whose Tag is null or of another type.
            if (_paramSelectionDelegate != null)
                _paramSelectionDelegate((_paramsTreeView.SelectedNode != null)
                    && (_paramsTreeView.SelectedNode.Tag != null)
                    && (_paramsTreeView.SelectedNode.Tag is ParameterDescriptor));
            
            // Clearing the other tree keeps SelectedParameter from answering with a stale
            // selection.
            _computedParameterTreeView.SelectedNode = null;
        }

        private void _computedTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // This mirrors the plain tree's test but accepts only SpecItemDescriptor tags, the
            // type that SelectedParameter casts the computed node's Tag to.
            if (_paramSelectionDelegate != null)
                _paramSelectionDelegate((_computedParameterTreeView.SelectedNode != null)
                    && (_computedParameterTreeView.SelectedNode.Tag != null)
                    && (_computedParameterTreeView.SelectedNode.Tag is SpecItemDescriptor));

            // With the plain tree cleared, SelectedParameter falls through to this tree's node.
            _paramsTreeView.SelectedNode = null;
        }

        private void TabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Without a callback nothing is computed, and no selection is changed by a tab switch.
            if (_paramSelectionDelegate == null)
                return;

            // On a tab switch, reports the selection state of the tab now shown, tab 0 being plain
            // parameters.
            if (_tabControl1.SelectedIndex == 0)
            {
                // Switching back to tab 0 reports true again if a usable plain node is still
                // selected. For example, if a parameter was picked before the user viewed the
                // Computed tab and nothing was clicked there, that node is still selected.
                _paramSelectionDelegate((_paramsTreeView.SelectedNode != null)
                    && (_paramsTreeView.SelectedNode.Tag != null)
                    && (_paramsTreeView.SelectedNode.Tag is ParameterDescriptor));
            }
            else
            {
                // Any index other than 0 is treated as the Computed tab, since the control holds
                // only these two pages.
                _paramSelectionDelegate((_computedParameterTreeView.SelectedNode != null)
                    && (_computedParameterTreeView.SelectedNode.Tag != null)
                    && (_computedParameterTreeView.SelectedNode.Tag is SpecItemDescriptor));
            }
        }
    }
}
