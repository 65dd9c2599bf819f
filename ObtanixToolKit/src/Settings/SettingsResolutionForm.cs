/*
 * Shows a dialog that compares a target settings file with an original settings file and lists how
 * they differ. The constructor stores both files and the mode, then calls ShowDifferences, which
 * fills the list views once. In Compare mode a value-differences tab is also filled, and a
 * selected array, table or logic-manager row opens a detail dialog. In Retarget mode the user
 * pairs a setting listed only for the target with one listed only for the original; each pair is
 * stored as a SettingsMap in a mapping row's Tag. NewTargetSettingsFile then builds a new file and
 * writes each mapped value into it. Most list rows carry their ParameterName in Tag, and the
 * second column's text is also used to tell what kind of row is selected.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.IO;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;
using Obtanix.ToolKit.Tool;

using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Settings
{
    [Localizable(false)]
    public class SettingsResolutionForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Compare fills both tabs. Retarget removes the value tab, and only in Retarget mode does
        /// NewTargetSettingsFile apply the user's mappings.
        /// </summary>
        public enum DifferenceModes
        {
            Compare,
            Retarget,
        }

        /// <summary>
        /// One user-made pairing. SettingName and OriginalValue come from the row picked in
        /// _listView1, and OriginalName and SettingValue come from the row picked in _listView2.
        /// NewTargetSettingsFile writes SettingValue into the parameter named SettingName, and
        /// _unmapButton_Click uses all four fields to rebuild both list rows.
        /// </summary>
        internal struct SettingsMap
        {
            internal ParameterName SettingName;
            internal string SettingValue;
            internal ParameterName OriginalName;
            internal string OriginalValue;
        }

        /// <summary>
        /// These placeholders are shown in the value columns in place of complex values. The
        /// Is...DiffItemSelected checks compare the selected row's text against them, so editing
        /// one of these strings changes both what is shown and how rows are detected.
        /// </summary>
        const string LogicManagerString = "<LogicsManager>";
        const string ArrayString = "<Array>";
        const string LookupTableString = "<Table>";
        const string HiddenParamString = "<Hidden Parameter>";

        #region Private Variables
        /// <summary>
        /// Filled by PopulateNotInOriginalFileList and PopulateNotInTargetFileList from
        /// GetSettingNameDifferences.
        /// </summary>
        private ParameterName[] _notInOriginalFileParamNames;
        private ParameterName[] _notInTargetFileParamNames;
        private readonly SettingsFile _targetFile;
        private readonly SettingsFile _originalFile;
        private readonly ISidDocument _targetSidDocument;
        private readonly DifferenceModes _mode;
        #endregion
        private MenuItem _menuItem1;
        private OrientableLabel _orientableLabel1;
        private ContextMenu _nameMappingContextMenu;
        private TabPage _valueDifferencesTabPage;
        private TabPage _nameDifferencesTabPage;
        private ColumnHeader _columnHeader1;
        private OrientableLabel _orientableLabel2;
        private ColumnHeader _columnHeader3;
        private ColumnHeader _columnHeader4;
        private Button _mapButton;
        private ListView _nameMappingListView;
        private Button _unmapButton;
        private Button _okButton;
        private Button _cancelButton;
        private TabControl _tabControl;
        private Label _messageLabel;
        private ListView _listView1;
        private ListView _listView2;
        private ColumnHeader _name2ColumnHeader;
        private ColumnHeader _valueColumnHeader;
        private ColumnHeader _name1ColumnHeader;
        private ColumnHeader _columnHeader6;
        private ListView _valueDifferencesListView;
        private ColumnHeader _valueDiff1ColumnHeader;
        private ColumnHeader _valueDiff2ColumnHeader;
        private ContextMenu _valueDiffContextMenu;
        private MenuItem _viewTableDiffMenuItem;
        private Button _diffButton;
        private ColumnHeader _value1ColumnHeader;

        #region Constructors
        /// <summary>
        /// Parameterless constructor: only builds the controls. No files are stored and no lists
        /// are filled.
        /// </summary>
        public SettingsResolutionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent must run before ShowDifferences, because that call writes to the
        /// controls. The four fields must also be set first, because every Populate method reads
        /// them.
        /// </summary>
        public SettingsResolutionForm(SettingsFile targetFile, ISidDocument targetSidDocument, SettingsFile originalFile, DifferenceModes mode)
        {
            InitializeComponent();

            Icon = Obtanix.ToolKit.Properties.Resources.ToolKitIcon;

            _targetFile = targetFile;
            _targetSidDocument = targetSidDocument;
            _originalFile = originalFile;
            _mode = mode;

            ShowDifferences(_mode);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the layout and wires the event handlers. Map, Unmap and View Differences start
        /// disabled and are enabled only by the selection handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this._nameMappingContextMenu = new System.Windows.Forms.ContextMenu();
            this._menuItem1 = new System.Windows.Forms.MenuItem();
            this._orientableLabel1 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._valueDifferencesTabPage = new System.Windows.Forms.TabPage();
            this._diffButton = new System.Windows.Forms.Button();
            this._valueDifferencesListView = new System.Windows.Forms.ListView();
            this._columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this._valueDiff1ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._valueDiff2ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._valueDiffContextMenu = new System.Windows.Forms.ContextMenu();
            this._viewTableDiffMenuItem = new System.Windows.Forms.MenuItem();
            this._nameDifferencesTabPage = new System.Windows.Forms.TabPage();
            this._listView2 = new System.Windows.Forms.ListView();
            this._name2ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._valueColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._listView1 = new System.Windows.Forms.ListView();
            this._name1ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._value1ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._unmapButton = new System.Windows.Forms.Button();
            this._nameMappingListView = new System.Windows.Forms.ListView();
            this._columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this._columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this._columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this._mapButton = new System.Windows.Forms.Button();
            this._orientableLabel2 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._messageLabel = new System.Windows.Forms.Label();
            this._tabControl.SuspendLayout();
            this._valueDifferencesTabPage.SuspendLayout();
            this._nameDifferencesTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // _nameMappingContextMenu
            // 
            this._nameMappingContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem1});
            // 
            // _menuItem1
            // 
            this._menuItem1.Index = 0;
            this._menuItem1.Text = "Remove Mapping";
            // 
            // _orientableLabel1
            // 
            this._orientableLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._orientableLabel1.Location = new System.Drawing.Point(8, 8);
            this._orientableLabel1.Name = "orientableLabel1";
            this._orientableLabel1.Size = new System.Drawing.Size(304, 24);
            this._orientableLabel1.TabIndex = 11;
            this._orientableLabel1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this._orientableLabel1.UseMnemonic = false;
            // 
            // _tabControl
            // 
            this._tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._tabControl.Controls.Add(this._valueDifferencesTabPage);
            this._tabControl.Controls.Add(this._nameDifferencesTabPage);
            this._tabControl.ItemSize = new System.Drawing.Size(96, 18);
            this._tabControl.Location = new System.Drawing.Point(0, 56);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Size = new System.Drawing.Size(696, 384);
            this._tabControl.TabIndex = 11;
            // 
            // _valueDifferencesTabPage
            // 
            this._valueDifferencesTabPage.Controls.Add(this._diffButton);
            this._valueDifferencesTabPage.Controls.Add(this._valueDifferencesListView);
            this._valueDifferencesTabPage.Location = new System.Drawing.Point(4, 22);
            this._valueDifferencesTabPage.Name = "_valueDifferencesTabPage";
            this._valueDifferencesTabPage.Size = new System.Drawing.Size(688, 358);
            this._valueDifferencesTabPage.TabIndex = 0;
            this._valueDifferencesTabPage.Text = "Value Differences";
            // 
            // _diffButton
            // 
            this._diffButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._diffButton.Enabled = false;
            this._diffButton.Location = new System.Drawing.Point(552, 328);
            this._diffButton.Name = "_diffButton";
            this._diffButton.Size = new System.Drawing.Size(120, 23);
            this._diffButton.TabIndex = 2;
            this._diffButton.Text = "View Differences...";
            this._diffButton.Click += new System.EventHandler(this._diffButton_Click);
            // 
            // _valueDifferencesListView
            // 
            this._valueDifferencesListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._valueDifferencesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._columnHeader1,
            this._valueDiff1ColumnHeader,
            this._valueDiff2ColumnHeader});
            this._valueDifferencesListView.ContextMenu = this._valueDiffContextMenu;
            this._valueDifferencesListView.FullRowSelect = true;
            this._valueDifferencesListView.GridLines = true;
            this._valueDifferencesListView.HideSelection = false;
            this._valueDifferencesListView.Location = new System.Drawing.Point(8, 8);
            this._valueDifferencesListView.MultiSelect = false;
            this._valueDifferencesListView.Name = "_valueDifferencesListView";
            this._valueDifferencesListView.Size = new System.Drawing.Size(672, 312);
            this._valueDifferencesListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._valueDifferencesListView.TabIndex = 1;
            this._valueDifferencesListView.UseCompatibleStateImageBehavior = false;
            this._valueDifferencesListView.View = System.Windows.Forms.View.Details;
            this._valueDifferencesListView.SelectedIndexChanged += new System.EventHandler(this._valueDifferencesListView_SelectedIndexChanged);
            this._valueDifferencesListView.DoubleClick += new System.EventHandler(this._valueDifferencesListView_DoubleClick);
            this._valueDifferencesListView.Layout += new System.Windows.Forms.LayoutEventHandler(this._valueDifferencesListView_Layout);
            // 
            // _columnHeader1
            // 
            this._columnHeader1.Text = "Name";
            this._columnHeader1.Width = 276;
            // 
            // _valueDiff1ColumnHeader
            // 
            this._valueDiff1ColumnHeader.Text = "Target Value";
            this._valueDiff1ColumnHeader.Width = 200;
            // 
            // _valueDiff2ColumnHeader
            // 
            this._valueDiff2ColumnHeader.Text = "Original Value";
            this._valueDiff2ColumnHeader.Width = 192;
            // 
            // _valueDiffContextMenu
            // 
            this._valueDiffContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._viewTableDiffMenuItem});
            // 
            // _viewTableDiffMenuItem
            // 
            this._viewTableDiffMenuItem.Index = 0;
            this._viewTableDiffMenuItem.Text = "&View Differences...";
            this._viewTableDiffMenuItem.Click += new System.EventHandler(this._viewTableDiffMenuItem_Click);
            // 
            // _nameDifferencesTabPage
            // 
            this._nameDifferencesTabPage.Controls.Add(this._listView2);
            this._nameDifferencesTabPage.Controls.Add(this._listView1);
            this._nameDifferencesTabPage.Controls.Add(this._unmapButton);
            this._nameDifferencesTabPage.Controls.Add(this._nameMappingListView);
            this._nameDifferencesTabPage.Controls.Add(this._mapButton);
            this._nameDifferencesTabPage.Controls.Add(this._orientableLabel2);
            this._nameDifferencesTabPage.Controls.Add(this._orientableLabel1);
            this._nameDifferencesTabPage.Location = new System.Drawing.Point(4, 22);
            this._nameDifferencesTabPage.Name = "_nameDifferencesTabPage";
            this._nameDifferencesTabPage.Size = new System.Drawing.Size(688, 358);
            this._nameDifferencesTabPage.TabIndex = 1;
            this._nameDifferencesTabPage.Text = "Name Differences";
            // 
            // _listView2
            // 
            this._listView2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this._listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._name2ColumnHeader,
            this._valueColumnHeader});
            this._listView2.FullRowSelect = true;
            this._listView2.GridLines = true;
            this._listView2.HideSelection = false;
            this._listView2.Location = new System.Drawing.Point(376, 40);
            this._listView2.MultiSelect = false;
            this._listView2.Name = "_listView2";
            this._listView2.Size = new System.Drawing.Size(304, 192);
            this._listView2.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._listView2.TabIndex = 5;
            this._listView2.UseCompatibleStateImageBehavior = false;
            this._listView2.View = System.Windows.Forms.View.Details;
            this._listView2.SelectedIndexChanged += new System.EventHandler(this._listView2_SelectedIndexChanged);
            this._listView2.Layout += new System.Windows.Forms.LayoutEventHandler(this._listView2_Layout);
            // 
            // _name2ColumnHeader
            // 
            this._name2ColumnHeader.Text = "Name";
            this._name2ColumnHeader.Width = 199;
            // 
            // _valueColumnHeader
            // 
            this._valueColumnHeader.Text = "Value";
            this._valueColumnHeader.Width = 101;
            // 
            // _listView1
            // 
            this._listView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this._listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._name1ColumnHeader,
            this._value1ColumnHeader});
            this._listView1.FullRowSelect = true;
            this._listView1.GridLines = true;
            this._listView1.HideSelection = false;
            this._listView1.Location = new System.Drawing.Point(8, 40);
            this._listView1.MultiSelect = false;
            this._listView1.Name = "_listView1";
            this._listView1.Size = new System.Drawing.Size(304, 192);
            this._listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._listView1.TabIndex = 3;
            this._listView1.UseCompatibleStateImageBehavior = false;
            this._listView1.View = System.Windows.Forms.View.Details;
            this._listView1.SelectedIndexChanged += new System.EventHandler(this._listView1_SelectedIndexChanged);
            this._listView1.Layout += new System.Windows.Forms.LayoutEventHandler(this._listView1_Layout);
            // 
            // _name1ColumnHeader
            // 
            this._name1ColumnHeader.Text = "Name";
            this._name1ColumnHeader.Width = 199;
            // 
            // _value1ColumnHeader
            // 
            this._value1ColumnHeader.Text = "Value";
            this._value1ColumnHeader.Width = 101;
            // 
            // _unmapButton
            // 
            this._unmapButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._unmapButton.Enabled = false;
            this._unmapButton.Location = new System.Drawing.Point(616, 288);
            this._unmapButton.Name = "_unmapButton";
            this._unmapButton.Size = new System.Drawing.Size(56, 24);
            this._unmapButton.TabIndex = 7;
            this._unmapButton.Text = "&Unmap";
            this._unmapButton.Click += new System.EventHandler(this._unmapButton_Click);
            // 
            // _nameMappingListView
            // 
            this._nameMappingListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._nameMappingListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._columnHeader3,
            this._columnHeader4,
            this._columnHeader6});
            this._nameMappingListView.ContextMenu = this._nameMappingContextMenu;
            this._nameMappingListView.FullRowSelect = true;
            this._nameMappingListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._nameMappingListView.Location = new System.Drawing.Point(8, 248);
            this._nameMappingListView.Name = "_nameMappingListView";
            this._nameMappingListView.Size = new System.Drawing.Size(592, 105);
            this._nameMappingListView.TabIndex = 6;
            this._nameMappingListView.UseCompatibleStateImageBehavior = false;
            this._nameMappingListView.View = System.Windows.Forms.View.Details;
            this._nameMappingListView.SelectedIndexChanged += new System.EventHandler(this._nameMappingListView_SelectedIndexChanged);
            this._nameMappingListView.Layout += new System.Windows.Forms.LayoutEventHandler(this._nameMappingListView_Layout);
            // 
            // _columnHeader3
            // 
            this._columnHeader3.Text = "Setting Name Mappings";
            this._columnHeader3.Width = 399;
            // 
            // _columnHeader4
            // 
            this._columnHeader4.Text = "Value";
            this._columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._columnHeader4.Width = 105;
            // 
            // _columnHeader6
            // 
            this._columnHeader6.Text = "";
            this._columnHeader6.Width = 84;
            // 
            // _mapButton
            // 
            this._mapButton.Enabled = false;
            this._mapButton.Location = new System.Drawing.Point(320, 120);
            this._mapButton.Name = "_mapButton";
            this._mapButton.Size = new System.Drawing.Size(48, 23);
            this._mapButton.TabIndex = 4;
            this._mapButton.Text = "&Map";
            this._mapButton.Click += new System.EventHandler(this._mapButton_Click);
            // 
            // _orientableLabel2
            // 
            this._orientableLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._orientableLabel2.Location = new System.Drawing.Point(376, 8);
            this._orientableLabel2.Name = "orientableLabel2";
            this._orientableLabel2.Size = new System.Drawing.Size(304, 24);
            this._orientableLabel2.TabIndex = 10;
            this._orientableLabel2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this._orientableLabel2.UseMnemonic = false;
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(526, 448);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 12;
            this._okButton.Text = "&OK";
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(606, 448);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 13;
            this._cancelButton.Text = "&Cancel";
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Location = new System.Drawing.Point(8, 8);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(686, 40);
            this._messageLabel.TabIndex = 14;
            this._messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SettingsResolutionForm
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(696, 477);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._tabControl);
            this.MinimumSize = new System.Drawing.Size(704, 504);
            this.Name = "SettingsResolutionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings Differences";
            this._tabControl.ResumeLayout(false);
            this._valueDifferencesTabPage.ResumeLayout(false);
            this._nameDifferencesTabPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Builds a fresh file on every read, so it reflects the mappings present at the time it is
        /// read. The file is created by CreateSettingsFileFromDefaultsAndCopyValuesFromSource from
        /// the original file, the target SID document and the target's path.
        /// </summary>
        public SettingsFile NewTargetSettingsFile
        {
            get
            {
                SettingsFile newTargetSettingsFile = SettingsFile.CreateSettingsFileFromDefaultsAndCopyValuesFromSource(
                    _originalFile, _targetSidDocument, _targetFile.FilePath);

                if (_mode == DifferenceModes.Retarget)
                {
                    // Each mapping row's SettingsMap names a parameter in the new file and the
                    // text to store in it. For example, a row "A --> B" with value "2.5" writes
                    // "2.5", parsed with the current culture, into B.
                    foreach (ListViewItem listViewItem in _nameMappingListView.Items)
                    {
                        SettingsMap settingsMap = (SettingsMap)listViewItem.Tag;
                        object parameter = newTargetSettingsFile.Parameter(settingsMap.SettingName);
                        // Using `is` skips both non-basic parameters and names the new file
                        // returns null for, so such mappings are silently dropped.
                        if (parameter is IBasicParameter)
                            ((IBasicParameter)parameter).WriteValue(new TextValue(settingsMap.SettingValue, CultureInfo.CurrentCulture), null, null);
                    }
                }

                return newTargetSettingsFile;
            }
        }

        public string Message
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

        /// <summary>
        /// Compare mode renames the two value column headers to the file names without extension;
        /// for example, "C:\sets\PumpA.set" becomes "PumpA". The detail dialogs reuse these header
        /// texts as their column titles.
        /// </summary>
        private void ShowDifferences(DifferenceModes mode)
        {
            switch (mode)
            {
                case DifferenceModes.Retarget:
                    // Removing the tab leaves only the name-differences tab visible. The value
                    // list is never filled in this mode.
                    _tabControl.TabPages.Remove(_valueDifferencesTabPage);
                    PopulateNotInOriginalFileList();
                    PopulateNotInTargetFileList();
                    break;

                case DifferenceModes.Compare:
                    _valueDifferencesListView.Columns[1].Text = Path.GetFileNameWithoutExtension(_targetFile.FilePath);
                    _valueDifferencesListView.Columns[2].Text = Path.GetFileNameWithoutExtension(_originalFile.FilePath);
                    PopulateValueDifferencesList();
                    PopulateNotInOriginalFileList();
                    PopulateNotInTargetFileList();
                    break;
            }
        }

        private void PopulateValueDifferencesList()
        {
            // Names of parameters that hold different values in the two files, as reported by the
            // target file.
            ParameterName[] differenceNames = _targetFile.GetParameterValueDifferences(_originalFile);

            // Names referenced by a differing basic parameter's ExpressionDescriptor are left out
            // of the list below.
            List<ParameterName> excludedParameters = GetExcludedParameters(differenceNames, _targetFile);
            
            foreach (ParameterName differenceName in differenceNames)
            {
                if (excludedParameters.Contains(differenceName))
                    continue;

                IParameter parameter = _targetFile.GetIParameter(differenceName);

                ListViewItem listViewItem;

                // The hidden check comes first, so a hidden parameter's values are never shown,
                // whatever its type.
                if (parameter.IsHidden)
                {
                    listViewItem = new ListViewItem(new string[] { HiddenParamString, "?", "?" });
                }
                else if (parameter is IBasicParameter)
                {
                    // The target value comes from the cast parameter, and the original value is
                    // read by name from _originalFile.
                    listViewItem = new ListViewItem(new string[] { differenceName.DisplayName,
                                                                                             ((IBasicParameter)parameter).TextValue.AsString(),
                                                                                             _originalFile.Parameter(differenceName).TextValue.AsString() });
                }
                else if (parameter is ArrayParameter)
                {
                    listViewItem = new ListViewItem(new string[] { differenceName.DisplayName, ArrayString, ArrayString });
                }
                else if (parameter is LookupTableParameter)
                {
                    listViewItem = new ListViewItem(new string[] { differenceName.DisplayName, LookupTableString, LookupTableString });
                }
                else if (parameter is ILogicManagerParameter)
                {
                    listViewItem = new ListViewItem(new string[] { differenceName.DisplayName, LogicManagerString, LogicManagerString });
                }
                else
                {
                    // Any other parameter type throws here, which aborts the constructor and the
                    // dialog along with it.
                    throw new Exception("Parameter type not supported: " + parameter.GetType());
                }
                // ShowTableDifferenceForm, ShowArrayDifferenceForm and
                // ShowLogicManagerDifferenceForm read this ParameterName back to fetch the
                // parameter from both files.
                listViewItem.Tag = differenceName;


                _valueDifferencesListView.Items.Add(listViewItem);
            }
        }

        /// <summary>
        /// Goes through the given names and keeps only those whose parameter is basic and has an
        /// ExpressionDescriptor. Other parameters make `as` return null and are skipped. The result
        /// may hold duplicates, or names outside differenceNames, but callers only use Contains.
        /// </summary>
        private List<ParameterName> GetExcludedParameters(ParameterName[] differenceNames, SettingsFile settingsFile)
        {
            List<ParameterName> excludedParameters = new List<ParameterName>();

            foreach (ParameterName parameterName in differenceNames)
            {
                IBasicParameter parameter = settingsFile.GetIParameter(parameterName) as IBasicParameter;
                if (parameter != null && parameter.Descriptor.ExpressionDescriptor != null)
                {
                    excludedParameters.Add(parameter.Descriptor.ExpressionDescriptor.ParameterName);
                }
            }
            return excludedParameters;
        }

        private void PopulateNotInOriginalFileList()
        {
            // Names that the target file reports as differing against the original. They are
            // listed with the target file's values, and the label names the original file.
            _notInOriginalFileParamNames = _targetFile.GetSettingNameDifferences(_originalFile);
            _orientableLabel1.Text = "Settings not found in: " + Path.GetFileNameWithoutExtension(_originalFile.FilePath);
            PopulateNameDifferenceList(_listView1, _notInOriginalFileParamNames, _targetFile);
        }

        private void PopulateNotInTargetFileList()
        {
            // The mirror image of PopulateNotInOriginalFileList: it fills the right-hand list with
            // the original file's values and names the target file in the label.
            _notInTargetFileParamNames = _originalFile.GetSettingNameDifferences(_targetFile);
            _orientableLabel2.Text = "Settings not found in: " + Path.GetFileNameWithoutExtension(_targetFile.FilePath);
            PopulateNameDifferenceList(_listView2, _notInTargetFileParamNames, _originalFile);
        }

        /// <summary>
        /// Fills a two-column name/value list in the same way PopulateValueDifferencesList fills
        /// its three columns. Values are read from settingsFile, which must be the file the names
        /// came from.
        /// </summary>
        private void PopulateNameDifferenceList(ListView listView, ParameterName[] nameDifferencesNames, SettingsFile settingsFile)
        {
            List<ParameterName> excludedParameters = GetExcludedParameters(nameDifferencesNames, settingsFile);

            foreach (ParameterName parameterName in nameDifferencesNames)
            {
                if (excludedParameters.Contains(parameterName))
                    continue;

                IParameter parameter = settingsFile.GetIParameter(parameterName);
                ListViewItem listViewItem;

                if (parameter.IsHidden)
                {
                    listViewItem = new ListViewItem(new string[] { HiddenParamString, "?" });
                }
                else if (parameter is IBasicParameter)
                {
                    IBasicParameter tempParameter = (IBasicParameter)parameter;
                    // An unvalued basic parameter shows an empty value. That empty text later
                    // fails IsCompatibleTypes, so such a row cannot be mapped.
                    listViewItem = new ListViewItem(new string[] { parameterName.DisplayName, 
                                                                                             tempParameter.IsValued ? tempParameter.TextValue.AsString() : string.Empty });
                }
                else if (parameter is ArrayParameter)
                {
                    listViewItem = new ListViewItem(new string[] { parameterName.DisplayName, ArrayString });
                }
                else if (parameter is LookupTableParameter)
                {
                    listViewItem = new ListViewItem(new string[] { parameterName.DisplayName, LookupTableString });
                }
                else if (parameter is ILogicManagerParameter)
                {
                    listViewItem = new ListViewItem(new string[] { parameterName.DisplayName, LogicManagerString });
                }
                else
                {
                    throw new Exception("Parameter type not supported: " + parameter.GetType());
                }
                listViewItem.Tag = parameterName;

                listView.Items.Add(listViewItem);
            }
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Returns true only if both strings parse as double under the current culture, or both
        /// parse as boolean. For example, "3.5" with "7" gives true, "True" with "false" gives
        /// true, and "3.5" with "True" gives false. Empty text and the bracketed placeholders fail
        /// both parses, so only basic valued rows can be paired.
        /// </summary>
        private bool IsCompatibleTypes(string value1, string value2)
        {
            // try double first
            try
            {
                Double.Parse(value1);
                Double.Parse(value2);
            }
            catch (Exception)
            {
                // try boolean
                try
                {
                    Boolean.Parse(value1);
                    Boolean.Parse(value2);
                }
                catch (Exception)
                {
                    // unknown type, return false
                    return false;
                }
            }
            return true;
        }

        private void SetMapButtonEnable()
        {
            // The count checks come first, and && stops at the first false, so SelectedItems[0] is
            // only read when each list has exactly one selection.
            _mapButton.Enabled = _listView1.SelectedItems.Count == 1 && _listView2.SelectedItems.Count == 1 && 
                IsCompatibleTypes(_listView1.SelectedItems[0].SubItems[1].Text, _listView2.SelectedItems[0].SubItems[1].Text) &&
                !IsHiddenItemSelected(_listView1) && !IsHiddenItemSelected(_listView2);
        }

        private void _listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetMapButtonEnable();
        }

        private void _listView2_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetMapButtonEnable();
        }

        /// <summary>
        /// Runs only while Map is enabled, which guarantees exactly one selected row in each list.
        /// </summary>
        private void _mapButton_Click(object sender, EventArgs e)
        {
            SettingsMap settingsMap = new SettingsMap();
            settingsMap.SettingName = (ParameterName)_listView1.SelectedItems[0].Tag;
            settingsMap.OriginalValue = _listView1.SelectedItems[0].SubItems[1].Text;
            settingsMap.OriginalName = (ParameterName)_listView2.SelectedItems[0].Tag;
            settingsMap.SettingValue = _listView2.SelectedItems[0].SubItems[1].Text;

            // The row text is the two ParameterName values joined by an arrow, and the value
            // column shows the value that will be written.
            ListViewItem settingMapListViewItem = new ListViewItem(new string[] { settingsMap.OriginalName + " --> " + settingsMap.SettingName, 
                                                                  settingsMap.SettingValue });
            settingMapListViewItem.Tag = settingsMap;
            settingMapListViewItem.Selected = true;

            _nameMappingListView.Items.Add(settingMapListViewItem);

            // The paired rows leave both lists, so a name can be in at most one mapping at a time.
            _listView1.Items.Remove(_listView1.SelectedItems[0]);
            _listView2.Items.Remove(_listView2.SelectedItems[0]);
        }

        /// <summary>
        /// Reverses a mapping. Each selected mapping row is removed, and one row is rebuilt in each
        /// list from its SettingsMap, with the same Tag and value text as before, so the pair can
        /// be mapped again.
        /// </summary>
        private void _unmapButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem listViewItem in _nameMappingListView.SelectedItems)
            {
                _nameMappingListView.Items.Remove(listViewItem);

                ListViewItem originalItem = new ListViewItem(new string[]{((SettingsMap)listViewItem.Tag).SettingName.DisplayName,
                                                                                             ((SettingsMap)listViewItem.Tag).OriginalValue});
                originalItem.Selected = true;
                originalItem.Tag = ((SettingsMap)listViewItem.Tag).SettingName;
                _listView1.Items.Add(originalItem);

                originalItem = new ListViewItem(new string[]{((SettingsMap)listViewItem.Tag).OriginalName.DisplayName,
                                                                                             ((SettingsMap)listViewItem.Tag).SettingValue});
                originalItem.Selected = true;
                originalItem.Tag = ((SettingsMap)listViewItem.Tag).OriginalName;
                _listView2.Items.Add(originalItem);
            }
        }

        private void _nameMappingListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Unmap is enabled while at least one mapping row is selected.
            _unmapButton.Enabled = _nameMappingListView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Makes the last column fill the leftover client width. For example, with a client width
        /// of 672 and earlier columns of 276 and 200, the last column becomes 196.
        /// </summary>
        private void AdjustLastListViewColumn(ListView listView)
        {
            if (listView == null)
                return;

            int width = 0;
            for (int i = 0; i < listView.Columns.Count - 1; ++i)
            {
                width += listView.Columns[i].Width;
            }
            listView.Columns[listView.Columns.Count - 1].Width = listView.ClientSize.Width - width;
        }

        /// <summary>
        /// Layout fires on resize, so each of these handlers keeps its list's last column stretched
        /// to the list's width.
        /// </summary>
        private void _valueDifferencesListView_Layout(object sender, LayoutEventArgs e)
        {
            AdjustLastListViewColumn(_valueDifferencesListView);
        }

        private void _nameMappingListView_Layout(object sender, LayoutEventArgs e)
        {
            AdjustLastListViewColumn(_nameMappingListView);
        }

        private void _listView1_Layout(object sender, LayoutEventArgs e)
        {
            AdjustLastListViewColumn(_listView1);
        }

        private void _listView2_Layout(object sender, LayoutEventArgs e)
        {
            AdjustLastListViewColumn(_listView2);
        }

        private void _valueDifferencesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The context-menu item is enabled only for table rows, while the button is enabled
            // for table, logic-manager and array rows.
            _viewTableDiffMenuItem.Enabled = IsTableDiffItemSelected();
            _diffButton.Enabled = IsTableDiffItemSelected() || IsLogicManagerDiffItemSelected() || IsArrayDiffItemSelected();
        }

        private void _diffButton_Click(object sender, EventArgs e)
        {
            // Dispatch depends only on the placeholder text in the selected row's target-value
            // column.
            if (IsTableDiffItemSelected())
            {
                ShowTableDifferenceForm();
            }
            else if (IsArrayDiffItemSelected())
            {
                ShowArrayDifferenceForm();
            }
            else if (IsLogicManagerDiffItemSelected())
            {
                ShowLogicManagerDifferenceForm();
            }
        }

        private void _valueDifferencesListView_DoubleClick(object sender, EventArgs e)
        {
            // Double-click reuses the button handler, so it does nothing unless one table, array
            // or logic-manager row is selected.
            _diffButton_Click(sender, e);
        }

        private void _viewTableDiffMenuItem_Click(object sender, EventArgs e)
        {
            // This handler also covers array rows, although the selection handler enables the item
            // only for table rows.
            if (IsTableDiffItemSelected())
            {
                ShowTableDifferenceForm();
            }
            else if (IsArrayDiffItemSelected())
            {
                ShowArrayDifferenceForm();
            }
        }

        private bool IsLogicManagerDiffItemSelected()
        {
            // Complex rows put the same placeholder in both value columns, so checking column 1
            // alone is enough.
            return _valueDifferencesListView.SelectedItems.Count == 1 &&
                        _valueDifferencesListView.SelectedItems[0].SubItems[1].Text.Equals(LogicManagerString);
        }

        private bool IsTableDiffItemSelected()
        {
            return _valueDifferencesListView.SelectedItems.Count == 1 &&
                        _valueDifferencesListView.SelectedItems[0].SubItems[1].Text.Equals(LookupTableString);
        }

        private bool IsArrayDiffItemSelected()
        {
            return _valueDifferencesListView.SelectedItems.Count == 1 &&
                        _valueDifferencesListView.SelectedItems[0].SubItems[1].Text.Equals(ArrayString);
        }

        private bool IsHiddenItemSelected(ListView listView)
        {
            return listView.SelectedItems.Count == 1 && listView.SelectedItems[0].SubItems[1].Text.Equals(HiddenParamString);
        }

        private void ShowArrayDifferenceForm()
        {
            // Both descriptors are fetched under the same selected name. The order (target, then
            // original) must match columnNames and the document array passed below.
            ParameterDescriptor[] parameters = new ParameterDescriptor[]{_targetFile.GetArrayParameter((ParameterName)_valueDifferencesListView.SelectedItems[0].Tag).Descriptor,
                                                                         _originalFile.GetArrayParameter((ParameterName)_valueDifferencesListView.SelectedItems[0].Tag).Descriptor};
            string[] columnNames = new string[]{_valueDiff1ColumnHeader.Text, _valueDiff2ColumnHeader.Text};

            TableDifferenceForm tableDifferenceForm = new TableDifferenceForm(parameters, columnNames,
                                                                              new IParameterDocument[] { _targetFile, _originalFile });
            // Shown modally with this dialog as owner, so the comparison cannot change while it is
            // open.
            tableDifferenceForm.ShowDialog(this);
        }

        private void ShowTableDifferenceForm()
        {
            // Same pattern as ShowArrayDifferenceForm, but for lookup tables: target first,
            // original second, matching the column titles.
            LookupTableDescriptor[] lookupTableDescriptors = new LookupTableDescriptor[]{_targetFile.GetTableParameter((ParameterName)_valueDifferencesListView.SelectedItems[0].Tag).Descriptor,
                                                                         _originalFile.GetTableParameter((ParameterName)_valueDifferencesListView.SelectedItems[0].Tag).Descriptor};
            string[] columnNames = new string[]{_valueDiff1ColumnHeader.Text, _valueDiff2ColumnHeader.Text};

            TableDifferenceForm tableDifferenceForm = new TableDifferenceForm(lookupTableDescriptors, columnNames, 
                                                                              new IParameterDocument[] { _targetFile, _originalFile });
            tableDifferenceForm.ShowDialog(this);
        }

        private void ShowLogicManagerDifferenceForm()
        {
            // Both logic-manager parameters are fetched by the selected name. Target comes first,
            // matching the header texts passed as titles.
            ILogicManagerParameter[] logicManagerParameters = new ILogicManagerParameter[]{_targetFile.GetLogicManagerParameter((ParameterName)_valueDifferencesListView.SelectedItems[0].Tag),
                                                                                       _originalFile.GetLogicManagerParameter((ParameterName)_valueDifferencesListView.SelectedItems[0].Tag)};
            LogicManagerDifferenceForm logicManagerDifferenceForm = new LogicManagerDifferenceForm(logicManagerParameters, 
                                                                          new string[]{_valueDiff1ColumnHeader.Text, _valueDiff2ColumnHeader.Text});
            logicManagerDifferenceForm.ShowDialog(this);
        }
    }
}
