/*
 * Shows the spec document's parameter descriptors in a tree split on "." and edits the selected
 * ones in a property grid. Descriptors dragged in as an ArrayList are added unless they are
 * computed or event-status parameters, and Delete removes the selected leaves. Before a leaf goes,
 * every query listener may veto it; removed-item listeners are then told, and ancestors left empty
 * are pruned. Each change sets HasChanged on the spec document. Initialize must run before any
 * drag, edit or delete, since those handlers use the stored documents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using ComponentModel = System.ComponentModel;
using EventStatusDescriptor = Obtanix.Sid.Descriptors.EventStatusDescriptor;

namespace Obtanix.ToolKit.SidBuilder {
	internal partial class ItemsPanel : UserControl, ComponentModel.ISite, IServiceProvider {
		private ISidDocument _sidDocument;
		private SidSpecDocument _sidSpecDocument;

		public delegate bool ItemRemoveQueryListener(ParameterName itemName);
		public delegate void ItemRemovedListener(ParameterName itemName);

		private readonly ArrayList _itemRemovedListeners = new ArrayList();
		private readonly ArrayList _itemRemoveQueryListeners = new ArrayList();

		public ItemsPanel() {
			InitializeComponent();

			// Created with the components container, so the tooltip is disposed together with the
			// panel.
			_toolTip = new ToolTip(components);
			_toolTip.ShowAlways = true;

			// The panel is the grid's site, so grid editors get the documents from
			// IServiceProvider.GetService.
			_itemPropertyGrid.Site = this;
		}

		public void Initialize(ISidDocument sidDocument, SidSpecDocument sidSpecDocument) {
			_delimitedNameTreeView.Nodes.Clear();
			_sidDocument = sidDocument;
			_sidSpecDocument = sidSpecDocument;
			_itemPropertyGrid.SelectedObject = null;

			foreach (SpecItemDescriptor descriptor in sidSpecDocument.ParameterDescriptors.Values)
				_delimitedNameTreeView.AddNode(descriptor, descriptor.Name);
		}

		private void NotifyDataChanged() {
			_sidSpecDocument.HasChanged = true;
		}

		private void _delimitedNameTreeView_DragEnter(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(ArrayList))) {
				var descriptors = (ArrayList)e.Data.GetData(typeof(ArrayList));

				foreach (var item in descriptors) {
					if (item is ComputedParameterDescriptor || item is EventStatusDescriptor) {
						e.Effect = DragDropEffects.None;
						return;
					}
				}
				// Copy is allowed only if no item in the list is computed or event-status; a
				// single such item blocks the whole drop.
				e.Effect = DragDropEffects.Copy;
			}
			else {
				e.Effect = DragDropEffects.None;
			}
		}

		private void _delimitedNameTreeView_DragDrop(object sender, DragEventArgs e) {
			var descriptors = (ArrayList)e.Data.GetData(typeof(ArrayList));

			SpecItemDescriptor specItemDescriptor;
			// Items are cast to ParameterDescriptor. Names already in the dictionary are skipped,
			// and HasChanged is set even when nothing was added.
			foreach (ParameterDescriptor descriptor in descriptors) {
				specItemDescriptor = new SpecItemDescriptor(descriptor, _sidSpecDocument);
				if (!_sidSpecDocument.ParameterDescriptors.ContainsKey(specItemDescriptor.Name)) {
					_delimitedNameTreeView.AddNode(specItemDescriptor, specItemDescriptor.Name);
					_sidSpecDocument.ParameterDescriptors.Add(specItemDescriptor.Name, specItemDescriptor);
				}
			}

			this.NotifyDataChanged();
		}

		private void _delimitedNameTreeView_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete && _delimitedNameTreeView.SelectedNodes.Count > 0) {
				// The selection is copied first, because removing nodes changes the tree while it
				// is walked. A selected inner node has each leaf below it removed instead of the
				// node itself.
				var removeNodes = new TreeNode[_delimitedNameTreeView.SelectedNodes.Count];
				_delimitedNameTreeView.SelectedNodes.CopyTo(removeNodes);

				foreach (var removeNode in removeNodes) {
					if (removeNode.Nodes.Count == 0) {
						Remove(removeNode);
					}
					else {
						RemoveChildNodes(removeNode);
					}
				}

				// If the removals left nothing selected, the grid is cleared so it does not show a
				// deleted descriptor.
				if (_delimitedNameTreeView.SelectedNode == null)
					_itemPropertyGrid.SelectedObject = null;
			}
		}

		/// <summary>
		/// Removes every leaf below the node; each child subtree of a copy of the children is
		/// visited once, so vetoed leaves stay in place.
		/// </summary>
		private void RemoveChildNodes(TreeNode parentNode) {
			if (parentNode.Nodes.Count > 0) {
				// The children are copied because Remove detaches nodes, and possibly this parent,
				// while the loop runs.
				var childNodes = new TreeNode[parentNode.Nodes.Count];
				parentNode.Nodes.CopyTo(childNodes, 0);
				foreach (var childNode in childNodes)
					RemoveChildNodes(childNode);
			}
			else
				Remove(parentNode);
		}

		private void Remove(TreeNode removeNode) {
			// Nothing changes when any query listener refuses. The removed-item listeners run
			// before the node and its descriptor are taken away.
			if (NotifyItemRemoveQueryListeners(((SpecItemDescriptor)removeNode.Tag).Name)) {
				NotifyItemRemovedListeners(((SpecItemDescriptor)removeNode.Tag).Name);

				TreeNode parentNode;
				// Climbs while the parent holds only the node being removed. For A > B > c with
				// one child at each level, removing c removes c, then B, then A. If A had a second
				// child, the climb stops and only c and B are removed.
				for (parentNode = removeNode.Parent; parentNode != null && parentNode.Nodes.Count == 1; parentNode = removeNode.Parent) {
					RemoveDescriptor(removeNode);
					removeNode.Remove();
					removeNode = parentNode;
				}

				RemoveDescriptor(removeNode);
				removeNode.Remove();

				this.NotifyDataChanged();
			}
		}

		private void RemoveDescriptor(TreeNode removeNode) {
			// Only nodes tagged with a SpecItemDescriptor have a dictionary entry. Intermediate
			// name nodes are skipped.
			if (removeNode.Tag is SpecItemDescriptor) {
				_sidSpecDocument.ParameterDescriptors.Remove(((SpecItemDescriptor)removeNode.Tag).Name);
			}
		}

		private void NotifyItemRemovedListeners(ParameterName itemName) {
			for (int i = 0; i < _itemRemovedListeners.Count; i++)
				(_itemRemovedListeners[i] as ItemRemovedListener)(itemName);
		}

		public void AddItemRemovedListener(ItemRemovedListener listener) {
			_itemRemovedListeners.Add(listener);
		}

		public void RemoveItemRemovedListener(ItemRemovedListener listener) {
			_itemRemovedListeners.Remove(listener);
		}

		private bool NotifyItemRemoveQueryListeners(ParameterName itemName) {
			// Stops at the first listener that returns false, so later listeners are not asked.
			for (int i = 0; i < _itemRemoveQueryListeners.Count; i++)
				if ((_itemRemoveQueryListeners[i] as ItemRemoveQueryListener)(itemName) == false)
					return false;
			return true;
		}

		public void AddItemRemoveQueryListener(ItemRemoveQueryListener listener) {
			_itemRemoveQueryListeners.Add(listener);
		}

		public void RemoveItemRemoveQueryListener(ItemRemoveQueryListener listener) {
			_itemRemoveQueryListeners.Remove(listener);
		}

		public TreeView GetItemTreeView() {
			return _delimitedNameTreeView;
		}

		/// <summary>
		/// Adds a non-computed parameter to the tree and to the descriptor dictionary
		/// unless the dictionary already holds it.
		/// </summary>
		/// <param name="descriptor">The parameter added on the device.</param>
		public void ItemAdded(IParameterDescriptor descriptor) {
			if (descriptor is ComputedParameterDescriptor) {
				return;
			}
			if (_sidSpecDocument.ParameterDescriptors.ContainsKey(descriptor.Name))
				return;

			// The descriptor must really be a SpecItemDescriptor, or this cast throws before
			// anything is added.
			var specItemDescriptor = (SpecItemDescriptor)descriptor;
			_delimitedNameTreeView.AddNode(descriptor, descriptor.Name);
			_sidSpecDocument.ParameterDescriptors.Add(descriptor.Name, specItemDescriptor);
		}

		public SpecItemDescriptor ItemAdded(SpecItemDescriptor descriptor) {
			if (descriptor is ComputedParameterDescriptor) {
				return descriptor;
			}
			// For a duplicate name, the already registered instance is returned, so callers use
			// the same object the tree shows. Computed descriptors come back unregistered.
			if (_sidSpecDocument.ParameterDescriptors.ContainsKey(descriptor.Name))
				return _sidSpecDocument.ParameterDescriptors[descriptor.Name];

			_delimitedNameTreeView.AddNode(descriptor, descriptor.Name);
			_sidSpecDocument.ParameterDescriptors.Add(descriptor.Name, descriptor);

			return descriptor;
		}

		private void _delimitedNameTreeView_AfterSelect(object sender, TreeViewEventArgs e) {
			var parameters = new List<SpecItemDescriptor>();
			// With several nodes selected, all their SpecItemDescriptor tags go to the grid
			// together. Nodes with other tags are left out.
			if (_delimitedNameTreeView.SelectedNodes.Count > 0) {
				foreach (TreeNode node in _delimitedNameTreeView.SelectedNodes) {
					var parameter = node.Tag as SpecItemDescriptor;
					if (parameter != null)
						parameters.Add(parameter);
				}
			}

			_itemPropertyGrid.SelectedObjects = parameters.Count > 0 ? parameters.ToArray() : null;
		}

		private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			NotifyDataChanged();

			// A DataType change updates the selected tree node. The grid is refreshed so dependent
			// values are shown again.
			if (e.ChangedItem.Label.Equals("DataType")) {
				_delimitedNameTreeView.UpdateSelectedNode();
			}

			_itemPropertyGrid.Refresh();
		}

		#region Implementation of IServiceProvider

		object IServiceProvider.GetService(Type serviceType) {
			if (serviceType == typeof(ISidDocument)) {
				return _sidDocument;
			}
			else if (serviceType == typeof(SidSpecDocument)) {
				return _sidSpecDocument;
			}
			return null;
		}

		#endregion

		#region Implementation of ISite

		ComponentModel.IComponent ComponentModel.ISite.Component {
			get { return _itemPropertyGrid; }
		}

		ComponentModel.IContainer ComponentModel.ISite.Container {
			get { return this.Container; }
		}

		bool ComponentModel.ISite.DesignMode {
			get { return false; }
		}

		string ComponentModel.ISite.Name {
			get { return this.Name; }
			set { this.Name = value; }
		}

		#endregion

	}
}
