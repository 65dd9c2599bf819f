/*
 * Holds the panel's child controls and state fields. It also wires a shared context menu whose
 * "Add to trend" item sends the bound parameter to a trend service. The service is found through
 * the parent control, so the panel can only reach a trend service while it sits inside a parent
 * that implements IServiceProvider. A null _parameter means no usable binding, and the menu action
 * then does nothing.
 */
namespace Obtanix.ToolKit.Tool
{
  using System;
  using Obtanix.DataAccess;
  using System.Drawing.Design;
  using System.Windows.Forms;
  using Obtanix.ToolKit.Tool.Trending;

  public partial class RoundGaugePanel
  {
    private RoundGauge _roundGauge;
    private OrientableLabel _valueLabel;
    private IBasicParameter _parameter;
    private MenuItem _addToTrendMenuItem;
    private ToolTip _toolTip;
    private OrientableLabel _identifierLabel;
    private Label _iconLabel;
    private System.ComponentModel.IContainer _components;
    private Obtanix.Localize.LocalizedString _units;
    private Obtanix.Localize.LocalizedString _displayedUnits;
    private Obtanix.Localize.LocalizedString _identifier;
    private bool _showBorder;
    private NumberFormat _numberFormat = new NumberFormat();
    private ContextMenu _contextMenu = new ContextMenu();



    /// <summary>
    /// Builds one menu instance and shares it among the caption label, the gauge and the value
    /// label, so right-clicking any of them shows the same item.
    /// </summary>
    private void SetupContextMenu()
    {
      _addToTrendMenuItem = new MenuItem("Add to trend", AddToTrendClicked);

      // Inserting at index 0 puts the trend item first, ahead of any items already in the menu.
      _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);

      _identifierLabel.ContextMenu = _contextMenu;
      _roundGauge.ContextMenu = _contextMenu;
      _valueLabel.ContextMenu = _contextMenu;
    }

    private void AddToTrendClicked(object sender, EventArgs e)
    {
      // Get the trend service.
      ITrendService service = (ITrendService)GetService(typeof(ITrendService));
      // Does nothing when there is no trend service or the panel is not bound to a usable
      // parameter.
      if (service == null || _parameter == null)
      {
        return;
      }

      // Sends the configured units rather than the device-supplied displayed units, along with the
      // current enumeration so trend values get the same display mapping.
      service.Add(new ToolParameterName( DeviceName, ParameterName ), _parameter.Descriptor, Identifier, new Localize.LocalizedString( UnitsText ), _enumeration );
    }

    public object GetService(Type serviceType)
    {
      // Service lookup is delegated to the parent. When the parent does not implement
      // IServiceProvider, every service request returns null.
      System.IServiceProvider provider = this.Parent as System.IServiceProvider;

      if (provider == null)
      {
        return null;
      }
      else
      {
        return provider.GetService(serviceType);
      }
    }

    internal bool HasDynamicProperty
    {
      get
      {
        // True only when a localization add-in is assigned and the current enumeration can
        // localize; both conditions must hold.
        return Obtanix.Localize.LocalizationProvider.AddInAssigned && _enumeration.CanLocalize;
      }
    }
  }
}
