/*
 * Runs a WinForms side panel with a device picker, a parameter tree and a list of components.
 * UpdateDevicesComboBox refills the picker from a list of DesignedDeviceApplication objects. It
 * gives each entry an image key saying whether the device has a SID document, then restores the
 * earlier selection or falls back to the first entry. Selection changes in the picker raise
 * DeviceSelectionChanged with SelectedDevice. Clicking a single entry in the component list raises
 * ToolboxItemSelected with a new ToolKitToolboxItem built from that entry's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit
{
    public partial class ComponentsPanel : UserControl
    {
        public event Action<DesignedDeviceApplication> DeviceSelectionChanged;
        public event Action<ToolboxItem> ToolboxItemSelected;
        private const string SidFoundText = "SID found";
        private const string SidNotFoundText = "SID not found";

        public ComponentsPanel()
        {
            InitializeComponent();

            // Each image is stored under the same string that UpdateDevicesComboBox hands to each
            // ComboBoxItem as its image key, so these keys and the constants must stay in step;
            // _imageList is the picker's ImageList.
            _imageList.Images.Add(SidFoundText, Properties.Resources.DocumentOk);
            _imageList.Images.Add(SidNotFoundText, Properties.Resources.DocumentError);
        }

        public DelimitedNameTreeView TreeView
        {
            get
            {
                return _treeView;
            }
        }

        public DesignedDeviceApplication SelectedDevice
        {
            get
            {
                // Returns null when nothing is selected, which includes after the picker has been
                // cleared or filled from an empty list.
                var selected = _devicesComboBox.SelectedItem as ComboBoxItem;
                if (selected != null)
                {
                    return selected.Device;
                }

                return null;
            }
        }

        private void _devicesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DeviceSelectionChanged != null)
            {
                // The device passed may be null, because SelectedDevice returns null when there is
                // no selection.
                DeviceSelectionChanged(SelectedDevice);
            }
        }

        public void UpdateDevicesComboBox(List<DesignedDeviceApplication> devices)
        {
            // This is read before Items.Clear drops the selection, so it can be restored
            // afterwards. The devices argument must not be null, because Count is read from it
            // directly.
            var lastSelectedDevice = SelectedDevice;

            _devicesComboBox.Items.Clear();
            _devicesComboBox.SelectedItem = null;
            _devicesComboBox.Text = string.Empty;

            // An empty list leaves the picker blank and SelectedDevice null.
            if (devices.Count == 0)
            {
                return;
            }

            foreach (var d in devices)
            {
                // A device with no SidDocument gets the "SID not found" image key, and any other
                // device gets "SID found".
                var item = new ComboBoxItem(d, d.SidDocument == null ? SidNotFoundText : SidFoundText);

                _devicesComboBox.Items.Add(item);
            }

            // Try to reselect the device that was selected before this update
            if (lastSelectedDevice != null && GetComboBoxItem(lastSelectedDevice) != null)
            {
                // Example: with B selected and a new list of [C, B], B is selected again; with a
                // new list of [D, E], the else branch selects D, the first item.
                _devicesComboBox.SelectedItem = GetComboBoxItem(lastSelectedDevice);
            }
            else
            {
                _devicesComboBox.SelectedItem = _devicesComboBox.Items[0];
            }
        }

        private ComboBoxItem GetComboBoxItem(DesignedDeviceApplication device)
        {
            // Compares with == and returns the first item whose Device matches, or null when no
            // item matches.
            foreach (ComboBoxItem item in _devicesComboBox.Items)
            {
                if (item.Device == device)
                {
                    return item;
                }
            }

            return null;
        }

        public ListView AvailableComponentsListView
        {
            get
            {
                return _availableComponentsListView;
            }
        }

        public ListView.ListViewItemCollection AvailableComponents
        {
            get
            {
                return _availableComponentsListView.Items;
            }
        }

        private void _availableComponentsListView_MouseClick(object sender, MouseEventArgs e)
        {
            // Create the new toolboxitem from a copy of the component selected
            if (_availableComponentsListView.SelectedItems.Count == 1 && ToolboxItemSelected != null)
            {
                // Fires only when exactly one item is selected and there is at least one
                // subscriber. The argument is null when the selected item's Tag is not a
                // ToolKitToolboxItem, as with the designer's "Pointer" entry, which has no Tag.
                ToolboxItemSelected(CreateToolboxItem());
            }
        }

        private ToolKitToolboxItem CreateToolboxItem()
        {
            if (_availableComponentsListView.SelectedItems[0].Tag is ToolKitToolboxItem)
            {
                return new ToolKitToolboxItem(_availableComponentsListView.SelectedItems[0].Tag as ToolKitToolboxItem);
            }

            return null;
        }

        private class ComboBoxItem : ImageComboBoxItem
        {
            private DesignedDeviceApplication _device;

            internal ComboBoxItem(DesignedDeviceApplication device, string imageKey)
                : base(imageKey)
            {
                _device = device;
            }

            public DesignedDeviceApplication Device
            {
                get
                {
                    return _device;
                }
            }

            public override string ToString()
            {
                // Supplies the picker's display text for this entry.
                return _device.ToString();
            }
        }
    }
}
