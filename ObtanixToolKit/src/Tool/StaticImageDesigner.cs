/*
 * Provides design-time support for StaticImage controls. On initialization it disables
 * drag-and-drop. It reduces the property grid to layout properties and Image. It also offers a
 * smart-tag panel with an Image editor and a Sharing command. The action list is created on first
 * request and reused afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using Obtanix.ToolKit.Tool.Sharing;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Designer for <see cref="StaticImage"/> control where we can filter properties
    /// and implement how they are serialized through Reflection.
    /// </summary>
    internal class StaticImageDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component);
            // Runs after base.Initialize so the base designer is fully set up before drag-and-drop
            // is turned off for this component.
            EnableDragDrop(false);
        }

        /// <summary>
        /// Keeps only the layout and image properties visible in the designer.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // Only these seven names survive filtering; adding a property to the grid means adding
            // its name here.
            string[] propertyNames = new string[] { "Location", "Size", "Height", "Width", "Top", "Left", "Image" };
            PropertyDescriptor[] descriptors = new PropertyDescriptor[propertyNames.Length];

            // Descriptors are read before Clear, because Clear discards them from the same
            // dictionary that is then refilled.
            for (int i = 0; i < propertyNames.Length; i++)
                descriptors[i] = (PropertyDescriptor)properties[propertyNames[i]];

            properties.Clear();

            for (int i = 0; i < propertyNames.Length; i++)
                properties[propertyNames[i]] = descriptors[i];

            // The base designer sees only the seven entries kept here.
            base.PostFilterProperties(properties);
        }

        #region Designer Props
        /// <summary>
        /// Gets the collection of designer action lists
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built once on first access and cached, so every later request returns the same
                // collection.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new StaticImageActionList(Component));
                }
                return _actionLists;
            }
        }
        #endregion

        #region Action List
        /// <summary>
        /// Container for the designer action list
        /// </summary>
        private class StaticImageActionList : DesignerActionList
        {
            private StaticImage _staticImage;

            public StaticImageActionList(IComponent component)
                : base(component)
            {
                _staticImage = component as StaticImage;
            }

            /// <summary>
            /// Gets the sorted list of designer action items
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection _items = new DesignerActionItemCollection();
                // The first argument must match the Image property of this list, since the item is
                // resolved by name.
                _items.Add(new DesignerActionPropertyItem("Image", "Image", "Appearance"));
                // "ShareControl" is resolved by name, so renaming that method breaks this item.
                _items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return _items;
            }

            /// <summary>
            /// Makes the smart-tag Image field open ImagePropertyEditor instead of the default
            /// image editor.
            /// </summary>
            [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
            public Image Image
            {
                get { return _staticImage.Image; }
                set { _staticImage.Image = value; }
            }

            /// <summary>
            /// Shows sharing UI.
            /// </summary>
            public void ShareControl()
            {
                // The sharing service comes from the designer's service provider; the using block
                // disposes the dialog once the modal call returns.
                using (SharingSelectionDialog sel = new SharingSelectionDialog(_staticImage, GetService(typeof(ISharingService)) as ISharingService))
                    sel.ShowDialog();
            }

        }
        #endregion
    }
}
