/*
 * Supplies the smart-tag actions for a buffered editing panel at design time. GetSortedActionItems
 * offers a Title property item when the title has no localization index, then lets AddSharingItem
 * append its item. The Title property reads the panel's title as text and writes it back through
 * SetProperty.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.BufferedEditingPanel
{
    class BufferedEditingPanelActionList : Obtanix.ToolKit.Design.DesignerActionListEx
    {
        private BufferedEditingPanel _bufferedEditingPanel;

        // Constructor
        public BufferedEditingPanelActionList(IComponent component)
            : base(component)
        {
            // The component is expected to be a BufferedEditingPanel. Any other type leaves this
            // field null, and every member below dereferences it.
            _bufferedEditingPanel = component as BufferedEditingPanel;
        }

        // Implement the GetSortedActionItems override.
        public override System.ComponentModel.Design.DesignerActionItemCollection GetSortedActionItems()
        {
            // The member name of Title serves both as the property item's name and as the key for
            // its display text, category and description.
            var titleProperty = BindingHelper.Name<LocalizedString>(() => _bufferedEditingPanel.Title);

            DesignerActionItemCollection items = new DesignerActionItemCollection();
            if (string.IsNullOrEmpty(_bufferedEditingPanel.Title.LocalizationIndex)) // Only show editor if title is not localized
            {
                items.Add(new DesignerActionPropertyItem(titleProperty, GetDisplayText(titleProperty), GetCategory(titleProperty), GetDescription(titleProperty)));
            }
            AddSharingItem(items);
            
            return items;
        }

        public string Title
        {
            get { return _bufferedEditingPanel.Title.ToString(); }
            // Plain text typed into the smart tag is wrapped in a new LocalizedString, so the
            // stored title carries no localization index.
            set { SetProperty(() => _bufferedEditingPanel.Title, new LocalizedString(value)); }
        }
    }
}
