/*
 * Describes one 3D lookup-table tool: its labels, units, number formats, size and colour, its
 * parameter and device names, and the table descriptor it is based on. The public constructor
 * takes its starting values from that descriptor, and the serialization constructor and
 * GetObjectData carry them through saved documents of several format versions. CreateControl
 * builds a LookupTable3D from these values, and in design mode it keeps the control bound to this
 * descriptor. The three units values reach the designer through Get/Set extender methods rather
 * than through the binding list. Setters raise PropertyChanged and NotifyChanged, and any
 * non-empty units in the descriptor limit which units values the setters accept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using LookupTableDescriptor = Obtanix.Sid.Descriptors.LookupTableDescriptor;
using ParameterName = Obtanix.Sid.Descriptors.ParameterName;

namespace Obtanix.ToolKit.Tool {
  [ProvideProperty( "VerticalIndexUnits", typeof( LookupTable3D ) )]
  [ProvideProperty( "HorizontalIndexUnits", typeof( LookupTable3D ) )]
  [ProvideProperty( "OutputUnits", typeof( LookupTable3D ) )]
  [Serializable]
  internal class LookupTable3DDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, System.ComponentModel.IExtenderProvider, IExportable, ISpecificationChangeListener, IParameterAssociate, ISearchable, ILocalizable {
    #region Constructors

    /// <summary>
    /// Copy constructor used by both DeepCopy overloads. Labels, units and the ToolParameterName
    /// get new instances through their copy constructors, so renaming the copy leaves the source's
    /// name unchanged. The other fields are assigned directly. _bindings is not copied, so a copy
    /// starts with no bound controls.
    /// </summary>
    private LookupTable3DDescriptor( LookupTable3DDescriptor descriptor ) {
      _horizontalIndexLabel = new LocalizedString( descriptor._horizontalIndexLabel );
      _verticalIndexLabel = new LocalizedString( descriptor._verticalIndexLabel );
      _outputLabel = new LocalizedString( descriptor._outputLabel );

      _horizontalIndexUnits = new LocalizedString( descriptor._horizontalIndexUnits );
      _verticalIndexUnits = new LocalizedString( descriptor._verticalIndexUnits );
      _outputUnits = new LocalizedString( descriptor._outputUnits );

      _rows = descriptor._rows;
      _columns = descriptor._columns;
      _updateOutputContinuously = descriptor._updateOutputContinuously;
      _updateHorizontalIndexContinuously = descriptor._updateHorizontalIndexContinuously;
      _updateVerticalIndexContinuously = descriptor._updateVerticalIndexContinuously;
      _horizontalIndexNumberFormat = descriptor._horizontalIndexNumberFormat;
      _verticalIndexNumberFormat = descriptor._verticalIndexNumberFormat;
      _outputNumberFormat = descriptor._outputNumberFormat;
      _highlightColor = descriptor._highlightColor;

      _bounds = descriptor._bounds;
      _boundsInitialized = descriptor._boundsInitialized;
      _toolParameterName = new ToolParameterName( descriptor._toolParameterName );
      _parameterDescriptor = descriptor._parameterDescriptor;
      _isRangeIndexing = descriptor._isRangeIndexing;
    }

    /// <summary>
    /// Index array 0 is the vertical (row) axis and index array 1 the horizontal (column) axis.
    /// Rows and columns come from those arrays' sizes; for example, index arrays of size 8 and 12
    /// give 8 rows and 12 columns. An axis whose array is read-only starts with continuous updating
    /// on. _boundsInitialized stays false, so the first CreateControl takes the control's own
    /// bounds.
    /// </summary>
    public LookupTable3DDescriptor( ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor ) {
      _toolParameterName = toolParameterName;
      _parameterDescriptor = parameterDescriptor;
      _isRangeIndexing = _parameterDescriptor.IsRangeIndexing;

      _verticalIndexUnits = new LocalizedString( _parameterDescriptor.IndexArrayDescriptors[ 0 ].Units );
      _horizontalIndexUnits = new LocalizedString( _parameterDescriptor.IndexArrayDescriptors[ 1 ].Units );
      _outputUnits = new LocalizedString( _parameterDescriptor.OutputArrayDescriptor.Units );

      // Default labels are built from a ToolParameterName with a null device, so they depend only
      // on the array name and not on the device.
      _verticalIndexLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(
        new ToolParameterName( null, _parameterDescriptor.IndexArrayDescriptors[ 0 ].Name ) );
      _horizontalIndexLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(
        new ToolParameterName( null, _parameterDescriptor.IndexArrayDescriptors[ 1 ].Name ) );
      _outputLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(
        new ToolParameterName( null, _parameterDescriptor.OutputArrayDescriptor.Name ) );

      _rows = ( (IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[ 0 ].DataTypeDescriptor ).Size;
      _columns = ( (IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[ 1 ].DataTypeDescriptor ).Size;
      _updateVerticalIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[ 0 ].IsReadOnly;
      _updateHorizontalIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[ 1 ].IsReadOnly;
      _updateOutputContinuously = _parameterDescriptor.OutputArrayDescriptor.IsReadOnly;
    }

    /// <summary>
    /// Reads a saved descriptor, and the fields present depend on the document version in the
    /// context. A context that is not a DocumentSerializationContext, or is null, counts as the
    /// newest format. _parameterDescriptor is not restored, so the units setters accept any value
    /// until SetDescriptor runs through ParameterName or SpecificationChanged.
    /// </summary>
    protected LookupTable3DDescriptor( SerializationInfo info, StreamingContext context )
      : base( info, context ) {
      var documentSerializationContext = context.Context as DocumentSerializationContext;
      // _paramName may hold a ToolParameterName or, in older documents, a bare ParameterName. The
      // bare name is wrapped with a null device name.
      if ( info.CanGetValue( "_paramName", typeof( ToolParameterName ) ) ) {
        _toolParameterName = (ToolParameterName)info.GetValue( "_paramName", typeof( ToolParameterName ) );
      }
      else {
        _toolParameterName = new ToolParameterName( null, (ParameterName)info.GetValue( "_paramName", typeof( ParameterName ) ) );
      }

      // Only documents above version 21 store _isRangeIndexing. For older ones the field stays
      // false.
      if ( documentSerializationContext == null || documentSerializationContext.Version > 21 ) {
        _isRangeIndexing = info.GetBoolean( "_isRangeIndexing" );
      }

      // Documents above version 30 store LocalizedString objects; version 30 and below use the
      // plain-string branch.
      if ( documentSerializationContext == null || documentSerializationContext.Version > 30 ) {
        _horizontalIndexLabel = (LocalizedString)info.GetValue( "HorizontalIndexLabel", typeof( LocalizedString ) );
        _verticalIndexLabel = (LocalizedString)info.GetValue( "VerticalIndexLabel", typeof( LocalizedString ) );
        _outputLabel = (LocalizedString)info.GetValue( "OutputLabel", typeof( LocalizedString ) );

        _horizontalIndexUnits = (LocalizedString)info.GetValue( "HorizontalIndexUnits", typeof( LocalizedString ) );
        _verticalIndexUnits = (LocalizedString)info.GetValue( "VerticalIndexUnits", typeof( LocalizedString ) );
        _outputUnits = (LocalizedString)info.GetValue( "OutputUnits", typeof( LocalizedString ) );
      }
      else {
        // Older documents hold plain strings for these values.
        _horizontalIndexLabel = new LocalizedString( info.GetString( "HorizontalIndexLabel" ) );
        _verticalIndexLabel = new LocalizedString( info.GetString( "VerticalIndexLabel" ) );
        _outputLabel = new LocalizedString( info.GetString( "OutputLabel" ) );

        _horizontalIndexUnits = new LocalizedString( info.GetString( "HorizontalIndexUnits" ) );
        _verticalIndexUnits = new LocalizedString( info.GetString( "VerticalIndexUnits" ) );
        _outputUnits = new LocalizedString( info.GetString( "OutputUnits" ) );
      }

      _rows = info.GetInt32( "Rows" );
      _columns = info.GetInt32( "Columns" );
      _updateOutputContinuously = info.GetBoolean( "UpdateOutputContinuously" );
      _updateHorizontalIndexContinuously = info.GetBoolean( "UpdateHorizontalIndexContinuously" );
      _horizontalIndexNumberFormat = (NumberFormat)info.GetValue( "HorizontalIndexNumberFormat", typeof( NumberFormat ) );
      _updateVerticalIndexContinuously = info.GetBoolean( "UpdateVerticalIndexContinuously" );
      _verticalIndexNumberFormat = (NumberFormat)info.GetValue( "VerticalIndexNumberFormat", typeof( NumberFormat ) );
      _outputNumberFormat = (NumberFormat)info.GetValue( "OutputNumberFormat", typeof( NumberFormat ) );
      _bounds = (Rectangle)info.GetValue( "Bounds", typeof( Rectangle ) );
      // Stored bounds are taken as real, so CreateControl applies them to the control instead of
      // adopting the control's default size.
      _boundsInitialized = true;

      // Version 43 and newer store a SerializableColor. Older documents store a
      // System.Drawing.Color, which is converted through ToArgb. For example, opaque red gives
      // ToArgb -65536, which the cast to uint in the default unchecked context turns into
      // 0xFFFF0000 (4294901760).
      if ( documentSerializationContext == null || documentSerializationContext.Version >= 43 ) {
        _highlightColor = (SerializableColor)info.GetValue( "HighlightColor", typeof( SerializableColor ) );
      }
      else {
        var legacyHighlightColor = (Color)info.GetValue( "HighlightColor", typeof( Color ) );
        _highlightColor = new SerializableColor( (uint)legacyHighlightColor.ToArgb() );
      }
    }
    #endregion

    #region ISerializable Members
    /// <summary>
    /// Always writes every field in the newest layout, whatever version the object was read from.
    /// _boundsInitialized is not written because the reading constructor sets it to true.
    /// </summary>
    public override void GetObjectData( SerializationInfo info, StreamingContext context ) {
      base.GetObjectData( info, context );
      info.AddValue( "_paramName", _toolParameterName );
      info.AddValue( "Bounds", _bounds );
      info.AddValue( "HorizontalIndexLabel", _horizontalIndexLabel );
      info.AddValue( "VerticalIndexLabel", _verticalIndexLabel );
      info.AddValue( "OutputLabel", _outputLabel );
      info.AddValue( "HorizontalIndexUnits", _horizontalIndexUnits );
      info.AddValue( "VerticalIndexUnits", _verticalIndexUnits );
      info.AddValue( "OutputUnits", _outputUnits );
      info.AddValue( "Rows", _rows );
      info.AddValue( "Columns", _columns );
      info.AddValue( "UpdateOutputContinuously", _updateOutputContinuously );
      info.AddValue( "UpdateVerticalIndexContinuously", _updateVerticalIndexContinuously );
      info.AddValue( "UpdateHorizontalIndexContinuously", _updateHorizontalIndexContinuously );
      info.AddValue( "HorizontalIndexNumberFormat", _horizontalIndexNumberFormat );
      info.AddValue( "VerticalIndexNumberFormat", _verticalIndexNumberFormat );
      info.AddValue( "OutputNumberFormat", _outputNumberFormat );
      info.AddValue( "HighlightColor", _highlightColor );
      info.AddValue( "_isRangeIndexing", _isRangeIndexing );
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Unsubscribes from each bound control's Disposed event and disposes its BindingCollection
    /// before clearing. This stops a later control disposal from calling back into RemoveBindings
    /// on an emptied dictionary.
    /// </summary>
    public override void Dispose() {
      foreach ( var pair in _bindings ) {
        pair.Key.Disposed -= LookupTable3D_Disposed;
        pair.Value.Dispose();
      }

      _bindings.Clear();

      base.Dispose();
    }
    #endregion

    #region Public Properties

    public bool IsRangeIndexing {
      get { return _isRangeIndexing; }
      set {
        _isRangeIndexing = value;
        SignalPropertyChanged( "IsRangeIndexing" );
      }
    }

    public SerializableColor HighlightColor {
      get { return _highlightColor; }
      set {
        _highlightColor = value;
        SignalPropertyChanged( "HighlightColor" );
      }
    }

    public NumberFormat OutputNumberFormat {
      get { return _outputNumberFormat; }
      set {
        _outputNumberFormat = value;
        SignalPropertyChanged( "OutputNumberFormat" );
      }
    }

    public NumberFormat HorizontalIndexNumberFormat {
      get { return _horizontalIndexNumberFormat; }
      set {
        _horizontalIndexNumberFormat = value;
        SignalPropertyChanged( "HorizontalIndexNumberFormat" );
      }
    }

    public NumberFormat VerticalIndexNumberFormat {
      get { return _verticalIndexNumberFormat; }
      set {
        _verticalIndexNumberFormat = value;
        SignalPropertyChanged( "VerticalIndexNumberFormat" );
      }
    }

    public bool UpdateHorizontalIndexContinuously {
      get { return _updateHorizontalIndexContinuously; }
      set {
        _updateHorizontalIndexContinuously = value;
        SignalPropertyChanged( "UpdateHorizontalIndexContinuously" );
      }
    }

    public bool UpdateVerticalIndexContinuously {
      get { return _updateVerticalIndexContinuously; }
      set {
        _updateVerticalIndexContinuously = value;
        SignalPropertyChanged( "UpdateVerticalIndexContinuously" );
      }
    }

    public bool UpdateOutputContinuously {
      get { return _updateOutputContinuously; }
      set {
        _updateOutputContinuously = value;
        SignalPropertyChanged( "UpdateOutputContinuously" );
      }
    }

    /// <summary>
    /// Setting a name equal to the current one does nothing. Otherwise the new name, combined with
    /// the current device, must resolve to a table descriptor through the DeviceApplications
    /// service, or an ArgumentException is thrown before anything changes.
    /// </summary>
    public ParameterName ParameterName {
      get { return _toolParameterName.ParameterName; }
      set {
        if ( _toolParameterName.ParameterName.Equals( value ) ) {
          return;
        }

        var tmpToolParameterName = new ToolParameterName( _toolParameterName.DeviceName, value );
        var deviceApplications = (DeviceApplications)GetService( typeof( DeviceApplications ) );
        var tmpParameterDescriptor = deviceApplications.LookupTableDescriptor( tmpToolParameterName );
        if ( tmpParameterDescriptor == null ) {
          throw new ArgumentException( "Invalid ParameterName" );
        }

        // The descriptor is swapped in before the name changes. SetDescriptor then pushes the new
        // descriptor's units through the validating units setters, and because
        // _parameterDescriptor already points at the new descriptor, those checks compare against
        // the units being assigned and pass.
        SetDescriptor( tmpParameterDescriptor );

        _toolParameterName.ParameterName = value;
        SignalPropertyChanged( "ParameterName" );
      }
    }

    /// <summary>
    /// Unlike ParameterName, a new device name is stored without a descriptor lookup or any
    /// validation.
    /// </summary>
    public DeviceName DeviceName {
      get { return _toolParameterName.DeviceName; }
      set {
        _toolParameterName.DeviceName = value; 
        SignalPropertyChanged( "DeviceName" );
      }
    }

    public LocalizedString HorizontalIndexLabel {
      get { return _horizontalIndexLabel; }
      set {
        _horizontalIndexLabel = value;
        SignalPropertyChanged( "HorizontalIndexLabel" );
      }
    }

    public LocalizedString VerticalIndexLabel {
      get { return _verticalIndexLabel; }
      set {
        _verticalIndexLabel = value;
        SignalPropertyChanged( "VerticalIndexLabel" );
      }
    }

    public LocalizedString OutputLabel {
      get { return _outputLabel; }
      set {
        _outputLabel = value;
        SignalPropertyChanged( "OutputLabel" );
      }
    }

    /// <summary>
    /// The check applies only when a descriptor is present and gives this axis non-empty units; a
    /// value must then match those units by DefaultText. For example, with descriptor units "mm",
    /// setting "mm" succeeds and setting "in" throws. With empty descriptor units, any value is
    /// stored.
    /// </summary>
    public LocalizedString HorizontalIndexUnits {
      get { return _horizontalIndexUnits; }
      set {
        // Reject attempts to modify the SID assigned value.
        if ( _parameterDescriptor != null && !String.IsNullOrEmpty( _parameterDescriptor.IndexArrayDescriptors[ 1 ].Units )
             && !value.DefaultText.Equals( _parameterDescriptor.IndexArrayDescriptors[ 1 ].Units ) ) {
          throw new ArgumentException( "The units for the index are assigned in the SID and cannot be changed." );
        }

        _horizontalIndexUnits = value;
      }
    }

    /// <summary>
    /// Same rule as HorizontalIndexUnits, checked against index array 0.
    /// </summary>
    public LocalizedString VerticalIndexUnits {
      get { return _verticalIndexUnits; }
      set {
        // Reject attempts to modify the SID assigned value.
        if ( _parameterDescriptor != null && !String.IsNullOrEmpty( _parameterDescriptor.IndexArrayDescriptors[ 0 ].Units )
             && !value.DefaultText.Equals( _parameterDescriptor.IndexArrayDescriptors[ 0 ].Units ) ) {
          throw new ArgumentException( "The units for the index are assigned in the SID and cannot be changed." );
        }

        _verticalIndexUnits = value;
      }
    }

    /// <summary>
    /// Same rule, checked against the output array's units.
    /// </summary>
    public LocalizedString OutputUnits {
      get { return _outputUnits; }
      set {
        // Reject attempts to modify the SID assigned value.
        if ( _parameterDescriptor != null && !String.IsNullOrEmpty( _parameterDescriptor.OutputArrayDescriptor.Units )
             && !value.DefaultText.Equals( _parameterDescriptor.OutputArrayDescriptor.Units ) ) {
          throw new ArgumentException( "The units for the output are assigned in the SID and cannot be changed." );
        }

        _outputUnits = value;
      }
    }

    /// <summary>
    /// Stores the value as given, with no check against the descriptor's array size.
    /// </summary>
    public Int32 Rows {
      get { return _rows; }
      set {
        _rows = value;
        SignalPropertyChanged( "Rows" );
      }
    }

    public Int32 Columns {
      get { return _columns; }
      set {
        _columns = value;
        SignalPropertyChanged( "Columns" );
      }
    }

    /// <summary>
    /// Location and Size each write one part of _bounds, which is what CreateControl and Specify
    /// read.
    /// </summary>
    public Point Location {
      get { return _bounds.Location; }
      set {
        _bounds.Location = value;
        SignalPropertyChanged( "Location" );
      }
    }

    public Size Size {
      get { return _bounds.Size; }
      set {
        _bounds.Size = value;
        SignalPropertyChanged( "Size" );
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Every public setter except the three units setters comes through here. Listeners get
    /// PropertyChanged first, and then the base NotifyChanged runs for every change, even when no
    /// one subscribes to the event.
    /// </summary>
    private void SignalPropertyChanged( string propertyName ) {
      if ( PropertyChanged != null ) {
        PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }

      NotifyChanged();
    }
    #endregion

    #region IControlDescriptor Members

    /// <summary>
    /// Returns an unbound copy; the source keeps any bindings it has.
    /// </summary>
    public IControlDescriptor DeepCopy() {
      return new LookupTable3DDescriptor( this );
    }

    /// <summary>
    /// If the control is bound to this descriptor, its binding moves to the copy: it is removed
    /// here and added on the result. A control that is not bound here leaves both descriptors
    /// unchanged.
    /// </summary>
    public IControlDescriptor DeepCopy( Control control ) {
      var result = new LookupTable3DDescriptor( this );
      if ( _bindings.ContainsKey( control ) ) {
        RemoveBindings( control as LookupTable3D );
        result.AddBindings( control as LookupTable3D );
      }

      return result;
    }

    /// <summary>
    /// Tag points back to this descriptor so code holding the control can reach it. All settings
    /// are pushed once at creation; later updates depend on the design-mode bindings.
    /// </summary>
    public Control CreateControl( bool isInDesignMode, IServiceProvider serviceProvider ) {
      var lookupTable = new LookupTable3D {
        Tag = this,
        HorizontalIndexLabel = _horizontalIndexLabel,
        VerticalIndexLabel = _verticalIndexLabel,
        OutputLabel = _outputLabel,

        HorizontalIndexUnitsText = _horizontalIndexUnits,
        VerticalIndexUnitsText = _verticalIndexUnits,
        OutputUnitsText = _outputUnits,

        IsRangeIndexing = _isRangeIndexing,
        Rows = _rows,
        Columns = _columns,
        UpdateOutputContinuously = _updateOutputContinuously,
        UpdateHorizontalIndexContinuously = _updateHorizontalIndexContinuously,
        UpdateVerticalIndexContinuously = _updateVerticalIndexContinuously,
        HorizontalIndexNumberFormat = _horizontalIndexNumberFormat,
        VerticalIndexNumberFormat = _verticalIndexNumberFormat,
        OutputNumberFormat = _outputNumberFormat,
        HighlightColor = _highlightColor,
        ParameterName = _toolParameterName.ParameterName,
        DeviceName = _toolParameterName.DeviceName
      };

      // The first control created without stored bounds fixes the descriptor's bounds to that
      // control's default rectangle, replacing the 392×238 field default. Every later control then
      // gets those bounds.
      if ( _boundsInitialized ) {
        lookupTable.Bounds = _bounds;
      }
      else {
        _bounds = lookupTable.Bounds;
        _boundsInitialized = true;
      }

      // Bindings, and with them the extender-provider registration, exist only for design-mode
      // controls. Runtime controls get a snapshot of the values.
      if ( isInDesignMode ) {
        AddBindings( lookupTable );
      }

      return lookupTable;
    }

    /// <summary>
    /// Exports nothing when the document has no table for this parameter name or when any of the
    /// three arrays is read-restricted. Each array is exported under the base hierarchical name
    /// plus that axis's label, with values formatted by the axis's number format and culture.
    /// </summary>
    public void Export( IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter,
                        System.Globalization.CultureInfo cultureInfo ) {
      LookupTableParameter lookupTableParameter = paramDoc.GetTableParameter(_toolParameterName.ParameterName);
      if (lookupTableParameter != null 
        && !lookupTableParameter.IndexArrays[0].IsReadRestricted
        && !lookupTableParameter.IndexArrays[1].IsReadRestricted
        && !lookupTableParameter.OutputArray.IsReadRestricted ) {
        // Each name gets its own clone, so the three labels are added to separate names rather
        // than piling onto one object.
        ParameterName outputVerticalHierarchicalName = hierarchicalName.Clone();
        outputVerticalHierarchicalName.AddSubordinate(VerticalIndexLabel.ToString());
        
        ParameterName outputHorizontalHierarchicalName = hierarchicalName.Clone();
        outputHorizontalHierarchicalName.AddSubordinate(HorizontalIndexLabel.ToString());

        ParameterName outputParameterHierarchicalName = hierarchicalName.Clone();
        outputParameterHierarchicalName.AddSubordinate(OutputLabel.ToString());

        formatter.RenderLookupTable3DParameter(outputVerticalHierarchicalName, lookupTableParameter.IndexArrays[0].FormattedValues(VerticalIndexNumberFormat.ToString(), cultureInfo), VerticalIndexUnits.ToString(),
                                                   outputHorizontalHierarchicalName, lookupTableParameter.IndexArrays[1].FormattedValues(HorizontalIndexNumberFormat.ToString(), cultureInfo), HorizontalIndexUnits.ToString(),
                                                   outputParameterHierarchicalName, lookupTableParameter.OutputArray.FormattedValues(OutputNumberFormat.ToString(), cultureInfo), OutputUnits.ToString() );
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Registers this descriptor as an extender provider and ties the listed properties to the
    /// control. Units are left out of the list because the Set*Units methods push them.
    /// Dictionary.Add throws if the same control is bound twice.
    /// </summary>
    private void AddBindings( LookupTable3D lookupTable3D ) {
      lookupTable3D.Disposed += LookupTable3D_Disposed;
      ExtenderProviderService.Singleton.AddExtenderProvider( this );

      _bindings.Add( lookupTable3D, new BindingCollection( this, lookupTable3D,
                                                           new[] {
                                                             "Location",
                                                             "Size",
                                                             "ParameterName",
                                                             "DeviceName",
                                                             "HorizontalIndexLabel",
                                                             "VerticalIndexLabel",
                                                             "OutputLabel",
                                                             "HorizontalIndexNumberFormat",
                                                             "VerticalIndexNumberFormat",
                                                             "OutputNumberFormat",
                                                             "UpdateHorizontalIndexContinuously",
                                                             "UpdateVerticalIndexContinuously",
                                                             "UpdateOutputContinuously",
                                                             "HighlightColor"
                                                           } ) );
    }

    /// <summary>
    /// The indexer throws if the control was never bound. The extender provider is unregistered
    /// only when the last bound control is removed, so other design-time controls keep their units
    /// properties.
    /// </summary>
    private void RemoveBindings( LookupTable3D lookupTable3D ) {
      lookupTable3D.Disposed -= LookupTable3D_Disposed;
      _bindings[ lookupTable3D ].Dispose();
      _bindings.Remove( lookupTable3D );
      if ( _bindings.Count == 0 ) {
        ExtenderProviderService.Singleton.RemoveExtenderProvider( this );
      }
    }

    /// <summary>
    /// Runs when a bound control is disposed, so the dictionary does not keep disposed controls.
    /// </summary>
    private void LookupTable3D_Disposed( object sender, EventArgs e ) {
      RemoveBindings( sender as LookupTable3D );
    }

    /// <summary>
    /// Only non-empty descriptor units replace the current values. Empty descriptor units keep
    /// whatever units the workspace already had. Because _parameterDescriptor is assigned first,
    /// the units setters' checks pass for these values.
    /// </summary>
    private void SetDescriptor( LookupTableDescriptor descriptor ) {
      _parameterDescriptor = descriptor;

      // Units in the SID display take precedence over the values in the Workspace.
      if ( !String.IsNullOrEmpty( _parameterDescriptor.IndexArrayDescriptors[ 0 ].Units ) ) {
        VerticalIndexUnits = new LocalizedString( _parameterDescriptor.IndexArrayDescriptors[ 0 ].Units );
      }

      if ( !String.IsNullOrEmpty( _parameterDescriptor.IndexArrayDescriptors[ 1 ].Units ) ) {
        HorizontalIndexUnits = new LocalizedString( _parameterDescriptor.IndexArrayDescriptors[ 1 ].Units );
      }

      if ( !String.IsNullOrEmpty( _parameterDescriptor.OutputArrayDescriptor.Units ) ) {
        OutputUnits = new LocalizedString( _parameterDescriptor.OutputArrayDescriptor.Units );
      }
    }
    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region ISpecificationChangeListener Members

    /// <summary>
    /// Re-reads the descriptor after a specification change. If the current parameter no longer
    /// resolves, the old descriptor and units stay in place without an error.
    /// </summary>
    public void SpecificationChanged( DeviceApplications deviceApplications ) {
      var tmpParameterDescriptor = deviceApplications.LookupTableDescriptor( _toolParameterName );
      if ( tmpParameterDescriptor != null ) {
        // update the settings
        SetDescriptor( tmpParameterDescriptor );
      }
    }
    #endregion

    #region ISearchable Members

    /// <summary>
    /// Tests the three labels and three units, in that order, against the pattern, skipping null
    /// values. Each match adds one item with its text, so a label and a units value with equal text
    /// give two items. Regex.IsMatch throws ArgumentException for an invalid pattern.
    /// </summary>
    public List<SearchResultItem> SearchText( string searchExpression, RegexOptions options,
                                              ISearchableParameterDocument parameterDocument ) {
      var results = new List<SearchResultItem>();

      if ( VerticalIndexLabel != null && Regex.IsMatch( VerticalIndexLabel.ToString(), searchExpression, options ) ) {
        results.Add( new SearchResultItem( false, VerticalIndexLabel.ToString() ) );
      }

      if ( HorizontalIndexLabel != null && Regex.IsMatch( HorizontalIndexLabel.ToString(), searchExpression, options ) ) {
        results.Add( new SearchResultItem( false, HorizontalIndexLabel.ToString() ) );
      }

      if ( OutputLabel != null && Regex.IsMatch( OutputLabel.ToString(), searchExpression, options ) ) {
        results.Add( new SearchResultItem( false, OutputLabel.ToString() ) );
      }

      if ( VerticalIndexUnits != null && Regex.IsMatch( VerticalIndexUnits.ToString(), searchExpression, options ) ) {
        results.Add( new SearchResultItem( false, VerticalIndexUnits.ToString() ) );
      }

      if ( HorizontalIndexUnits != null && Regex.IsMatch( HorizontalIndexUnits.ToString(), searchExpression, options ) ) {
        results.Add( new SearchResultItem( false, HorizontalIndexUnits.ToString() ) );
      }

      if ( OutputUnits != null && Regex.IsMatch( OutputUnits.ToString(), searchExpression, options ) ) {
        results.Add( new SearchResultItem( false, OutputUnits.ToString() ) );
      }

      return results;
    }
    #endregion

    #region ILocalizable Members

    /// <summary>
    /// Adds the six indices in the same label-then-units order that SearchText uses. Duplicate
    /// handling is up to the collection passed in.
    /// </summary>
    public void AddLocalizationIndicesTo( ICollection<string> indices ) {
      indices.Add( VerticalIndexLabel.LocalizationIndex );
      indices.Add( HorizontalIndexLabel.LocalizationIndex );
      indices.Add( OutputLabel.LocalizationIndex );
      indices.Add( VerticalIndexUnits.LocalizationIndex );
      indices.Add( HorizontalIndexUnits.LocalizationIndex );
      indices.Add( OutputUnits.LocalizationIndex );
    }

    /// <summary>
    /// Rebuilds each string with its current default text and an index keyed by the parameter name
    /// and that text. Two fields with equal text under the same parameter therefore get the same
    /// key request. Assigning through the properties means the labels raise change notices and the
    /// units pass the descriptor check, since their text is unchanged.
    /// </summary>
    public void AssignLocalizationIndices() {
      VerticalIndexLabel = new LocalizedString( VerticalIndexLabel.DefaultText,
                                                 LocalizationProvider.GetLocalizationIndex( _toolParameterName.ParameterName.AsArray,
                                                                                            VerticalIndexLabel.DefaultText ) );
      HorizontalIndexLabel = new LocalizedString( HorizontalIndexLabel.DefaultText,
                                                   LocalizationProvider.GetLocalizationIndex( _toolParameterName.ParameterName.AsArray,
                                                                                              HorizontalIndexLabel.DefaultText ) );
      OutputLabel = new LocalizedString( OutputLabel.DefaultText,
                                         LocalizationProvider.GetLocalizationIndex( _toolParameterName.ParameterName.AsArray,
                                                                                    OutputLabel.DefaultText ) );
      VerticalIndexUnits = new LocalizedString( VerticalIndexUnits.DefaultText,
                                                 LocalizationProvider.GetLocalizationIndex( _toolParameterName.ParameterName.AsArray,
                                                                                            VerticalIndexUnits.DefaultText ) );
      HorizontalIndexUnits = new LocalizedString( HorizontalIndexUnits.DefaultText,
                                                   LocalizationProvider.GetLocalizationIndex( _toolParameterName.ParameterName.AsArray,
                                                                                              HorizontalIndexUnits.DefaultText ) );
      OutputUnits = new LocalizedString( OutputUnits.DefaultText,
                                         LocalizationProvider.GetLocalizationIndex( _toolParameterName.ParameterName.AsArray,
                                                                                    OutputUnits.DefaultText ) );
    }

    /// <summary>
    /// Rebuilds each string from its default text alone, dropping the index that
    /// AssignLocalizationIndices set.
    /// </summary>
    public void ClearLocalizationIndices() {
      VerticalIndexLabel = new LocalizedString( VerticalIndexLabel.DefaultText );
      HorizontalIndexLabel = new LocalizedString( HorizontalIndexLabel.DefaultText );
      OutputLabel = new LocalizedString( OutputLabel.DefaultText );
      VerticalIndexUnits = new LocalizedString( VerticalIndexUnits.DefaultText );
      HorizontalIndexUnits = new LocalizedString( HorizontalIndexUnits.DefaultText );
      OutputUnits = new LocalizedString( OutputUnits.DefaultText );
    }
    #endregion

    #region IExtenderProvider Members

    /// <summary>
    /// Only LookupTable3D controls currently bound to this descriptor get the extender properties,
    /// so controls of another descriptor are not affected.
    /// </summary>
    public bool CanExtend( object extendee ) {
      return (extendee is LookupTable3D) && _bindings.ContainsKey( (Control)extendee );
    }
    #endregion

    #region VerticalIndexUnits

    /// <summary>
    /// Validation runs first through the property, so a rejected value throws before the control
    /// changes. The control shows the stored value, and a cast exception follows if the control is
    /// not a LookupTable3D.
    /// </summary>
    public void SetVerticalIndexUnits( Control lookupTable3D, LocalizedString value ) {
      VerticalIndexUnits = value;

      ( (LookupTable3D)lookupTable3D ).VerticalIndexUnitsText = VerticalIndexUnits;
    }

    /// <summary>
    /// The control argument is ignored: every bound control shares the one descriptor value.
    /// </summary>
    [Category( "Appearance" )]
    public LocalizedString GetVerticalIndexUnits( Control lookupTable3D ) {
      return VerticalIndexUnits;
    }
    #endregion

    #region HorizontalIndexUnits

    /// <summary>
    /// Same flow as SetVerticalIndexUnits for the horizontal axis.
    /// </summary>
    public void SetHorizontalIndexUnits( Control lookupTable3D, LocalizedString value ) {
      HorizontalIndexUnits = value;

      ( (LookupTable3D)lookupTable3D ).HorizontalIndexUnitsText = HorizontalIndexUnits;
    }

    /// <summary>
    /// Returns the descriptor's single value for any control.
    /// </summary>
    [Category( "Appearance" )]
    public LocalizedString GetHorizontalIndexUnits( Control lookupTable3D ) {
      return HorizontalIndexUnits;
    }
    #endregion

    #region OutputUnits

    /// <summary>
    /// Same flow as SetVerticalIndexUnits for the output.
    /// </summary>
    public void SetOutputUnits( Control lookupTable3D, LocalizedString value ) {
      OutputUnits = value;

      ( (LookupTable3D)lookupTable3D ).OutputUnitsText = OutputUnits;
    }

    /// <summary>
    /// Returns the descriptor's single value for any control.
    /// </summary>
    [Category( "Appearance" )]
    public LocalizedString GetOutputUnits( Control lookupTable3D ) {
      return OutputUnits;
    }
    #endregion

    /// <summary>
    /// Hands every setting to the graph renderer, converting the highlight colour to a
    /// System.Drawing colour. IsShared comes from the base node.
    /// </summary>
    public override void Specify( IGraphRenderer formatter ) {
      formatter.RenderLookupTable3D( _toolParameterName,
          HorizontalIndexLabel, HorizontalIndexNumberFormat, HorizontalIndexUnits, UpdateHorizontalIndexContinuously,
          VerticalIndexLabel, VerticalIndexNumberFormat, VerticalIndexUnits, UpdateVerticalIndexContinuously,
          OutputLabel, OutputNumberFormat, OutputUnits, UpdateOutputContinuously,
          HighlightColor.DrawingColor, IsRangeIndexing, Location, Size, IsShared );
    }

    #region Private Fields

    /// <summary>
    /// Units start as empty LocalizedStrings, so the units getters and SearchText have a non-null
    /// value before any constructor assigns one. The labels have no initializer and get their
    /// values only in the constructors.
    /// </summary>
    private LocalizedString _horizontalIndexUnits = new LocalizedString( string.Empty );
    private LocalizedString _verticalIndexUnits = new LocalizedString( string.Empty );
    private LocalizedString _outputUnits = new LocalizedString( string.Empty );

    private LocalizedString _horizontalIndexLabel;
    private LocalizedString _verticalIndexLabel;
    private LocalizedString _outputLabel;

    private Int32 _rows;
    private Int32 _columns;
    private bool _updateOutputContinuously;
    private bool _updateHorizontalIndexContinuously;
    private bool _updateVerticalIndexContinuously;

    private NumberFormat _horizontalIndexNumberFormat = new NumberFormat();
    private NumberFormat _verticalIndexNumberFormat = new NumberFormat();
    private NumberFormat _outputNumberFormat = new NumberFormat();

    /// <summary>
    /// This default is only reported by Location and Size until the first CreateControl. When
    /// _boundsInitialized is false, CreateControl overwrites it with the control's bounds.
    /// </summary>
    private Rectangle _bounds = new Rectangle( 0, 0, 392, 238 );
    private SerializableColor _highlightColor = ArrayGrid.HighlightDefaultColor;
    /// <summary>
    /// Holds one entry per design-mode control bound to this descriptor. An empty dictionary means
    /// this descriptor is not registered as an extender provider.
    /// </summary>
    private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
    private ToolParameterName _toolParameterName;
    private LookupTableDescriptor _parameterDescriptor;
    private bool _isRangeIndexing;
    private bool _boundsInitialized = false;
    #endregion
  }
}
