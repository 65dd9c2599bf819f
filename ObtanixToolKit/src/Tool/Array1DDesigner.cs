/*
 * Supplies design-time behaviour for Array1D controls: a smart-tag action list and a trimmed
 * property list. The designer builds its action list once, on first request, and binds it to the
 * designed component. The action list reads values directly from the Array1D but writes them by
 * name through TypeDescriptor, so edits go through the component's property descriptors.
 * PostFilterProperties throws away whatever properties the base pipeline produced and keeps a
 * fixed set of names in a fixed order before passing the dictionary on.
 */
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    class Array1DDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Smart-tag list for one Array1D. It exposes Identifier, UpdateContinuously and a
        /// Sharing... command.
        /// </summary>
        private class Array1DActionList : DesignerActionList
        {
            private Array1D _array1D;
            public Array1DActionList(IComponent component)
                : base(component)
            {
                // 'as' yields null when the component is not an Array1D, and every member below
                // uses _array1D without a check, so the list must only be built for an Array1D.
                _array1D = component as Array1D;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();

                // The Identifier item is offered only when the identifier has no localization
                // index; a null or empty index counts as none, so localized identifiers cannot be
                // edited from the smart tag.
                if (String.IsNullOrEmpty(_array1D.Identifier.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("Identifier", "Identifier", "Appearance"));
                }
                // Both items are placed in a category, Appearance for Identifier and Behavior for
                // this one. The method item has no category.
                items.Add(new DesignerActionPropertyItem("UpdateContinuously", "Update Continuously", "Behavior"));
                // The item calls ShareControl on this list by name, so renaming that method
                // detaches the Sharing... entry.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            public bool UpdateContinuously
            {
                get { return _array1D.UpdateContinuously; }
                // Reads go straight to the Array1D, but writes go through SetProperty and its
                // property descriptor.
                set { SetProperty("UpdateContinuously", value); }
            }

            private void SetProperty(string name, object value)
            {
                // The descriptor is looked up by name. If the name is not among the component's
                // properties, the indexer returns null and the SetValue call fails.
                TypeDescriptor.GetProperties(_array1D)[name].SetValue(_array1D, value);
            }

            public string Identifier
            {
                get
                {
                    // The getter shows the LocalizedString's string form, and the setter wraps
                    // typed text in a new LocalizedString built from the text alone.
                    return _array1D.Identifier.ToString();
                }
                set
                {
                    SetProperty("Identifier", new LocalizedString(value));
                }
            }

            public void ShareControl()
            {
                // The dialog receives the Array1D and the host's ISharingService. 'as' gives null
                // if the service is missing or of another type. The dialog result is ignored, and
                // the using block disposes the dialog once it closes.
                using (SharingSelectionDialog sharingDialog = new SharingSelectionDialog(_array1D, GetService(typeof(ISharingService)) as ISharingService))
                {
                    sharingDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Created on the first read of ActionLists and reused on every later read.
        /// </summary>
        DesignerActionListCollection _actionLists;
        public Array1DDesigner() { }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Drag-drop is switched off only after the base designer has been initialised.
            EnableDragDrop(false);
        }
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new Array1DActionList(Component));
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// Keeps only the listed properties, in the listed order.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] propertiesToInclude = new string[] { "Size",
                                                          "Location",
                                                          "ParameterName",
                                                          "DeviceName", 
                                                          "Identifier",
                                                          "NumberFormat", 
                                                          "UpdateContinuously", 
                                                          "HighlightColor", 
                                                          "Units",
                                                          "Width",
                                                          "Height",
                                                          "Top",
                                                          "Left",};

            // The descriptors are copied out first, because Clear removes them from the dictionary
            // that is about to be refilled.
            PropertyDescriptor[] valuesToInclude = new PropertyDescriptor[propertiesToInclude.Length];
            for (int i = 0; i < propertiesToInclude.Length; ++i)
            {
                valuesToInclude[i] = (PropertyDescriptor)properties[propertiesToInclude[i]];
            }

            properties.Clear();

            // A listed name that was missing from the input is stored here with a null value,
            // because the IDictionary indexer returned null for it above.
            for (int i = 0; i < propertiesToInclude.Length; ++i)
            {
                properties[propertiesToInclude[i]] = valuesToInclude[i];
            }

            // The base class receives only the filtered set.
            base.PostFilterProperties(properties);
        }
    }
}
