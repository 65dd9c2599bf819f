/*
 * Lets an integer data type take one of the specification's enumerations, chosen from a drop-down
 * list of the document's enumeration descriptors. The list starts on the item's current
 * enumeration, or else on the first one. New adds an empty enumeration under a free name to the
 * document and selects it, and Edit opens the enumeration editor dialog on the selected one.
 * Descriptor builds an enumerated integer of the original size and sign from the selection. The
 * panel shares the SidSpecDocument with its caller and marks it changed when it adds an
 * enumeration.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using EnumeratedIntegerDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Makes an integer item an enumeration: one of the specification's enumerations, or a new one,
    /// whose elements the enumeration editor sets.
    /// </summary>
    internal class EnumerationPanel : UserControl, IDataTypeDescriptorPanel
    {
        private readonly int _size;
        private readonly bool _isSigned;
        private readonly SidSpecDocument _sidSpecDocument;
        private readonly ComboBox _enumerationComboBox = new ComboBox();
        private readonly Button _newButton = new Button();
        private readonly Button _editButton = new Button();

        /// <summary>
        /// Raised when a new enumeration was added to the specification and chosen.
        /// </summary>
        public event EventHandler EnumerationAdded;

        public EnumerationPanel(IDataTypeDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            var integer = (IntegerDescriptor)descriptor;
            _size = integer.Size;
            _isSigned = integer.IsSigned;
            _sidSpecDocument = sidSpecDocument;

            var label = new Label { Text = "Enumeration:", AutoSize = true, Location = new System.Drawing.Point(3, 6) };
            // DropDownList limits the choice to listed enumerations, with no free text.
            _enumerationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _enumerationComboBox.SetBounds(80, 3, 160, 21);
            _newButton.Text = "&New...";
            _newButton.SetBounds(80, 30, 75, 23);
            _newButton.Click += delegate { AddEnumeration(true); };
            _editButton.Text = "&Edit...";
            _editButton.SetBounds(165, 30, 75, 23);
            _editButton.Click += delegate { EditEnumeration(); };
            Controls.AddRange(new Control[] { label, _enumerationComboBox, _newButton, _editButton });

            foreach (EnumerationDescriptor enumeration in _sidSpecDocument.EnumerationDescriptors.Values)
            {
                _enumerationComboBox.Items.Add(enumeration);
            }
            if (descriptor is EnumeratedIntegerDescriptor)
            {
                // The current enumeration is added when it is not among the document's
                // enumerations, so it can still be shown and selected.
                EnumerationDescriptor current = ((EnumeratedIntegerDescriptor)descriptor).Enumeration;
                if (!_enumerationComboBox.Items.Contains(current))
                    _enumerationComboBox.Items.Add(current);
                _enumerationComboBox.SelectedItem = current;
            }
            else if (_enumerationComboBox.Items.Count > 0)
            {
                _enumerationComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The chosen enumeration.
        /// </summary>
        public EnumerationDescriptor Enumeration
        {
            get { return _enumerationComboBox.SelectedItem as EnumerationDescriptor; }
        }

        /// <summary>
        /// Adds a new, empty enumeration to the specification under the first free name
        /// "Enumeration1", "Enumeration2", ... and chooses it; with edit, the enumeration editor
        /// opens on it.
        /// </summary>
        public EnumerationDescriptor AddEnumeration(bool edit)
        {
            // Counts up from 1 until no enumeration of that name exists. For example, with
            // Enumeration1 and Enumeration2 taken, the new one is Enumeration3.
            int number = 1;
            while (_sidSpecDocument.EnumerationDescriptors.ContainsKey(new ParameterName("Enumeration" + number)))
            {
                number++;
            }
            var enumeration = new EnumerationDescriptor("Enumeration" + number, new ListDictionary());
            _sidSpecDocument.EnumerationDescriptors.Add(enumeration.Name, enumeration);
            _sidSpecDocument.HasChanged = true;
            _enumerationComboBox.Items.Add(enumeration);
            _enumerationComboBox.SelectedItem = enumeration;
            // Listeners are told of the addition before the editor opens.
            if (EnumerationAdded != null)
                EnumerationAdded(this, EventArgs.Empty);
            if (edit)
                EditEnumeration();
            return enumeration;
        }

        private void EditEnumeration()
        {
            // With nothing selected there is nothing to edit, and the write-back after the dialog
            // needs a valid selected index.
            if (Enumeration == null)
                return;
            using (var form = new EnumerationEditorForm(Enumeration, _sidSpecDocument))
            {
                form.ShowDialog(this);
            }
            // The editor may have renamed it.
            _enumerationComboBox.Items[_enumerationComboBox.SelectedIndex] = Enumeration;
        }

        public IDataTypeDescriptor Descriptor
        {
            // Returns null while no enumeration is selected, so callers must handle a missing
            // descriptor.
            get { return Enumeration == null ? null : new EnumeratedIntegerDescriptor(_size, Enumeration, _isSigned); }
        }
    }
}
