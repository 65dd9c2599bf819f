/*
 * Designer support for RunButton. It turns off drag-and-drop, narrows the property grid to a fixed
 * set of properties, and supplies a smart-tag action list that is built once and cached. The
 * nested action list forwards its properties straight to the RunButton it wraps. Its Sharing item
 * opens a SharingSelectionDialog backed by the designer's ISharingService.
 */
using Obtanix.Localize;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Sharing;
using System.Drawing;
using System;
using System.Collections;

namespace Obtanix.ToolKit.Tool
{
    internal class RunButtonDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionList;

        public RunButtonDesigner()
        {
        }

        public override void Initialize(IComponent component)
        {
            // Must use base Initialize here to avoid recursive calls.
            base.Initialize(component);
            // Turns off drag-and-drop for the control being designed.
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // Specify which members of the RunButtonControl to expose.
            string[] requiredProperties = new string[] {
                "ButtonText",
                "FontSize",
                "TextColor",
                "ButtonColor",
                "Image",
                "Location",
                "Size",
                "Height",
                "Width",
                "Top",
                "Left",
                "Command",
                "CommandArguments"
            };

            // Descriptors are captured before Clear, because Clear removes them from the
            // dictionary. They are then put back under the same names, so only these thirteen keys
            // remain when the base filter runs.
            PropertyDescriptor[] requiredPropertyDescriptors = new PropertyDescriptor[requiredProperties.Length];
            for (int i = 0; i < requiredProperties.Length; i++)
                requiredPropertyDescriptors[i] = (PropertyDescriptor)properties[requiredProperties[i]];

            properties.Clear();

            for (int i = 0; i < requiredProperties.Length; i++)
                properties[requiredProperties[i]] = requiredPropertyDescriptors[i];

            // Let the base remove other things it doesn't want.
            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built on first access and reused on later calls.
                if (_actionList == null)
                {
                    _actionList = new DesignerActionListCollection();
                    _actionList.Add(new RunButtonActionList(this.Component));
                }
                return _actionList;
            }
        }

        /// <summary>
        /// Smart-tag list whose items bind by name to the public members below, so each item string
        /// must match a property or method name here.
        /// </summary>
        private class RunButtonActionList : DesignerActionList
        {
            private RunButton _runButton;

            public RunButtonActionList(IComponent component)
                : base(component)
            {
                // The component must be a RunButton: as yields null otherwise, and every member
                // below dereferences _runButton.
                _runButton = component as RunButton;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                // Items are added in display order and grouped by the category strings Appearance
                // and Data.
                DesignerActionItemCollection actionItemCollection = new DesignerActionItemCollection();

                // Hide this if Localize Index is available,
                // so we don't select this in a way where
                // changing it won't take effect.
                if (string.IsNullOrEmpty(_runButton.ButtonText.LocalizationIndex))
                {
                    actionItemCollection.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance")); // Name, DisplayName, Category
                }
                actionItemCollection.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
                actionItemCollection.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
                actionItemCollection.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));

                actionItemCollection.Add(new DesignerActionPropertyItem("Command", "Command", "Data"));
                actionItemCollection.Add(new DesignerActionPropertyItem("CommandArguments", "Command Arguments", "Data"));

                // Calls ShareControl by name when the user picks Sharing...
                actionItemCollection.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return actionItemCollection;
            }

            /// <summary>
            /// MultilineStringEditor lets the designer edit the value as multi-line text.
            /// </summary>
            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string Command
            {
                get { return _runButton.Command; }
                set { _runButton.Command = value; }
            }

            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string CommandArguments
            {
                get { return _runButton.CommandArguments; }
                set { _runButton.CommandArguments = value; }
            }

            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string ButtonText
            {
                get { return _runButton.ButtonText.ToString(); }
                // Setting the text replaces the button's LocalizedString with a new one built from
                // the typed text.
                set { _runButton.ButtonText = new LocalizedString(value); }
            }

            [SystemColorName(KnownColor.Control)]
            public Obtanix.ToolKit.ColorRepresentations.SerializableColor ButtonColor
            {
                get
                {
                    return _runButton.ButtonColor;
                }
                set
                {
                    _runButton.ButtonColor = value;
                }
            }

            [SystemColorName(KnownColor.ControlText)]
            public Obtanix.ToolKit.ColorRepresentations.SerializableColor TextColor
            {
                get
                {
                    return _runButton.TextColor;
                }
                set
                {
                    _runButton.TextColor = value;
                }
            }

            public float FontSize
            {
                get
                {
                    return _runButton.FontSize;
                }
                set
                {
                    _runButton.FontSize = value;
                }
            }

            public void ShareControl()
            {
                // The sharing service comes from the designer's service container; as gives null
                // when none is registered. The using block disposes the dialog after the modal
                // ShowDialog returns.
                SharingSelectionDialog sharingSelectionDialog = new SharingSelectionDialog(_runButton, GetService(typeof(ISharingService)) as ISharingService);
                using (sharingSelectionDialog)
                {
                    sharingSelectionDialog.ShowDialog();
                }
            }
        }
    }
}
