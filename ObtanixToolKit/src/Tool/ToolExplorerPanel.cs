/*
 * Lays out a tab of stacked sections (views, the devices of the selected view, and a pages area)
 * and turns user actions into events rather than changing any data itself. The host fills the
 * lists through UpdateViewNames, UpdateDevices and UpdateDeviceImageKeys, and it enables commands
 * through AllowViewEditing and AllowDeviceEditing. The panel answers through its Requested,
 * Changed and NameChanged events. Every path that rebuilds or reselects a list sets the shared
 * _updating flag, so the lists' own selection notifications are swallowed during those changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The Tool Explorer tab: the tool's online views, the devices of the view selected (with their
    /// SID specification) and its pages (a page explorer added to it). Views and devices are
    /// renamed by editing their names in the lists; the other commands are asked for by events.
    /// </summary>
    public class ToolExplorerPanel : UserControl
    {
        /// <summary>
        /// A handler sets cancel to true to reject a rename, and NameEdited then cancels the label
        /// edit so the list keeps the old name.
        /// </summary>
        public delegate void NameChangedHandler(string oldName, string newName, out bool cancel);

        private readonly System.Windows.Forms.ListView _viewsListView = new System.Windows.Forms.ListView();
        private readonly System.Windows.Forms.ListView _devicesListView = new System.Windows.Forms.ListView();
        private readonly Panel _pagesPanel = new Panel();
        private readonly ToolStripButton _editViewButton = new ToolStripButton("Edit");
        private readonly ToolStripButton _newViewButton = new ToolStripButton("New");
        private readonly ToolStripButton _sharedViewButton = new ToolStripButton("New Shared");
        private readonly ToolStripButton _deleteViewButton = new ToolStripButton("Delete");
        private readonly ToolStripButton _localizeViewButton = new ToolStripButton("Localize");
        private readonly ToolStripButton _newDeviceButton = new ToolStripButton("New");
        private readonly ToolStripButton _deleteDeviceButton = new ToolStripButton("Delete");
        private readonly ToolStripButton _reassociateDeviceButton = new ToolStripButton("Re-associate");
        private readonly ToolStripButton _localizeDeviceButton = new ToolStripButton("Localize");
        /// <summary>
        /// Set while the code itself rebuilds or reselects a list, and reset in a finally block.
        /// The SelectedIndexChanged handlers check it, so those programmatic changes raise no
        /// selection events.
        /// </summary>
        private bool _updating;

        public event Action<string> SelectedViewChanged;
        public event Action<string> EditViewRequested;
        public event Action NewViewRequested;
        public event Action<string> SharedViewRequested;
        public event Action<string> DeleteViewRequested;
        public event NameChangedHandler ViewNameChanged;
        public event Action<string> LocalizeViewRequested;
        public event Action NewDeviceRequested;
        public event Action<string> DeleteDeviceRequested;
        public event NameChangedHandler DeviceNameChanged;
        public event Action<string> DeviceReassociateRequested;
        public event Action<string> SelectedDeviceChanged;
        public event Action<string> LocalizeDeviceRequested;

        public ToolExplorerPanel()
        {
            SuspendLayout();
            _viewsListView.Name = "_viewsListView";
            _viewsListView.View = View.List;
            _viewsListView.MultiSelect = false;
            _viewsListView.HideSelection = false;
            _viewsListView.LabelEdit = true;
            // The lambda reads the event when the change happens, so subscribers added after
            // construction are reached.
            _viewsListView.SelectedIndexChanged += (sender, e) => { if (!_updating) { SelectedViewChanged?.Invoke(SelectedViewName); } };
            _viewsListView.DoubleClick += (sender, e) => RaiseForView(EditViewRequested);
            // AfterLabelEdit runs before the item's text changes, so NameEdited can still read the
            // old name and veto the new one.
            _viewsListView.AfterLabelEdit += (sender, e) => NameEdited(_viewsListView, ViewNameChanged, e);

            _devicesListView.Name = "_devicesListView";
            _devicesListView.View = View.Details;
            _devicesListView.MultiSelect = false;
            _devicesListView.HideSelection = false;
            _devicesListView.LabelEdit = true;
            _devicesListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _devicesListView.Columns.Add("Device", 110);
            _devicesListView.Columns.Add("SID Specification", 150);
            _devicesListView.SelectedIndexChanged += (sender, e) => { if (!_updating) { SelectedDeviceChanged?.Invoke(SelectedDeviceName); } };
            _devicesListView.AfterLabelEdit += (sender, e) => NameEdited(_devicesListView, DeviceNameChanged, e);

            _editViewButton.Click += (sender, e) => RaiseForView(EditViewRequested);
            _newViewButton.Click += (sender, e) => NewViewRequested?.Invoke();
            _sharedViewButton.Click += (sender, e) => RaiseForView(SharedViewRequested);
            _deleteViewButton.Click += (sender, e) => RaiseForView(DeleteViewRequested);
            _localizeViewButton.Click += (sender, e) => RaiseForView(LocalizeViewRequested);
            _newDeviceButton.Click += (sender, e) => NewDeviceRequested?.Invoke();
            _deleteDeviceButton.Click += (sender, e) => RaiseForDevice(DeleteDeviceRequested);
            _reassociateDeviceButton.Click += (sender, e) => RaiseForDevice(DeviceReassociateRequested);
            _localizeDeviceButton.Click += (sender, e) => RaiseForDevice(LocalizeDeviceRequested);

            // Docked controls are laid out from the last one added to the first. The sections
            // below therefore stack with Views on top, then Devices, then the Pages title, and
            // this Fill panel, added first, takes the height that is left.
            _pagesPanel.Dock = DockStyle.Fill;
            Controls.Add(_pagesPanel);
            Controls.Add(Section("Pages", null));
            Controls.Add(Section("Devices", _devicesListView, _newDeviceButton, _deleteDeviceButton, _reassociateDeviceButton, _localizeDeviceButton));
            Controls.Add(Section("Views", _viewsListView, _editViewButton, _newViewButton, _sharedViewButton, _deleteViewButton, _localizeViewButton));
            ResumeLayout(false);
            // Commands that need a selection start disabled. Neither New button is ever disabled
            // by these methods.
            AllowViewEditing(false, false);
            AllowDeviceEditing(false, false);
        }

        /// <summary>
        /// A titled part of the panel, docked at the top: the list with its commands under the
        /// title (or the title alone).
        /// </summary>
        private static Control Section(string title, System.Windows.Forms.ListView listView, params ToolStripButton[] buttons)
        {
            // A title-only section is just tall enough for its 20-pixel label. A list section has
            // a fixed height of 150 pixels.
            Panel section = new Panel { Dock = DockStyle.Top, Height = listView == null ? 22 : 150 };
            if (listView != null)
            {
                // Added before the tool strip and label, so by the reverse docking order the label
                // sits on top, the tool strip under it, and the list fills the rest.
                listView.Dock = DockStyle.Fill;
                section.Controls.Add(listView);
                ToolStrip toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
                foreach (ToolStripButton button in buttons)
                {
                    // Builds the name from the section title and the button text with spaces and
                    // hyphens removed. For example, "Devices" and "Re-associate" give
                    // "_devicesReassociateButton", and "Views" and "New Shared" give
                    // "_viewsNewSharedButton".
                    button.Name = "_" + title.ToLowerInvariant() + button.Text.Replace(" ", string.Empty).Replace("-", string.Empty) + "Button";
                    toolStrip.Items.Add(button);
                }
                section.Controls.Add(toolStrip);
            }
            Label label = new Label { Text = title, Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.BottomLeft };
            label.Font = new Font(label.Font, FontStyle.Bold);
            section.Controls.Add(label);
            return section;
        }

        public void AddPageExplorer(ToolPageExplorer pageExplorer)
        {
            pageExplorer.Dock = DockStyle.Fill;
            _pagesPanel.Controls.Add(pageExplorer);
        }

        public void SetDeviceImages(ImageList images)
        {
            _devicesListView.SmallImageList = images;
        }

        /// <summary>
        /// The view names; the view selected stays selected where it is one of them.
        /// </summary>
        public void UpdateViewNames(List<string> viewNames)
        {
            string selected = SelectedViewName;
            // Clearing drops the selection, and refilling the list would raise
            // SelectedIndexChanged. The flag keeps both from reaching SelectedViewChanged.
            _updating = true;
            try
            {
                _viewsListView.Items.Clear();
                foreach (string name in viewNames)
                {
                    _viewsListView.Items.Add(name);
                }
            }
            finally
            {
                _updating = false;
            }
            // After the rebuild nothing is selected, so if "A" was selected the setter raises
            // SelectedViewChanged once: with "A" if it is still listed, or with null if it is
            // gone. If nothing was selected, no event is raised.
            SelectedViewName = selected;
        }

        /// <summary>
        /// The devices (name and SID specification); the device selected stays selected where it
        /// is one of them.
        /// </summary>
        public void UpdateDevices(List<KeyValuePair<string, string>> devices)
        {
            string selected = SelectedDeviceName;
            _updating = true;
            try
            {
                _devicesListView.Items.Clear();
                foreach (KeyValuePair<string, string> device in devices)
                {
                    // The first string becomes the item text, which selection, renaming and image
                    // keys go by. The second fills the SID Specification column.
                    _devicesListView.Items.Add(new ListViewItem(new[] { device.Key, device.Value }));
                }
                // The selection is restored inside the _updating block, so unlike UpdateViewNames
                // no SelectedDeviceChanged is raised, even when the selected device is no longer
                // listed.
                Select(_devicesListView, selected);
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// The image each device (by name) is shown with.
        /// </summary>
        public void UpdateDeviceImageKeys(List<KeyValuePair<string, string>> deviceImageKeys)
        {
            // Each pair is matched against every item by its text. All items with that name take
            // the key, names with no item are ignored, and unnamed devices keep their current key.
            foreach (KeyValuePair<string, string> imageKey in deviceImageKeys)
            {
                foreach (ListViewItem item in _devicesListView.Items)
                {
                    if (item.Text == imageKey.Key)
                    {
                        item.ImageKey = imageKey.Value;
                    }
                }
            }
        }

        public string SelectedViewName
        {
            get { return _viewsListView.SelectedItems.Count == 0 ? null : _viewsListView.SelectedItems[0].Text; }
            set
            {
                bool changed = SelectedViewName != value;
                _updating = true;
                try
                {
                    // Select sets each item's Selected in turn, which would raise an event for
                    // each item. The flag mutes these so that only the single event below is
                    // raised.
                    Select(_viewsListView, value);
                }
                finally
                {
                    _updating = false;
                }
                // A non-null value always raises the event, even for the view already selected. A
                // name no view has is reported as null. Setting null raises the event only when a
                // view was selected before.
                if (changed || value != null)
                {
                    SelectedViewChanged?.Invoke(SelectedViewName);
                }
            }
        }

        public string SelectedDeviceName
        {
            get { return _devicesListView.SelectedItems.Count == 0 ? null : _devicesListView.SelectedItems[0].Text; }
        }

        /// <summary>
        /// The commands on the view selected; localize only while translations are edited.
        /// </summary>
        public void AllowViewEditing(bool viewSelected, bool addInAssigned)
        {
            _editViewButton.Enabled = _sharedViewButton.Enabled = _deleteViewButton.Enabled = viewSelected;
            _localizeViewButton.Enabled = viewSelected && addInAssigned;
        }

        public void AllowDeviceEditing(bool deviceSelected, bool addInAssigned)
        {
            _deleteDeviceButton.Enabled = _reassociateDeviceButton.Enabled = deviceSelected;
            _localizeDeviceButton.Enabled = deviceSelected && addInAssigned;
        }

        private static void Select(System.Windows.Forms.ListView listView, string name)
        {
            foreach (ListViewItem item in listView.Items)
            {
                // Selects the item whose text exactly equals name and deselects every other item,
                // so a name that no item has leaves nothing selected.
                item.Selected = item.Text == name;
            }
        }

        private void RaiseForView(Action<string> request)
        {
            // The event's delegate is passed in when the click happens. Nothing is raised without
            // a subscriber or a selected view.
            if (request != null && SelectedViewName != null)
            {
                request(SelectedViewName);
            }
        }

        private void RaiseForDevice(Action<string> request)
        {
            if (request != null && SelectedDeviceName != null)
            {
                request(SelectedDeviceName);
            }
        }

        private static void NameEdited(System.Windows.Forms.ListView listView, NameChangedHandler nameChanged, LabelEditEventArgs e)
        {
            // e.Item is the index of the edited item, and its text is still the old name at this
            // point.
            string oldName = listView.Items[e.Item].Text;
            // Label is null when the edit ends without new text. Returning here leaves CancelEdit
            // false, so with no subscriber a new name is still taken into the list.
            if (e.Label == null || e.Label == oldName || nameChanged == null)
            {
                return;
            }
            // A name made only of spaces is refused without calling the handler. For example, "  "
            // cancels, while " B " reaches the handler untrimmed and is shown that way if
            // accepted.
            bool cancel = string.IsNullOrEmpty(e.Label.Trim());
            if (!cancel)
            {
                nameChanged(oldName, e.Label, out cancel);
            }
            e.CancelEdit = cancel;
        }
    }
}
