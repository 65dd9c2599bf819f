/*
 * Design-time support for ToolLabel: it turns off drag and drop, trims and reorders the property
 * set, and supplies a smart-tag panel. The panel's action list is built once and cached. It
 * exposes pass-through properties that read and write the label directly, plus a Sharing command
 * that opens a selection dialog with the host's sharing service. The item names given to the panel
 * must match the action list's property and method names, because the designer binds them by name.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Sharing;

namespace Obtanix.ToolKit.Tool
{
    class ToolLabelDesigner : ShareableControlDesigner
    {
        DesignerActionListCollection _actionLists;


        public ToolLabelDesigner()
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // Only these eleven properties are kept, and they are re-added in this order. Every
            // other property is removed from the design-time set.
            string[] propertyOrdering = { "LocalizedText", "TextDirection", "Location", "Size", 
                                          "Height", "Width", "Top", "Left", "TextAlign", "Font", "TextColor" };
            PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[propertyOrdering.Length];
            
            // Descriptors are captured before Clear, because clearing the dictionary would lose
            // them before they could be re-added.
            for (int i = 0; i < propertyOrdering.Length; i++)
            {
                propertyDescriptors[i] = (PropertyDescriptor)properties[propertyOrdering[i]];           
            }

            properties.Clear();

            for (int i = 0; i < propertyOrdering.Length; i++)
            {
                properties[propertyOrdering[i]] = propertyDescriptors[i];
            }

            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get 
            {
                // Created on the first request and reused afterwards, so every smart-tag query
                // gets the same collection instance.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new ToolLabelActionList(Component));
                }
                return _actionLists;
            }
        }

        class ToolLabelActionList : DesignerActionList
        {
            ToolLabel _toolLabel;
            
            public ToolLabelActionList(IComponent component) : base(component)
            {
                _toolLabel = component as ToolLabel;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection designerActionItemCollection = new DesignerActionItemCollection();            

                // The plain Text entry appears only when the label's localization index is null or
                // empty.
                if (string.IsNullOrEmpty(_toolLabel.LocalizedText.LocalizationIndex))
                    designerActionItemCollection.Add(new DesignerActionPropertyItem("Text", "Text", "Appearance"));

                designerActionItemCollection.Add(new DesignerActionPropertyItem("Font", "Font", "Appearance"));
                designerActionItemCollection.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
                designerActionItemCollection.Add(new DesignerActionPropertyItem("TextDirection", "Text Direction", "Appearance"));
                designerActionItemCollection.Add(new DesignerActionPropertyItem("TextAlign", "Text Alignment", "Appearance"));
                
                // Binds to ShareControl by name, so renaming that method breaks this item.
                designerActionItemCollection.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return designerActionItemCollection;
            }

            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string Text
            {
                get { return _toolLabel.LocalizedText.ToString(); }
                // Setting text here wraps it in a new LocalizedString, which replaces whatever
                // localized value the label held.
                set { _toolLabel.LocalizedText = new LocalizedString(value); }
            }

            public System.Drawing.Font Font
            {
                get { return _toolLabel.Font; }
                set { _toolLabel.Font = value; }
            }

            [SystemColorName(System.Drawing.KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get { return _toolLabel.TextColor; }
                set { _toolLabel.TextColor = value; }
            }

            public OrientableLabel.TextDir TextDirection
            {
                get { return _toolLabel.TextDirection; }
                set { _toolLabel.TextDirection = value; }
            }

            public System.Drawing.ContentAlignment TextAlign
            {
                get { return _toolLabel.TextAlign; }
                set { _toolLabel.TextAlign = value; }
            }

            public void ShareControl()
            {
                // The as-cast yields null if the host offers no ISharingService, and that null is
                // passed on. The using block disposes the dialog after it closes.
                using (SharingSelectionDialog sharingSelectionDialog = new SharingSelectionDialog(_toolLabel, GetService(typeof(ISharingService)) as ISharingService))
                {
                    sharingSelectionDialog.ShowDialog();
                }
            }
        }
    }
}
