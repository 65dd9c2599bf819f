/*
 * Provides the design-time behavior of a ToggleButton: the Properties window keeps only a fixed
 * set of its properties, and a smart-tag panel offers its texts, font size, colors, two behavior
 * flags and a sharing dialog. The panel's getters read the control directly, while its setters go
 * through TypeDescriptor property descriptors, so edits there take the same path as edits in the
 * Properties window. The action list is built on first request and reused afterwards.
 */
namespace Obtanix.ToolKit.Tool
{
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Drawing;
  using System.Windows.Forms;
  using Obtanix.Localize;
  using Obtanix.ToolKit.ColorRepresentations;
  using Obtanix.ToolKit.Tool.Sharing;

  [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
  internal class ToggleButtonDesigner : ShareableControlDesigner
  {
    #region Fields

    private DesignerActionListCollection _actionLists;

    #endregion

    #region Constructors

    public ToggleButtonDesigner()
      : base()
	  {
	  }

    #endregion

    #region Properties

    public override DesignerActionListCollection ActionLists
    {
      get
      {
        if (_actionLists == null)
        {
          _actionLists = new DesignerActionListCollection();
          // ToggleButtonActionList casts this component to ToggleButton, so the designer only
          // works on that type.
          _actionLists.Add(new ToggleButtonActionList(Component));
        }
        return _actionLists;
      }
    }

    #endregion

    #region Methods

    ///<summary>Post Filter Properties</summary>
    ///<param name="properties">properties</param>
    protected override void PostFilterProperties(System.Collections.IDictionary properties)
    {
      // Despite its name, this array lists the properties that are kept; every other entry is
      // dropped from the dictionary.
      string[] properties2Remove = new string[] {
        "ParameterName",
        "DeviceName",
        "TrueText",
        "FalseText",
        "ReverseLogic",
        "UpdateContinuously",
        "Location",
        "Size",
        "Height",
        "Width",
        "Top",
        "Left",
        "FontSize",
        "TrueTextColor",
        "TrueButtonColor",
        "FalseTextColor",
        "FalseButtonColor",
        "TrueImage",
        "FalseImage"};
      // The descriptors are copied out first because Clear discards them; they are then put back
      // under the same keys.
      PropertyDescriptor[] componentProperties = new PropertyDescriptor[properties2Remove.Length];
      for (int i = 0; i < properties2Remove.Length; i++)
      {
        componentProperties[i] = (PropertyDescriptor)properties[properties2Remove[i]];
      }

      properties.Clear();

      for (int i = 0; i < properties2Remove.Length; i++)
      {
        properties[properties2Remove[i]] = componentProperties[i];
      }

      base.PostFilterProperties(properties);
    }

    #endregion

    #region ToggleButtonActionList Class

    private class ToggleButtonActionList : DesignerActionList
    {
      #region Fields

      private ToggleButton _toggleButton;

      #endregion

      #region Constructors

      public ToggleButtonActionList(IComponent component)
        : base(component)
      {
        // Null when the component is not a ToggleButton, in which case every property here and
        // GetSortedActionItems would throw.
        _toggleButton = component as ToggleButton;
      }

      #endregion

      #region Properties

      public bool ReverseLogic
      {
        get { return _toggleButton.ReverseLogic; }
        // Setting through the property descriptor, rather than assigning to the control, lets the
        // designer host see the change; the other setters follow the same path.
        set { SetProperty("ReverseLogic", value); }
      }

      public bool UpdateContinuously
      {
        get { return _toggleButton.UpdateContinuously; }
        set { SetProperty("UpdateContinuously", value); }
      }

      [SystemColorName(KnownColor.Control)]
      public SerializableColor TrueButtonColor
      {
        get { return _toggleButton.TrueButtonColor; }
        set { SetProperty("TrueButtonColor", value); }
      }

      [SystemColorName(KnownColor.Control)]
      public SerializableColor FalseButtonColor
      {
        get { return _toggleButton.FalseButtonColor; }
        set { SetProperty("FalseButtonColor", value); }
      }

      [SystemColorName(KnownColor.ControlText)]
      public SerializableColor TrueTextColor
      {
        get { return _toggleButton.TrueTextColor; }
        set { SetProperty("TrueTextColor", value); }
      }

      [SystemColorName(KnownColor.ControlText)]
      public SerializableColor FalseTextColor
      {
        get { return _toggleButton.FalseTextColor; }
        set { SetProperty("FalseTextColor", value); }
      }

      public float FontSize
      {
        get { return _toggleButton.FontSize; }
        set { SetProperty("FontSize", value); }
      }

      public string TrueText
      {
        get { return _toggleButton.TrueText.ToString(); }
        // The panel edits plain text; each change wraps it in a new LocalizedString, and the
        // getter reads it back through ToString.
        set { SetProperty("TrueText", new LocalizedString(value)); }
      }

      public string FalseText
      {
        get { return _toggleButton.FalseText.ToString(); }
        set { SetProperty("FalseText", new LocalizedString(value)); }
      }

      #endregion

      #region Methods

      public override DesignerActionItemCollection GetSortedActionItems()
      {
        DesignerActionItemCollection items = new DesignerActionItemCollection();

        // A text bound to a localization index is left out of the panel, so only unlocalized texts
        // can be typed here; for example, a TrueText with an empty LocalizationIndex shows the
        // True Text item.
        if (String.IsNullOrEmpty(_toggleButton.TrueText.LocalizationIndex))
        {
          items.Add(new DesignerActionPropertyItem("TrueText", "True Text", "Appearance"));
        }

        if (String.IsNullOrEmpty(_toggleButton.FalseText.LocalizationIndex))
        {
          items.Add(new DesignerActionPropertyItem("FalseText", "False Text", "Appearance"));
        }

        items.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
        items.Add(new DesignerActionPropertyItem("TrueTextColor", "True Text Color", "Appearance"));
        items.Add(new DesignerActionPropertyItem("FalseTextColor", "False Text Color", "Appearance"));
        items.Add(new DesignerActionPropertyItem("TrueButtonColor", "True Button Color", "Appearance"));
        items.Add(new DesignerActionPropertyItem("FalseButtonColor", "False Button Color", "Appearance"));
        items.Add(new DesignerActionPropertyItem("ReverseLogic", "Reverse Logic", "Behavior"));
        items.Add(new DesignerActionPropertyItem("UpdateContinuously", "Update Continuously", "Behavior"));
        // The method item is invoked by name, so this string must match ShareControl below.
        items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

        return items;
      }

      /// <summary>
      /// GetService may yield no ISharingService, in which case the dialog receives null; the using
      /// block disposes the dialog after its modal run.
      /// </summary>
      public void ShareControl()
      {
        // Create and show the sharing dialog if there is a known sharing service available
        using (SharingSelectionDialog dialog = new SharingSelectionDialog(_toggleButton, GetService(typeof(ISharingService)) as ISharingService))
        {
          dialog.ShowDialog();
        }
      }

      /// <summary>
      /// Looks the property up by name on each call; the names passed in must match ToggleButton
      /// properties exactly.
      /// </summary>
      private void SetProperty(string propertyName, object value)
      {
        PropertyDescriptor property = TypeDescriptor.GetProperties(_toggleButton)[propertyName];
        property.SetValue(_toggleButton, value);
      }

      #endregion
    }

    #endregion
  }
}
