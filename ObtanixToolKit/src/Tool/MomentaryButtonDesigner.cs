/*
 * A designer for MomentaryButton that cuts the property grid down to a fixed list and supplies a
 * smart-tag panel. The action list is built on first request and then cached. Its properties read
 * straight from the button but write through TypeDescriptor property descriptors, so changes go
 * through the standard design-time property path. The panel offers text, font size and colour
 * settings, plus a Sharing dialog.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Windows.Forms;
using Obtanix.ToolKit.ColorRepresentations;
using System.Drawing;
using Obtanix.ToolKit.Tool.Sharing;

namespace Obtanix.ToolKit.Tool
{
   class MomentaryButtonDesigner : ShareableControlDesigner
   {
      private DesignerActionListCollection _actionLists;

      public MomentaryButtonDesigner()
      {
      }

      protected override void PostFilterProperties(IDictionary properties)
      {
         // Only these properties survive filtering, and they are re-added in this order.
         String[] propertyNames = { "ParameterName",
                                    "DeviceName",
                                    "ButtonText",
                                    "Location",
                                    "Size",
                                    "Height",
                                    "Width",
                                    "Top",
                                    "Left",
                                    "FontSize",
                                    "TextColor",
                                    "ButtonColor",
                                    "Image"};

         PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[propertyNames.Length];
         for (int i=0; i<propertyNames.Length;i++)
         {
            // The descriptors are captured before clearing. A name absent from the dictionary
            // gives null and is stored as such.
            propertyDescriptors[i] = (PropertyDescriptor)properties[propertyNames[i]];
         }

         // Clearing and re-adding removes every property not named in the list.
         properties.Clear();

         for (int i = 0; i < propertyNames.Length; i++)
         {
            properties[propertyNames[i]] = propertyDescriptors[i];
         }

         // The base designer runs on the already reduced set.
         base.PostFilterProperties(properties);
      }

      public override DesignerActionListCollection ActionLists
      {
         get
         {
            // The collection is created only once per designer, so later requests return the same
            // action list.
            if (null == _actionLists)
            {
               _actionLists = new DesignerActionListCollection();
               _actionLists.Add(new MomentaryButtonActionList(this.Component));
            }
            return _actionLists;
         }
      }

      private class MomentaryButtonActionList : DesignerActionList
      {
         private MomentaryButton _momentaryButton;

         public MomentaryButtonActionList(IComponent component)
            : base(component)
         {
            // The members below assume the component is a MomentaryButton, since this cast yields
            // null otherwise.
            _momentaryButton = component as MomentaryButton;
         }

         private void SetProperty(string propertyName, object value)
         {
            // Setting through the property descriptor, rather than assigning directly, lets the
            // designer environment see the change.
            PropertyDescriptor property = TypeDescriptor.GetProperties(_momentaryButton)[propertyName];
            property.SetValue(_momentaryButton, value);
         }

         public override DesignerActionItemCollection GetSortedActionItems()
         {
            DesignerActionItemCollection items = new DesignerActionItemCollection();
            // Button Text is offered only when the text has no localization index, so localized
            // text is not edited here.
            if( String.IsNullOrEmpty( _momentaryButton.ButtonText.LocalizationIndex))
               items.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
            items.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
            items.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
            items.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));
            items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
            return items;
         }

         [SystemColorName(KnownColor.Control)]
         public SerializableColor ButtonColor
         {
            get
            {
               return _momentaryButton.ButtonColor;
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
               return _momentaryButton.TextColor;
            }
            set
            {
               SetProperty("TextColor", value);
            }
         }

         public float FontSize
         {
            get
            {
               return _momentaryButton.FontSize;
            }
            set
            {
               SetProperty("FontSize", value);
            }
         }

         [Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
         public string ButtonText
         {
            get
            {
               return _momentaryButton.ButtonText.ToString();
            }

            set
            {
               // The typed text is wrapped in a new LocalizedString, while the getter returns that
               // string's text form.
               SetProperty("ButtonText", new Localize.LocalizedString( value));
            }
         }

         public void ShareControl()
         {
            // The dialog receives the button and the sharing service from the designer site; that
            // service is null if the site does not provide one.
            using (var form = new SharingSelectionDialog(_momentaryButton, GetService(typeof(ISharingService)) as ISharingService))
            {
               form.ShowDialog();
            }
         }
      }
   }
}
