/*
 * Keeps a spec document's event status descriptors in step with a list box of names and a property
 * grid. Initialize stores both documents and fills the list. Choosing a name loads the matching
 * descriptor into the grid. Each grid edit, removal or drop sets the spec document's HasChanged
 * flag. The panel is also the grid's site and service provider, so editors shown in the grid can
 * reach both documents and the selected detail.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.ToolKit.SidBuilder.EventStatusDefinition;
using EventStatusDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;

#endregion

namespace Obtanix.ToolKit.SidBuilder {
    /// <summary>
    /// Lists the document's event status descriptors and edits the selected one in a property grid.
    /// The panel is the grid's site, so editors can get the documents and the selected detail
    /// through GetService.
    /// </summary>
    internal class EventStatusPanel : UserControl, ISite, IServiceProvider {
        public delegate void ItemAddedListener(object descriptor);

        private IContainer components;
        private Label _headerLabel;

        private Button _sbRemoveEventStatus;
        private ListBox _eventStatusList;
        private PropertyGrid _itemPropertyGrid;
        private Splitter splitter1;
        /// <summary>
        /// Its EventStatusDescriptors collection is keyed by descriptor name and backs the list
        /// box. It stays null until Initialize runs.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Only handed out through GetService; the panel itself never reads it.
        /// </summary>
        private ISidDocument _sidDocument;
        #region IServiceProvider Members

        /// <summary>
        /// Matches requests by exact Type equality, so asking for a base type of SidSpecDocument
        /// returns null. Any unmatched type also gets null rather than going to the base control.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType) {
            if (serviceType == typeof(ISidDocument))
                return _sidDocument;
            if (serviceType == typeof(SidSpecDocument))
                return _sidSpecDocument;
            if (serviceType == typeof(ISite))
                return this;
            if (serviceType == typeof(IEventStatusDetail))
            {
                // Null when nothing is selected or the selected object is not an
                // IEventStatusDetail.
                if (_itemPropertyGrid.SelectedObject != null)
                {
                    return _itemPropertyGrid.SelectedObject as IEventStatusDetail;
                }
                return null;
            }

            return null;
        }

        #endregion

        #region ISite Members

        /// <summary>
        /// Reports the property grid as the sited component, since the constructor assigns this
        /// panel as the grid's Site.
        /// </summary>
        IComponent ISite.Component {
            get {
                return _itemPropertyGrid;
            }
        }

        IContainer ISite.Container {
            get {
                return Container;
            }
        }

        /// <summary>
        /// Always false, so anything sited here behaves as at run time, not as in a designer.
        /// </summary>
        bool ISite.DesignMode {
            get {
                return false;
            }
        }

        /// <summary>
        /// Shares the panel's Name, so renaming through the site renames the panel control.
        /// </summary>
        string ISite.Name {
            get {
                return Name;
            }
            set {
                Name = value;
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Only the designer container is disposed here; base.Dispose handles the rest. The
        /// IsDisposed check keeps a second call from disposing components again.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!IsDisposed) {
                if (disposing) {
                    if (components != null) {
                        components.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        private void _sbRemoveEventStatus_Click(object sender, EventArgs e) {
            // The descriptor is looked up and disposed before Remove, because after removal it can
            // no longer be found by name.
            EventStatusDescriptor descriptor = (EventStatusDescriptor) _sidSpecDocument.EventStatusDescriptors[_eventStatusList.SelectedItem];
            
            if (descriptor != null) {
                descriptor.Dispose();
            }
            // Remove ignores null, which is what SelectedItem gives when nothing is selected.
            Remove((ParameterName) _eventStatusList.SelectedItem);
            // Rebuilding the list clears the grid and selects the first remaining item.
            PopulateListBoxItems();
            NotifyDataChanged();
        }

        /// <summary>
        /// Removes by name key and then rechecks the Remove button against the collection count.
        /// For example, removing the only descriptor leaves Count at 0, which disables the button.
        /// </summary>
        private void Remove(ParameterName eventName) {
            if (eventName == null) {
                return;
            }

            _sidSpecDocument.EventStatusDescriptors.Remove(eventName);
            _sbRemoveEventStatus.Enabled = _sidSpecDocument.EventStatusDescriptors.Count > 0;
        }

        /// <summary>
        /// The grid has already written the edit into the selected descriptor, so only the changed
        /// flag is left to set.
        /// </summary>
        private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
            NotifyDataChanged();
        }

        /// <summary>
        /// The list is anchored on all sides and accepts drops, while the splitter and grid dock on
        /// the right. The SelectedIndexChanged, DragEnter and DragDrop handlers wired here drive
        /// the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this._headerLabel = new System.Windows.Forms.Label();
            this._sbRemoveEventStatus = new System.Windows.Forms.Button();
            this._eventStatusList = new System.Windows.Forms.ListBox();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.SuspendLayout();
            // 
            // _headerLabel
            // 
            this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            this._headerLabel.Location = new System.Drawing.Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(513, 25);
            this._headerLabel.TabIndex = 26;
            this._headerLabel.Text = "Event Status";
            // 
            // _sbRemoveEventStatus
            // 
            this._sbRemoveEventStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._sbRemoveEventStatus.Location = new System.Drawing.Point(4, 365);
            this._sbRemoveEventStatus.Name = "_sbRemoveEventStatus";
            this._sbRemoveEventStatus.Size = new System.Drawing.Size(75, 23);
            this._sbRemoveEventStatus.TabIndex = 28;
            this._sbRemoveEventStatus.Text = "Remove";
            this._sbRemoveEventStatus.UseVisualStyleBackColor = true;
            this._sbRemoveEventStatus.Click += new System.EventHandler(this._sbRemoveEventStatus_Click);
            // 
            // _eventStatusList
            // 
            this._eventStatusList.AllowDrop = true;
            this._eventStatusList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._eventStatusList.FormattingEnabled = true;
            this._eventStatusList.Location = new System.Drawing.Point(0, 28);
            this._eventStatusList.Name = "_eventStatusList";
            this._eventStatusList.Size = new System.Drawing.Size(510, 316);
            this._eventStatusList.TabIndex = 29;
            this._eventStatusList.SelectedIndexChanged += new System.EventHandler(this._eventStatusList_SelectedIndexChanged);
            this._eventStatusList.DragDrop += new System.Windows.Forms.DragEventHandler(this._eventStatusList_DragDrop);
            this._eventStatusList.DragEnter += new System.Windows.Forms.DragEventHandler(this._eventStatusList_DragEnter);
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.Location = new System.Drawing.Point(272, 25);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.Size = new System.Drawing.Size(241, 366);
            this._itemPropertyGrid.TabIndex = 30;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(269, 25);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 366);
            this.splitter1.TabIndex = 31;
            this.splitter1.TabStop = false;
            // 
            // EventStatusPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this._itemPropertyGrid);
            this.Controls.Add(this._eventStatusList);
            this.Controls.Add(this._sbRemoveEventStatus);
            this.Controls.Add(this._headerLabel);
            this.Name = "EventStatusPanel";
            this.Size = new System.Drawing.Size(513, 391);
            this.ResumeLayout(false);

        }


        public EventStatusPanel() {
            InitializeComponent();
            // Set after InitializeComponent so the grid exists. From then on the grid resolves
            // services through this panel.
            _itemPropertyGrid.Site = this;
        }

        /// <summary>
        /// Must be called before any list or button events fire, since the handlers read
        /// _sidSpecDocument.
        /// </summary>
        public void Initialize(SidSpecDocument sidSpecDocument, ISidDocument sidDocument) {
            _sidSpecDocument = sidSpecDocument;
            _sidDocument = sidDocument; 
            PopulateListBoxItems();
        }

        private void PopulateListBoxItems() {
            _eventStatusList.Items.Clear();
            // Cleared first so the grid never keeps a descriptor from the previous list.
            _itemPropertyGrid.SelectedObject = null;
            foreach (var eventStatusDescriptor in _sidSpecDocument.EventStatusDescriptors.Values)
            {
                // The list stores names, not descriptors; each name later serves as the key to
                // look its descriptor up again.
                _eventStatusList.Items.Add(((EventStatusDescriptor)eventStatusDescriptor).Name);
            }

            if (_eventStatusList.Items.Count > 0) {
                // Setting the index raises SelectedIndexChanged, which loads that descriptor into
                // the grid.
                _eventStatusList.SelectedIndex = 0;
            }
            _sbRemoveEventStatus.Enabled = _eventStatusList.Items.Count > 0;
        }

        private void _eventStatusList_SelectedIndexChanged(object sender, EventArgs e) {
            _sbRemoveEventStatus.Enabled = _eventStatusList.SelectedItem != null;
            
            if (_eventStatusList.SelectedItem == null) {
                _itemPropertyGrid.SelectedObject = null;
            } else {
                // The selected name is the lookup key. The cast throws InvalidCastException if the
                // stored value is some other type.
                _itemPropertyGrid.SelectedObject = (EventStatusDescriptor) _sidSpecDocument.EventStatusDescriptors[_eventStatusList.SelectedItem];
            }
        }

        private void _eventStatusList_DragEnter(object sender, DragEventArgs e) {
            // Copy is allowed if the dragged list holds at least one event status descriptor.
            if (e.Data.GetDataPresent(typeof(ArrayList))) {
                ArrayList draggedItemArray = (ArrayList) e.Data.GetData(typeof(ArrayList));
                foreach (object draggedItem in draggedItemArray) {
                    if (draggedItem is Obtanix.Sid.Descriptors.EventStatusDescriptor) {
                        e.Effect = DragDropEffects.Copy;
                        return;
                    }
                }
            }
            // Reached when there is no ArrayList or none of its items is a descriptor, for example
            // a list holding only strings.
            e.Effect = DragDropEffects.None;
        }

        private void _eventStatusList_DragDrop(object sender, DragEventArgs e) {
            ArrayList draggedItemArray = (ArrayList) e.Data.GetData(typeof(ArrayList));
            foreach (object draggedItem in draggedItemArray) {
                Obtanix.Sid.Descriptors.EventStatusDescriptor item = draggedItem as Obtanix.Sid.Descriptors.EventStatusDescriptor;
                if (item == null) {
                    continue;
                }
                // Items whose name is already a key in EventStatusDescriptors are skipped.
                if (!_sidSpecDocument.EventStatusDescriptors.Contains(item.Name)) {
                    // The dragged descriptor is copied into the spec's own EventStatusDescriptor
                    // type; the dragged object itself is not stored.
                    EventStatusDescriptor newItem = new EventStatusDescriptor(item);
                    // Added under newItem.Name, the key checked above. If two dropped items share
                    // a name, only the first is added, because the second then finds its key
                    // already present.
                    _sidSpecDocument.EventStatusDescriptors.Add(newItem.Name, newItem);
                    _eventStatusList.Items.Add(newItem.Name);
                    // Selecting the newest item loads it into the grid.
                    _eventStatusList.SelectedIndex = _eventStatusList.Items.Count - 1;
                    _sbRemoveEventStatus.Enabled = _sidSpecDocument.EventStatusDescriptors.Count > 0;
                }
            }

            // Marks the document changed even if every dropped item was skipped.
            NotifyDataChanged();
        }

        /// <summary>
        /// Only sets the flag; nothing is saved here.
        /// </summary>
        private void NotifyDataChanged() {
            _sidSpecDocument.HasChanged = true;
        }
    }
}
