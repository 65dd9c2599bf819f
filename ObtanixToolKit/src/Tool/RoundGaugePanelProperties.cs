/*
 * Exposes designer-editable properties and runs the parameter lifecycle of the panel. Most
 * properties are stored in the inner gauge and raise a matching change event. A registry drives
 * the binding in this order: ParametersAvailable resolves the parameter and checks it, then
 * SecurityLevelChanged subscribes to value updates and joins the polling group, then ValueUpdated
 * writes the formatted value into the label. ParametersUnavailable and SetInErrorState set
 * _parameter to null, and ValueUpdated then ignores late updates.
 */
namespace Obtanix.ToolKit.Tool
{
  using System;
  using Obtanix.DataAccess;
  using System.Drawing;
  using System.Drawing.Design;
  using System.Globalization;
  using System.Windows.Forms;
  using System.Drawing.Drawing2D;
  using ColorRepresentations = Obtanix.ToolKit.ColorRepresentations;
  using Gradients = Obtanix.ToolKit.Gradients;
  using System.ComponentModel;
  using Obtanix.Sid.Descriptors;
  using Obtanix.Localize;

  public partial class RoundGaugePanel
  {
    /// <summary>
    /// Each Changed event below is raised by its property setter after the new value is pushed into
    /// the gauge. The event fires on every assignment, even when the value is the same.
    /// </summary>
    public event EventHandler ParameterNameChanged;

    public event EventHandler DeviceNameChanged;

    public event EventHandler IdentifierChanged;

    public event EventHandler NumberFormatChanged;

    public event EventHandler MinimumValueChanged;

    public event EventHandler MaximumValueChanged;

    public event EventHandler MultiplierChanged;

    public event EventHandler SweepColorChanged;

    public event EventHandler NeedleColorChanged;

    public event EventHandler ForegroundColorChanged;

    public event EventHandler FaceFillChanged;

    public event EventHandler ShowBorderChanged;

    public event EventHandler ReferenceLinesChanged;

