/*
 * Modal editor for a list of event descriptors. A list box holds the working set of items, a
 * property grid edits the selected item, and Add and Remove change the set. The caller's list
 * itself is never changed; the edited sequence is gathered into CurrentList when the form closes.
 * New entries are also announced to an IEventStatusDetail service, found through the site passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition
{
    public partial class EventDescriptorListEditor : Form
    {
        List<EventDescriptor> _currentList;

        public EventDescriptorListEditor(List<EventDescriptor> eventDescriptorList, ISite site)
        {
            InitializeComponent();

            // Giving the form and the grid the caller's site lets GetService and the grid's type
            // editors resolve services from the host.
            Site = site;
            _objectProperty.Site = site;

            foreach (EventDescriptor item in eventDescriptorList)
            {
                _lbObjectList.Items.Add(item);
            }

            if (_lbObjectList.Items.Count > 0)
            {
                _lbObjectList.SelectedItem = _lbObjectList.Items[0];
            }

            _sbRemove.Enabled = _lbObjectList.SelectedItems.Count > 0;
        }


        public List<EventDescriptor> CurrentList
        {
            get
            {
                return _currentList;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // CurrentList stays null until the form starts closing, and it is rebuilt from the
            // list box on every close attempt.
            _currentList = new List<EventDescriptor>();

            foreach (EventDescriptor item in _lbObjectList.Items)
            {
                _currentList.Add(item);
            }

            base.OnClosing(e);
        }

        private void _sbAdd_Click(object sender, EventArgs e)
        {
            EventDescriptor eventDescriptor = new EventDescriptor();
            int index = _lbObjectList.Items.Add(eventDescriptor);
            // The new descriptor is selected so the grid shows it at once.
            _lbObjectList.SetSelected(index, true);
            _sbRemove.Enabled = _lbObjectList.SelectedItems.Count > 0;

            AddChangeConstantEntry(eventDescriptor);
        }

        private void _sbRemove_Click(object sender, EventArgs e)
        {
            ((EventDescriptor)_lbObjectList.SelectedItem).Dispose();
            _lbObjectList.Items.Remove(_lbObjectList.SelectedItem);
            _sbRemove.Enabled = _lbObjectList.SelectedItems.Count > 0;
        }

        private void _sbClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _lbObjectList_SelectedIndexChanged(object sender, EventArgs e)
        {
            _objectProperty.SelectedObject = _lbObjectList.SelectedItem;
            _sbRemove.Enabled = _lbObjectList.SelectedItems.Count > 0;
        }

        private void _objectProperty_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            EventDescriptor[] x = new EventDescriptor[_lbObjectList.Items.Count];
            _lbObjectList.Items.CopyTo(x, 0);
            int selectedIndex = _lbObjectList.SelectedIndex;
            // A ListBox caches each item's display text, so after a property edit the items are
            // removed and re-added to redraw their labels, and then the previous selection index
            // is restored.
            _lbObjectList.Items.Clear();

            foreach (EventDescriptor item in x)
            {
                _lbObjectList.Items.Add(item);
            }

            _lbObjectList.SelectedIndex = selectedIndex;
        }

        private void AddChangeConstantEntry(EventDescriptor eventDescriptor)
        {
            IEventStatusDetail serviceEventDetailPageView = (IEventStatusDetail)GetService(typeof(IEventStatusDetail));

            // Without a site or without that service, the new entry is simply not announced.
            if (serviceEventDetailPageView != null)
            {
                serviceEventDetailPageView.AddChangeConstantEntry(eventDescriptor);
            }
        }
    }
}
