/*
 * Drives the Components tab and also serves as the designer's IToolboxService. Setting View fills
 * the device box, and a device chosen there (DeviceSelectionChanged) fills the parameter tree
 * through ShowParameters. A parameter picked in the tree has the builder list the components for
 * it. The item picked in that list is held in _selectedItem, which the designer reads through
 * GetSelectedToolboxItem and clears with SelectedToolboxItemUsed. There is one category, and the
 * host and category arguments are ignored throughout; toolbox items live as the Tags of the
 * panel's list items, and creators are kept by data format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The Components tab of the Design Tools window: the devices of the view designed, the
    /// parameters of the device chosen, and the components that can show the parameter chosen.
    /// It is the toolbox of the design surface: the component clicked in the list is the one the
    /// next click on a page places there.
    /// </summary>
    public class ComponentsPanelController : IToolboxService, IDisposable
    {
        private const string Category = "Components";

        private readonly ComponentsPanel _componentsPanel;
        private readonly ComponentListViewItemBuilder _builder;
        /// <summary>
        /// Creators by clipboard format; adding one for a format already held replaces the old one.
        /// </summary>
        private readonly Dictionary<string, ToolboxItemCreatorCallback> _creators = new Dictionary<string, ToolboxItemCreatorCallback>();
        private IView _view;
        private DesignedDeviceApplication _device;
        /// <summary>
        /// The item to place next; it is null once placed.
        /// </summary>
        private ToolboxItem _selectedItem;

        /// <summary>
        /// The components are made with the services of the root of the design surface (the page
        /// view), where it gives them.
        /// </summary>
        public ComponentsPanelController(ComponentsPanel componentsPanel, Control rootDesignerView, ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            _componentsPanel = componentsPanel;
            // Falls back to the given provider when the root view does not itself provide
            // services.
            _builder = new ComponentListViewItemBuilder(componentsPanel.AvailableComponentsListView, toolDocument, rootDesignerView as IServiceProvider ?? serviceProvider);
            _componentsPanel.DeviceSelectionChanged += ShowParameters;
            _componentsPanel.ToolboxItemSelected += SetSelectedToolboxItem;
            _componentsPanel.TreeView.AfterSelect += ParameterSelected;
        }

        public void Dispose()
        {
            // Detaches the handlers attached in the constructor, so the panel's events no longer
            // reach this controller, and then disposes the builder.
            _componentsPanel.DeviceSelectionChanged -= ShowParameters;
            _componentsPanel.ToolboxItemSelected -= SetSelectedToolboxItem;
            _componentsPanel.TreeView.AfterSelect -= ParameterSelected;
            _builder.Dispose();
        }

        /// <summary>
        /// The view designed: its devices are offered.
        /// </summary>
        public IView View
        {
            get { return _view; }
            set
            {
                _view = value;
                List<DesignedDeviceApplication> devices = new List<DesignedDeviceApplication>();
                // A disposed view is treated like no view and offers no devices.
                if (value != null && !value.IsDisposed)
                {
                    devices.AddRange(value.DeviceApplications.Cast<DesignedDeviceApplication>());
                }
                _componentsPanel.UpdateDevicesComboBox(devices);
                // With no devices, the tree and the component list are emptied here; otherwise
                // they are left to the panel's device choice.
                if (devices.Count == 0)
                {
                    ShowParameters(null);
                }
            }
        }

        private void ShowParameters(DesignedDeviceApplication device)
        {
            // Kept so that ParameterSelected can name the parameter by its device.
            _device = device;
            DelimitedNameTreeView treeView = _componentsPanel.TreeView;
            // BeginUpdate and EndUpdate keep the tree from redrawing for each node added. The
            // component list is cleared because the old parameter is gone.
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            if (device != null)
            {
                foreach (IParameterDescriptor descriptor in device.VisibleParameters)
                {
                    treeView.AddNode(descriptor);
                }
            }
            treeView.EndUpdate();
            _builder.Clear();
        }

        /// <summary>
        /// The components that can show the parameter chosen.
        /// </summary>
        private void ParameterSelected(object sender, TreeViewEventArgs e)
        {
            _builder.Clear();
            IParameterDescriptor descriptor = e.Node == null ? null : e.Node.Tag as IParameterDescriptor;
            // Both a parameter descriptor and a chosen device are needed; nodes whose Tag is not a
            // descriptor leave the list empty.
            if (descriptor != null && _device != null)
            {
                _builder.Build(new ToolParameterName(_device.Name, descriptor.Name), descriptor, _view);
            }
        }

        #region IToolboxService

        public CategoryNameCollection CategoryNames
        {
            get { return new CategoryNameCollection(new[] { Category }); }
        }

        public string SelectedCategory
        {
            get { return Category; }
            // Setting is ignored because there is only one category.
            set { }
        }

        public ToolboxItem GetSelectedToolboxItem()
        {
            return _selectedItem;
        }

        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
        {
            return _selectedItem;
        }

        /// <summary>
        /// The item placed: the pointer is chosen again.
        /// </summary>
        public void SelectedToolboxItemUsed()
        {
            // The held item is cleared even when the list is empty and nothing can be selected.
            _selectedItem = null;
            ListView listView = _componentsPanel.AvailableComponentsListView;
            listView.SelectedItems.Clear();
            if (listView.Items.Count > 0)
            {
                listView.Items[0].Selected = true;
            }
        }

        public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
        {
            _selectedItem = toolboxItem;
        }

        /// <summary>
        /// Shows the pointer of the item chosen while it is placed.
        /// </summary>
        public bool SetCursor()
        {
            // Returns false when nothing is held or the held item has no cursor of its own, so the
            // designer keeps its default cursor.
            ToolKitToolboxItem item = _selectedItem as ToolKitToolboxItem;
            if (item == null || item.Cursor == null)
            {
                return false;
            }
            Cursor.Current = item.Cursor;
            return true;
        }

        public ToolboxItemCollection GetToolboxItems()
        {
            // List items whose Tag is not a ToolboxItem are skipped, and each call builds a new
            // collection.
            return new ToolboxItemCollection(_componentsPanel.AvailableComponents.Cast<ListViewItem>()
                .Select(item => item.Tag).OfType<ToolboxItem>().ToArray());
        }

        public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
        {
            return GetToolboxItems();
        }

        public ToolboxItemCollection GetToolboxItems(string category)
        {
            return GetToolboxItems();
        }

        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
        {
            return GetToolboxItems();
        }

        public void AddToolboxItem(ToolboxItem toolboxItem)
        {
            // The item's display name becomes the list text and the item itself becomes the Tag,
            // where GetToolboxItems and RemoveToolboxItem find it.
            _componentsPanel.AvailableComponents.Add(new ListViewItem(toolboxItem.DisplayName) { Tag = toolboxItem });
        }

        public void AddToolboxItem(ToolboxItem toolboxItem, string category)
        {
            AddToolboxItem(toolboxItem);
        }

        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
        {
            AddToolboxItem(toolboxItem);
        }

        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
        {
            AddToolboxItem(toolboxItem);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
            // Each list item holding this toolbox item by reference is removed; ToList copies them
            // first because the list changes as they go.
            foreach (ListViewItem item in _componentsPanel.AvailableComponents.Cast<ListViewItem>().Where(item => item.Tag == toolboxItem).ToList())
            {
                item.Remove();
            }
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            RemoveToolboxItem(toolboxItem);
        }

        public void AddCreator(ToolboxItemCreatorCallback creator, string format)
        {
            _creators[format] = creator;
        }

        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
        {
            AddCreator(creator, format);
        }

        public void RemoveCreator(string format)
        {
            _creators.Remove(format);
        }

        public void RemoveCreator(string format, IDesignerHost host)
        {
            RemoveCreator(format);
        }

        /// <summary>
        /// A toolbox item as data to drag.
        /// </summary>
        public object SerializeToolboxItem(ToolboxItem toolboxItem)
        {
            // Stored under the ToolboxItem type's full name, the first format
            // DeserializeToolboxItem looks for.
            return new DataObject(typeof(ToolboxItem).FullName, toolboxItem);
        }

        public ToolboxItem DeserializeToolboxItem(object serializedObject)
        {
            return DeserializeToolboxItem(serializedObject, null);
        }

        /// <summary>
        /// The toolbox item of dragged data, or the one a creator makes of it.
        /// </summary>
        public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
        {
            // An object that is not data is returned as is when it is a ToolboxItem; any other
            // object gives null.
            IDataObject data = serializedObject as IDataObject;
            if (data == null)
            {
                return serializedObject as ToolboxItem;
            }
            if (data.GetDataPresent(typeof(ToolboxItem).FullName))
            {
                return (ToolboxItem)data.GetData(typeof(ToolboxItem).FullName);
            }
            // Otherwise a creator whose format the data holds makes the item. The dictionary's
            // enumeration order decides between several matches, and null means the data holds no
            // toolbox item.
            foreach (KeyValuePair<string, ToolboxItemCreatorCallback> creator in _creators)
            {
                if (data.GetDataPresent(creator.Key))
                {
                    return creator.Value(data, creator.Key);
                }
            }
            return null;
        }

        public bool IsToolboxItem(object serializedObject)
        {
            // An object counts as an item if it deserializes to one, and that check may run a
            // creator.
            return DeserializeToolboxItem(serializedObject) != null;
        }

        public bool IsToolboxItem(object serializedObject, IDesignerHost host)
        {
            return IsToolboxItem(serializedObject);
        }

        public bool IsSupported(object serializedObject, IDesignerHost host)
        {
            // Both IsSupported forms ignore the host and the filter attributes.
            return IsToolboxItem(serializedObject);
        }

        public bool IsSupported(object serializedObject, ICollection filterAttributes)
        {
            return IsToolboxItem(serializedObject);
        }

        public void Refresh()
        {
            // Only redraws the list; its items are not rebuilt.
            _componentsPanel.AvailableComponentsListView.Refresh();
        }

        #endregion
    }
}
