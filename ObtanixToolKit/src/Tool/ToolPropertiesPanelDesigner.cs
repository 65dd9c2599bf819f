/*
 * Shapes the design-time view of a tool properties panel. Drag and drop is turned off when the
 * designer starts. The property grid is cut down to a fixed set of layout properties, and a
 * smart-tag action list exposes only the Dock property. That list is built on first request and
 * reused after that.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// [Component Designer] Designer for the tool properties panel control
    /// </summary>
    internal class ToolPropertiesPanelDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Despite the field name, these are the only properties PostFilterProperties leaves
        /// visible; every other property is removed.
        /// </summary>
        private readonly string[] _propertiesToHide = new[]
        {
            "Location", "Size", "Height", "Width", "Top", "Left", "Dock"
        };

        private DesignerActionListCollection _actionLists;
        #region Initialization
        public ToolPropertiesPanelDesigner()
        {}

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Turns off drag-and-drop support on the designed panel.
            EnableDragDrop(false);
        }

        #endregion

        /// <summary>
        /// Saves the seven named descriptors, empties the dictionary, then puts back only those
        /// seven, so the grid lists just them.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            PropertyDescriptor[] originalProperties = new PropertyDescriptor[_propertiesToHide.Length];
            for (int index = 0; index < _propertiesToHide.Length; index++)
            {
                originalProperties[index] = (PropertyDescriptor)properties[_propertiesToHide[index]];
            }
            // The saved descriptors must be taken before this clear, or the second loop would
            // restore nothing.
            properties.Clear();   // delete the original ones

            for (int index = 0; index < _propertiesToHide.Length; index++)
            {
                properties[_propertiesToHide[index]] = originalProperties[index];
            }

            base.PostFilterProperties(properties);
        }

        #region Actions Lists
        /// <summary>
        /// Describe the custom action lists used by this designer
        /// [Component Designer]
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built once and cached, so every later request returns the same collection.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new ToolPropertiesPanelActionList(this.Component));
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// Define the tool properties panel designer action list
        /// [Component Designer]
        /// </summary>
        private class ToolPropertiesPanelActionList : DesignerActionList
        {
            private ToolPropertiesPanel _toolPropertiesPanel;

            /// <summary>
            /// Creates an action list based on the component tool designer
            /// </summary>
            public ToolPropertiesPanelActionList(IComponent component)
                : base(component)
            {
                // The cast yields null for any other component type, and the Dock accessors then
                // throw, so the component must be a ToolPropertiesPanel.
                _toolPropertiesPanel = component as ToolPropertiesPanel;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection actions = new DesignerActionItemCollection();
                // The first argument must match the Dock property below by name, because the smart
                // tag binds to it through reflection; it is shown under the Appearance category.
                actions.Add(new DesignerActionPropertyItem("Dock", "Dock", "Appearance"));
                return actions;
            }

            public DockStyle Dock
            {
                get
                {
                    return _toolPropertiesPanel.Dock;
                }
                set
                {
                    _toolPropertiesPanel.Dock = value;
                }
            }
        }
        #endregion
    }
}
