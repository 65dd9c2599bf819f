/*
 * A plotted number tied to a parameter name. The constructor checks the name against the designed
 * device applications, and the registry later hands it each connected device's parameter document.
 * Once it holds a numeric parameter it polls a clone of it and turns each valued update into a
 * double. ValueChanged and StatusChanged are raised only when the value or status actually
 * changes. Security changes re-subscribe or withdraw the polling, and losing the parameter sets
 * the value to null and the status to Disconnected.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// A plotted value read from a numeric parameter, named as the user typed it. It holds no value
    /// until the parameter's first reading, and polls the parameter while its device is connected.
    /// Serialized under the single key "_parameterName".
    /// </summary>
    [Serializable]
    public class VariableDataValue : IDataValue, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// Two values are equal when these names are equal; this is the only field serialized.
        /// </summary>
        private readonly ParameterName _parameterName;

        private IBasicParameter _parameter;
        private double? _value;
        /// <summary>
        /// Starts as Disconnected and returns to it whenever the parameter is released.
        /// </summary>
        private ParameterStatus _status = ParameterStatus.Disconnected;

        public event Action ValueChanged;
        public event Action StatusChanged;

        /// <summary>
        /// Where the provider gives the tool's device applications, the name must be that of a
        /// numeric parameter of one of them; else this throws ArgumentException.
        /// </summary>
        public VariableDataValue(string parameterName, IServiceProvider serviceProvider)
        {
            // The name is trimmed, so " Speed " and "Speed" name the same parameter. A null name
            // throws here, before any check.
            _parameterName = new ParameterName(parameterName.Trim());
            DeviceApplications deviceApplications = serviceProvider == null ? null : serviceProvider.GetService(typeof(DeviceApplications)) as DeviceApplications;
            if (deviceApplications != null)
            {
                // The name is accepted when at least one application has a descriptor for it with
                // a numeric data type. With no applications at all, it is rejected.
                bool numeric = deviceApplications.Cast<DesignedDeviceApplication>().Any(application =>
                    deviceApplications.ParameterDescriptor(new ToolParameterName(application.Name, _parameterName)) is ParameterDescriptor descriptor
                    && descriptor.DataTypeDescriptor is INumericDescriptor);
                if (!numeric)
                {
                    throw new ArgumentException(string.Format("{0} is not a numeric parameter.", parameterName), "parameterName");
                }
            }
        }

        private VariableDataValue(VariableDataValue other)
        {
            // Only the name is copied; the copy starts with no parameter, no value and the
            // Disconnected status.
            _parameterName = other._parameterName.Clone();
        }

        protected VariableDataValue(SerializationInfo info, StreamingContext context)
        {
            _parameterName = (ParameterName)info.GetValue("_parameterName", typeof(ParameterName));
            _status = ParameterStatus.Disconnected;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_parameterName", _parameterName);
        }

        public double? Value
        {
            get { return _value; }
        }

        public ParameterStatus Status
        {
            get { return _status; }
        }

        public IDataValue Clone()
        {
            return new VariableDataValue(this);
        }

        #region IParameterDocumentUser

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // With several devices, a device without the parameter leaves the value of the one
            // that has it.
            IBasicParameter parameter = paramDocument.Parameter(_parameterName);
            if (parameter == null || parameter.IsHidden || !(parameter.Descriptor.DataTypeDescriptor is INumericDescriptor))
            {
                // When a device has already supplied the parameter, another device lacking it
                // changes nothing. Otherwise the status records whether the name was missing or
                // not numeric.
                if (_parameter == null)
                {
                    SetStatus(parameter == null || parameter.IsHidden ? ParameterStatus.ParameterNotFound : ParameterStatus.ParameterIncompatible);
                }
                return;
            }
            // Any parameter held before is released first, which also resets the value and status,
            // so the new device's parameter replaces it.
            ParametersUnavailable(pollingGroup);
            _parameter = parameter.Clone();
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            SetValue(null);
            SetStatus(ParameterStatus.Disconnected);
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            // Unsubscribing and removing first keeps repeated security changes from creating
            // double subscriptions or polling entries.
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
            if (_parameter.IsReadRestricted)
            {
                // A parameter that may not be read has no value and is not polled.
                SetValue(null);
                SetStatus(ParameterStatus.NotReadAuthorized);
                return;
            }
            // ValueUnavailable lasts until the first valued update sets Connected.
            SetStatus(ParameterStatus.ValueUnavailable);
            _parameter.ValueUpdated += ValueUpdated;
            _parameter.AddToPollingGroup(pollingGroup, this);
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            double value;
            if (_parameter != null && _parameter.IsValued
                && double.TryParse(_parameter.ValueAsString(null, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                SetStatus(ParameterStatus.Connected);
                SetValue(value);
            }
        }

        #endregion

        #region IParameterDocumentUserRegistryUser

        /// <summary>
        /// The value is independent of any one device: it takes the parameter from the documents
        /// of the devices connected.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            if (registrationService != null)
            {
                // Registered as independent, so it receives the documents of every connected
                // device rather than of one named device.
                registrationService.RegisterIndependentParameterDocumentUser(this, pollingGroupProvider);
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Unregistering is skipped when this value was never registered.
            if (registrationService != null && registrationService.IsRegistered(this))
            {
                registrationService.UnregisterIndependentParameterDocumentUser(this);
            }
        }

        #endregion

        private void SetValue(double? value)
        {
            // Nullable comparison: a change between null and a number, or between two numbers,
            // raises the event, while the same value again does not.
            if (_value != value)
            {
                _value = value;
                ValueChanged?.Invoke();
            }
        }

        private void SetStatus(ParameterStatus status)
        {
            if (_status != status)
            {
                _status = status;
                StatusChanged?.Invoke();
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as VariableDataValue;
            return other != null && other._parameterName.Equals(_parameterName);
        }

        public override int GetHashCode()
        {
            return _parameterName.GetHashCode();
        }

        public override string ToString()
        {
            return _parameterName.DisplayName;
        }
    }
}
