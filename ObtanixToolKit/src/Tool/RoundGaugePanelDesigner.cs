/*
 * Supplies design-time behavior for RoundGaugePanel. On initialization it disables drag-and-drop.
 * When the designer filters properties, it keeps only a named list, adding Enumeration when the
 * gauge reports a dynamic property. The smart-tag panel is one action list, built lazily and
 * cached. Its proxy properties read the gauge directly but write through the gauge's
 * PropertyDescriptors found by name. A Sharing item opens the sharing dialog, passing it the
 * designer's ISharingService.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    internal class RoundGaugePanelDesigner : ShareableControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            //We're not allowing RoundGaugePanels to be copied in the designer, because there
            //could be duplicate identifier name conflicts...can't let that happen.
            this.EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            //Get a collection of the properties I want to mess with
            string[] propertyNames = new string[] { "Identifier", "Location", "Units", "MinimumValue", "MaximumValue", "Multiplier", "SweepColor",
                "NumberFormat", "ParameterName", "DeviceName", "NeedleColor", "ForegroundColor", "FaceFill", "ShowBorder", "ReferenceLines" };

            // A List is used because the number of kept names depends on HasDynamicProperty, which
            // a fixed array could not follow.
            List<string> propertyList = new List<string>();
            propertyList.AddRange(propertyNames);

            // The cast throws if the designed control is not a RoundGaugePanel. When
            // HasDynamicProperty is true, the 15 fixed names become 16.
            if (((RoundGaugePanel)this.Control).HasDynamicProperty)
            {
                propertyList.Add("Enumeration");
            }


            // The array is sized after Enumeration may have been added, so it matches the final
            // name list one to one.
            PropertyDescriptor[] propertyArray = new PropertyDescriptor[propertyList.Count];


            //I want to extract the PropertyDescriptors for the above properties because 
            //the collection gets misaligned when I properties.Clear() and try add back one property at a time.
            for (int i = 0; i < propertyList.Count; i++)
            {
                propertyArray[i] = (PropertyDescriptor)properties[propertyList[i]];
            }

            // Clear must come after the descriptors are copied out, or they would be lost.
            properties.Clear();

            //Here I add back in the properties that I want.
            for (int i = 0; i < propertyList.Count; i++)
            {
                // Afterwards the dictionary holds exactly the names in propertyList, in the list's
                // order.
                properties[propertyList[i]] = propertyArray[i];
            }


            // The base filter runs on the already reduced set.
            base.PostFilterProperties(properties);
        }

        private DesignerActionListCollection _actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The collection is created on the first access and reused after that.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new RoundGaugePanelActionList(this.Component));
                }

                return _actionLists;
            }
        }

        #region Nested type: RoundGaugePanelActionList

        private class RoundGaugePanelActionList : DesignerActionList
        {
            private RoundGaugePanel _roundGaugePanel;

            public RoundGaugePanelActionList(IComponent component)
                : base(component)
            {
                // The component is kept typed as a RoundGaugePanel so the getters below can read
                // it directly.
                _roundGaugePanel = component as RoundGaugePanel;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                // Identifier is offered only when it has no localization index. A localized
                // identifier does not appear in the smart tag.
                if (string.IsNullOrEmpty(_roundGaugePanel.Identifier.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("Identifier", "Identifier", "Appearance"));
                }
                items.Add(new DesignerActionPropertyItem("MinimumValue", "Minimum Value", "Data"));
                items.Add(new DesignerActionPropertyItem("MaximumValue", "Maximum Value", "Data"));
                items.Add(new DesignerActionPropertyItem("Multiplier", "Multiplier", "Data"));

                items.Add(new DesignerActionPropertyItem("SweepColor", "Sweep Color", "Appearance"));
                items.Add(new DesignerActionPropertyItem("NeedleColor", "Needle Color", "Appearance"));


                // The designer invokes ShareControl by its method name, so the name string has to
                // match the method.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            public string Identifier
            {
                get
                {
                    return _roundGaugePanel.Identifier.ToString();
                }
                set
                {
                    // Typed text is wrapped in a new LocalizedString before it is stored,
                    // replacing whatever identifier was there.
                    SetProperty("Identifier", new LocalizedString(value));
                }
            }

            public float MinimumValue
            {
                get
                {
                    return _roundGaugePanel.MinimumValue;
                }
                set
                {
                    SetProperty("MinimumValue", value);
                }
            }

            public float MaximumValue
            {
                get
                {
                    return _roundGaugePanel.MaximumValue;
                }
                set
                {
                    SetProperty("MaximumValue", value);
                }
            }

            public float Multiplier
            {
                get
                {
                    return _roundGaugePanel.Multiplier;
                }
                set
                {
                    SetProperty("Multiplier", value);
                }
            }

            public ColorRepresentations.SerializableColor SweepColor
            {
                get
                {
                    return _roundGaugePanel.SweepColor;
                }
                set
                {
                    SetProperty("SweepColor", value);
                }
            }

            public ColorRepresentations.SerializableColor NeedleColor
            {
                get
                {
                    return _roundGaugePanel.NeedleColor;
                }
                set
                {
                    SetProperty("NeedleColor", value);
                }
            }

            /// <summary>
            /// Every smart-tag setter funnels through here. A property lookup is done on each call.
            /// </summary>
            private void SetProperty(string propertyName, object value)
            {
                // The lookup goes by name through TypeDescriptor, so propertyName must match a
                // property the gauge exposes.
                PropertyDescriptor property = TypeDescriptor.GetProperties(_roundGaugePanel)[propertyName];
                // Writing through the PropertyDescriptor raises the designer's component-change
                // notifications for a sited component, where a direct assignment would not.
                property.SetValue(_roundGaugePanel, value);
            }

            public void ShareControl()
            {
                // `as` passes null when no ISharingService is registered. The dialog is disposed
                // after its modal run.
                using (var sharingForm = new Sharing.SharingSelectionDialog(_roundGaugePanel, GetService(typeof(ISharingService)) as ISharingService))
                {
                    sharingForm.ShowDialog();
                }
            }
        }

        #endregion
    }
}
