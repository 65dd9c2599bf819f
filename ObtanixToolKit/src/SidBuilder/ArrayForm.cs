/*
 * Lets the user view, add and remove array descriptors held in the spec document's
 * ArrayDescriptors, listed by name in a sorted list box. Picking a name shows its descriptor in a
 * property grid, and creating one opens a modal ArrayCreationForm. The form acts as the grid's
 * site, so editors in the grid can request the ISidDocument and SidSpecDocument passed to the
 * constructor.
 */
using System;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using ComponentModel = System.ComponentModel;

namespace Obtanix.ToolKit.SidBuilder {
	internal partial class ArrayForm : Form, ComponentModel.ISite, IServiceProvider {
		private SidSpecDocument _sidSpecDocument;
		private ISidDocument _sidDocument;

		public ArrayForm(SidSpecDocument sidSpecDocument, ISidDocument sidDocument) {
			_sidSpecDocument = sidSpecDocument;
			_sidDocument = sidDocument;

			InitializeComponent();
			_arraysListBox.Items.Clear();
			_itemPropertyGrid.SelectedObject = null;
			// Siting the grid on this form lets its editors reach the two documents through
			// IServiceProvider.GetService below.
			_itemPropertyGrid.Site = this;

			foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ArrayDescriptors.Values)
				_arraysListBox.Items.Add(descriptor.Name);

			// Selecting the first name fires SelectedIndexChanged, which loads that descriptor
			// into the grid and enables Remove.
			if (_arraysListBox.Items.Count > 0)
				_arraysListBox.SelectedItem = _arraysListBox.Items[0];
		}

		protected override object GetService(Type service) {
			// Writes each requested service type to the console. SidProjectDocument is answered
			// with null; every other type goes to the base lookup.
			Console.WriteLine(service.ToString());
			if (service == typeof(SidProjectDocument))
				return null;
			return base.GetService(service);
		}

		private void _arraysListBox_SelectedIndexChanged(object sender, EventArgs e) {
			_removeButton.Enabled = (_arraysListBox.SelectedItem != null);
			if (_arraysListBox.SelectedItem != null) {
				// The list box is sorted, so its indexes do not match the dictionary; the item
				// text is used as the key.
				_itemPropertyGrid.SelectedObject = _sidSpecDocument.ArrayDescriptors[_arraysListBox.SelectedItem];
			}
			else
				_itemPropertyGrid.SelectedObject = null;
		}

		private void _addButton_Click(object sender, EventArgs e) {
			var createArrayForm = new ArrayCreationForm(null, new System.Collections.Generic.List<MultiParamArrayElementDescriptor>(), _sidDocument, _sidSpecDocument);

			if (createArrayForm.ShowDialog(this) == DialogResult.OK) {
				SpecItemDescriptor descriptor = createArrayForm.ArrayDescriptor;
				_sidSpecDocument.ArrayDescriptors.Add(descriptor.Name, descriptor);
				_arraysListBox.Items.Add(descriptor.Name);
			}
			// A form shown with ShowDialog is not disposed when it closes, so it is released here
			// whether or not OK was pressed.
			createArrayForm.Dispose();
		}

		private void _removeButton_Click(object sender, EventArgs e) {
			Remove();
		}

		private void Remove() {
			// The descriptor is taken out of the dictionary before the list entry, because
			// SelectedItem is read again for the list removal.
			_sidSpecDocument.ArrayDescriptors.Remove(_arraysListBox.SelectedItem);
			_arraysListBox.Items.Remove(_arraysListBox.SelectedItem);
		}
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
	}
}
