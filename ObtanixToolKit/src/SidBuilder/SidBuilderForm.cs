/*
 * Provides the main SID Builder window, which edits a SID project through a set of category
 * panels. On load, and again from New/Open, a modal wizard yields a SidProjectDocument. Its
 * SidSpecDocument and AllItemsSidDocument are handed to every panel and to the floating Parameter
 * Explorer. Selecting an entry in the category list swaps the panel at the same index into the
 * form, so the list items and the _panels array must stay in the same order. Save, Save As, Create
 * SID and closing all run through validation and change prompts, and the document's HasChanged
 * flag after a save decides whether to continue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.SidBuilder.Wizard;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKit.SidBuilder
{
    public class SidBuilderForm : Form
    {
        /// <summary>
        /// Used only by SaveAs. The dialog therefore offers the wsid_prj extension and no other.
        /// </summary>
        private const string SidProjectFileFilter = "SID project files (*.wsid_prj)|*.wsid_prj";

        /// <summary>
        /// Owns the category image list and is disposed in Dispose.
        /// </summary>
        private IContainer _components;
        private ListView _categoryListView;
        private ImageList _categoryListViewImageList;
        private ToolStripStatusLabel _statusStripStatusLabel;
        /// <summary>
        /// A separate, owned form rather than a panel. The user can close it, so InitializePanels
        /// and the View menu handler recreate it when it has been disposed.
        /// </summary>
        private ParameterExplorerForm _allItemsExplorer;
        private ItemsPanel _itemsPanel;
        private ComputedItemsPanel _computedItemsPanel;
        private GroupsPanel _groupsPanel;
        private FunctionsPanel _functionsPanel;
        private SecurityProtocolPanel _securityProtocolPanel;
        private ApplicationPropertiesPanel _applicationPropertiesPanel;
        private LookupTablePanel _lookupTablePanel;
        private EventStatusPanel _eventStatusPanel;
        /// <summary>
        /// Stays null until the wizard completes, which is why most entry points check for null
        /// first.
        /// </summary>
        private SidProjectDocument _sidProjectDocument;
        private StatusStrip _statusStrip;
        private Panel _centerPanel;
        /// <summary>
        /// Indexed by the selected position in _categoryListView, so index 0 is the Parameters
        /// panel, 1 is Computed Parameters, and so on.
        /// </summary>
        private Control[] _panels;
        private MenuStripEx _mainMenuStrip;
        private ToolStripMenuItem _fileToolStripMenuItem;
        private ToolStripMenuItem _newOpenToolStripMenuItem;
        private ToolStripSeparator _toolStripSeparator1;
        private ToolStripMenuItem _saveToolStripMenuItem;
        private ToolStripMenuItem _saveAsToolStripMenuItem;
        private ToolStripSeparator _toolStripSeparator2;
        private ToolStripMenuItem _createSIDToolStripMenuItem;
        private ToolStripSeparator _toolStripSeparator3;
        private ToolStripMenuItem _exitToolStripMenuItem;
        private ToolStripMenuItem _viewToolStripMenuItem;
        private ToolStripMenuItem _parameterExplorerToolStripMenuItem;

        /// <summary>
        /// Null until InitializePanels sets it to _centerPanel. After that it holds the panel shown
        /// last, and its Bounds size each newly shown panel.
        /// </summary>
        private Control _currentPanel;
        /// <summary>
        /// Set once the cross-panel listeners have been registered. Running the wizard again
        /// re-initializes the panels without adding the same listeners twice.
        /// </summary>
        private bool _panelListenersAdded;
        /// <summary>
        /// Passed to SidBuildWizard. It remains null when the parameterless constructor is used.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public SidBuilderForm()
        {
            InitializeComponent();
            Icon = Resources.SidBuilderIcon;
            CreatePanels();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the controls and panels exist before the
        /// provider is stored.
        /// </summary>
        public SidBuilderForm(IServiceProvider serviceProvider)
            : this()
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Disposes only _components; the panels and the explorer form are not touched here. The
        /// IsDisposed check skips that step on a repeated call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing && (_components != null))
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The category items are created in the same order as the _panels array. Their image
        /// indexes refer to the image list keys set below, for example 3 for Items.png, which both
        /// Parameters entries share. The list starts disabled and is enabled only after a project
        /// is loaded.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new Container();
            ListViewItem paramsListViewItem = new ListViewItem("Parameters", 3);
            ListViewItem computedParmsListViewItem = new ListViewItem("Computed Parameters", 3);
            ListViewItem appPropertiesListViewItem = new ListViewItem("Application Properties", 0);
            ListViewItem securityListViewItem = new ListViewItem("Security", 1);
            ListViewItem groupsListViewItem = new ListViewItem("Groups", 2);
            ListViewItem functionsListViewItem = new ListViewItem("Functions", 4);
            ListViewItem lookUpTablesListViewItem = new ListViewItem("Lookup Tables", 5);
            ListViewItem eventStatusListViewItem = new ListViewItem("Event Status", 6) {ToolTipText = "Event Status"};
            var resources = new ComponentResourceManager(typeof(SidBuilderForm));
            _statusStrip = new StatusStrip();
            _statusStripStatusLabel = new ToolStripStatusLabel();
            _categoryListView = new ListView();
            _categoryListViewImageList = new ImageList(_components);
            _centerPanel = new Panel();
            _mainMenuStrip = new MenuStripEx();
            _fileToolStripMenuItem = new ToolStripMenuItem();
            _newOpenToolStripMenuItem = new ToolStripMenuItem();
            _toolStripSeparator1 = new ToolStripSeparator();
            _saveToolStripMenuItem = new ToolStripMenuItem();
            _saveAsToolStripMenuItem = new ToolStripMenuItem();
            _toolStripSeparator2 = new ToolStripSeparator();
            _createSIDToolStripMenuItem = new ToolStripMenuItem();
            _toolStripSeparator3 = new ToolStripSeparator();
            _exitToolStripMenuItem = new ToolStripMenuItem();
            _viewToolStripMenuItem = new ToolStripMenuItem();
            _parameterExplorerToolStripMenuItem = new ToolStripMenuItem();
            _statusStrip.SuspendLayout();
            _mainMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // _statusStrip
            // 
            _statusStrip.Items.AddRange(new ToolStripItem[] {_statusStripStatusLabel});
            _statusStrip.Location = new Point(0, 505);
            _statusStrip.Name = "_statusStrip";
            _statusStrip.RenderMode = ToolStripRenderMode.Professional;
            _statusStrip.Size = new Size(692, 22);
            _statusStrip.TabIndex = 0;
            // 
            // _statusStripStatusLabel
            // 
            _statusStripStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            _statusStripStatusLabel.BorderStyle = Border3DStyle.Sunken;
            _statusStripStatusLabel.Name = "_statusStripStatusLabel";
            _statusStripStatusLabel.Size = new Size(677, 17);
            _statusStripStatusLabel.Spring = true;
            _statusStripStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _categoryListView
            // 
            _categoryListView.Anchor =
                ((AnchorStyles) (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)));
            _categoryListView.BackColor = SystemColors.Control;
            _categoryListView.BorderStyle = BorderStyle.FixedSingle;
            _categoryListView.Enabled = false;
            _categoryListView.ForeColor = SystemColors.WindowText;
            _categoryListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _categoryListView.Items.AddRange(new[]
                                             {
                                                 paramsListViewItem, computedParmsListViewItem,
                                                 appPropertiesListViewItem, securityListViewItem, groupsListViewItem,
                                                 functionsListViewItem, lookUpTablesListViewItem, eventStatusListViewItem
                                             });
            _categoryListView.LargeImageList = _categoryListViewImageList;
            _categoryListView.Location = new Point(0, 27);
            _categoryListView.MultiSelect = false;
            _categoryListView.Name = "_categoryListView";
            _categoryListView.Size = new Size(78, 478);
            _categoryListView.SmallImageList = _categoryListViewImageList;
            _categoryListView.TabIndex = 15;
            _categoryListView.UseCompatibleStateImageBehavior = false;
            _categoryListView.SelectedIndexChanged += _categoryListView_SelectedIndexChanged;
            // 
            // _categoryListViewImageList
            // 
            _categoryListViewImageList.ImageStream =
                ((ImageListStreamer) (resources.GetObject("_categoryListViewImageList.ImageStream")));
            _categoryListViewImageList.TransparentColor = Color.White;
            _categoryListViewImageList.Images.SetKeyName(0, "Window.png");
            _categoryListViewImageList.Images.SetKeyName(1, "Lock.png");
            _categoryListViewImageList.Images.SetKeyName(2, "Groups.png");
            _categoryListViewImageList.Images.SetKeyName(3, "Items.png");
            _categoryListViewImageList.Images.SetKeyName(4, "Function.png");
            _categoryListViewImageList.Images.SetKeyName(5, "Table2D.png");
            _categoryListViewImageList.Images.SetKeyName(6, "Bell.png");
            // 
            // _centerPanel
            // 
            _centerPanel.Anchor =
                ((AnchorStyles)
                 (((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right))));
            _centerPanel.Location = new Point(76, 27);
            _centerPanel.Name = "_centerPanel";
            _centerPanel.Padding = new Padding(5, 0, 0, 0);
            _centerPanel.Size = new Size(617, 478);
            _centerPanel.TabIndex = 16;
            // 
            // _mainMenuStrip
            // 
            _mainMenuStrip.ClickThrough = true;
            _mainMenuStrip.Items.AddRange(new ToolStripItem[] {_fileToolStripMenuItem, _viewToolStripMenuItem});
            _mainMenuStrip.Location = new Point(0, 0);
            _mainMenuStrip.Name = "_mainMenuStrip";
            _mainMenuStrip.Size = new Size(692, 24);
            _mainMenuStrip.TabIndex = 17;
            _mainMenuStrip.Text = "menuStrip1";
            // 
            // _fileToolStripMenuItem
            // 
            _fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
                                                          {
                                                              _newOpenToolStripMenuItem, _toolStripSeparator1,
                                                              _saveToolStripMenuItem, _saveAsToolStripMenuItem,
                                                              _toolStripSeparator2, _createSIDToolStripMenuItem,
                                                              _toolStripSeparator3,
                                                              _exitToolStripMenuItem
                                                          });
            _fileToolStripMenuItem.Name = "_fileToolStripMenuItem";
            _fileToolStripMenuItem.Size = new Size(35, 20);
            _fileToolStripMenuItem.Text = "&File";
            // 
            // _newOpenToolStripMenuItem
            // 
            _newOpenToolStripMenuItem.Image = Resources.Open;
            _newOpenToolStripMenuItem.Name = "_newOpenToolStripMenuItem";
            _newOpenToolStripMenuItem.Size = new Size(150, 22);
            _newOpenToolStripMenuItem.Text = "&New/Open...";
            _newOpenToolStripMenuItem.Click += _designSidMenuItem_Click;
            // 
            // _toolStripSeparator1
            // 
            _toolStripSeparator1.Name = "toolStripSeparator1";
            _toolStripSeparator1.Size = new Size(147, 6);
            // 
            // _saveToolStripMenuItem
            // 
            _saveToolStripMenuItem.Image = Resources.Save;
            _saveToolStripMenuItem.Name = "_saveToolStripMenuItem";
            _saveToolStripMenuItem.Size = new Size(150, 22);
            _saveToolStripMenuItem.Text = "&Save";
            _saveToolStripMenuItem.Click += _fileSaveMenuItem_Click;
            // 
            // _saveAsToolStripMenuItem
            // 
            _saveAsToolStripMenuItem.Name = "_saveAsToolStripMenuItem";
            _saveAsToolStripMenuItem.Size = new Size(150, 22);
            _saveAsToolStripMenuItem.Text = "Save &As...";
            _saveAsToolStripMenuItem.Click += _fileSaveAsMenuItem_Click;
            // 
            // _toolStripSeparator2
            // 
            _toolStripSeparator2.Name = "toolStripSeparator2";
            _toolStripSeparator2.Size = new Size(147, 6);
            // 
            // _createSIDToolStripMenuItem
            // 
            _createSIDToolStripMenuItem.Name = "_createSIDToolStripMenuItem";
            _createSIDToolStripMenuItem.Size = new Size(150, 22);
            _createSIDToolStripMenuItem.Text = "&Create SID...";
            _createSIDToolStripMenuItem.Click += _createSidMenuItem_Click;
            // 
            // _toolStripSeparator3
            // 
            _toolStripSeparator3.Name = "toolStripSeparator3";
            _toolStripSeparator3.Size = new Size(147, 6);
            // 
            // _exitToolStripMenuItem
            // 
            _exitToolStripMenuItem.Name = "_exitToolStripMenuItem";
            _exitToolStripMenuItem.Size = new Size(150, 22);
            _exitToolStripMenuItem.Text = "E&xit";
            _exitToolStripMenuItem.Click += _fileExitmenuItem_Click;
            // 
            // _viewToolStripMenuItem
            // 
            _viewToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {_parameterExplorerToolStripMenuItem});
            _viewToolStripMenuItem.Name = "_viewToolStripMenuItem";
            _viewToolStripMenuItem.Size = new Size(41, 20);
            _viewToolStripMenuItem.Text = "&View";
            // 
            // _parameterExplorerToolStripMenuItem
            // 
            _parameterExplorerToolStripMenuItem.Name = "_parameterExplorerToolStripMenuItem";
            _parameterExplorerToolStripMenuItem.Size = new Size(178, 22);
            _parameterExplorerToolStripMenuItem.Text = "&Parameter Explorer";
            _parameterExplorerToolStripMenuItem.Click += _parameterExplorerMenuItem_Click;
            // 
            // SidBuilderForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(692, 527);
            Controls.Add(_centerPanel);
            Controls.Add(_categoryListView);
            Controls.Add(_statusStrip);
            Controls.Add(_mainMenuStrip);
            MainMenuStrip = _mainMenuStrip;
            Name = "SidBuilderForm";
            StartPosition = FormStartPosition.Manual;
            Text = "SID Builder";
            _statusStrip.ResumeLayout(false);
            _statusStrip.PerformLayout();
            _mainMenuStrip.ResumeLayout(false);
            _mainMenuStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Creates every panel once per form. Later project loads re-initialize these same
        /// instances instead of creating new ones.
        /// </summary>
        private void CreatePanels()
        {
            _allItemsExplorer = new ParameterExplorerForm();
            _itemsPanel = new ItemsPanel();
            _computedItemsPanel = new ComputedItemsPanel();
            _functionsPanel = new FunctionsPanel();
            _securityProtocolPanel = new SecurityProtocolPanel();
            _groupsPanel = new GroupsPanel();
            _lookupTablePanel = new LookupTablePanel();
            _applicationPropertiesPanel = new ApplicationPropertiesPanel();
            _eventStatusPanel = new EventStatusPanel();

            _panels = new Control[]
                      {
                          _itemsPanel, _computedItemsPanel, _applicationPropertiesPanel, _securityProtocolPanel,
                          _groupsPanel, _functionsPanel, _lookupTablePanel, _eventStatusPanel
                      };
        }

        /// <summary>
        /// Lets code that asks this form for a SidProjectDocument service receive the current
        /// project. Before the wizard succeeds the result is null.
        /// </summary>
        protected override object GetService(Type service)
        {
            if (service == typeof (SidProjectDocument))
            {
                return _sidProjectDocument;
            }
            return base.GetService(service);
        }

        #region Event handlers

        #region File menu

        /// <summary>
        /// Returns false when the user cancels or the changes were not saved. Answering No discards pending changes and
        /// continues.
        /// </summary>
        private bool SaveCurrentAndContinue()
        {
            // With no project, or no unsaved changes, there is nothing to lose, so the caller may
            // go ahead.
            if ((_sidProjectDocument == null) || !_sidProjectDocument.HasChanged)
            {
                return true;
            }
            DialogResult result = MessageBox.Show(this, "Do you wish to save changes to " + _sidProjectDocument.FileName + "?",
                "SID Builder", MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question);
            if (result == DialogResult.Cancel)
            {
                return false;
            }
            if (result == DialogResult.Yes)
            {
                // Save can end without writing, for example when the Save As dialog is cancelled
                // or an error is reported. HasChanged is then still true and the method returns
                // false.
                Save();
                return !_sidProjectDocument.HasChanged;
            }
            return true;
        }

        private void Save()
        {
            if (_sidProjectDocument == null)
            {
                return;
            }
            // A new project has no file yet, so it goes through the Save As dialog.
            if (_sidProjectDocument.IsNewSpec)
            {
                SaveAs();
            }
            else
            {
                if (_sidProjectDocument.HasChanged)
                {
                    // Any pending change bumps the project version before writing, and the user is
                    // told so.
                    MessageBox.Show( this, "Changes that have been made required that the SID Project Version change.",
                                    "SID Builder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    _sidProjectDocument.IncrementSidSpecVersion();
                }
                Cursor = Cursors.WaitCursor;
                try
                {
                    var info = new FileInfo(_sidProjectDocument.FileName);
                    // Legacy files are renamed on save; the extension comparison is
                    // case-sensitive. For example, C:\p\Foo.sid_spec has Name "Foo.sid_spec" (12
                    // characters). Removing 8 characters leaves "Foo.", which is written as
                    // C:\p\Foo.wsid_prj.
                    if (info.Extension.Equals(".sid_spec"))
                    {
                        string strippedFileName = info.Name.Substring(0, info.Name.Length - "sid_spec".Length);
                        string newFileName = string.Format(@"{0}\{1}wsid_prj", info.DirectoryName, strippedFileName);
                        string userMessage =
                            string.Format(
                                "The extension of \"sid_spec\" is no longer the supported extension.\nThe currently supported extension is \"wsid_prj\".\nThe new file name will be:\n{0}",
                                newFileName);
                        MessageBox.Show(this, userMessage, "Filename extension change.", MessageBoxButtons.OK);
                        _sidProjectDocument.SaveAs(newFileName);
                    }
                    else
                        _sidProjectDocument.Save();

                    // Refreshes the title from the document's file name, which may have just
                    // changed through the rename above.
                    SetTitleText(_sidProjectDocument.FileName);
                }
                catch (Exception err)
                {
                    ShowErrorDialog("Error while saving SID Project file: " + err.Message);
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        private void SaveAs()
        {
            if (_sidProjectDocument == null)
            {
                return;
            }
            var dialog = new SaveFileDialog();
            try
            {
                // Starts in the folder remembered in the application properties. That folder is
                // updated after a confirmed choice, so the next dialog opens there.
                dialog.InitialDirectory = ApplicationProperties.Singleton.SidSpecFileDirectory;
                dialog.Filter = SidProjectFileFilter;
                dialog.RestoreDirectory = true;
                var info = new FileInfo(_sidProjectDocument.FileName);
                if (info.Extension.Equals(".sid_spec"))
                {
                    // This subtracts the length including the dot, so "Foo.sid_spec" becomes
                    // "Foo". The dialog's filter then supplies the wsid_prj extension.
                    string strippedFileName = info.Name.Substring(0, info.Name.Length - ".sid_spec".Length);
                    dialog.FileName = strippedFileName;
                }
                else
                {
                    dialog.FileName = _sidProjectDocument.FileName;
                }
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    ApplicationProperties.Singleton.SidSpecFileDirectory = Path.GetDirectoryName(dialog.FileName);
                    Cursor = Cursors.WaitCursor;
                    // The version is bumped only when there are unsaved changes. Saving an
                    // unchanged project under a new name keeps its version.
                    if (_sidProjectDocument.HasChanged)
                    {
                        _sidProjectDocument.IncrementSidSpecVersion();
                    }
                    _sidProjectDocument.SaveAs(dialog.FileName);
                    SetTitleText(dialog.FileName);
                }
            }
            catch (Exception err)
            {
                ShowErrorDialog("Error while saving SID Project file: " + err.Message);
            }
            finally
            {
                // Runs on every path, including a cancelled dialog, where the cursor was never
                // changed.
                Cursor = Cursors.Default;
            }
        }

        private bool IsValid()
        {
            if (_sidProjectDocument == null)
            {
                return false;
            }
            var errorsDialog = new SpecificationErrorsDialog();
            // The document writes its findings into the dialog's message list. The dialog is shown
            // when validation fails or when any message, warning or error, was produced.
            if (!_sidProjectDocument.IsValid(errorsDialog.UserMessages) || errorsDialog.UserMessages.ContainsMessages)
            {
                using (errorsDialog)
                {
                    // Cancel aborts the operation. Otherwise the caller may proceed only if no
                    // errors were reported, so warnings alone do not block saving.
                    if (errorsDialog.ShowDialog(this) == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
                return (errorsDialog.UserMessages.ErrorCount == 0);
            }
            return true;
        }

        /// <summary>
        /// Subscribed to the document's OnChanged event, so the title's unsaved-changes marker
        /// follows every edit.
        /// </summary>
        private void SidProjectChanged()
        {
            if (_sidProjectDocument != null)
                SetTitleText(_sidProjectDocument.FileName);
            else
                SetTitleText(string.Empty);
        }

        /// <summary>
        /// A non-empty name requires _sidProjectDocument to be set, because the change flag and
        /// version are read from it. For example, C:\p\Foo.wsid_prj with unsaved changes and
        /// version 3 gives "SID Builder - Foo* - Version 3".
        /// </summary>
        private void SetTitleText(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                Text = "SID Builder";
            }
            else
            {
                Text = "SID Builder - " + Path.GetFileNameWithoutExtension(fileName);
                if (_sidProjectDocument.HasChanged)
                {
                    Text += "*";
                }
                Text += " - Version " + _sidProjectDocument.SidSpecVersion;
            }
        }

        /// <summary>
        /// Returns false when the wizard is cancelled, and both callers then close the form. On
        /// success the form adopts the wizard's document and refreshes every panel.
        /// </summary>
        private bool RunSidProjectWizard()
        {
            using (var wizardUI = new WizardUI("Open SID Project", Resources.SidBuilder_48x48))
            {
                using (var wizard = new SidBuildWizard(wizardUI, _serviceProvider, this))
                {
                    wizardUI.ShowDialog(this);
                    if (!wizard.Cancelled)
                    {
                        _sidProjectDocument = wizard.SidSpecFileModel;
                        _sidProjectDocument.OnChanged += SidProjectChanged;
                        InitializePanels();
                        _categoryListView.Enabled = true;
                        // Clearing every selection before selecting item 0 raises
                        // SelectedIndexChanged, so the Parameters panel is swapped in and shown
                        // again even if it was already selected.
                        while (_categoryListView.SelectedItems.Count > 0)
                        {
                            _categoryListView.SelectedItems[0].Selected = false;
                        }
                        _categoryListView.Items[0].Selected = true;
                        // Shows the explorer alongside the main window whenever a project is
                        // opened.
                        _allItemsExplorer.Show();
                        _saveToolStripMenuItem.Enabled = true;
                        _saveAsToolStripMenuItem.Enabled = true;
                        _createSIDToolStripMenuItem.Enabled = true;
                        Focus();
                        SetTitleText(wizard.ProjectFileName);
                    }
                    return !wizard.Cancelled;
                }
            }
        }

        #endregion File menu

        #region View menu

        /// <summary>
        /// Called each time a category is shown. Only the lookup table panel is rebuilt from the
        /// current documents on every switch; the other panels keep the state from
        /// InitializePanels.
        /// </summary>
        public void OnPanelChanged(object panel)
        {
            if (panel == _lookupTablePanel)
                if (_sidProjectDocument != null)
                    _lookupTablePanel.Initialize(_sidProjectDocument.SidSpecDocument,
                                                 _sidProjectDocument.AllItemsSidDocument);
        }

        #region Panel Initializations

        /// <summary>
        /// Requires _sidProjectDocument to be set; it is called only after the wizard succeeds.
        /// </summary>
        private void InitializePanels()
        {
            if ((_allItemsExplorer == null) || _allItemsExplorer.IsDisposed)
            {
                _allItemsExplorer = new ParameterExplorerForm();
            }
            _allItemsExplorer.Owner = this;
            _allItemsExplorer.Initialize(_sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument);

            _itemsPanel.Initialize(_sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument);
            if (!_panelListenersAdded)
            {
                // Before the items panel removes an item, it asks the groups, functions and lookup
                // table panels whether removal is allowed. After removal it notifies the groups
                // and computed panels.
                _itemsPanel.AddItemRemovedListener(_groupsPanel.ItemRemoved);
                _itemsPanel.AddItemRemoveQueryListener(_groupsPanel.IsOkToRemoveItem);
                _itemsPanel.AddItemRemoveQueryListener(_functionsPanel.IsOkToRemoveItem);
                _itemsPanel.AddItemRemoveQueryListener(_lookupTablePanel.IsOkToRemoveItem);
                _itemsPanel.AddItemRemovedListener(_computedItemsPanel.ItemRemoved);
            }

            if (!_panelListenersAdded)
            {
                // Items created in the computed, groups and lookup table panels are passed to the
                // items panel through ItemAdded.
                _computedItemsPanel.AddItemAddedListener(_itemsPanel.ItemAdded);
            }
            // Reassigned on every load because the explorer may be a new instance. Computed
            // descriptor changes must reach the live explorer window.
            _computedItemsPanel.DescriptorsChangeListener = _allItemsExplorer.ComputedDescriptorsChanged;
            _computedItemsPanel.Initialize(_sidProjectDocument.SidSpecDocument);

            _functionsPanel.Initialize(_sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument);

            _securityProtocolPanel.Initialize(_sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument);

            // This is a property assignment rather than an added listener, so repeating it on each
            // load does not duplicate the handler.
            _groupsPanel.ItemAddedListener = _itemsPanel.ItemAdded;
            _groupsPanel.Initialize(_sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument);

            if (!_panelListenersAdded)
            {
                _lookupTablePanel.AddItemAddedListener(_itemsPanel.ItemAdded);
                _panelListenersAdded = true;
            }
            _lookupTablePanel.Initialize(_sidProjectDocument.SidSpecDocument,
                                         _sidProjectDocument.AllItemsSidDocument);

            _applicationPropertiesPanel.Initialize(_sidProjectDocument.AllItemsSidDocument,
                                                   _sidProjectDocument.SidSpecDocument);

            _eventStatusPanel.Initialize(_sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument);

            // On the first load the center panel becomes the current control. Its bounds then size
            // every category panel.
            _currentPanel = _currentPanel ?? _centerPanel;
        }

        #endregion Panel Initializations

        #endregion View menu

        protected override void OnLoad(EventArgs e)
        {
            // Restores the window position stored under this key before the wizard appears.
            WindowPositioner.Singleton.SetWindowPosition(this, "SidBuilderWindowPosition");
            // If the wizard is cancelled, the form hides and closes without calling base.OnLoad,
            // so the Load event is not raised.
            if (!RunSidProjectWizard())
            {
                Visible = false;
                Close();
                return;
            }
            base.OnLoad(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_sidProjectDocument == null)
            {
                return;
            }
            // Without unsaved changes the window closes without a prompt.
            if (_sidProjectDocument.HasChanged)
            {
                DialogResult result = MessageBox.Show(this, "Do you wish to save changes?", "SID Builder",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (result == DialogResult.Yes)
                {
                    // A project that fails validation, or whose validation dialog is cancelled,
                    // keeps the window open. If the save does not clear HasChanged, for example
                    // because Save As was cancelled, closing is also cancelled. Answering No
                    // closes and discards the changes.
                    if (IsValid())
                    {
                        Save();
                        e.Cancel = _sidProjectDocument.HasChanged;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Shared by the save and create paths to report exception messages.
        /// </summary>
        private void ShowErrorDialog(string errorString)
        {
            MessageBox.Show(this, errorString, "SID Project", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        #region Widget Event Handlers

        /// <summary>
        /// Fires on both deselection and selection. When nothing is selected, the handler only
        /// clears the center panel's children.
        /// </summary>
        private void _categoryListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            _centerPanel.Controls.Clear();
            if (_categoryListView.SelectedIndices.Count == 0)
            {
                return;
            }
            // The incoming panel takes the bounds of the control it replaces. The first time, that
            // control is _centerPanel, so every panel ends up with the center panel's layout.
            _panels[_categoryListView.SelectedIndices[0]].Bounds = _currentPanel.Bounds;
            OnPanelChanged(_panels[_categoryListView.SelectedIndices[0]]);
            // The outgoing control is removed from the form itself and the new panel is added
            // directly to the form's Controls. After the first switch, _centerPanel is no longer
            // on the form.
            Controls.Remove(_currentPanel);
            _currentPanel = _panels[_categoryListView.SelectedIndices[0]];
            Controls.Add(_panels[_categoryListView.SelectedIndices[0]]);
            _currentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        #region Menu Event Handlers

        #region File menu

        /// <summary>
        /// Asks about unsaved work first. If the user then cancels the wizard, the whole window
        /// closes, even though a project was open.
        /// </summary>
        private void _designSidMenuItem_Click(object sender, EventArgs e)
        {
            if (!SaveCurrentAndContinue())
            {
                return;
            }
            if (!RunSidProjectWizard())
            {
                Visible = false;
                Close();
            }
        }

        /// <summary>
        /// Saving proceeds only after IsValid returns true, meaning no errors were reported and the
        /// dialog was not cancelled.
        /// </summary>
        private void _fileSaveMenuItem_Click(object sender, EventArgs e)
        {
            if (IsValid())
            {
                Save();
            }
        }

        /// <summary>
        /// Uses the same validation gate as Save.
        /// </summary>
        private void _fileSaveAsMenuItem_Click(object sender, EventArgs e)
        {
            if (IsValid())
            {
                SaveAs();
            }
        }

        private void _createSidMenuItem_Click(object sender, EventArgs e)
        {
            // A SID file is produced only from a project that is saved and unchanged, so it
            // matches the project file on disk.
            if (_sidProjectDocument.IsNewSpec || _sidProjectDocument.HasChanged)
            {
                MessageBox.Show(this,
                                "You must save changes to the SID Project File before creating a SID File.",
                                "Information", MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
            }
            else
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    // WriteToSidFile returns the name of the file it wrote, which is reported to
                    // the user.
                    string fileName = _sidProjectDocument.WriteToSidFile();
                    MessageBox.Show(this, fileName + " was created.", "Sid File Created", MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                }
                catch (Exception err)
                {
                    ShowErrorDialog("Error while creating SID file: " + err.Message);
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Goes through OnClosing, so the unsaved-changes prompt still applies.
        /// </summary>
        private void _fileExitmenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion File menu

        #region View menu

        private void _parameterExplorerMenuItem_Click(object sender, EventArgs e)
        {
            // A closed explorer is recreated and, when a project is loaded, re-initialized. It is
            // also reconnected as the computed panel's descriptor listener.
            if ((_allItemsExplorer == null) || _allItemsExplorer.IsDisposed)
            {
                _allItemsExplorer = new ParameterExplorerForm();
                _allItemsExplorer.Owner = this;
                if (_sidProjectDocument != null)
                {
                    _allItemsExplorer.Initialize(_sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument);
                    _computedItemsPanel.DescriptorsChangeListener = _allItemsExplorer.ComputedDescriptorsChanged;
                }
            }
            _allItemsExplorer.Show();
            // Brings an already open explorer to the front.
            _allItemsExplorer.Activate();
        }

        #endregion View menu

        #endregion Menu Event Handlers

        #endregion Widget Event Handlers

        #endregion Event handlers
    }
}
