/*
 * Shows a tool window with two sorted trees: one of the parameters and event-status parameters of
 * an ISidDocument, and one of the computed parameters of a SidSpecDocument. Initialize must be
 * called first, since it stores both documents and fills both trees; ComputedDescriptorsChanged
 * later rebuilds only the computed tree. Dragging from either tree hands the drop target an
 * ArrayList of the Tags of the leaf nodes under the selection. Closing only hides the window, so
 * the same instance and its trees stay alive. Find works on the available tree alone.
 */
namespace Obtanix.ToolKit.SidBuilder
{
  #region using

  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using Obtanix.Sid;
  using Obtanix.ToolKit.SidBuilder.Specification;
  using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

  #endregion

  /// <summary>
  /// Tool window that lists the available and computed parameters.
  /// </summary>
  internal class ParameterExplorerForm : System.Windows.Forms.Form
  {
    #region Fields

    /// <summary>
    /// Both documents stay null until Initialize; the computed tree refresh reads _sidSpecDocument,
    /// so it must not run before then.
    /// </summary>
    private ISidDocument _sidDocument = null;
    private SidSpecDocument _sidSpecDocument = null;
    /// <summary>
    /// Null until a Find dialog is accepted, so Find Next does nothing before the first search.
    /// </summary>
    private FindItemClass _findItemClass = null;

    private TabControl _tabControl1;
    private TabPage _availParamsTabPage;
    private Obtanix.ToolKit.DelimitedNameTreeView _objectFileTreeView;
    private TabPage _computedParamsTabPage;
    private DelimitedNameTreeView _computedItemsTreeView;
    private MenuStripEx _mainMenuStrip;
    private ToolStripMenuItem _fileToolStripMenuItem;
    private ToolStripMenuItem _closeToolStripMenuItem;
    private ToolStripMenuItem _editToolStripMenuItem;
    private ToolStripMenuItem _findToolStripMenuItem;
    private ToolStripMenuItem _findNextToolStripMenuItem;

    /// <summary>Required designer variable.</summary>
    private System.ComponentModel.IContainer _components;

    #endregion

    #region Constructors

    public ParameterExplorerForm()
    {
      InitializeComponent();

      // StartPosition is Manual in InitializeComponent, so the placement applied here under this
      // key is the one the form keeps when shown.
      WindowPositioner.Singleton.SetWindowPosition(this, "SidBuilderExplorerPosition");
    }

    #endregion

    #region Methods

