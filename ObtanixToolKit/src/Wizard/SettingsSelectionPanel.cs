using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Wizard
{
	// Used by a tool that needs to select certain groups of settings
	public partial class SettingsSelectionPanel : UserControl
	{
		/// <summary>
		/// validSelection is true when the current choice can be accepted: all settings, or at
		/// least one group picked.
		/// </summary>
		public delegate void SettingsSelectionChangedDelegate(bool validSelection);
		
		private RadioButton _allSettingsRadioButton;
		private RadioButton _selectedGroupRadioButton;
		private CheckedListBox _groupsListBox;
		private ListBox _nonCheckedGroupsListBox;
		private ISidDocument _sidDocument;

		public SettingsSelectionPanel()
		{
			InitializeComponent();
		}

		public void InitializeGroups(ISidDocument sidDocument)
		{
			_sidDocument = sidDocument;
			foreach (GroupDescriptor group in _sidDocument.GroupDescriptors.Values)
			{
				_groupsListBox.Items.Add(group);
				_nonCheckedGroupsListBox.Items.Add(group);
			}

			// Throws if the document has no groups, and calling this twice adds every group again.
			_groupsListBox.SelectedIndex = 0;
			_nonCheckedGroupsListBox.SelectedIndex = 0;

			if (!_sidDocument.AllowSettingsGroupCombinations)
			{
				_selectedGroupRadioButton.Visible = false;
				_allSettingsRadioButton.Visible = false;
				_groupsListBox.Visible = false;
				// Setting Checked raises CheckedChanged, but no SelectionChanged fires because the
				// checked list is hidden.
				_selectedGroupRadioButton.Checked = true;
				_nonCheckedGroupsListBox.Visible = true;
			}
		}

		/// <summary>
		/// An empty collection means all settings, not no settings.
		/// </summary>
		public ICollection<GroupDescriptor> SelectedGroups
		{
			get
			{
				if (_allSettingsRadioButton.Checked)
				{
					return new GroupDescriptor[0];
				}

				if (_sidDocument.AllowSettingsGroupCombinations)
				{
					return CreateGroupDescriptorCollection(_groupsListBox.CheckedItems);
				}

				// Holds null if nothing is selected in the single-choice list.
				return new GroupDescriptor[] { (GroupDescriptor)_nonCheckedGroupsListBox.SelectedItem };
			}
		}

		// Convert the collection of checked items into the needed collection of group
		// descriptors.  Needed to avoid compile "ambiguous match found" errors.
		private ICollection<GroupDescriptor> CreateGroupDescriptorCollection(ICollection groupCollection)
		{
			List<GroupDescriptor> groupDescriptors = new List<GroupDescriptor>();
			foreach (GroupDescriptor descriptor in groupCollection)
			{
				groupDescriptors.Add(descriptor);
			}

			return groupDescriptors;
		}

		public bool AllSettingsSelected
		{
			get { return _allSettingsRadioButton.Checked; }
		}

		public event SettingsSelectionChangedDelegate SelectionChanged;

		#region Event Handlers
		private void _selectedGroupRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			_groupsListBox.Enabled = _selectedGroupRadioButton.Checked;
			_groupsListBox.BackColor = _selectedGroupRadioButton.Checked ? SystemColors.Window : SystemColors.Control;

			// Only the checked-list mode reports here; the single-choice list reports through its
			// own handlers.
			if (SelectionChanged != null && _groupsListBox.Visible)
			{
				SelectionChanged((_allSettingsRadioButton.Checked) || (_selectedGroupRadioButton.Checked && _groupsListBox.CheckedItems.Count > 0));
			}
		}

		private void _groupsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(_groupsListBox.CheckedItems.Count > 0);
			}
		}

		/// <summary>
		/// ItemCheck is raised before the new state is applied, so CheckedItems still holds the
		/// state before this click.
		/// </summary>
		private void _groupsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (SelectionChanged != null)
			{
				if (_groupsListBox.CheckedItems.Count == 0) // no items currently checked
				{
					SelectionChanged(true); // so user must be checking one, which is fine
					return;
				}

				if (_groupsListBox.CheckedItems.Count > 1) // multiple items already checked
				{
					SelectionChanged(true); // enough are checked already, so fine
					return;
				}
				// otherwise, there's one other checked, so return false only if unchecking it
				SelectionChanged(!_groupsListBox.CheckedItems.Contains(_groupsListBox.SelectedItem));

			}
		}

		private void _nonCheckedGroupsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(_nonCheckedGroupsListBox.SelectedItems.Count > 0);
			}
		}

		// Non check style dialog has been double clicked
		private void _nonCheckedGroupsListBox_DoubleClick(object sender, EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(_nonCheckedGroupsListBox.SelectedItems.Count > 0);
			}
		}
		#endregion
	}
}