    [Category("Data"),
    DisplayName( "Device" ),
    Description( "The name of the device that provides the parameter."),
    Editor( typeof( Obtanix.DataAccess.DeviceNameEditor ), typeof( UITypeEditor ) )]
    public DeviceName DeviceName
    {
      // The panel keeps no device name of its own; the value lives in the gauge and is read back
      // from it.
      get
      {
        return _roundGauge.DeviceName;
      }
      set
      {
        _roundGauge.DeviceName = value;
        if( DeviceNameChanged != null )
        {
          DeviceNameChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Data")]
    [DisplayName("Parameter Name")]
    [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
    public Obtanix.Sid.Descriptors.ParameterName ParameterName
    {
      get
      {
        // Also stored in the gauge. The panel looks up its own _parameter by this name only in
        // ParametersAvailable, so a new name takes effect here at the next ParametersAvailable
        // call.
        return _roundGauge.ParameterName;
      }
      set
      {
        _roundGauge.ParameterName = value;
        if( ParameterNameChanged != null )
        {
          ParameterNameChanged( this, new EventArgs() );
        }
      }
    }

    [Category( "Appearance")]
    [Description("The name displayed on the gauge.")]
    public Obtanix.Localize.LocalizedString Identifier
    {
      get
      {
        return _identifier;
      }
      set
      {
        _identifier = value;
        // Renders the localized text as it resolves now; the label is updated only when Identifier
        // is assigned again.
        _identifierLabel.Text = _identifier.ToString();
        if( IdentifierChanged != null )
        {
          IdentifierChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Appearance")]
    public NumberFormat NumberFormat
    {
      get
      {
        return _numberFormat;
      }
      set
      {
        _numberFormat = value;
        // The gauge takes the format's precision as an integer decimal-place count.
        _roundGauge.DecimalPlaces = (int)_numberFormat.Precision;
        // Reformats the current value immediately with the new format. When no parameter is bound,
        // ValueUpdated returns at once, so this is harmless before binding.
        ValueUpdated( _parameter );
        if( NumberFormatChanged != null )
        {
          NumberFormatChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Data")]
    [DefaultValue( 1000 )]
    [Description("The maximum displayed value.")]
    public float MaximumValue
    {
      get
      {
        return _roundGauge.MaximumValue;
      }
      set
      {
        _roundGauge.MaximumValue = value;
        if( MaximumValueChanged != null )
        {
          MaximumValueChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Data")]
    [DefaultValue( 0 )]
    [Description("The minimum displayed value.")]
    public float MinimumValue
    {
      get
      {
        return _roundGauge.MinimumValue;
      }
      set
      {
        _roundGauge.MinimumValue = value;
        if( MinimumValueChanged != null )
        {
          MinimumValueChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Data")]
    [Description("The multiplier used in the gauge.")]
    [DefaultValue( 1 )]
    public float Multiplier
    {
      get
      {
        return _roundGauge.Multiplier;
      }
      set
      {
        _roundGauge.Multiplier = value;
        if( MultiplierChanged != null )
        {
          MultiplierChanged( this, new EventArgs() );
        }
      }
    }

    /// <summary>
    /// _units is the configured units. ParametersAvailable may show the device's units instead, and
    /// ParametersUnavailable restores these. No change event is raised for this property.
    /// </summary>
    public LocalizedString UnitsText
    {
      get
      {
        return _units;
      }
      set
      {
        _units = value;
        SetDisplayedUnits(_units);
      }
    }

    private void SetDisplayedUnits(LocalizedString units)
    {
      _displayedUnits = units;
      // The gauge receives plain text, resolved from the localized string at the time of the call.
      _roundGauge.Units = units.ToString();
    }

    [Category("Appearance")]
    [DisplayName( "Sweep Color")]
    [Description("The color of the sweep.")]
    public ColorRepresentations.SerializableColor SweepColor
    {
      get
      {
        return _roundGauge.SweepColor;
      }
      set
      {
        // Like the other appearance properties below, the colour is stored in the gauge and not
        // kept by the panel.
        _roundGauge.SweepColor = value;
        if( SweepColorChanged != null )
        {
          SweepColorChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Appearance")]
    [DisplayName( "Needle Color")]
    [Description("The color of the needle.")]
    public ColorRepresentations.SerializableColor NeedleColor
    {
      get
      {
        return _roundGauge.NeedleColor;
      }
      set
      {
        _roundGauge.NeedleColor = value;
        if( NeedleColorChanged != null )
        {
          NeedleColorChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Appearance")]
    [DisplayName( "Foreground Color")]
    [Description("The color of the tick marks, graduation text, and units. This feature is not available in the Basic version." )]
    public ColorRepresentations.SerializableColor ForegroundColor
    {
      get
      {
        return _roundGauge.ForegroundColor;
      }
      set
      {
        _roundGauge.ForegroundColor = value;
        if( ForegroundColorChanged != null )
        {
          ForegroundColorChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Appearance")]
    [DisplayName( "Face Fill")]
    [Description("The fill style of the gauge face. This feature is not available in the Basic version.")]
    public Gradients.SerializableGradient FaceFill
    {
      get
      {
        return _roundGauge.FaceFill;
      }
      set
      {
        _roundGauge.FaceFill = value;
        if( FaceFillChanged != null )
        {
          FaceFillChanged( this, new EventArgs() );
        }
      }
    }

    [Category("Appearance")]
    [DefaultValue(true)]
    [DisplayName("Show Border")]
    [Description("Determines if the border is drawn around the entire component. This feature is not available in the Basic version.")]
    public bool ShowBorder
    {
      get
      {
        return _showBorder;
      }
      set
      {
        _showBorder = value;
        if( ShowBorderChanged != null )
        {
          ShowBorderChanged( this, new EventArgs() );
        }

        // The border is drawn by this control's own OnPaint, not by the gauge, so the panel must
        // repaint itself.
        Invalidate();
      }
    }

    [Category("Appearance")]
    // The reference-line editor is the bar chart's threshold editor, found by name when edited.
    [Editor( "Obtanix.ToolKit.Tool.BarChart.ThresholdCollectionEditor", typeof(UITypeEditor) ) ]
    [Description("Reference lines on the sweep band.")]
    public Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineCollection ReferenceLines
    {
      get
      {
        return _roundGauge.ReferenceLines;
      }

      set
      {
        // The handler is removed before the swap and added again afterwards. Because the event
        // belongs to the gauge rather than to the collection, this leaves exactly one subscription
        // however many times the property is set.
        _roundGauge.ReferenceLineListChanged -= _referenceLines_ListChanged;
        _roundGauge.ReferenceLines = value;
        _roundGauge.ReferenceLineListChanged += _referenceLines_ListChanged;

        if (ReferenceLinesChanged != null)
        {
          ReferenceLinesChanged(this, new EventArgs());
        }
      }
    }

    /// <summary>
    /// Maps raw value strings to display strings. It starts as the null enumeration, so
    /// GetDisplayString can always be called without a null check.
    /// </summary>
    Obtanix.Localize.LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

    internal void SetEnumeration(LocalizedEnumeration enumeration )
    {
      // The enumeration is stored even when unbound, so later ValueUpdated calls use it once a
      // parameter arrives.
      _enumeration = enumeration;
      if (_parameter == null)
      {
        // The parameter is not set, so setting its value is a no-op.
        return;
      }

      try
      {
        // Redisplays the current value at once through the new enumeration. A FormatException from
        // converting the value switches the panel to the value-unavailable state instead of
        // propagating.
        _valueLabel.Text = _enumeration.GetDisplayString(_parameter.ValueAsString( _numberFormat.ToString(), CultureInfo.CurrentCulture ));
      }
      catch (FormatException)
      {
        IndicateValueUnavailable();
      }

    }

    /// <summary>
    /// Only the two text labels are enabled or disabled; the gauge and icon keep their state.
    /// </summary>
    private void SetControlEnabled(bool enabled)
    {
      _identifierLabel.Enabled = enabled;
      _valueLabel.Enabled = enabled;
    }

    protected override void OnPaint(PaintEventArgs pe)
    {
      // The pen's starting colour is replaced inside DrawOutline; the pen is disposed only after
      // base painting is done.
      Pen drawingPen = new Pen(SystemColors.Control);

      if( _showBorder )
      {
        DrawOutline( pe.Graphics, drawingPen );
      }

      // Base painting (and any Paint handlers) runs after the outline, so it draws on top of the
      // border.
      base.OnPaint( pe );

      drawingPen.Dispose();
    }

    /// <summary>
    /// Draws the outline rectangles on the control.
    /// </summary>
    private void DrawOutline(Graphics graphics, System.Drawing.Pen drawingPen)
    {

      drawingPen.Color = SystemColors.ControlLightLight;
      // Draws a light rectangle and then a dark one of the same size, offset one pixel up and
      // left. For a 160x180 control both are 155x175: the light one spans (3,3) to (158,178) and
      // the dark one spans (2,2) to (157,177), which gives an etched edge.
      graphics.DrawRectangle(drawingPen,
                             3,
                             3,
                             ClientRectangle.Width - 4 - 1, // -1 To adjust the bounds.
                             ClientRectangle.Height - 4 - 1);
      drawingPen.Color = ControlPaint.ContrastControlDark;
      graphics.DrawRectangle(drawingPen,
                             2,
                             2,
                             ClientRectangle.Width - 4 - 1, // -1 To adjust the bounds.
                             ClientRectangle.Height - 4 - 1);
    }



    public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
    {
      // Takes the parameter from the document by the current ParameterName. A null result is
      // handled below.
      _parameter = paramDocument.Parameter(ParameterName);
      // Labels are enabled before validation, so the "Error" text set by the error paths is not
      // shown greyed.
      SetControlEnabled(true);

      // Both error paths return before SecurityLevelChanged runs, so a rejected parameter is never
      // subscribed to or polled. SetInErrorState also clears _parameter.
      if( _parameter == null ||
          _parameter.IsHidden )
      {
        SetInErrorState("The parameter is not available from the device's application program.");
        return;
      }

      // Only float, integer and fixed-real data types are accepted for the gauge.
      if( !ParameterIsCompatible )
      {
        SetInErrorState("The parameter is not compatible with this component.");
        return;
      }

      // The device's units override the display only when they are non-empty and differ from the
      // configured default text. For example, configured "?" against device "mm" shows "mm", while
      // an empty device unit keeps the configured units.
      if( !string.IsNullOrEmpty( _parameter.Descriptor.Units ) &&
          !_parameter.Descriptor.Units.Equals( _units.DefaultText ) )
      {
        SetDisplayedUnits( new LocalizedString( _parameter.Descriptor.Units ) );
      }

      // Subscription and polling are set up here, according to the parameter's read restriction.
      this.SecurityLevelChanged(pollingGroup);
    }


    public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
    {
      // Unbinding happens only when a parameter is held, so repeated calls and calls after an
      // error state skip it.
      if( _parameter != null )
      {
        _parameter.ValueUpdated -= ValueUpdated;
        _parameter.RemoveFromPollingGroup( pollingGroup, this );
        _parameter = null;
      }

      _valueLabel.Text = String.Empty;
      // Restores the configured units in case ParametersAvailable replaced them with the device's
      // units.
      SetDisplayedUnits( _units );
      SetControlEnabled( false );
      // An image index of -1 hides the status icon.
      _iconLabel.ImageIndex = -1;
    }

    public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
    {
      if( _parameter == null )
      {
        return;
      }

      // Trending is allowed only when the current security level permits reading the value.
      _addToTrendMenuItem.Enabled = !_parameter.IsReadRestricted;

      if (_parameter.IsReadRestricted)
      {
        // A restricted parameter stops receiving updates and leaves the polling group, but
        // _parameter is kept so a later security change can resume it.
        _valueLabel.Text = "Not Authorized";
        _iconLabel.ImageIndex = 1;
        _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");
        _parameter.ValueUpdated -= ValueUpdated;
        _parameter.RemoveFromPollingGroup( pollingGroup, this );
      }
      else
      {
        // clear error state.
        _iconLabel.ImageIndex = -1;
        _toolTip.SetToolTip(_iconLabel, string.Empty);

        // Setup polling and value update events.
        _parameter.ValueUpdated += ValueUpdated;

        SetControlEnabled(true);
        // Removing before adding keeps a single polling-group registration when this method runs
        // again while access is allowed.
        _parameter.RemoveFromPollingGroup( pollingGroup, this );
        _parameter.AddToPollingGroup( pollingGroup, this );
      }
    }

  
    /// <summary>
    /// Registers the control so it receives parameter notification.
    /// </summary>
    /// <param name="registrationService">Registry of the control.</param>
    public void Register(
      ParameterDocumentUserRegistry registrationService,
      ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
    {
      // The inner gauge registers itself with the same registry before the panel does.
      _roundGauge.Register( registrationService, pollingGroupProvider );
      registrationService.RegisterParameterDocumentUser( this, pollingGroupProvider);
    }

    /// <summary>
    /// Unregisters the control so it no longer receives parameter notification.
    /// </summary>
    /// <param name="registrationService">Registry to unregister from.</param>
    public void Unregister(ParameterDocumentUserRegistry registrationService)
    {
      _roundGauge.Unregister( registrationService );
      registrationService.UnregisterParameterDocumentUser(this);
    }

    /// <summary>
    /// Is the parameter the correct type?
    /// </summary>
    private bool ParameterIsCompatible
    {
      get
      {
        IDataTypeDescriptor descriptor = _parameter.Descriptor.DataTypeDescriptor;
        return descriptor is FloatDescriptor ||
               descriptor is IntegerDescriptor ||
               descriptor is FixedRealDescriptor;
      }

    }

    /// <summary>
    /// Indicate that the parameter name is unknown to the unit.
    /// </summary>
    /// <param name="error">A string that indicates the exact nature of the error.</param>
    private void SetInErrorState(string error)
    {
      // Make the component inactive.
      _parameter = null;

      // Display the 'Unknown' message.
      _valueLabel.Text = "Error";
      // Icon index 0 marks error states, 1 marks a read restriction, and -1 shows no icon.
      _iconLabel.ImageIndex = 0;
      _toolTip.SetToolTip(_iconLabel, error);

      // Trending is disabled because _parameter is now null and the menu action would do nothing.
      _addToTrendMenuItem.Enabled = false;
    }

    private void _referenceLines_ListChanged(object sender, ReferenceLine.ListChangedEventArgs e)
    {
      // A reference-line change inside the gauge repaints the panel and is forwarded to listeners
      // as ReferenceLinesChanged.
      Invalidate();

      if (ReferenceLinesChanged != null)
      {
        ReferenceLinesChanged(this, new EventArgs());
      }
    }

    /// <summary>
    /// Updates the control with its new value.
    /// </summary>
    /// <param name="parameter">parameter whose value was updated.</param>
    private void ValueUpdated(IUpdateValue parameter)
    {
      if (_parameter == null)
      {
        // Prevents race condition on shutdown.
        return;
      }

      // An unvalued parameter shows the unavailable state but stays bound, so a later valued
      // update recovers the display.
      if (!_parameter.IsValued)
      {
        IndicateValueUnavailable();
        return;
      }

      // While reading is restricted, updates are ignored and the label keeps its "Not Authorized"
      // text.
      if (!_parameter.IsReadRestricted)
      {
        // Clears any error icon left by an earlier unavailable or format-error state.
        _iconLabel.ImageIndex = -1;
        _toolTip.SetToolTip(_iconLabel, string.Empty);
        try
        {
          // The value is formatted with the number format's string and the current culture, then
          // passed through the enumeration for display.
          _valueLabel.Text = _enumeration.GetDisplayString(_parameter.ValueAsString( _numberFormat.ToString(), CultureInfo.CurrentCulture ));
        }
        catch (FormatException)
        {
          IndicateValueUnavailable();
        }
      }
    }

    /// <summary>
    /// Shared by unvalued updates and formatting failures. It does not clear _parameter, so the
    /// next good update restores the normal display.
    /// </summary>
    private void IndicateValueUnavailable()
    {
      _valueLabel.Text = "Error";

      _iconLabel.ImageIndex = 0;
      _toolTip.SetToolTip(_iconLabel, "Value Unavailable");
    }
  }
}
