/*
 * Supplies design-time behaviour for NavigationButton. On initialization the designer turns off
 * drag-and-drop, and it narrows the property grid to a fixed set of names. It also offers a
 * smart-tag panel, built once and cached. The nested action list reads its values straight from
 * the button and writes them back through the button's property descriptors. Its Sharing item
 * opens a dialog that is handed the host's ISharingService.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.ComponentModel;
using Obtanix.ToolKit.Tool.Sharing;
using System.Windows.Forms;
using System.Drawing;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    class NavigationButtonDesigner:ShareableControlDesigner
    {
        public NavigationButtonDesigner() 
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Turns off drag-and-drop for the control while it is being designed.
            EnableDragDrop(false);
        }

        /// <summary>
        /// Filled on the first read of ActionLists and reused after that.
        /// </summary>
        private DesignerActionListCollection _actionLists = null;
        
        protected override void PostFilterProperties(IDictionary properties)
        {
            // Only these names survive the filter. Each descriptor is copied out first, because
            // the Clear call below would otherwise throw it away.
            string[] editorProperties = new string[] {"ButtonText",  "Page", "FontSize", "TextColor", "ButtonColor","Image","Location", "Size", "Height", "Width", "Top", "Left" };
            PropertyDescriptor[] editorDescriptors = new PropertyDescriptor[editorProperties.Length];

            for (int i = 0; i < editorProperties.Length; i++)
            {
                editorDescriptors[i] = (PropertyDescriptor)properties[editorProperties[i]];
            }


            // Removes every property not in the list, inherited ones included, before the saved
            // ones are put back.
            properties.Clear();

            for (int i = 0; i < editorProperties.Length; i++)
            {
                properties[editorProperties[i]] = editorDescriptors[i];
            }

            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    // Create a new collection
                    _actionLists = new DesignerActionListCollection();
                    // Add some action items to it
                    _actionLists.Add(new NavigationButtonActionList(Component));
                }

                // Return the collection to the caller
                return _actionLists;
            }
        }

        class NavigationButtonActionList : DesignerActionList
        {
            private NavigationButton _navigationButton;
            public NavigationButtonActionList(IComponent component)
                : base(component)
            {
                // Every member below reads from or writes through this field, so the component is
                // expected to be a NavigationButton.
                _navigationButton = component as NavigationButton;	
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection col = new DesignerActionItemCollection();

                // Only display the action if the text is not localizable.
                if (string.IsNullOrEmpty(_navigationButton.ButtonText.LocalizationIndex))
                {
                    // The first argument must match the name of a property on this action list;
                    // the other two are the label and category shown in the panel.
                    col.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
                }

                col.Add(new DesignerActionPropertyItem("Page", "Page", "Behavior"));

            

               col.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
               col.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
               col.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));            

                // Calls ShareControl on this list by name, so renaming that method breaks the menu
                // item.
                col.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return col;
            }
                       
            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string ButtonText
            {
                get
                {
                  
                    return _navigationButton.ButtonText.ToString();
                }
                set
                {
                    
                    // The edited text is wrapped in a new LocalizedString before it is assigned,
                    // while the getter shows the text through ToString().
                    SetProperty("ButtonText", new LocalizedString(value));
                }
            }

            [Editor(typeof(PageEditor), typeof(UITypeEditor))]
            public Page Page
            {
                get
                {
                    return _navigationButton.Page;
                }
                set
                {
                    SetProperty("Page", value);
                }
            }

            

            [SystemColorName(KnownColor.Control)]
            public SerializableColor ButtonColor
            {
                get
                {
                    return _navigationButton.ButtonColor;
                }
                set
                {
                    SetProperty("ButtonColor", value);
                }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get
                {
                    return _navigationButton.TextColor;
                }
                set
                {
                    SetProperty("TextColor", value);
                }

            }

            public float FontSize
            {
                get { return _navigationButton.FontSize; }
                set { SetProperty("FontSize", value); }
            }

            private void SetProperty(string name, object value)
            {
                // Going through the property descriptor rather than the button's own setter lets
                // the designer host be told of the change, which a direct assignment would skip.
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(_navigationButton)[name];
                descriptor.SetValue(_navigationButton, value);
            }

            public void ShareControl()
            {
               
                // The sharing service comes from the design host through GetService. The using
                // block disposes the dialog once its modal session ends.
                SharingSelectionDialog dialog = new SharingSelectionDialog(_navigationButton, (GetService(typeof(ISharingService)) as ISharingService));
                using (dialog)
                    dialog.ShowDialog();
            }
        }
    }
}
