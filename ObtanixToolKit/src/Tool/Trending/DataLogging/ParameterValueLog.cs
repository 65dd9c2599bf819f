/*
 * Logs the values of one device parameter, named by a ToolParameterName, into a DataLogBuffer.
 * ParametersAvailable looks up and checks the parameter and keeps a clone. SecurityLevelChanged
 * then either subscribes to its updates and adds it to the polling group, or logs a security
 * lockout when reads are restricted. ValueUpdated turns each update into a float sample, stores it
 * and raises ValueLogged; ParametersUnavailable stores a NaN sample when logging stops.
 * SetDataLogBuffer must run before these paths, since they write to the buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    [Serializable]
    public class ParameterValueLog : Node, IParameterDocumentUser, IDeviceAssociate, ISpecificationChangeListener, ILocalizable
    {
        /// <summary>
        /// Reported through StateChanged: Disabled at start and after ParametersUnavailable, Error
        /// when the parameter is missing, hidden or incompatible, NotAuthorized when reads are
        /// restricted, and Enabled while updates are being logged.
        /// </summary>
        public enum ParameterValueLogState
        {
            Enabled,
            Disabled,
            Error,
            NotAuthorized
        }

        /// <summary>
        /// Raised after each sample has been stored in the buffer, including the NaN sample written
        /// when parameters become unavailable.
        /// </summary>
        public event Action<ParameterValueSample> ValueLogged;

        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private ParameterDescriptor _descriptor;
        /// <summary>
        /// Clone of the document's parameter while one is available and null otherwise; the
        /// handlers return early or skip their work when it is null.
        /// </summary>
        private IBasicParameter _parameter;
        private LocalizedString _label;
        private LocalizedString _units = new LocalizedString(String.Empty);
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        /// <summary>
        /// Set only by SetDataLogBuffer; ParametersUnavailable, SecurityLevelChanged and
        /// ValueUpdated write to it.
        /// </summary>
        private DataLogBuffer _dataLogBuffer;

        private ParameterValueLogState _currentState = ParameterValueLogState.Disabled;

        public ParameterValueLog(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {
            _toolParameterName = toolParameterName;
            _label = label;
            _units = units;
            _descriptor = paramDescriptor;
            _enumeration = enumeration;
        }

        /// <summary>
        /// Copies the configuration only. Label and units go through new LocalizedString, while the
        /// name, descriptor and enumeration references are shared. The copy has no parameter,
        /// buffer or subscribers and starts Disabled.
        /// </summary>
        public ParameterValueLog(ParameterValueLog other)
        {
            _toolParameterName = other._toolParameterName;
            _descriptor = other._descriptor;
            _label = new LocalizedString(other._label);
            _units = new LocalizedString(other._units);
            _enumeration = other._enumeration;
        }

        // Deserialization constructor
        public ParameterValueLog(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
            // The context matters only for the enumeration. Documents below version 36 did not
            // store one, so the null enumeration is used; without a DocumentSerializationContext
            // the field is read.
            DocumentSerializationContext toolDocumentContext = context.Context as DocumentSerializationContext;
            _descriptor = (ParameterDescriptor) info.GetValue("_descriptor", typeof (ParameterDescriptor));
            _label = (LocalizedString) info.GetValue("_label", typeof (LocalizedString));
            _units = (LocalizedString) info.GetValue("_units", typeof (LocalizedString));
            // Stored under "_parameterName", the key GetObjectData writes for this field.
            _toolParameterName = (ToolParameterName) info.GetValue("_parameterName", typeof (ToolParameterName));

            if (toolDocumentContext == null || toolDocumentContext.Version >= 36)
            {
                _enumeration = (LocalizedEnumeration) info.GetValue("_enumeration", typeof (LocalizedEnumeration));
            }
            else
            {
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            }
        }

        /// <summary>
        /// Persists configuration only; the state, the parameter clone and the buffer are not
        /// written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_label", _label);
            info.AddValue("_units", _units);
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_enumeration", _enumeration);
        }

        #region delegates
        private Action<ParameterValueLogState> _stateChanged;
        #endregion

        #region events
        public event Action<ParameterValueLogState> StateChanged
        {
            // Subscribers are kept in _stateChanged, which SetState invokes directly.
            add { _stateChanged = (Action<ParameterValueLogState>)Delegate.Combine(_stateChanged, value); }

            remove { _stateChanged = (Action<ParameterValueLogState>)Delegate.Remove(_stateChanged, value); }
        }

        #endregion

        public ParameterValueLogState State
        {
            get { return _currentState; }
        }

        public ParameterDescriptor ParameterDescriptor
        {
            get { return _descriptor; }
        }

        /// <summary>
        /// Keeps the buffer for later samples and events and registers this log's name and
        /// descriptor with it.
        /// </summary>
        public void SetDataLogBuffer(DataLogBuffer dataLogBuffer)
        {
            _dataLogBuffer = dataLogBuffer;
            _dataLogBuffer.Add(_toolParameterName, ParameterDescriptor);
        }

        /// <summary>
        /// ParametersUnavailable runs first so polling stops and the final NaN sample is written
        /// before the log leaves the registry.
        /// </summary>
        public void Deactivate(IParameterPollingGroup pollingGroup, ParameterDocumentUserRegistry parameterDocumentUserRegistry)
        {
            ParametersUnavailable(pollingGroup);
            Unregister(parameterDocumentUserRegistry);
        }

        /// <summary>
        /// Empty when no parameter is held or it has no value; otherwise the raw text value is
        /// mapped through the enumeration's display string.
        /// </summary>
        public string CurrentValueAsString
        {
            get
            {
                if (_parameter == null || !_parameter.IsValued)
                {
                    return String.Empty;
                }

                return _enumeration.GetDisplayString(_parameter.TextValue.AsString());
            }
        }

        #region Properties

        /// <summary>
        /// The name of the parameter on the device. 
        /// </summary>
        [Category("Data"), Description(@"The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application."),
         DisplayName("Parameter Name"), ReadOnly(true)]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // The parameter is fixed at construction, so any assignment throws.
            set { throw new NotSupportedException("A plot cannot be changed to work with a different parameter."); }
        }

         /// <summary>
        /// The name of the device that provides the parameter.
        /// </summary>
        [Description("The name of the device that provides the parameter."), ReadOnly(true), Category("Data")]
        [DisplayName("Device")]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                if (_toolParameterName != null && _toolParameterName.Equals(value))
                {
                    return;
                }

                // Changes the device part of the existing ToolParameterName object and signals the
                // Node change.
                _toolParameterName.DeviceName = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Text that describes the plot.
        /// </summary>
        [Description("Text that describes the plot."), Category("Appearance")]
        public LocalizedString Label
        {
            get { return _label; }
            set
            {
                // Skips NotifyChanged when the same label is assigned again.
                if (_label == value)
                {
                    return;
                }
                _label = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Text that describes the plot's units.
        /// </summary>
        [Description("Text that describes the plot's units."), Category("Appearance")]
        public LocalizedString Units
        {
            get { return _units; }
            set
            {
                // When the descriptor defines units, only a value whose default text equals them
                // is accepted. For example, descriptor units "V" and a new value "mV" throw. A
                // null value passes this check.
                if (_descriptor != null && _descriptor.Units != null && value != null && !value.DefaultText.Equals(_descriptor.Units))
                {
                    throw new ArgumentException(String.Format("The units for {0} are assigned in the SID and cannot be changed.", _descriptor.Name.DisplayName));
                }

                // Static Equals handles null on either side before the notification is skipped.
                if (Equals(_units, value))
                {
                    return;
                }
                _units = value;
                NotifyChanged();
            }
        }

        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
        }

        [Browsable(false)]
        public ToolParameterName ToolParameterName
        {
            get { return _toolParameterName; }
        }
        #endregion

        /// <summary>
        /// On failure the log enters Error with no parameter held. On success the clone is kept,
        /// and SecurityLevelChanged chooses between Enabled and NotAuthorized and sets up polling.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // get the parameter from the current parameter document
            IBasicParameter parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            if (parameter == null || parameter.IsHidden || !ParameterIsCompatible(parameter))
            {
                SetInErrorState();
                return;
            }

            _parameter = parameter.Clone();
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // The state becomes Disabled even when no parameter was held; only an active parameter
            // is detached, followed by a NaN sample stamped with the current time.
            SetState(ParameterValueLogState.Disabled);
            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;

                ParameterValueSample sample = new ParameterValueSample(DateTime.Now, Double.NaN);
                _dataLogBuffer.StoreValue(_toolParameterName, sample);
                SignalValueLogged(sample);
            }
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            // A restricted parameter is detached from updates and polling, and the lockout is
            // written to the buffer as an event rather than a sample.
            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                SetState(ParameterValueLogState.NotAuthorized);
                _dataLogBuffer.LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SecurityLockout, DateTime.Now));
            }
            else
            {
                SetState(ParameterValueLogState.Enabled);
                // The log is taken out of the polling group before the handler is attached and it
                // is added back.
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated += ValueUpdated;
                _parameter.AddToPollingGroup(pollingGroup, this);
            }

        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }
        

        /// <summary>
        /// Turns a logged number back into a name. Booleans give True for any nonzero value, and
        /// enumerated integers are truncated to int before lookup (2.7 becomes 2). Any other type,
        /// or a missing descriptor, yields an empty string.
        /// </summary>
        internal string GetValueName(double value)
        {
            if (_descriptor != null)
            {
                if (_descriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    return value != 0 ? Boolean.TrueString : Boolean.FalseString;
                }
                if (_descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    return ((EnumeratedIntegerDescriptor) (_descriptor.DataTypeDescriptor)).Enumeration.GetName((int) value, null);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the unit test applies only when the parameter
        /// has units; then they must equal this log's Units default text. The type must also be
        /// numeric or boolean. With no stored descriptor that is enough; otherwise the data type
        /// descriptor and the units must also equal the stored descriptor's. For example, parameter
        /// units "V" against Units "V" pass the first test, and the result then depends on the
        /// stored descriptor.
        /// </summary>
        private bool ParameterIsCompatible(IBasicParameter parameter)
        {
            IDataTypeDescriptor descriptorTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;

            if (parameter.Units != null && !parameter.Units.Equals(Units.DefaultText) || 
                (!(descriptorTypeDescriptor is INumericDescriptor) && !(descriptorTypeDescriptor is BooleanDescriptor)))
            {
                return false;
            }

            return _descriptor == null 
                || (descriptorTypeDescriptor.Equals(_descriptor.DataTypeDescriptor)
                    && Equals(parameter.Units, _descriptor.Units));
        }

        /// <summary>
        /// Clearing _parameter makes CurrentValueAsString empty and makes the update handlers
        /// return early.
        /// </summary>
        private void SetInErrorState()
        {
            _parameter = null;
            SetState(ParameterValueLogState.Error);
        }


        /// <summary>
        /// The argument is not used; the value and its timestamp come from the held clone. Booleans
        /// log 1 or 0, non-analog enumerations log the enumeration's value, and other numeric text
        /// logs its float value. An unvalued parameter, a failed lookup or non-numeric text logs
        /// NaN.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null)
            {
                return;
            }

            float value = float.NaN;
            if (_parameter.IsValued)
            {
                if (_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    value = _parameter.TextValue.AsBoolean() ? 1 : 0;
                }
                else if (_parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor
                         && !((EnumeratedIntegerDescriptor) _parameter.Descriptor.DataTypeDescriptor).Enumeration.IsAnalog)
                {
                    try
                    {
                        value = ((EnumeratedIntegerDescriptor) _parameter.Descriptor.DataTypeDescriptor).Enumeration.GetValue(_parameter.TextValue);
                    }
                    catch
                    {
                    }
                }
                else if (_parameter.TextValue.IsNumeric)
                {
                    value = _parameter.TextValue.AsFloat();
                }
            }

            // The timestamp is the parameter's update time, not the time this handler runs.
            ParameterValueSample sample = new ParameterValueSample(_parameter.ValueUpdatedTime, value);
            _dataLogBuffer.StoreValue(_toolParameterName, sample);
            SignalValueLogged(sample);
        }

        private void SignalValueLogged(ParameterValueSample sample)
        {
            if (ValueLogged != null)
            {
                ValueLogged(sample);
            }
        }

        /// <summary>
        /// Listeners are notified on every call, even when the state does not change.
        /// </summary>
        private void SetState(ParameterValueLogState newState)
        {
            _currentState = newState;
            if (_stateChanged != null)
            {
                _stateChanged(_currentState);
            }
        }

        /// <summary>
        /// If the descriptor's expression refers to a parameter that the SID document defines, that
        /// parameter's descriptor is used for the enumeration, and it is passed to
        /// LocalizedEnumeration.Get together with the current enumeration. Requires _descriptor to
        /// be set.
        /// </summary>
        private void SetEnumeration(Sid.ISidDocument sidDocument)
        {
            ParameterDescriptor descriptor = _descriptor;
            ExpressionDescriptor expressionDescriptor = _descriptor.ExpressionDescriptor;
            if (expressionDescriptor != null && sidDocument.ParameterDescriptors.Contains(expressionDescriptor.ParameterName))
            {
                descriptor = (ParameterDescriptor)sidDocument.ParameterDescriptors[expressionDescriptor.ParameterName];
            }
            _enumeration = LocalizedEnumeration.Get(_enumeration, descriptor);
        }

        #region Overrides of Object

        public override string ToString()
        {
            return _toolParameterName.ParameterName.DisplayName;
        }

        #endregion

        #region ISpecificationChangeListener Members

        /// <summary>
        /// Nothing changes when the device is not in the specification or the parameter is not
        /// found there. Otherwise the new descriptor is stored before the enumeration is rebuilt
        /// from it.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
            DesignedDeviceApplication designedDeviceApplication = deviceApplications[_toolParameterName.DeviceName];
            if (designedDeviceApplication == null)
            {
                return;
            }

            ParameterDescriptor parameterDescriptor = designedDeviceApplication.ParameterDescriptor(_toolParameterName);
            if (parameterDescriptor != null)
            {
                _descriptor = parameterDescriptor;
                SetEnumeration(designedDeviceApplication.SidDocument);
            }
        }
        #endregion

        #region ILocalizable Members

        /// <summary>
        /// Collects the label, units and enumeration indices.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Label.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        /// <summary>
        /// Indices are keyed by the parameter's name path and default text; assigning through Label
        /// and Units runs their checks and notifications.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Label = new LocalizedString(Label.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Label.DefaultText));
            Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
            _enumeration.AssignLocalizationIndices();
        }

        public void ClearLocalizationIndices()
        {
            // Clears the indices through the setters, keeping the default texts.
            Label = new LocalizedString(Label.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }
        #endregion

        /// <summary>
        /// Renders nothing for this node.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
        }

        /// <summary>
        /// True exactly for the types GetValueName can name, boolean and enumerated integer.
        /// </summary>
        public bool ExportIncludesValueNames
        {
            get { return _descriptor != null && (_descriptor.DataTypeDescriptor is BooleanDescriptor || _descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor); }
        }
    }
}