    /// <summary>Clean up any resources being used.</summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (_components != null))
      {
        _components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
    private void InitializeComponent()
    {
      this._components = new System.ComponentModel.Container();
      this._tabControl1 = new System.Windows.Forms.TabControl();
      this._availParamsTabPage = new System.Windows.Forms.TabPage();
      this._objectFileTreeView = new Obtanix.ToolKit.DelimitedNameTreeView();
      this._computedParamsTabPage = new System.Windows.Forms.TabPage();
      this._computedItemsTreeView = new DelimitedNameTreeView();
      this._mainMenuStrip = new Obtanix.ToolKit.MenuStripEx();
      this._fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this._closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this._editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this._findToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this._findNextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this._tabControl1.SuspendLayout();
      this._availParamsTabPage.SuspendLayout();
      this._computedParamsTabPage.SuspendLayout();
      this._mainMenuStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // _tabControl1
      // 
      this._tabControl1.Controls.Add(this._availParamsTabPage);
      this._tabControl1.Controls.Add(this._computedParamsTabPage);
      this._tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this._tabControl1.Location = new System.Drawing.Point(0, 24);
      this._tabControl1.Name = "tabControl1";
      this._tabControl1.SelectedIndex = 0;
      this._tabControl1.Size = new System.Drawing.Size(244, 489);
      this._tabControl1.TabIndex = 2;
      this._tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1_SelectedIndexChanged);
      // 
      // _availParamsTabPage
      // 
      this._availParamsTabPage.Controls.Add(this._objectFileTreeView);
      this._availParamsTabPage.Location = new System.Drawing.Point(4, 22);
      this._availParamsTabPage.Name = "_availParamsTabPage";
      this._availParamsTabPage.Size = new System.Drawing.Size(236, 463);
      this._availParamsTabPage.TabIndex = 0;
      this._availParamsTabPage.Text = "Available Parameters";
      this._availParamsTabPage.UseVisualStyleBackColor = true;
      // 
      // _objectFileTreeView
      // 
      this._objectFileTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this._objectFileTreeView.HideSelection = false;
      this._objectFileTreeView.ImageIndex = 0;
      this._objectFileTreeView.Location = new System.Drawing.Point(0, 0);
      this._objectFileTreeView.Name = "_objectFileTreeView";
      this._objectFileTreeView.PathSeparator = ".";
      this._objectFileTreeView.SelectedImageIndex = 0;
      this._objectFileTreeView.Size = new System.Drawing.Size(236, 463);
      this._objectFileTreeView.Sorted = true;
      this._objectFileTreeView.TabIndex = 4;
      this._objectFileTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ObjectFileTreeView_ItemDrag);
      this._objectFileTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ObjectFileTreeView_MouseDown);
      // 
      // _computedParamsTabPage
      // 
      this._computedParamsTabPage.Controls.Add(this._computedItemsTreeView);
      this._computedParamsTabPage.Location = new System.Drawing.Point(4, 22);
      this._computedParamsTabPage.Name = "_computedParamsTabPage";
      this._computedParamsTabPage.Size = new System.Drawing.Size(236, 463);
      this._computedParamsTabPage.TabIndex = 1;
      this._computedParamsTabPage.Text = "Computed";
      this._computedParamsTabPage.UseVisualStyleBackColor = true;
      // 
      // _computedItemsTreeView
      // 
      this._computedItemsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this._computedItemsTreeView.HideSelection = false;
      this._computedItemsTreeView.ImageIndex = 0;
      this._computedItemsTreeView.Location = new System.Drawing.Point(0, 0);
      this._computedItemsTreeView.Name = "_computedItemsTreeView";
      this._computedItemsTreeView.PathSeparator = ".";
      this._computedItemsTreeView.SelectedImageIndex = 0;
      this._computedItemsTreeView.Size = new System.Drawing.Size(236, 463);
      this._computedItemsTreeView.Sorted = true;
      this._computedItemsTreeView.TabIndex = 5;
      this._computedItemsTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ComputedItemsTreeView_ItemDrag);
      this._computedItemsTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ComputedItemsTreeView_MouseDown);
      // 
      // _mainMenuStrip
      // 
      this._mainMenuStrip.ClickThrough = true;
      this._mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._fileToolStripMenuItem,
            this._editToolStripMenuItem});
      this._mainMenuStrip.Location = new System.Drawing.Point(0, 0);
      this._mainMenuStrip.Name = "_mainMenuStrip";
      this._mainMenuStrip.Size = new System.Drawing.Size(244, 24);
      this._mainMenuStrip.TabIndex = 3;
      this._mainMenuStrip.Text = "menuStrip1";
      // 
      // _fileToolStripMenuItem
      // 
      this._fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._closeToolStripMenuItem});
      this._fileToolStripMenuItem.Name = "_fileToolStripMenuItem";
      this._fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
      this._fileToolStripMenuItem.Text = "&File";
      // 
      // _closeToolStripMenuItem
      // 
      this._closeToolStripMenuItem.Name = "_closeToolStripMenuItem";
      this._closeToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
      this._closeToolStripMenuItem.Text = "&Close";
      this._closeToolStripMenuItem.Click += new System.EventHandler(this.FileCloseMenuItem_Click);
      // 
      // _editToolStripMenuItem
      // 
      this._editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._findToolStripMenuItem,
            this._findNextToolStripMenuItem});
      this._editToolStripMenuItem.Name = "_editToolStripMenuItem";
      this._editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
      this._editToolStripMenuItem.Text = "&Edit";
      // 
      // _findToolStripMenuItem
      // 
      this._findToolStripMenuItem.Name = "_findToolStripMenuItem";
      this._findToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
      this._findToolStripMenuItem.Text = "&Find";
      this._findToolStripMenuItem.Click += new System.EventHandler(this.EditFindMenuItem_Click);
      // 
      // _findNextToolStripMenuItem
      // 
      this._findNextToolStripMenuItem.Name = "_findNextToolStripMenuItem";
      this._findNextToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
      this._findNextToolStripMenuItem.Text = "Find &Next";
      this._findNextToolStripMenuItem.Click += new System.EventHandler(this.EditFindNextMenuItem_Click);
      // 
      // ParameterExplorerForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(244, 513);
      this.Controls.Add(this._tabControl1);
      this.Controls.Add(this._mainMenuStrip);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.MainMenuStrip = this._mainMenuStrip;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ParameterExplorerForm";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Parameter Explorer";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.AllItemsExplorerForm_Closing);
      this._tabControl1.ResumeLayout(false);
      this._availParamsTabPage.ResumeLayout(false);
      this._computedParamsTabPage.ResumeLayout(false);
      this._mainMenuStrip.ResumeLayout(false);
      this._mainMenuStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Can be called again: both trees are cleared and refilled, so nodes do not pile up across
    /// calls.
    /// </summary>
    public void Initialize(ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
    {
      _sidDocument = sidDocument;
      _sidSpecDocument = sidSpecDocument;

      // Clear the current items out of the tree view and disable updating
      _objectFileTreeView.Nodes.Clear();
      _objectFileTreeView.SuspendLayout();

      // Add the parameters to the tree view
      foreach (IParameterDescriptor parameterDescriptor in _sidDocument.ParameterDescriptors.Values)
      {
        _objectFileTreeView.AddNode(parameterDescriptor);
      }

      // Add the event status parameters to the tree view
      foreach (IParameterDescriptor eventStatusParameterDescriptor in _sidDocument.EventStatusDescriptors.Values)
      {
        _objectFileTreeView.AddNode(eventStatusParameterDescriptor);
      }

      // Allow the tree view to update
      _objectFileTreeView.ResumeLayout();

      RefreshComputedItemsTreeView();
    }

    private void RefreshComputedItemsTreeView()
    {
      // Clear the current items out of the tree view and disable updating
      _computedItemsTreeView.Nodes.Clear();
      _computedItemsTreeView.SuspendLayout();

      // Add the parameters to the tree view
      foreach (SpecItemDescriptor parameterDescriptor in _sidSpecDocument.ComputedParamDescriptors.Values)
      {
        _computedItemsTreeView.AddNode(parameterDescriptor, parameterDescriptor.Name);
      }

      // Allow the tree view to update
      _computedItemsTreeView.ResumeLayout();
    }

    /// <summary>Adds the leaf descriptors.</summary>
    /// <param name="node">The node.</param>
    private void AddLeafDescriptors(ArrayList descriptors, TreeNode node)
    {
      // Recurses down to the leaves and adds only their Tags, so a selected group adds every leaf
      // beneath it but not itself. For example, a group holding A and a subgroup with B and C adds
      // the Tags of A, B and C; selecting both a group and one of its leaves adds that leaf's Tag
      // twice.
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

    #region EventHandlers

    /// <summary>Handles the FileCloseMenuItem Click event.</summary>
    /// <param name="sender">The sender.</param>
    private void FileCloseMenuItem_Click(object sender, EventArgs e)
    {
      this.Hide();
    }

    /// <summary>Handles the EditFindMenuItem Click event.</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void EditFindMenuItem_Click(object sender, EventArgs e)
    {
      FindDialog findDlg = new FindDialog();
      if (findDlg.ShowDialog(this) == DialogResult.OK)
      {
        // Each accepted search replaces the previous FindItemClass; cancelling keeps the old one,
        // so Find Next continues the earlier search.
        _findItemClass = new FindItemClass(_objectFileTreeView, findDlg.GetFindString(), this);
      }
    }

    private void EditFindNextMenuItem_Click(object sender, EventArgs e)
    {
      if (_findItemClass != null)
      {
        _findItemClass.FindNext();
      }
    }

    private void AllItemsExplorerForm_Closing(object sender, CancelEventArgs e)
    {
      // Cancelling the close and hiding keeps the form and its filled trees for reuse; File >
      // Close hides it the same way.
      e.Cancel = true;
      this.Hide();
    }

    private void ObjectFileTreeView_ItemDrag(object sender, ItemDragEventArgs e)
    {
      ArrayList names = new ArrayList();
      foreach (TreeNode node in _objectFileTreeView.SelectedNodes)
      {
        AddLeafDescriptors(names, node);
      }

      // The drop target receives descriptors, not node text, and may take the drop as a copy or a
      // move.
      _objectFileTreeView.DoDragDrop(names, DragDropEffects.Copy | DragDropEffects.Move);
    }

    private void ObjectFileTreeView_MouseDown(object sender, MouseEventArgs e)
    {
      _objectFileTreeView.Focus();
      // Selects the node under the pointer for any mouse button; a click on empty space leaves the
      // current selection unchanged.
      TreeNode selectedNode = _objectFileTreeView.GetNodeAt(e.X, e.Y);

      // If there is not a selected node, return
      if (selectedNode == null)
        return;

      _objectFileTreeView.SelectedNode = selectedNode;
    }

    private void TabControl1_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Find and Find Next are reachable only on the Available Parameters tab, because the search
      // is bound to the available tree.
      _editToolStripMenuItem.Enabled = _tabControl1.SelectedTab == _availParamsTabPage;
    }

    private void ComputedItemsTreeView_ItemDrag(object sender, ItemDragEventArgs e)
    {
      ArrayList names = new ArrayList();
      foreach (TreeNode node in _computedItemsTreeView.SelectedNodes)
      {
        AddLeafDescriptors(names, node);
      }

      _computedItemsTreeView.DoDragDrop(names, DragDropEffects.Copy | DragDropEffects.Move);
    }

    private void ComputedItemsTreeView_MouseDown(object sender, MouseEventArgs e)
    {
      _computedItemsTreeView.Focus();
      TreeNode selectedNode = _computedItemsTreeView.GetNodeAt(e.X, e.Y);

      // If there is not a selected node, return
      if (selectedNode == null)
        return;

      _computedItemsTreeView.SelectedNode = selectedNode;
    }

    /// <summary>Updates the computed items tree.</summary>
    public void ComputedDescriptorsChanged()
    {
      // Rebuilds the whole computed tree rather than patching it, so additions, removals and
      // renames all show; Initialize must have run first.
      RefreshComputedItemsTreeView();
    }

    #endregion

  }
}
