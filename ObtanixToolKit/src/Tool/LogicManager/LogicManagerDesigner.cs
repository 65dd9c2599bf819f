/*
 * Sets up design-time behavior for the LogicManager control. On initialization it turns off
 * drag-and-drop. When the designer filters properties, it keeps only a fixed list of names, and
 * that list is longer when LocalizationProvider.AddInAssigned is true. The smart-tag panel is one
 * action list, built on first request and then cached. That list reads and writes three of the
 * control's properties and opens a sharing dialog, passing it the ISharingService that the
 * designer host supplies.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections.Generic;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    internal class LogicManagerDesigner : ShareableControlDesigner
    {
        #region Method Overrides
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Component is only set once base.Initialize has run, so this call has to come after
            // it.
            this.EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] propertyNames;


            // With the localization add-in assigned, the list has 18 names: the delay texts, the
            // delay units and the three input enumerations are added to the common 11.
            if (LocalizationProvider.AddInAssigned)
            {
                propertyNames = new string[] { "Location", "Size", "Width", "Height", "Top", "Left", "ShowRightSeparator",
                "Title", "ParameterName", "DeviceName", "UpdateContinuously", "DelayOffText", "DelayOnText", 
                "DelayOffUnits", "DelayOnUnits", "Input1Enumeration", "Input2Enumeration", "Input3Enumeration"};
            }
            else
            {
                propertyNames = new string[] { "Location", "Size", "Width", "Height", "Top", "Left", "ShowRightSeparator",
                "Title", "ParameterName", "DeviceName", "UpdateContinuously"};
            }

            //We want to extract the PropertyDescriptors for the above properties because 
            //the collection gets misaligned when I properties.Clear() and try to add back one property at a time.
            PropertyDescriptor[] props = new PropertyDescriptor[propertyNames.Length];
            // Each descriptor has to be read out before the dictionary is cleared, because Clear
            // discards them. Writing the names back in list order then gives the grid a
            // predictable set.
            for (int i = 0; i < propertyNames.Length; i++)
            {
                props[i] = (PropertyDescriptor)properties[propertyNames[i]];
            }
            properties.Clear();

            //Here I add back in the properties that I want.
            for (int i = 0; i < propertyNames.Length; i++)
            {
                // The dictionary ends up holding only the names in propertyNames, in the same
                // order as that array.
                properties[propertyNames[i]] = props[i];
            }


            // The base filter runs last, so it only sees the reduced set.
            base.PostFilterProperties(properties);
        }

        private DesignerActionListCollection _actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The collection is created on the first request, and every later request returns
                // that same instance.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new FunctionActionList(this.Component));
                }

                return _actionLists;
            }
        }



        #endregion  Method Overrides

        #region Nested type: FunctionActionList

        private class FunctionActionList : DesignerActionList
        {
            private LogicManager _logicManager;

            public FunctionActionList(IComponent component) : base(component)
            {
                // The action list keeps the component as a LogicManager so the proxy properties
                // below can read and write it directly.
                _logicManager = component as LogicManager;
            }



            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                items.Add(new DesignerActionPropertyItem("UpdateContinuously", "Update Continuously", "Behavior"));
                items.Add(new DesignerActionPropertyItem("ShowRightSeparator", "Show Right Separator", "Appearance"));
                // Title is offered in the smart tag only when it carries no localization index,
                // that is, when it is plain text. A localized title is left out.
                if (string.IsNullOrEmpty(_logicManager.Title.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("Title", "Title", "Appearance"));
                }

                // The designer finds ShareControl by its method name, so renaming the method
                // breaks this item.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            public string Title
            {
                get
                {
                    // Shows the title as the text that LocalizedString.ToString produces.
                    return _logicManager.Title.ToString();
                }
                set
                {
                    // Setting the title replaces it with a new LocalizedString built from the
                    // typed text. Here the value is written straight to the control, not through a
                    // PropertyDescriptor.
                    _logicManager.Title = new LocalizedString(value);
                }
            }

            public bool ShowRightSeparator
            {
                get
                {
                    return _logicManager.ShowRightSeparator;
                }
                set
                {
                    _logicManager.ShowRightSeparator = value;
                }
            }


            public bool UpdateContinuously
            {
                get
                {
                    return _logicManager.UpdateContinuously;
                }
                set
                {
                    _logicManager.UpdateContinuously = value;
                }
            }

            public void ShareControl()
            {
                // GetService looks the sharing service up through the designer's service provider,
                // and the `as` cast passes null if none is registered. The dialog runs modally and
                // is disposed as soon as it closes.
                using (var sharingForm = new Sharing.SharingSelectionDialog(_logicManager, GetService(typeof(ISharingService)) as ISharingService))
                {
                    sharingForm.ShowDialog();
                }
            }

        }

        #endregion


    }
}
