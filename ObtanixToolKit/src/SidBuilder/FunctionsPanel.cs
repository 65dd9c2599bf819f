/*
 * Lets the user define "functions" in a SID specification from the parameters of a SID document,
 * and shows them in a list with a property grid for the selected one. Dropping integer or boolean
 * parameters on the list creates new functions, and dropping a single parameter on the grid
 * rebinds the selected function. Renames, removals and drops update the specification's function
 * dictionary and mark it changed. When the specification's non-volatile protocol changes, the save
 * and prepare functions are rebuilt from well-known parameters that are looked up by name. The
 * panel also serves as the property grid's site, so editors in the grid can ask it for both
 * documents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using IFunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.IFunctionDescriptor;
using FunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.FunctionDescriptor;
using LegacyFunction1Descriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LegacyFunction1Descriptor;
using LegacyFunction2Descriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LegacyFunction2Descriptor;
using LegacyFunction3Descriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LegacyFunction3Descriptor;
using MomentaryFunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.MomentaryFunctionDescriptor;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// Implements ISite only so that it can be assigned to the property grid's Site in the
    /// constructor.
    /// </summary>
    internal class FunctionsPanel : UserControl, ISite
    {
        /// <summary>
        /// Sub-command value passed to the host-block "SaveValues" function; it shares its value
        /// with SingleParameterSubCommand, but the two are used separately.
        /// </summary>
        const uint SaveParametersSubCommand = 1;
        /// <summary>
        /// Sub-command value passed to the host-block "PrepareValues" function, which uses the same
        /// request parameter and arguments as "SaveValues".
        /// </summary>
        const uint PrepareParametersSubCommand = 3;
        /// <summary>
        /// Sub-command given to every function created by dropping an integer parameter.
        /// </summary>
        const uint SingleParameterSubCommand = 1;

        /// <summary>
        /// Holds the function dictionaries this panel edits; it is null until Initialize runs, and
        /// most handlers dereference it.
        /// </summary>
        Obtanix.ToolKit.SidBuilder.Specification.SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Source of the parameter descriptors that FindDescriptor looks up by name.
        /// </summary>
        Obtanix.Sid.ISidDocument _sidDocument;
        System.ComponentModel.IContainer _components;
        System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        System.Windows.Forms.Label _headerLabel;
        System.Windows.Forms.Panel _centerPanel;
        System.Windows.Forms.Button _removeButton;
        System.Windows.Forms.ListBox _functionsListBox;
        System.Windows.Forms.Splitter _splitter1;
        /// <summary>
        /// Counter for generated names, starting at 1; GetNextFunctionName only ever increases it,
        /// so generated numbers are never reused within this panel's lifetime.
        /// </summary>
        int _functionNumber = 1;

        #region Constructor

        public FunctionsPanel()
        {
            InitializeComponent();

            // Making the panel the grid's site routes the grid's GetService calls to
            // IServiceProvider.GetService below, which hands out the two documents.
            _itemPropertyGrid.Site = this;
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Only the designer container is disposed here; the child controls are released by
                // base.Dispose through the Controls collection.
                if (disposing && _components != null)
                {
                    _components.Dispose();
                }
            }
            // Always call base.Dispose
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the header, list box, remove button, splitter and property grid, and wires the
        /// list and grid drag-and-drop, selection, key and value-changed events to the handlers
        /// below; the remove button starts disabled until a list item is selected.
        /// </summary>
        void InitializeComponent()
        {
            _itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            _headerLabel = new System.Windows.Forms.Label();
            _centerPanel = new System.Windows.Forms.Panel();
            _removeButton = new System.Windows.Forms.Button();
            _functionsListBox = new System.Windows.Forms.ListBox();
            _splitter1 = new System.Windows.Forms.Splitter();
            _centerPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _itemPropertyGrid
            // 
            _itemPropertyGrid.AllowDrop = true;
            _itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            _itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            _itemPropertyGrid.Location = new System.Drawing.Point(285, 25);
            _itemPropertyGrid.Name = "_itemPropertyGrid";
            _itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            _itemPropertyGrid.Size = new System.Drawing.Size(199, 339);
            _itemPropertyGrid.TabIndex = 30;
            _itemPropertyGrid.DragDrop += new System.Windows.Forms.DragEventHandler(_itemPropertyGrid_DragDrop);
            _itemPropertyGrid.DragEnter += new System.Windows.Forms.DragEventHandler(_itemPropertyGrid_DragEnter);
            _itemPropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(_itemPropertyGrid_PropertyValueChanged);

            // 
            // _headerLabel
            // 
            _headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            _headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            _headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            _headerLabel.Location = new System.Drawing.Point(0, 0);
            _headerLabel.Name = "_headerLabel";
            _headerLabel.Size = new System.Drawing.Size(484, 25);
            _headerLabel.TabIndex = 29;
            _headerLabel.Text = "Functions";
            // 
            // _centerPanel
            // 
            _centerPanel.Controls.Add(_removeButton);
            _centerPanel.Controls.Add(_functionsListBox);
            _centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _centerPanel.Location = new System.Drawing.Point(0, 25);
            _centerPanel.Name = "_centerPanel";
            _centerPanel.Size = new System.Drawing.Size(285, 339);
            _centerPanel.TabIndex = 31;
            // 
            // _removeButton
            // 
            _removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            _removeButton.Enabled = false;
            _removeButton.Location = new System.Drawing.Point(4, 310);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new System.Drawing.Size(90, 24);
            _removeButton.TabIndex = 35;
            _removeButton.Text = "Remove";
            _removeButton.Click += new System.EventHandler(_removeButton_Click);
            // 
            // _functionsListBox
            // 
            _functionsListBox.AllowDrop = true;
            _functionsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            _functionsListBox.Location = new System.Drawing.Point(0, 1);
            _functionsListBox.Name = "_functionsListBox";
            _functionsListBox.Size = new System.Drawing.Size(284, 303);
            _functionsListBox.TabIndex = 36;
            _functionsListBox.DragEnter += new System.Windows.Forms.DragEventHandler(_functionsListBox_DragEnter);
            _functionsListBox.DragDrop += new System.Windows.Forms.DragEventHandler(_functionsListBox_DragDrop);
            _functionsListBox.SelectedIndexChanged += new System.EventHandler(_functionsListBox_SelectedIndexChanged);
            _functionsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(_functionsListBox_KeyDown);
            // 
            // _splitter1
            // 
            _splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            _splitter1.Location = new System.Drawing.Point(282, 25);
            _splitter1.Name = "splitter1";
            _splitter1.Size = new System.Drawing.Size(3, 339);
            _splitter1.TabIndex = 32;
            _splitter1.TabStop = false;
            // 
            // FunctionsPanel
            // 
            Controls.Add(_splitter1);
            Controls.Add(_centerPanel);
            Controls.Add(_itemPropertyGrid);
            Controls.Add(_headerLabel);
            Name = "FunctionsPanel";
            Size = new System.Drawing.Size(484, 364);
            _centerPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        #region Functions method

        /// <summary>
        /// Must be called before the panel is used, because every handler dereferences the two
        /// documents stored here.
        /// </summary>
        public void Initialize(Obtanix.ToolKit.SidBuilder.Specification.SidSpecDocument sidSpecDocument, Obtanix.Sid.ISidDocument sidDocument)
        {
            _sidSpecDocument = sidSpecDocument;
            _sidDocument = sidDocument;

            // Fill in the list box
            PopulateListBoxItems();

            // These need to be here since the expectation is that this object 
            // is created once and then Initialize is called whenever it becomes visible
            _sidSpecDocument.NonVolatileChangeListener += OnNonVolatileChanged;
            PopulateListBoxItems();
        }

        /// <summary>
        /// Currently approves every removal regardless of the name passed in.
        /// </summary>
        public bool IsOkToRemoveItem(ParameterName itemName)
        {
            return true;

        }

        /// <summary>
        /// Rebuilds the list from the dictionary's values. Selecting index 0 raises
        /// SelectedIndexChanged, which loads that function into the grid; when the dictionary is
        /// empty, the grid stays cleared by the line above.
        /// </summary>
        private void PopulateListBoxItems()
        {
            _functionsListBox.Items.Clear();
            _itemPropertyGrid.SelectedObject = null;

            foreach (IFunctionDescriptor functionDescriptor in _sidSpecDocument.FunctionDescriptors.Values)
            {
                // The list stores the descriptor's Name object rather than a string, and other
                // handlers cast SelectedItem back to ParameterName to use it as a dictionary key.
                _functionsListBox.Items.Add(functionDescriptor.Name);
            }

            // Get the list to show the first item
            if (_functionsListBox.Items.Count > 0)
                _functionsListBox.SelectedIndex = 0;
        }

        private void NotifyDataChanged()
        {
            // Marks the specification as modified; every edit path in this panel ends here.
            _sidSpecDocument.HasChanged = true;
        }
        #endregion

        #region NonVolatile stuff
        /// <summary>
        /// Handler for NonVolatileChangeListener. It first deletes any existing "SaveValues" and
        /// "PrepareValues" entries, so that switching protocols never leaves functions from the
        /// previous protocol behind.
        /// </summary>
        private void OnNonVolatileChanged()
        {
            // Remove (clear) any previously added save values
            _sidSpecDocument.FunctionDescriptors.Remove(new ParameterName("SaveValues"));
            _sidSpecDocument.FunctionDescriptors.Remove(new ParameterName("PrepareValues"));

            // Both device-block protocols return here without adding save functions and without
            // calling PopulateListBoxItems.
            if (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.DeviceBlock ||
                _sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.DeviceBlockProtected)
            {
                // Don't need to do anything, the device just responds with a success or failure
                return;
            }

            if (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.HostBlock)
            {
                CreateNonVolatileGroupFunctions();
            }
            else if (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatile1_ExposureTimeGroupNumber)
            {
                CreateLegacyNonVolatile1GroupFunctions();
            }
            else if (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatile2_WriteOK)
            {
                CreateLegacyNonVolatile2GroupFunctions();
            }
            else if (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatile3_ParameterBlockSaveRequest)
            {
                CreateLegacyNonVolatile3GroupFunctions();
            }

            PopulateListBoxItems();
        }

        /// <summary>
        /// The host-block protocol needs both ToolCmdNonVolatileRequest and
        /// ToolCmdNonVolatileGroupId; if either is missing, no function is added, although the
        /// request may already have been switched to Invoke access.
        /// </summary>
        private void CreateNonVolatileGroupFunctions()
        {
            SpecItemDescriptor functionNameDescriptor = FindDescriptor("ToolCmdNonVolatileRequest");
            if (functionNameDescriptor == null) return;
            functionNameDescriptor.Access = AccessType.Invoke;

            SpecItemDescriptor groupIdDescriptor = FindDescriptor("ToolCmdNonVolatileGroupId");
            if (groupIdDescriptor == null) return;
            groupIdDescriptor.Access = AccessType.Invoke;

            // Both functions share this single argument collection and request descriptor and
            // differ only in sub-command, 1 for save and 3 for prepare.
            ICollection<SpecItemDescriptor> functionArgs = new List<SpecItemDescriptor> { groupIdDescriptor };
            if (!_sidSpecDocument.FunctionDescriptors.Contains(new ParameterName("SaveValues")))
                _sidSpecDocument.FunctionDescriptors.Add(
                    new ParameterName("SaveValues"),
                    new FunctionDescriptor("SaveValues", functionNameDescriptor, SaveParametersSubCommand, functionArgs));

            if (!_sidSpecDocument.FunctionDescriptors.Contains(new ParameterName("PrepareValues")))
                _sidSpecDocument.FunctionDescriptors.Add(
                    new ParameterName("PrepareValues"),
                    new FunctionDescriptor("PrepareValues", functionNameDescriptor, PrepareParametersSubCommand, functionArgs));
        }

        /// <summary>
        /// Builds "SaveValues" from UpdateRequest, UpdateResult and UpdateRequestGroupNumber; the
        /// first one that cannot be found stops the method, and any descriptor found before it
        /// keeps its Invoke access.
        /// </summary>
        private void CreateLegacyNonVolatile1GroupFunctions()
        {
            SpecItemDescriptor requestDescriptor = FindDescriptor("UpdateRequest");
            if (requestDescriptor == null) return;
            requestDescriptor.Access = AccessType.Invoke;

            SpecItemDescriptor resultDescriptor = FindDescriptor("UpdateResult");
            if (resultDescriptor == null) return;
            resultDescriptor.Access = AccessType.Invoke;

            SpecItemDescriptor requestGroupDescriptor = FindDescriptor("UpdateRequestGroupNumber");
            if (requestGroupDescriptor == null) return;
            requestGroupDescriptor.Access = AccessType.Invoke;

            // The argument table is keyed by the group-number descriptor's name and holds that
            // descriptor as its only entry.
            IDictionary args = new Hashtable();
            args.Add(requestGroupDescriptor.Name, requestGroupDescriptor);
            // There is no Contains check here, so this relies on OnNonVolatileChanged having
            // already removed any earlier "SaveValues".
            _sidSpecDocument.FunctionDescriptors.Add(
                new ParameterName("SaveValues"),
                new LegacyFunction1Descriptor("SaveValues", requestDescriptor, resultDescriptor, args));
        }

        private void CreateLegacyNonVolatile2GroupFunctions()
        {
            // Falls back to ParameterBlockSaveRequest when WRITE_OK is absent; with neither
            // present, no function is created.
            SpecItemDescriptor descriptor = FindDescriptor("WRITE_OK");
            if (descriptor == null)
            {
                descriptor = FindDescriptor("ParameterBlockSaveRequest");
                if (descriptor == null) return;
            }
            descriptor.Access = AccessType.Invoke;

            _sidSpecDocument.FunctionDescriptors.Add(
                new ParameterName("SaveValues"),
                new LegacyFunction2Descriptor("SaveValues", descriptor));

        }

        /// <summary>
        /// Same lookup and fallback as the legacy-2 case; only the descriptor type that gets
        /// created is different.
        /// </summary>
        private void CreateLegacyNonVolatile3GroupFunctions()
        {
            SpecItemDescriptor descriptor = FindDescriptor("WRITE_OK");
            if (descriptor == null)
            {
                descriptor = FindDescriptor("ParameterBlockSaveRequest");
                if (descriptor == null) return;
            }
            descriptor.Access = AccessType.Invoke;

            _sidSpecDocument.FunctionDescriptors.Add(
                new ParameterName("SaveValues"),
                new LegacyFunction3Descriptor("SaveValues", descriptor));
        }
        #endregion

        /// <summary>
        /// Tries the exact name first and then the same name with a leading underscore, so
        /// "UpdateResult" can match "_UpdateResult". Each call wraps the match in a new
        /// SpecItemDescriptor and returns null when neither name exists.
        /// </summary>
        private SpecItemDescriptor FindDescriptor(string name)
        {
            // First try the name, then try a name with a _ prefix
            ParameterDescriptor descriptor = (ParameterDescriptor)_sidDocument.ParameterDescriptors[new ParameterName(name)];
            if (descriptor == null)
                descriptor = (ParameterDescriptor)_sidDocument.ParameterDescriptors[new ParameterName("_" + name)];

            if (descriptor == null) return null;
            return new SpecItemDescriptor(descriptor, _sidSpecDocument);
        }

        /// <summary>
        /// Removes the key from the dictionary but deletes whichever list entry is currently
        /// selected, so callers must make sure the selection matches functionName. It then selects
        /// the last entry, which is index -1 and clears the selection once the list is empty.
        /// </summary>
        private void Remove(ParameterName functionName)
        {
            if (functionName == null) return;
            _sidSpecDocument.FunctionDescriptors.Remove(functionName);
            this._functionsListBox.Items.Remove(this._functionsListBox.SelectedItem);
            this._functionsListBox.SelectedIndex = this._functionsListBox.Items.Count - 1;
            this._functionsListBox.Select();
            NotifyDataChanged();
        }

        /// <summary>
        /// Reuses the specification's shared SpecItemDescriptor for this parameter when one exists,
        /// so several functions bound to the same parameter share one descriptor. Setting Invoke
        /// access therefore affects that shared instance.
        /// </summary>
        private void SetupFunctionDescriptor(IFunctionDescriptor functionDescriptor, ParameterDescriptor paramDescriptor)
        {
            SpecItemDescriptor specDescriptor;
            if (_sidSpecDocument.FunctionParameterDescriptors.ContainsKey(paramDescriptor.Name))
            {
                specDescriptor = _sidSpecDocument.FunctionParameterDescriptors[paramDescriptor.Name];
            }
            else
            {
                specDescriptor = new SpecItemDescriptor(paramDescriptor, _sidSpecDocument);
                _sidSpecDocument.FunctionParameterDescriptors.Add(specDescriptor.Name, specDescriptor);
            }

            functionDescriptor.InvokeParameterDescriptor = specDescriptor;
            functionDescriptor.InvokeParameterDescriptor.Access = AccessType.Invoke;
        }

        /// <summary>
        /// Integer parameters become a FunctionDescriptor with sub-command 1 and no arguments.
        /// Boolean parameters become a momentary function using the "False" and "True" strings and
        /// 1.0f. The drop handlers depend on DragEnter having accepted only these two data types.
        /// </summary>
        private IFunctionDescriptor GetFunctionDescriptor(ParameterDescriptor paramDescriptor)
        {
            IFunctionDescriptor descriptor = null;

            if (paramDescriptor.DataTypeDescriptor is IntegerDescriptor)
            {
                descriptor = new FunctionDescriptor(GetNextFunctionName(), (SpecItemDescriptor)null, SingleParameterSubCommand, (ICollection<SpecItemDescriptor>)null);
            }
            else if (paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                descriptor = new MomentaryFunctionDescriptor(
                    GetNextFunctionName(), null, bool.FalseString, bool.TrueString, 1.0f);
            }

            SetupFunctionDescriptor(descriptor, paramDescriptor);

            return descriptor;
        }


        /// <summary>
        /// Skips numbers that are already taken. For example, with the counter at 1 and only
        /// "Function 1" present, the loop moves to 2, returns "Function 2" and leaves the counter
        /// at 3.
        /// </summary>
        private string GetNextFunctionName()
        {
            string name = "Function " + _functionNumber;
            while (_sidSpecDocument.FunctionDescriptors[name] != null)
            {
                _functionNumber++;
                name = "Function " + _functionNumber;
            }
            _functionNumber++;

            return name;
        }

        /// <summary>
        /// Accepts only writable, non-computed ParameterDescriptors with an integer or boolean data
        /// type, the same two types GetFunctionDescriptor can turn into functions.
        /// </summary>
        private bool IsValidFunctionParameterDescriptor(object obj)
        {
            bool valid = !(obj is ComputedParameterDescriptor);
            if (valid)
            {
                ParameterDescriptor descriptor = obj as ParameterDescriptor;
                valid = descriptor != null &&
                        (descriptor.DataTypeDescriptor is IntegerDescriptor || descriptor.DataTypeDescriptor is BooleanDescriptor) &&
                        !descriptor.IsReadOnly; // Stop dragging buttons from SID to cause errors.
            }
            return valid;
        }

        #region ISite Members

        /// <summary>
        /// Reports the property grid, not this panel, as the sited component.
        /// </summary>
        IComponent ISite.Component
        {
            get
            {
                return _itemPropertyGrid;
            }
        }

        bool ISite.DesignMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Supplies only the SID document and the specification document, and returns null for any
        /// other service type.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(Obtanix.Sid.ISidDocument))
            {
                return _sidDocument;
            }
            else if (serviceType == typeof(Obtanix.ToolKit.SidBuilder.Specification.SidSpecDocument))
            {
                return _sidSpecDocument;
            }

            return null;
        }

        IContainer ISite.Container
        {
            get
            {
                // Returns the panel's own Container, which is null unless the panel itself has
                // been sited in one.
                return Container;
            }
        }

        string ISite.Name
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }
        #endregion

        private void _removeButton_Click(object sender, System.EventArgs e)
        {
            // The button is enabled only while an item is selected, as set in
            // SelectedIndexChanged, so SelectedItem is non-null here.
            Remove((ParameterName)_functionsListBox.SelectedItem);
        }

        /// <summary>
        /// When the grid renames a function, the descriptor is still stored under its old key, so
        /// it is looked up by e.OldValue. A clash with an existing key restores the old name;
        /// otherwise it is re-added under the new key and the list is rebuilt with the renamed
        /// function selected.
        /// </summary>
        private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.Label.Equals("Name"))
            {
                IFunctionDescriptor functionDescriptor = (IFunctionDescriptor)_sidSpecDocument.FunctionDescriptors[(ParameterName)e.OldValue];
                if (_sidSpecDocument.FunctionDescriptors.Contains(functionDescriptor.Name))
                {
                    MessageBox.Show(this, "Function name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    functionDescriptor.Name = (ParameterName)e.OldValue;
                    _itemPropertyGrid.Refresh();
                    return;
                }

                // Remove also marks the document changed and shifts the selection, but
                // PopulateListBoxItems and the SelectedItem assignment below replace that
                // selection.
                Remove((ParameterName)e.OldValue);
                _sidSpecDocument.FunctionDescriptors.Add(functionDescriptor.Name, functionDescriptor);
                PopulateListBoxItems();

                this._functionsListBox.SelectedItem = functionDescriptor.Name;
                NotifyDataChanged();
            }
        }

        /// <summary>
        /// The grid accepts exactly one valid parameter, because a drop here rebinds the selected
        /// function rather than creating one.
        /// </summary>
        private void _itemPropertyGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ArrayList)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            ArrayList resultArrayList = (ArrayList)e.Data.GetData(typeof(ArrayList));
            if (resultArrayList.Count != 1 || !IsValidFunctionParameterDescriptor(resultArrayList[0]))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Copy;
        }

        private void _itemPropertyGrid_DragDrop(object sender, DragEventArgs e)
        {
            ArrayList resultArrayList = (ArrayList)e.Data.GetData(typeof(ArrayList));

            // Without a selected function there is nothing to rebind, so the drop is ignored.
            if (resultArrayList.Count != 1 || _functionsListBox.SelectedItem == null)
                return;

            IFunctionDescriptor functionDescriptor = (IFunctionDescriptor)_sidSpecDocument.FunctionDescriptors[(ParameterName)_functionsListBox.SelectedItem];
            SetupFunctionDescriptor(functionDescriptor, (ParameterDescriptor)resultArrayList[0]);

            _itemPropertyGrid.Refresh();
            NotifyDataChanged();
        }

        /// <summary>
        /// Unlike the grid, the list accepts any number of parameters, but every one of them must
        /// pass validation or the whole drag is refused.
        /// </summary>
        private void _functionsListBox_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ArrayList)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            ArrayList resultArrayList = (ArrayList)e.Data.GetData(typeof(ArrayList));
            foreach (object obj in resultArrayList)
            {
                if (!IsValidFunctionParameterDescriptor(obj))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }

            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Each dropped parameter becomes a new auto-named function that is added to both the
        /// dictionary and the list, and the last one added ends up selected.
        /// </summary>
        private void _functionsListBox_DragDrop(object sender, DragEventArgs e)
        {
            ArrayList resultArrayList = (ArrayList)e.Data.GetData(typeof(ArrayList));

            IFunctionDescriptor newDescriptor;
            foreach (ParameterDescriptor paramDescriptor in resultArrayList)
            {
                newDescriptor = GetFunctionDescriptor(paramDescriptor);
                _sidSpecDocument.FunctionDescriptors.Add(newDescriptor.Name, newDescriptor);
                _functionsListBox.Items.Add(newDescriptor.Name);
            }
            this._functionsListBox.SelectedIndex = this._functionsListBox.Items.Count - 1;
            this._functionsListBox.Select();
            NotifyDataChanged();

        }

        /// <summary>
        /// After Remove, the list is rebuilt, so the selection returns to the first function rather
        /// than the last.
        /// </summary>
        private void _functionsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (_functionsListBox.SelectedItem != null)
                {
                    Remove((ParameterName)_functionsListBox.SelectedItem);
                    PopulateListBoxItems();
                }
            }
        }

        /// <summary>
        /// Keeps the remove button and the grid in step with the selection; the selected name is
        /// used as the dictionary key to find the descriptor to show.
        /// </summary>
        private void _functionsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _removeButton.Enabled = !(_functionsListBox.SelectedItem == null);

            if (_functionsListBox.SelectedItem == null)
            {
                _itemPropertyGrid.SelectedObject = null;
            }
            else
            {
                _itemPropertyGrid.SelectedObject = _sidSpecDocument.FunctionDescriptors[(ParameterName)_functionsListBox.SelectedItem];
            }
        }
    }
}
