/*
 * Supplies design-time behaviour for the LookupTable2D control: it turns off drag and drop, limits
 * the property grid to a fixed set of properties, and offers a smart-tag panel. The panel's action
 * list reads and writes the control's label and update settings directly and opens a sharing
 * dialog. The action list collection is built on first request and then reused.
 */
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Tool
{
	internal class LookupTable2dDesigner : ShareableControlDesigner
	{
	    private DesignerActionListCollection _actionLists;

	    public LookupTable2dDesigner()
		{
			
		}

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);

			// Runs after base.Initialize so the base designer is set up before drag and drop is
			// switched off.
			EnableDragDrop(false);
		}

	    public override DesignerActionListCollection ActionLists
        {
            get 
            {
                // Built once and cached, so the same action list object is returned on every later
                // request.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();

                    _actionLists.Add(new LookupTable2DActionList(Component));
                }

                return _actionLists; 
            }
        }

        protected override void PostFilterProperties(System.Collections.IDictionary properties)
        {
            // Only these properties stay visible; every other property is dropped when the
            // dictionary is cleared below.
            string[] propertyNames = new string[]
            {
                "Size",
                "Location",
                "ParameterName",
                "DeviceName",
                "IndexLabel",
                "OutputLabel",
                "IndexNumberFormat",
                "OutputNumberFormat",
                "UpdateIndexContinuously",
                "UpdateOutputContinuously",
                "HighlightColor",
                "IndexUnits",
                "OutputUnits",
                "Width",
                "Height",
                "Top",
                "Left"
            };

            System.ComponentModel.PropertyDescriptor[] propertyValues = new System.ComponentModel.PropertyDescriptor[propertyNames.Length];

            for (int i = 0; i < propertyNames.Length; i++)
            {
                // The descriptors are read out before Clear, since clearing first would lose them.
                propertyValues[i] = (System.ComponentModel.PropertyDescriptor)properties[propertyNames[i]];
            }

            properties.Clear();

            for (int i = 0; i < propertyNames.Length; i++)
            {
                properties[propertyNames[i]] = propertyValues[i];
            }

            // The base filter is called last, on the reduced set.
            base.PostFilterProperties(properties);
        }

        private class LookupTable2DActionList : DesignerActionList
        {
            private LookupTable2D _lookupTable2D;

            public LookupTable2DActionList(System.ComponentModel.IComponent component)
                : base(component)
            {
                // Set with as, so a component that is not a LookupTable2D leaves this field null.
                _lookupTable2D = component as LookupTable2D;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection result = new DesignerActionItemCollection();

                // Label items appear only when that label has no localization index.
                if (string.IsNullOrEmpty(_lookupTable2D.IndexLabel.LocalizationIndex))
                {
                    result.Add(new DesignerActionPropertyItem("IndexLabel", "Index Label", "Appearance"));
                }

                if (string.IsNullOrEmpty(_lookupTable2D.OutputLabel.LocalizationIndex))
                {
                    result.Add(new DesignerActionPropertyItem("OutputLabel", "Output Label", "Appearance"));
                }

                // The name given to each item must match a property or method on this action list,
                // since the designer panel finds them by name.
                result.Add(new DesignerActionPropertyItem("UpdateIndexContinuously", "Update Index Continuously", "Behavior"));
                result.Add(new DesignerActionPropertyItem("UpdateOutputContinuously", "Update Output Continuously", "Behavior"));
                result.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return result;
            }

            public bool UpdateOutputContinuously
            {
                get { return _lookupTable2D.UpdateOutputContinuously; }
                set { _lookupTable2D.UpdateOutputContinuously = value; }
            }

            public bool UpdateIndexContinuously
            {
                get { return _lookupTable2D.UpdateIndexContinuously; }
                set { _lookupTable2D.UpdateIndexContinuously = value; }
            }

            public string OutputLabel
            {
                get { return _lookupTable2D.OutputLabel.ToString(); }
                // Edited text is wrapped in a new LocalizedString; the getter shows the current
                // label through ToString.
                set { _lookupTable2D.OutputLabel = new Obtanix.Localize.LocalizedString(value); }
            }

            public string IndexLabel
            {
                get { return _lookupTable2D.IndexLabel.ToString(); }
                set { _lookupTable2D.IndexLabel = new Obtanix.Localize.LocalizedString(value); }
            }
            public void ShareControl()
            {
                // The sharing service is fetched from the design host; if none is registered, the
                // dialog receives null.
                using (Sharing.SharingSelectionDialog dlg
                    = new Tool.Sharing.SharingSelectionDialog(_lookupTable2D, GetService(typeof(Tool.ISharingService)) as ISharingService))
                {
                    dlg.ShowDialog();
                }
            }
            
        }
    }
}
