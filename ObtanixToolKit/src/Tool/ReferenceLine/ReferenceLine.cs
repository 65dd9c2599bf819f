using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{    
    /// <summary>
    /// Graph reference line whose plotted value is either a fixed constant or a live device
    /// parameter value.
    /// </summary>
    [Serializable()]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ReferenceLine : Node, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate
    {
        public enum ReferenceLineType
        {
            Constant,
            Parameter
        }
        private IBasicParameter _parameter;
        private ToolParameterName _toolParameterName;

        // This is used by the GraphRenderer
        private float _value;
        private float _constantValue;
        private bool _parameterDoesNotExist;

        private ReferenceLineType _referenceLineType;
        /// <summary>
        /// Turns true once the parameter first gets a value, so a change notification fires only on
        /// that transition.
        /// </summary>
        private bool _previousParameterValueState;
        
        
        /// <summary>
        /// Notifies a listener that the reference line has changed.
        /// </summary>
        public event Action<ReferenceLine> ReferenceLineChanged;
        
        internal ReferenceLine()
        {
        }
        private bool _updateContinuously;
        SerializableColor _referenceLineColor = new SerializableColor(Color.White);
        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="referenceLine"></param>
        private ReferenceLine(ReferenceLine referenceLine)
        {
            this._referenceLineType = referenceLine._referenceLineType;
            this._constantValue = referenceLine._constantValue;
            // The parameter name is cloned, so editing the copy's name or device does not affect
            // the source.
            this._toolParameterName = null == referenceLine._toolParameterName ? null : new ToolParameterName(referenceLine._toolParameterName);
            this._updateContinuously = referenceLine._updateContinuously;
            this._referenceLineColor = referenceLine._referenceLineColor;
        }
        /// <summary>
        /// This function should create a deep copy of just the instance of this class.  Recursive copying
        /// of the nested properties is handled by a function in the Node class.
        /// </summary>
        /// <returns></returns>
         public ReferenceLine DeepCopy()
        {
            return new ReferenceLine(this);
        }


        /// <summary>
        /// Deserializes this object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public ReferenceLine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The cast gives null when the context is not a DocumentSerializationContext; the
            // version check below only reads it when Context is not null.
            var docSerCtx = (context.Context as DocumentSerializationContext);

            _referenceLineType = (ReferenceLineType)info.GetValue("_referenceLineType", typeof(ReferenceLineType));
            // Only the fields for the saved line type are present in the stream, matching what
            // GetObjectData writes.
            if (_referenceLineType.Equals(ReferenceLineType.Constant))
            {
                _constantValue = info.GetSingle("_constantValue");
            }
            else
            {
                // Older streams stored a bare ParameterName under the same key; it is wrapped with
                // no device name.
                if (SerializationInfoExtensions.CanGetValue(info, "_parameterName", typeof(ToolParameterName)))
                {
                    _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
                }
                else
                {
                    _toolParameterName = new ToolParameterName(null, (ParameterName)info.GetValue("_parameterName", typeof(ParameterName)));
                }
                _updateContinuously = info.GetBoolean("_updateContinuously");
            }
            // Streams with no context, or document version 43 and later, hold a SerializableColor;
            // older document versions hold a System.Drawing.Color.
            if ((null == context.Context) || (docSerCtx.Version >= 43))
            {
                _referenceLineColor = (SerializableColor)info.GetValue("_referenceLineColor", typeof(SerializableColor));
            }
            else  // Legacy - before ColorRepresentation library was implemented as serializable.
            {
                var legacyColor = (Color)info.GetValue("_referenceLineColor", typeof(Color));
                // ToArgb packs A, R, G and B into one int, for example opaque white is 0xFFFFFFFF,
                // and it is reinterpreted as uint.
                _referenceLineColor = new SerializableColor((uint)legacyColor.ToArgb());
            }            
        }

        /// <summary>
        /// Serializes this object instance.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_referenceLineType", _referenceLineType);
            // The fields of the other line type are not written, so they are lost on a round trip.
            if (_referenceLineType.Equals(ReferenceLineType.Constant))
            {
                info.AddValue("_constantValue", _constantValue);
            }
            else
            {
                info.AddValue("_parameterName", _toolParameterName);
                info.AddValue("_updateContinuously", _updateContinuously);
            }
            info.AddValue("_referenceLineColor", _referenceLineColor);
        }

        /// <summary>
        /// This is the constant value for the reference line.  If the reference line is set for "Constant," then this value
        /// is used for the height of the reference line.
        /// </summary>
        [Description("If the type of the reference line is a constant then this value is used to define the reference line value, otherwise it is ignored.")]
        [Category("Data")]
        [DefaultValue((double)0)]
        public float? ConstantValue
        {
            get
            {
                // Returns null for parameter lines so the grid shows no constant for them.
                if (!Type.Equals(ReferenceLineType.Constant))
                {
                    return null;
                }
                return _constantValue;
            }
            set
            {
                // Assigning null throws, because Value is read without a check.
                _constantValue = value.Value;
                NotifyReferenceLineChanged();
                NotifyChanged();
            }
        }

       

        /// <summary>
        /// This gives the actual value to plot.
        /// </summary>
        [Browsable(false)]
        public float Value
        {
            get
            {
                // Parameter lines return the last parsed value, which is 0 until the first
                // successful update.
                if (_referenceLineType.Equals(ReferenceLineType.Constant))
                {
                    return _constantValue;
                }
                return _value;
            }
        }

        /// <summary>
        /// Whether this reference line is provided by a parameter, or is a constant.
        /// </summary>
        [Category("Data")]
        [DisplayName("Reference Line Type")]
        [Description("What type of a value is used, either a parameter driven value, or a constant value.")]
        public ReferenceLineType Type
        {
            get { return _referenceLineType; }
            set
            {
                _referenceLineType = value;
                NotifyReferenceLineChanged();
                NotifyChanged();
            }
        }


        [DisplayName("Update Continuously")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        [Category("Behavior")]
        /// <summary>
        /// Whether to update the parameter value continuously or not.  If it is not continuously updating then it is only updated once and not monitored.
        /// </summary>
        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                _updateContinuously = value;
                NotifyReferenceLineChanged();
                NotifyChanged();
            }
        }

        /// <summary>
        /// Color of the reference line
        /// </summary>
        [Description("Reference line color.")]
        [DisplayName("Reference Line Color")]
        [Category("Appearance")]
        public SerializableColor ReferenceLineColor
        {
            get { return _referenceLineColor; }
            set
            {
                _referenceLineColor = value;
                NotifyReferenceLineChanged();
                NotifyChanged();
            }
        }


        /// <summary>
        /// This is used to tell whether this reference line is "valued" or not.
        /// This is used by the GraphRenderer
        /// </summary>
        [Browsable(false)]
        public bool IsValued
        {
            get
            {
                // With no parameter bound, a constant line always has a value and a parameter line
                // never does.
                if (_parameter == null)
                {
                    if (Type.Equals(ReferenceLineType.Constant))
                    {
                        return true;
                    }
                    return false;
                }
                return _parameter.IsValued;

            }
        }


        /// <summary>
        /// This is used to determine if the parameter can not be found so that reference line can 
        /// be marked as such.
        /// This is used by the GraphRenderer
        /// </summary>
        [Browsable(false)]
        public bool ParameterDoesNotExist
        {
            get { return ((Type != ReferenceLineType.Constant) && _parameterDoesNotExist); }
        }


        /// <summary>
        /// Name of the parameter of the associated with this component.
        /// </summary>        
        [Category("Data")]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts " +
                     "of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). " +
                     "Parameter names are defined by the device application.")]
        [DisplayName("Parameter Name")]
        public ParameterName ParameterName
        {
            get
            {
                if (_toolParameterName != null)
                {
                    return _toolParameterName.ParameterName;
                }
                return null;
            }
            set
            {
                // Setting the same name again is ignored and raises no change events.
                if((_toolParameterName != null) &&
                   (_toolParameterName.ParameterName != null) &&
                   (_toolParameterName.ParameterName.Equals(value)))
                {
                    return;
                }

                if (_toolParameterName == null)
                {
                    // A missing parameter name is created on first assignment, so setting the name
                    // or the device always leaves a non-null _toolParameterName.
                    _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
                }
                _toolParameterName.ParameterName = value;
                NotifyReferenceLineChanged();
                NotifyChanged();
            }
        }


        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                if (_toolParameterName != null)
                {
                    return _toolParameterName.DeviceName;
                }
                return null;
            }
            set
            {
                
                if ((_toolParameterName != null) &&
                    (_toolParameterName.DeviceName != null) &&
                    (_toolParameterName.DeviceName.Equals(value)))
                {
                    return;
                }

                if (_toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
                }
                _toolParameterName.DeviceName = value;
                NotifyReferenceLineChanged();
                NotifyChanged();
            }
        }








        #region IParameterDocumentUser Members

        /// <summary>
        /// This is called to give the opportunity to update parameter information when the 
        /// parameter is made available.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // A parameter line with no name yet is treated as a missing parameter.
            _parameter = (_toolParameterName == null) ? null : paramDocument.Parameter(_toolParameterName.ParameterName);

            // Missing, hidden, or non-numeric parameters are all reported as not existing.
            _parameterDoesNotExist = ((_parameter == null) || (!ParameterIsCompatible) || _parameter.IsHidden);
            if (_parameterDoesNotExist)
            {
                SetInErrorState();
                return;
            }

            // Subscribing and polling go through the security check, so read-restricted parameters
            // are never subscribed.
            SecurityLevelChanged(pollingGroup);

        }

        /// <summary>
        /// This is called to give the opportunity to update parameter information
        /// when the parameter is unavailable.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Undoes the polling and subscription from SecurityLevelChanged and resets state so
            // the next ParametersAvailable starts fresh.
            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }
            _previousParameterValueState = false;
            _parameterDoesNotExist = false;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            
            // Read-restricted parameters are unsubscribed and removed from polling, but _parameter
            // is kept so a later level change can subscribe again.
            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                return;
            }            
            // The parameter ignores a handler already added, and polling is left before it is
            // joined again, so repeated calls on an unrestricted parameter subscribe and poll once.
            _parameter.ValueUpdated += ValueUpdated;
            if (_updateContinuously)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            else
            {
                // A one-shot read; the value arrives through ValueUpdated.
                _parameter.UpdateValue();
            }          
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Constant lines never register, because they need no parameter data.
            if (Type.Equals(ReferenceLineType.Parameter))
            {
                registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            if (Type.Equals(ReferenceLineType.Parameter))
            {
                registrationService.UnregisterParameterDocumentUser(this);
            }
        }

        #endregion

        private bool ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor typeDescriptor = _parameter.Descriptor.DataTypeDescriptor;
                // Only numeric descriptors are accepted, because the value is parsed as a float.
                return (typeDescriptor is FloatDescriptor ||
                        typeDescriptor is IntegerDescriptor ||
                        typeDescriptor is FixedRealDescriptor);
            }
        }

        private void SetInErrorState()
        {
            _parameter = null;
        }

        /// <summary>
        /// Notifies listeners that the reference line has changed.
        /// </summary>
        private void NotifyReferenceLineChanged()
        {
            if (ReferenceLineChanged != null)
            {
                ReferenceLineChanged(this);
            }
            
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null)
            {
                return;
            }
            // Notifies once, when the value first appears, so the graph can redraw.
            if (!_previousParameterValueState && _parameter.IsValued)
            {
                NotifyReferenceLineChanged();
                _previousParameterValueState = true;
            }

            try
            {
                if (_parameter.IsValued)
                {
                    // Formatting and parsing both use the current culture, so decimal separators
                    // round-trip.
                    string s = _parameter.ValueAsString(null, CultureInfo.CurrentCulture);
                    _value = float.Parse(s, NumberFormatInfo.CurrentInfo);
                }
            }
            catch (FormatException)
            {                
            }
        }

        public void SpecificationChanged(DataAccess.DeviceApplications deviceApplications)
        {
            
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderReferenceLine(_toolParameterName, ConstantValue, Type, ReferenceLineColor.DrawingColor, UpdateContinuously);
        }
    }
}
