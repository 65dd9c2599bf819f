/*
 * Provides design-time support for an OfflineEditorButton: a smart-tag panel and a trimmed
 * Properties window. The designer builds one action list for its component on first request. That
 * list exposes proxy properties whose getters read the button directly and whose setters write by
 * name through the button's TypeDescriptor property descriptors. Two names differ between the list
 * and the button: Pages writes PageGuids and DefaultPage writes DefaultPageGuid.
 * PostFilterProperties separately keeps a fixed whitelist of the component's descriptors, and
 * Initialize turns off drag-and-drop onto the button.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Collections;
using System;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Designer for OfflineEditorButton. It limits the Properties window to a fixed set and offers
    /// smart-tag items, including sharing.
    /// </summary>
    class OfflineEditorButtonDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Smart-tag list whose properties read and write straight through to the button.
        /// </summary>
        public class OfflineEditorButtonActionList : DesignerActionList
        {
            /// <summary>
            /// Assigned with an as cast, so it is null when the component passed in is not an
            /// OfflineEditorButton.
            /// </summary>
            private OfflineEditorButton _offlineEditorButton;
            public OfflineEditorButtonActionList(IComponent component)
                : base(component)
            {
                _offlineEditorButton = component as OfflineEditorButton;
            }
            private void SetProperty(string name, object value)
            {
                // The descriptor is looked up by name in the button's property collection, so the
                // change goes through the component's descriptor rather than a direct assignment;
                // a name that matches no property gives a null descriptor.
                TypeDescriptor.GetProperties(_offlineEditorButton)[name].SetValue(_offlineEditorButton, value);
            }
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();

                // The property items are hidden while the button text has a localization index,
                // because the setters below create a LocalizedString from plain text only. Sharing
                // is always offered.
                if (String.IsNullOrEmpty(_offlineEditorButton.ButtonText.LocalizationIndex))
                {
                    // The first argument must name a public property of this action list, since
                    // the designer looks it up by name.
                    items.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
                    items.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
                    items.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
                    items.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));
                    items.Add(new DesignerActionPropertyItem("EditorTitle", "Editor Title", "Appearance"));
                    items.Add(new DesignerActionPropertyItem("DeviceName", "Device Name", "Data"));
                    items.Add(new DesignerActionPropertyItem("Pages", "Pages", "Data"));
                    items.Add(new DesignerActionPropertyItem("DefaultPage", "Default Page", "Data"));
                    items.Add(new DesignerActionPropertyItem("ExecuteShutdownAndReset", "Execute Shutdown And Reset", "Data"));
                    items.Add(new DesignerActionPropertyItem("ExecuteSaveValues", "Execute Save Values", "Data"));
                }

                // Must match the name of the ShareControl method.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            /// <summary>
            /// The multi-line editor only affects how the text is edited; the stored value still
            /// has no localization index.
            /// </summary>
            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string ButtonText
            {
                // The LocalizedString is shown through ToString, so the panel edits plain text.
                get { return _offlineEditorButton.ButtonText.ToString(); }
                set { SetProperty("ButtonText", new LocalizedString(value)); }
            }

            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string EditorTitle
            {
                get { return _offlineEditorButton.EditorTitle.ToString(); }
                set { SetProperty("EditorTitle", new LocalizedString(value)); }
            }

            /// <summary>
            /// The smart-tag panel uses the same DeviceNameEditor as the attribute names here,
            /// through this proxy property.
            /// </summary>
            [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
            public DeviceName DeviceName
            {
                get { return _offlineEditorButton.DeviceName; }
                set { SetProperty("DeviceName", value); }
            }

            /// <summary>
            /// The converter and editor format and edit the Guid array, since the panel reads
            /// attributes from this proxy and not from the button.
            /// </summary>
            [TypeConverter(typeof(PageGuidsTypeConverter))]
            [Editor(typeof(PageGuidCollectionEditor), typeof(UITypeEditor))]
            public Guid[] Pages
            {
                get { return _offlineEditorButton.PageGuids; }
                // The target is PageGuids, not Pages, and the array reference is passed on as it
                // is.
                set { SetProperty("PageGuids", value); }
            }

            [TypeConverter(typeof(PageGuidTypeConverter))]
            [Editor(typeof(PageGuidEditor), typeof(UITypeEditor))]
            public Guid DefaultPage
            {
                get { return _offlineEditorButton.DefaultPageGuid; }
                // Writes DefaultPageGuid, the button's name for this value, rather than
                // DefaultPage.
                set { SetProperty("DefaultPageGuid", value); }
            }

            [SystemColorName(KnownColor.Control)]
            public SerializableColor ButtonColor
            {
                get { return _offlineEditorButton.ButtonColor; }
                set { SetProperty("ButtonColor", value); }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get { return _offlineEditorButton.TextColor; }
                set { SetProperty("TextColor", value); }
            }

            public float FontSize
            {
                get { return _offlineEditorButton.FontSize; }
                set { SetProperty("FontSize", value); }
            }

            public bool ExecuteShutdownAndReset
            {
                get { return _offlineEditorButton.ExecuteShutdownAndReset; }
                set { SetProperty("ExecuteShutdownAndReset", value); }
            }

            public bool ExecuteSaveValues
            {
                get { return _offlineEditorButton.ExecuteSaveValues; }
                set { SetProperty("ExecuteSaveValues", value); }
            }

            /// <summary>
            /// The dialog is disposed when closed. The service is null if the designer host does
            /// not provide ISharingService.
            /// </summary>
            public void ShareControl()
            {
                // The dialog receives the button itself, not this action list.
                using (SharingSelectionDialog sharingDialog =
                            new SharingSelectionDialog(_offlineEditorButton, GetService(typeof(ISharingService)) as ISharingService))
                {
                    // The dialog result is not read here.
                    sharingDialog.ShowDialog();
                }
            }
        }

        DesignerActionListCollection _actionLists;
        public OfflineEditorButtonDesigner() {}
        public override void Initialize(IComponent component)
        {
            // The base designer is initialized before drag-and-drop is switched off.
            base.Initialize(component);
            // Turns off drag-and-drop of controls onto this button in the designer.
            EnableDragDrop(false);
        }

        /// <summary>
        /// Keeps only the listed properties. The names are those of the component (PageGuids,
        /// DefaultPageGuid), not of the action list.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // Image and the Height, Width, Top and Left properties are kept here although they
            // have no smart-tag item. A name the component lacks is read as null and is then put
            // back as an entry holding null.
            string[] propertiesToInclude = new string[] { "ButtonText",
                                                          "EditorTitle",
                                                          "PageGuids", 
                                                          "DefaultPageGuid",
                                                          "DeviceName",
                                                          "FontSize",
                                                          "TextColor",
                                                          "ButtonColor",
                                                          "Image",
                                                          "ExecuteShutdownAndReset",
                                                          "ExecuteSaveValues",
                                                          "Location", "Size",
                                                          "Height",
                                                          "Width",
                                                          "Top",
                                                          "Left" };

            // The descriptors are read out before Clear, since clearing drops them from the
            // dictionary.
            PropertyDescriptor[] valuesToInclude = new PropertyDescriptor[propertiesToInclude.Length];
            for (int i = 0; i < propertiesToInclude.Length; ++i)
            {
                // Index i of valuesToInclude pairs with index i of propertiesToInclude, so the
                // second loop can restore each descriptor under its own name.
                valuesToInclude[i] = (PropertyDescriptor)properties[propertiesToInclude[i]];
            }

            properties.Clear();

            for (int i = 0; i < propertiesToInclude.Length; ++i)
            {
                properties[propertiesToInclude[i]] = valuesToInclude[i];
            }

            // The base filter runs last, so it sees only the kept entries.
            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built once on first access and reused afterwards.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    // Component is the component given to Initialize, so the list wraps the same
                    // button that this designer filters.
                    _actionLists.Add(new OfflineEditorButtonActionList(Component));
                }
                return _actionLists;
            }
        }
    }
}
