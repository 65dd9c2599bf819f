/*
 * Edits the ordered list of security levels held by a SidSpecDocument: a list box shows the
 * levels, a property grid edits the selected one, and buttons add, remove and reorder them.
 * Initialize must run before any handler, because every handler reads the spec document it stores.
 * Removals, renames and moves change the document's SecurityDescriptors first and then rebuild the
 * list box from it with UpdateListBox, so the document decides the order; additions append to
 * both. Each handler ends by setting the document's HasChanged flag.
 */
using System;
using System.Windows.Forms;

using Obtanix.Sid;

using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.SidBuilder
{
    internal class SecurityProtocolPanel : UserControl
    {
        #region Constructor/Destructor
        public SecurityProtocolPanel()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check means a second Dispose call skips releasing _components, while
            // the base call below still runs each time.
            if (!IsDisposed)
            {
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
        #endregion

        #region Designer generated code and controls
        private void InitializeComponent()
        {
            _northPanel = new System.Windows.Forms.Panel();
            _headerLabel = new System.Windows.Forms.Label();
            _centerPanel = new System.Windows.Forms.Panel();
            _securityLevelsGroupBox = new System.Windows.Forms.GroupBox();
            _propertiesLabel = new System.Windows.Forms.Label();
            _levelsIdLabel = new System.Windows.Forms.Label();
            _downButton = new System.Windows.Forms.Button();
            _upButton = new System.Windows.Forms.Button();
            _securityLevelsListBox = new System.Windows.Forms.ListBox();
            _removeButton = new System.Windows.Forms.Button();
            _addButton = new System.Windows.Forms.Button();
            _levelPropertyGrid = new System.Windows.Forms.PropertyGrid();
            _northPanel.SuspendLayout();
            _centerPanel.SuspendLayout();
            _securityLevelsGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // _northPanel
            // 
            _northPanel.Controls.Add(_headerLabel);
            _northPanel.Dock = System.Windows.Forms.DockStyle.Top;
            _northPanel.Location = new System.Drawing.Point(0, 0);
            _northPanel.Name = "_northPanel";
            _northPanel.Size = new System.Drawing.Size(500, 25);
            _northPanel.TabIndex = 18;
            // 
            // _headerLabel
            // 
            _headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            _headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            _headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            _headerLabel.Location = new System.Drawing.Point(0, 0);
            _headerLabel.Name = "_headerLabel";
            _headerLabel.Size = new System.Drawing.Size(500, 25);
            _headerLabel.TabIndex = 17;
            _headerLabel.Text = "Security";
            // 
            // _centerPanel
            // 
            _centerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            _centerPanel.Controls.Add(_securityLevelsGroupBox);
            _centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _centerPanel.Location = new System.Drawing.Point(0, 25);
            _centerPanel.Name = "_centerPanel";
            _centerPanel.Size = new System.Drawing.Size(500, 375);
            _centerPanel.TabIndex = 21;
            // 
            // _securityLevelsGroupBox
            // 
            _securityLevelsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            _securityLevelsGroupBox.Controls.Add(_propertiesLabel);
            _securityLevelsGroupBox.Controls.Add(_levelsIdLabel);
            _securityLevelsGroupBox.Controls.Add(_downButton);
            _securityLevelsGroupBox.Controls.Add(_upButton);
            _securityLevelsGroupBox.Controls.Add(_securityLevelsListBox);
            _securityLevelsGroupBox.Controls.Add(_removeButton);
            _securityLevelsGroupBox.Controls.Add(_addButton);
            _securityLevelsGroupBox.Controls.Add(_levelPropertyGrid);
            _securityLevelsGroupBox.Location = new System.Drawing.Point(14, 5);
            _securityLevelsGroupBox.Name = "_securityLevelsGroupBox";
            _securityLevelsGroupBox.Size = new System.Drawing.Size(468, 353);
            _securityLevelsGroupBox.TabIndex = 1;
            _securityLevelsGroupBox.TabStop = false;
            // 
            // _propertiesLabel
            // 
            _propertiesLabel.Location = new System.Drawing.Point(250, 16);
            _propertiesLabel.Name = "_propertiesLabel";
            _propertiesLabel.Size = new System.Drawing.Size(100, 16);
            _propertiesLabel.TabIndex = 23;
            _propertiesLabel.Text = "Properties:";
            _propertiesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _levelsIdLabel
            // 
            _levelsIdLabel.Location = new System.Drawing.Point(20, 16);
            _levelsIdLabel.Name = "_levelsIdLabel";
            _levelsIdLabel.Size = new System.Drawing.Size(100, 16);
            _levelsIdLabel.TabIndex = 22;
            _levelsIdLabel.Text = "Levels:";
            _levelsIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _downButton
            // 
            _downButton.Enabled = false;
            _downButton.Image = Resources.SelectionDown;
            _downButton.Location = new System.Drawing.Point(210, 80);
            _downButton.Name = "_downButton";
            _downButton.Size = new System.Drawing.Size(24, 23);
            _downButton.TabIndex = 21;
            _downButton.Click += new System.EventHandler(_downButton_Click);
            // 
            // _upButton
            // 
            _upButton.Enabled = false;
            _upButton.Image = Resources.SelectionUp;
            _upButton.Location = new System.Drawing.Point(210, 50);
            _upButton.Name = "_upButton";
            _upButton.Size = new System.Drawing.Size(24, 23);
            _upButton.TabIndex = 20;
            _upButton.Click += new System.EventHandler(_upButton_Click);
            // 
            // _securityLevelsListBox
            // 
            _securityLevelsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            _securityLevelsListBox.Location = new System.Drawing.Point(20, 40);
            _securityLevelsListBox.Name = "_securityLevelsListBox";
            _securityLevelsListBox.Size = new System.Drawing.Size(175, 238);
            _securityLevelsListBox.TabIndex = 19;
            _securityLevelsListBox.SelectedIndexChanged += new System.EventHandler(_securityLevelsListBox_SelectedIndexChanged);
            // 
            // _removeButton
            // 
            _removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            _removeButton.Enabled = false;
            _removeButton.Location = new System.Drawing.Point(110, 309);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new System.Drawing.Size(72, 24);
            _removeButton.TabIndex = 18;
            _removeButton.Text = "Remove";
            _removeButton.Click += new System.EventHandler(_removeButton_Click);
            // 
            // _addButton
            // 
            _addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            _addButton.Location = new System.Drawing.Point(30, 309);
            _addButton.Name = "_addButton";
            _addButton.Size = new System.Drawing.Size(72, 24);
            _addButton.TabIndex = 17;
            _addButton.Text = "Add";
            _addButton.Click += new System.EventHandler(_addButton_Click);
            // 
            // _levelPropertyGrid
            // 
            _levelPropertyGrid.AllowDrop = true;
            _levelPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            _levelPropertyGrid.HelpVisible = false;
            _levelPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            _levelPropertyGrid.Location = new System.Drawing.Point(250, 40);
            _levelPropertyGrid.Name = "_levelPropertyGrid";
            _levelPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            _levelPropertyGrid.Size = new System.Drawing.Size(198, 293);
            _levelPropertyGrid.TabIndex = 16;
            _levelPropertyGrid.ToolbarVisible = false;
            _levelPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(_levelPropertyGrid_PropertyValueChanged);
            // 
            // SecurityProtocolPanel
            // 
            Controls.Add(_centerPanel);
            Controls.Add(_northPanel);
            Name = "SecurityProtocolPanel";
            Size = new System.Drawing.Size(500, 400);
            _northPanel.ResumeLayout(false);
            _centerPanel.ResumeLayout(false);
            _securityLevelsGroupBox.ResumeLayout(false);
            ResumeLayout(false);

        }

        private System.Windows.Forms.Panel _northPanel;
        private System.Windows.Forms.Label _headerLabel;
        private System.Windows.Forms.Panel _centerPanel;
        /// <summary>
        /// Set by Initialize; its SecurityDescriptors collection is the one every handler reads and
        /// changes.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;
        private System.Windows.Forms.GroupBox _securityLevelsGroupBox;
        private System.Windows.Forms.Label _propertiesLabel;
        private System.Windows.Forms.Label _levelsIdLabel;
        private System.Windows.Forms.Button _downButton;
        private System.Windows.Forms.Button _upButton;
        private System.Windows.Forms.ListBox _securityLevelsListBox;
        private System.Windows.Forms.Button _removeButton;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.PropertyGrid _levelPropertyGrid;
        private System.ComponentModel.Container _components;
        #endregion

        #region Public/Private methods
        #region Delegate declarations
        /// <summary>
        /// Callback declaration
        /// </summary>
        /// <param name="descriptor">Parameter descriptor</param>
        public delegate void ItemAddedListener(IParameterDescriptor descriptor);
        #endregion

        #region SID Model
        /// <summary>
        /// Drops any old entries and the grid's selection before refilling from the new document,
        /// so no level from an earlier document stays visible.
        /// </summary>
        public void Initialize(SidSpecDocument sidSpecDocument, ISidDocument sidDocument)
        {
            _sidSpecDocument = sidSpecDocument;
            _securityLevelsListBox.Items.Clear();
            _levelPropertyGrid.SelectedObject = null;

            UpdateListBox();
        }

        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }
        #endregion

        #region Control event handlers

        private void _securityLevelsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection comes from clearing or rebuilding the list, and then every button
            // that acts on a selected level is disabled.
            if (_securityLevelsListBox.SelectedItem != null)
            {
                SecurityLevelDescriptor securityLevel =
                    (SecurityLevelDescriptor)_securityLevelsListBox.SelectedItem;

                _levelPropertyGrid.SelectedObject = securityLevel;


                // Up is disabled on the first entry and Down on the last, so MoveItem only gets
                // target indexes inside the list.
                _upButton.Enabled =
                    (_securityLevelsListBox.SelectedIndex != 0);

                _downButton.Enabled =
                    (_securityLevelsListBox.SelectedIndex != (_securityLevelsListBox.Items.Count - 1));

                _removeButton.Enabled = true;
            }
            else
            {
                _levelPropertyGrid.SelectedObject = null;
                _upButton.Enabled = false;
                _downButton.Enabled = false;
                _removeButton.Enabled = false;
            }

            // This runs on every selection change, not only on edits, so merely selecting a level
            // also sets HasChanged.
            NotifyDataChanged();
        }

        private void _addButton_Click(object sender, EventArgs e)
        {
            AddSecurityLevel();
        }

        private void AddSecurityLevel()
        {           
            // Searches upward from count + 1 for the first "Level N" name no existing level uses,
            // e.g. with "Level 1" and "Level 3" present the count is 2, so "Level 3" is tried and
            // rejected, then "Level 4" is chosen.
            int levelIndex = _securityLevelsListBox.Items.Count + 1;
            string levelName = null;

            do
            {
                levelName = "Level " + levelIndex;

                foreach (SecurityLevelDescriptor level in _sidSpecDocument.SecurityDescriptors)
                {
                    if (level.Name.Equals(levelName))
                    {
                        // A null name tells the do-while loop to try the next number.
                        levelName = null;
                        break;
                    }
                }

                levelIndex++;
            }
            while (levelName == null);

            // The number given to the descriptor is count + 1 even when the name's number was
            // pushed higher by a clash, as in the example above where it gets 3 and the name
            // "Level 4".
            SecurityLevelDescriptor levelDescriptor =
                new SecurityLevelDescriptor(_securityLevelsListBox.Items.Count + 1, levelName);

            _sidSpecDocument.SecurityDescriptors.Add(levelDescriptor);
            _securityLevelsListBox.Items.Add(levelDescriptor);
            // Selecting the new entry runs the selection handler, which shows it in the grid and
            // sets the button states.
            _securityLevelsListBox.SetSelected(_securityLevelsListBox.Items.Count-1, true);

            NotifyDataChanged();
        }

        private void _removeButton_Click(object sender, EventArgs e)
        {
            _sidSpecDocument.SecurityDescriptors.Remove(
                (SecurityLevelDescriptor)_securityLevelsListBox.SelectedItem);

            // The old index is read before the rebuild so a neighbour can be selected afterwards;
            // e.g. removing index 2 of 3 leaves 2 items, so 2 >= 2 and index 1 is selected, while
            // removing the only item gives index -1, meaning no selection.
            int prevIndex = _securityLevelsListBox.SelectedIndex;
            _securityLevelsListBox.SelectedItem = null;
            UpdateListBox();

            if (prevIndex >= _securityLevelsListBox.Items.Count)
            {
                _securityLevelsListBox.SelectedIndex = _securityLevelsListBox.Items.Count - 1;
            }
            else
            {
                _securityLevelsListBox.SelectedIndex = prevIndex;
            }

            NotifyDataChanged();
        }

        private void UpdateListBox()
        {
            // Selection is restored by object, not by index, so after a move the same descriptor
            // stays selected at its new position.
            object selectedItem = _securityLevelsListBox.SelectedItem;

            _securityLevelsListBox.Items.Clear();

            foreach (SecurityLevelDescriptor descriptor in _sidSpecDocument.SecurityDescriptors)
            {
                _securityLevelsListBox.Items.Add(descriptor);
            }

            _securityLevelsListBox.SelectedItem = selectedItem;
        }

        private void _levelPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only a Name edit rebuilds the list, so the list entries are redrawn; other property
            // edits just mark the document changed.
            if (e.ChangedItem.Label.Equals("Name"))
            {
                UpdateListBox();
            }

            NotifyDataChanged();
        }

        private void _upButton_Click(object sender, EventArgs e)
        {
            MoveItem(_securityLevelsListBox.SelectedIndex - 1);
        }

        private void _downButton_Click(object sender, EventArgs e)
        {
            MoveItem(_securityLevelsListBox.SelectedIndex + 1);
        }

        /// <summary>
        /// The document's collection is reordered first and the list is rebuilt from it, so the
        /// list box order always follows the document.
        /// </summary>
        private void MoveItem(int insertIndex)
        {
            SecurityLevelDescriptor descriptor = 
                (SecurityLevelDescriptor)_securityLevelsListBox.SelectedItem;

            _sidSpecDocument.SecurityDescriptors.Move(descriptor, insertIndex);

            UpdateListBox();
            NotifyDataChanged();
        }
        #endregion
        #endregion
    }
}
