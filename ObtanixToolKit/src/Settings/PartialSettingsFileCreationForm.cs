/*
 * Lets a user pick a subset of a settings file's visible parameters from a checkbox tree and open
 * them as a new settings file in the settings editor. The constructor fills the tree once: each
 * parameter's name segments become folder nodes, and the final node is tagged with the parameter.
 * Check changes made by the user spread down to all descendants and, on uncheck, up to all
 * ancestors. On OK, the checked nodes that carry a parameter become the partial file, along with
 * the notes text and the optional load message, and the form closes once the editor has been
 * created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Obtanix.Settings;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public partial class PartialSettingsFileCreationForm : Form
    {
        public const string FORM_CAPTION = "Partial Settings File Creator";

        /// <summary>
        /// These indices must follow the order in which InitializeImageList adds the images: closed
        /// folder, then open folder, then the leaf square.
        /// </summary>
        private const int OpenFolderImageIndex = 1;
        private const int ClosedFolderImageIndex = 0;
        private const int LeafImageIndex = 2;

        private readonly SettingsFile _settingsFile;
        private readonly SettingsManagerService _settingsManagementService;

        public PartialSettingsFileCreationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects a non-null settings file, because its FilePath is read first; the parameterless
        /// constructor has already created the controls. The header is the file name without its
        /// extension plus " Settings", so a path ending in Pump.set gives "Pump Settings". A file
        /// with no path uses its SidSpecification instead.
        /// </summary>
        public PartialSettingsFileCreationForm(SettingsFile settingsFile, SettingsManagerService settingsManagementService) : this()
        {
            _settingsFile = settingsFile;
            _settingsManagementService = settingsManagementService;

            if (string.IsNullOrEmpty(_settingsFile.FilePath))
            {
                _settingsSeparator.Text = _settingsFile.SidSpecification + " Settings";
            }
            else
            {
                _settingsSeparator.Text = Path.GetFileNameWithoutExtension(_settingsFile.FilePath) + " Settings";
            }

            _settingsFileLoadMessagePanel.Initialize(true, "Please be aware that the settings being loaded are a subset of the application’s settings.", true);

            // Attached in code, so the parameterless constructor alone leaves the tree without the
            // check-cascading handler.
            this._treeView.AfterCheck += this._treeView_AfterCheck;

            this.Icon = Obtanix.ToolKit.Properties.Resources.ToolkitDocIcon;
            this.InitializeImageList();

            this.Text = PartialSettingsFileCreationForm.FORM_CAPTION;
            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.PartialSettingsWindowPosition);

            this.PopulateTreeView();
        }

        /// <summary>
        /// Collects the checked nodes under the single root and keeps only those whose Tag is a
        /// parameter, so checked folder nodes drop out. The root itself is never examined, only its
        /// descendants.
        /// </summary>
        private IList<IParameter> GetPartialSettings()
        {
            List<TreeNode> leafNodes = new List<TreeNode>();
            this.GetCheckedNodes(this._treeView.Nodes[0], leafNodes);

            List<IParameter> settings = new List<IParameter>();
            IParameter param;
            foreach (TreeNode node in leafNodes)
            {
                param = node.Tag as IParameter;
                if (param != null)
                {
                    settings.Add(param);
                }
            }

            return settings;
        }

        /// <summary>
        /// Depth-first walk that appends each checked child after its own checked descendants.
        /// Folders and leaves alike are added, whether or not their parent is checked.
        /// </summary>
        private void GetCheckedNodes(TreeNode node, List<TreeNode> checkedNodes)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                this.GetCheckedNodes(childNode, checkedNodes);

                if (childNode.Checked)
                {
                    checkedNodes.Add(childNode);
                }
            }
        }

        #region ImageList
        private void InitializeImageList()
        {
            this._imageList.Images.Add(Obtanix.ToolKit.Properties.Resources.ClosedFolder);
            this._imageList.Images.Add(Obtanix.ToolKit.Properties.Resources.OpenFolder);
            this._imageList.Images.Add(Obtanix.ToolKit.Properties.Resources.BlueSquare);

            this._treeView.ImageList = this._imageList;
        }

        #endregion

        #region TreeView

        /// <summary>
        /// Builds one root node named after the application description, with each visible
        /// parameter's name segments forming a path beneath it. For the names ["Motor", "Speed"],
        /// an existing or new folder "Motor" is found under the root, then a leaf "Speed" under it,
        /// and the parameter goes into that leaf's Tag. Segments that already exist are reused, so
        /// parameters sharing a prefix share folders. A repeated full name leaves the later
        /// parameter in the Tag.
        /// </summary>
        private void PopulateTreeView()
        {
            this._treeView.Nodes.Clear();
            
            if (_settingsFile == null)
            {
                return;
            }

            try
            {
                // BeginUpdate is paired with EndUpdate in the finally block, so the tree resumes
                // painting even if building it throws.
                this._treeView.BeginUpdate();

                TreeNode rootNode = new TreeNode(this._settingsFile.ApplicationDescription, ClosedFolderImageIndex, OpenFolderImageIndex);
                this._treeView.Nodes.Add(rootNode);

                TreeNode node;
                TreeNodeCollection nodeCollection;
                string[] names;
                int i;
                foreach (IParameter parameter in _settingsFile)
                {
                    if (!parameter.IsHidden)
                    {
                        names = parameter.Name.AsArray;
                        nodeCollection = rootNode.Nodes;
                        node = null;
                        if (names.Length == 1)
                        {
                            node = rootNode; // optimization for when the parameter is in the base category
                        }

                        for (i = 0; i < names.Length; i++)
                        {
                            node = FindNode(names[i], nodeCollection);
                            if (node == null)
                            {
                                // Only the last segment gets the leaf image, and earlier segments
                                // get folder images. A node found by name keeps the images it was
                                // created with.
                                if (i == names.Length - 1)
                                {
                                    //this is a leaf node
                                    node = new TreeNode(names[i], LeafImageIndex, LeafImageIndex);
                                }
                                else
                                {
                                    node = new TreeNode(names[i], ClosedFolderImageIndex, OpenFolderImageIndex);
                                }

                                nodeCollection.Add(node);
                            }

                            // Descend into the matched or new node, so that the next segment is
                            // searched for among its children.
                            nodeCollection = node.Nodes;
                        }

                        node.Tag = parameter;
                    }
                }

                rootNode.Expand();
            }
            finally
            {
                this._treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Scans one level only, comparing Text with an ordinal, case-sensitive match, and returns
        /// null when no child has that text.
        /// </summary>
        private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text.Equals(nodeName))
                {
                    return node;
                }
            }

            return null;
        }

        void _treeView_AfterCheck(object sender, TreeViewEventArgs e)
        {  
            // Setting Checked in code raises this event again with an Unknown action. Returning on
            // those keeps the cascades below from re-entering for every node they touch.
            if (e.Action == TreeViewAction.Unknown)
            {             
                return; 
            }

            this.CopySelectionToChildren(e.Node);

            // Unchecking clears every ancestor, so no parent stays checked over an unchecked
            // child. Checking never checks a parent, even when all of its children end up checked.
            if (!e.Node.Checked)
            {
                this.UncheckParents(e.Node);
            }
        }

        /// <summary>
        /// Copies the node's state to every descendant, recursing once each child has been set.
        /// </summary>
        private void CopySelectionToChildren(TreeNode node)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                childNode.Checked = node.Checked;
                this.CopySelectionToChildren(childNode);
            }
        }

        private void UncheckParents(TreeNode node)
        {
            if (node.Parent != null)
            {
                node.Parent.Checked = false;
                this.UncheckParents(node.Parent);
            }
        }

        #endregion

        /// <summary>
        /// Stops with an error when no parameter node is checked; otherwise it builds the partial
        /// file from the original file and the chosen parameters.
        /// </summary>
        private void _okButton_Click(object sender, EventArgs e)
        {
            IList<IParameter> partialSettings = this.GetPartialSettings();

            if (partialSettings.Count == 0)
            {
                this.ShowError("There are no settings selected to save.");
                return;
            }

            SettingsFile settingsFile = new SettingsFile(_settingsFile, partialSettings);            
            settingsFile.Notes = this._notesTextBox.Text;

            if (_settingsFileLoadMessagePanel.ShowMessage)
            {
                settingsFile.LoadMessage = _settingsFileLoadMessagePanel.Message;
                settingsFile.ShowLoadMessageAsWarning = _settingsFileLoadMessagePanel.ShowAsWarning;
            }
            else
	        {
                // With the message panel switched off, the load message is cleared explicitly and
                // the warning flag is left untouched.
                settingsFile.LoadMessage = null;
            }

            // The editor is created for this form's Owner and retitled from the new file's
            // SidSpecification before this form closes.
            var editorForm = _settingsManagementService.CreateSettingsEditor(this.Owner, settingsFile);
            editorForm.Text = settingsFile.SidSpecification + " Partial Settings - Settings Editor";
            this.Close();
        }

        private void ShowError(string error)
        {
            MessageBox.Show(this, error, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
