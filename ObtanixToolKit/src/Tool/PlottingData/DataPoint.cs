/*
 * Models one plotted point whose X and Y are each an IDataValue, either a parsed number or a
 * variable looked up through ServiceProvider. Text set through XValue or YValue becomes a new
 * value that replaces the old one, and the event subscriptions and parameter registry registration
 * move across to it. Changes in either value are passed on as ValueChanged, and status changes as
 * a PropertyChanged for Status. After binary deserialization the listeners are attached in
 * OnDeserialization, and Register must run before values can join the registry with a real service
 * and polling group provider.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

using Node = Obtanix.ToolKit.ToolGraph.Node;

namespace Obtanix.ToolKit.Tool.PlottingData
{
	[Serializable]
	public class DataPoint : Node, ISerializable, INotifyPropertyChanged, IDeserializationCallback
	{
		/// <summary>
		/// Raised when either coordinate's value changes, or when XValue or YValue puts a new value
		/// in place.
		/// </summary>
		public event Action ValueChanged;
		
		private IDataValue _xDataValue;
		private IDataValue _yDataValue;

		/// <summary>
		/// Set by Register and cleared by Unregister; values swapped in later are registered
		/// against these, so they are null until Register runs.
		/// </summary>
		private ParameterDocumentUserRegistry                        _parameterDocumentRegistrationService;
		private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;

		public DataPoint(double x, double y)
		{
			_xDataValue       = new ConstantDataValue(new ConstantDataValue(x));
			_yDataValue       = new ConstantDataValue(new ConstantDataValue(y));

			InitializeValueChangedListeners();
			InitializeStatusChangedListeners();
		}

		public DataPoint(DataPoint dataPoint)
		{
			_xDataValue       = dataPoint._xDataValue.Clone();
			_yDataValue       = dataPoint._yDataValue.Clone();

			InitializeValueChangedListeners();
			InitializeStatusChangedListeners();
		}

		/// <summary>
		/// Restores both values but attaches no listeners; that waits for OnDeserialization, after
		/// the whole object graph has been rebuilt.
		/// </summary>
		internal DataPoint(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_xDataValue       = (IDataValue) info.GetValue("_xDataValue", typeof(IDataValue));
			_yDataValue       = (IDataValue) info.GetValue("_yDataValue", typeof(IDataValue));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("_xDataValue", _xDataValue);
			info.AddValue("_yDataValue", _yDataValue);
		}

		public void OnDeserialization(Object sender)
		{
			InitializeValueChangedListeners();
			InitializeStatusChangedListeners();
		}

		/// <summary>
		/// Unboxes the value, so reading it throws when the value is null; check IsValued first.
		/// </summary>
		public double X
		{
			get { return (double) _xDataValue.Value; }
		}

		public double Y
		{
			get { return (double) _yDataValue.Value; }
		}

		public bool IsValued
		{
			get { return _xDataValue.Value != null && _yDataValue.Value != null; }
		}

		public ParameterStatus Status
		{
			get
			{
				// Both statuses are OR-ed together and the first flag found in a fixed priority
				// wins, from Initializing down to WriteError; for example ReadError on X and Error
				// on Y gives Error.
				ParameterStatus combinedStatus = _xDataValue.Status | _yDataValue.Status;

				if (combinedStatus.HasFlag(ParameterStatus.Initializing))
					return ParameterStatus.Initializing;
				if (combinedStatus.HasFlag(ParameterStatus.Unknown))
					return ParameterStatus.Unknown;
				if (combinedStatus.HasFlag(ParameterStatus.Error))
					return ParameterStatus.Error;
				if (combinedStatus.HasFlag(ParameterStatus.NotSupported))
					return ParameterStatus.NotSupported;
				if (combinedStatus.HasFlag(ParameterStatus.ReadError))
					return ParameterStatus.ReadError;
				if (combinedStatus.HasFlag(ParameterStatus.WriteError))
					return ParameterStatus.WriteError;

				return ParameterStatus.Normal;
			}
		}

		public string XValue
		{
			get { return _xDataValue.ToString(); }
			set
			{
				// Text that is blank or cannot become a value leaves the old value in place, yet
				// PropertyChanged and the Status notification are still raised below.
				IDataValue newValue = GetDataValue(value);

				if (newValue != null)
				{
					// The old value is detached and unregistered before the swap, so it can no
					// longer raise events into this point or stay in the registry.
					_xDataValue.ValueChanged -= SignalDataValueChanged;
					_xDataValue.StatusChanged -= SignalStatusChanged;

					UnregisterDataValue(_xDataValue);
					_xDataValue = newValue;
					_xDataValue.ValueChanged += SignalDataValueChanged;
					_xDataValue.StatusChanged += SignalStatusChanged;
					RegisterDataValue(_xDataValue);

					SignalDataValueChanged();
				}

				SignalPropertyChanged(() => XValue);
				SignalStatusChanged();
			}
		}

		public string YValue
		{
			get { return _yDataValue.ToString(); }
			set
			{
				IDataValue newValue = GetDataValue(value);

				if (newValue != null)
				{
					_yDataValue.ValueChanged -= SignalDataValueChanged;
					_yDataValue.StatusChanged -= SignalStatusChanged;

					UnregisterDataValue(_yDataValue);
					_yDataValue = newValue;
					_yDataValue.ValueChanged += SignalDataValueChanged;
					_yDataValue.StatusChanged += SignalStatusChanged;
					RegisterDataValue(_yDataValue);

					SignalDataValueChanged();
				}

				SignalPropertyChanged(() => YValue);
				SignalStatusChanged();
			}
		}

		/// <summary>
		/// Turns text into a value: blank gives null, text that parses as a double under the
		/// current culture, such as "2.5", gives a constant, and any other text becomes a variable;
		/// if building the variable throws, null is returned.
		/// </summary>
		private IDataValue GetDataValue(String valueString)
		{
			// Return null if string is empty or only whitespace
			if (string.IsNullOrWhiteSpace(valueString))
				return null;

			// Try converting to constant value first
			double constant;
			if (double.TryParse(valueString, out constant))
				return new ConstantDataValue(constant);

			// Not a constant value, try creating variable
			try
			{
				return new VariableDataValue(valueString, ServiceProvider);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private void RegisterDataValue(IDataValue dataValue)
		{
			// Values that do not implement the registry user interface are skipped.
			if (dataValue is IParameterDocumentUserRegistryUser)
				((IParameterDocumentUserRegistryUser) dataValue).Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
		}

		private void UnregisterDataValue(IDataValue dataValue)
		{
			if (dataValue is IParameterDocumentUserRegistryUser)
				((IParameterDocumentUserRegistryUser) dataValue).Unregister(_parameterDocumentRegistrationService);
		}

		private void SignalDataValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged();
		}

		private void SignalStatusChanged()
		{
			PropertyChanged.Notify(() => Status);
		}

		/// <summary>
		/// Besides raising PropertyChanged, also calls the node's NotifyChanged.
		/// </summary>
		private void SignalPropertyChanged(Expression<Func<object>> property)
		{
			PropertyChanged.Notify(property);
			NotifyChanged();
		}
		#region IParameterDocumentUserRegistryUser members

		public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			_parameterDocumentRegistrationService = registrationService;
			_pollingGroupProviderDelegate         = pollingGroupProvider;

			RegisterDataValue(_xDataValue);
			RegisterDataValue(_yDataValue);
		}

		public void Unregister(ParameterDocumentUserRegistry registrationService)
		{
			// Does nothing when not registered; the values are unregistered from the stored
			// service, not from the argument.
			if (_parameterDocumentRegistrationService == null)
				return;

			UnregisterDataValue(_xDataValue);
			UnregisterDataValue(_yDataValue);

			_parameterDocumentRegistrationService = null;
			_pollingGroupProviderDelegate         = null;
		}

		#endregion IParameterDocumentUserRegistryUser members
		#region Dependency event registration

		/// <summary>
		/// Called from both public constructors and from OnDeserialization; calling it again on the
		/// same values would add a second handler.
		/// </summary>
		private void InitializeValueChangedListeners()
		{
			_xDataValue.ValueChanged += SignalDataValueChanged;
			_yDataValue.ValueChanged += SignalDataValueChanged;
		}

		private void InitializeStatusChangedListeners()
		{
			_xDataValue.StatusChanged += SignalStatusChanged;
			_yDataValue.StatusChanged += SignalStatusChanged;
		}

		#endregion Dependency event registration
		#region INotifyPropertyChanged members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion INotifyPropertyChanged members
	}
}
