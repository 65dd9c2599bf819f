using System;
using System.Collections;
using System.Globalization;
using System.Diagnostics;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
	[Serializable]
	public class ParameterDescriptor : IParameterDescriptor, ISerializable
	{
		private readonly ParameterName _name;                               //immutable
		private readonly CommunicationProperties _communicationProperties;  //immutable
		/// <summary>
		/// Access can change after construction through the setter, and during deserialization a
		/// read/write parameter that is not user visible is turned into HiddenWrite.
		/// </summary>
		private AccessType _access;
		/// <summary>
		/// Not readonly because FixComputedParamDataType replaces it with a single-precision float
		/// descriptor when an expression is attached to a type that is not an array.
		/// </summary>
		private IDataTypeDescriptor _dataTypeDescriptor;
		private int _readSecurityLevel;
		private int _writeSecurityLevel;
		private TextValue _initialValue;
		/// <summary>
		/// The public constructors replace a null limit with the data type's default, and
		/// ValidateDependencies may later replace constant limits with derived ones.
		/// </summary>
		private RangeLimitDescriptor _minimum;
		private RangeLimitDescriptor _maximum;
		private string _units;
		private string _description;
		private uint _nonVolatileGroupId;
		private readonly uint? _address;                                    //immutable
		private ExpressionDescriptor _expressionDescriptor;

		/// <summary>
		/// Holds an initial value that older serialized data stores as a string;
		/// InitializeLegacyInitialValue converts it once the whole object graph has been read.
		/// </summary>
		private string _deserializedInitialValue;

		#region Constructors

		/// <summary>
		/// Core of the constructor chain: ArgumentNullException is thrown only when
		/// communicationProperties is null and address has no value, so either one alone is enough.
		/// </summary>
		private ParameterDescriptor(string name,
						            CommunicationProperties communicationProperties,
							        uint? address,
							        AccessType access,
							        IDataTypeDescriptor dataTypeDescriptor)
		{
			_name = new ParameterName(name);

			if ((communicationProperties == null) && (!address.HasValue))
			{
                throw new ArgumentNullException("Parmeter " + name + " error: The communicationProperties and the address for a parameter cannot both be null.");
			}
			_communicationProperties = communicationProperties;
			_address = address;
			_access = access;
			_dataTypeDescriptor = dataTypeDescriptor;
		}

		public ParameterDescriptor(
				string name,
				CommunicationProperties communicationProperties,
				uint? address,
				AccessType access,
				IDataTypeDescriptor dataTypeDescriptor,
				RangeLimitDescriptor minimum,
				RangeLimitDescriptor maximum,
				TextValue initialValue)
		: this(name, communicationProperties, address, access, dataTypeDescriptor)
		{
			_initialValue = initialValue;
			// Runs after the chained constructor has stored the data type and access, because
			// GetRangeLimit parses against _dataTypeDescriptor and checks IsReadOnly.
			_minimum = GetRangeLimit(minimum, _dataTypeDescriptor.DefaultMinimumRangeLimit(), "minimum");
			_maximum = GetRangeLimit(maximum, _dataTypeDescriptor.DefaultMaximumRangeLimit(), "maximum");
		}

		public ParameterDescriptor(
			string name,
			CommunicationProperties communicationProperties,
			uint? address,
			AccessType access,
			IDataTypeDescriptor dataTypeDescriptor,
			int readSecurityLevel,
			int writeSecurityLevel,
			TextValue initialValue,
			RangeLimitDescriptor minimum,
			RangeLimitDescriptor maximum,
			ExpressionDescriptor expression,
			string units,
			string description,
			uint nonVolatileGroupId)
			: this(name, communicationProperties, address, access, dataTypeDescriptor, minimum, maximum, initialValue)
		{
			// Range limits were already checked against the declared data type by the chained
			// constructor; only after that is the type swapped for a float.
			if (expression != null)
			{
				// The numeric check uses the declared type, before FixComputedParamDataType
				// replaces it.
				if (!(_dataTypeDescriptor is INumericDescriptor))
				{
					throw new ArgumentException("Cannot create a parameter descriptor with an expression that is not of a numeric data type");
				}

				_expressionDescriptor = expression;
				FixComputedParamDataType();
			}
			_readSecurityLevel = readSecurityLevel;
			_writeSecurityLevel = writeSecurityLevel;
			_units = units;
			_description = description;
			_nonVolatileGroupId = nonVolatileGroupId;
		}

		/// <summary>
		/// Same as the full constructor with a null expression, so the declared data type is kept.
		/// </summary>
		public ParameterDescriptor(
			string name,
			CommunicationProperties communicationProperties,
			uint? address, 
			AccessType access,
			IDataTypeDescriptor dataTypeDescriptor,
			int readSecurityLevel,
			int writeSecurityLevel,
			TextValue initialValue,
			RangeLimitDescriptor minimum,
			RangeLimitDescriptor maximum,
			string units,
			string description,
			uint nonVolatileGroupId)
			: this(name, communicationProperties, address, access, dataTypeDescriptor, readSecurityLevel, writeSecurityLevel,
				initialValue, minimum, maximum, null, units, description, nonVolatileGroupId)
		{
		}

		/// <summary>
		/// Copies field by field, so referenced descriptors and values are shared with other rather
		/// than duplicated; the null check and the range-limit validation of the other constructors
		/// are not repeated, and _deserializedInitialValue is not copied.
		/// </summary>
		public ParameterDescriptor(ParameterDescriptor other)
		{
			_name = other.Name;
			_communicationProperties = other.CommunicationProperties;
			_address = other.Address;
			_access = other._access;
			_dataTypeDescriptor = other._dataTypeDescriptor;
			_readSecurityLevel = other._readSecurityLevel;
			_writeSecurityLevel = other._writeSecurityLevel;
			_initialValue = other._initialValue;
			_minimum = other._minimum;
			_maximum = other._maximum;
			_units = other._units;
			_description = other._description;
			_nonVolatileGroupId = other._nonVolatileGroupId;
			_expressionDescriptor = other._expressionDescriptor;
		}

		/// <summary>
		/// A setting (ReadWrite or HiddenWrite) is returned as is; anything else yields a new copy
		/// with ReadWrite access and default limits filled in, leaving this instance unchanged. For
		/// example, a HiddenRead parameter yields a ReadWrite copy, and a null Maximum becomes the
		/// data type's default maximum.
		/// </summary>
		public ParameterDescriptor ToSettingDescriptor
		{
			get
			{
				if (IsSetting)
				{
					return this;
				}

				var settingDesc = new ParameterDescriptor(this)
				{
					Access = AccessType.ReadWrite,
				};

				if (settingDesc.Maximum == null)
				{
					settingDesc.Maximum = settingDesc.DataTypeDescriptor.DefaultMaximumRangeLimit();
				}

				if (settingDesc.Minimum == null)
				{
					settingDesc.Minimum = settingDesc.DataTypeDescriptor.DefaultMinimumRangeLimit();
				}

				return settingDesc;
			}
		}

		#endregion Constructors

		#region Serialization

		protected ParameterDescriptor(SerializationInfo info, StreamingContext context)
		{
			_name = (ParameterName)info.GetValue("_name", typeof(ParameterName));

			// Data without "_communicationProperties" carries a "_handle" instead; a handle with a
			// value is wrapped in CommunicationProperties with its other two parts null, and a
			// null handle leaves the properties null.
			if (info.Exists("_communicationProperties"))
			{
				_communicationProperties = (CommunicationProperties)info.GetValue("_communicationProperties", typeof(CommunicationProperties));
			}
			else
			{
				var handle = (uint?)info.GetValue("_handle", typeof(uint?));
				if (handle.HasValue)
				{
					_communicationProperties = new CommunicationProperties(handle, null, null);
				}
			}

			_address = (uint?)info.GetValue("_address", typeof(uint?));
			_access = (AccessType)info.GetValue("_access", typeof(AccessType));

			_readSecurityLevel = info.GetInt32("_readSecurityLevel");
			_writeSecurityLevel = info.GetInt32("_writeSecurityLevel");
			_minimum = (RangeLimitDescriptor)info.GetValue("_minimum", typeof(RangeLimitDescriptor));
			_maximum = (RangeLimitDescriptor)info.GetValue("_maximum", typeof(RangeLimitDescriptor));

			// Hide parameters that are not user visible, even if they are read/write.
			// Note this will work for a subset of SIDs, because sometimes they don't even contain the user visible tag.
			if (IsSerialized("_userVisible", info))
			{
				var userVisible = info.GetBoolean("_userVisible");
				if (!userVisible && _access == AccessType.ReadWrite)
				{
					_access = AccessType.HiddenWrite;
				}
			}

			if (info.Exists("_expressionDescriptor"))
			{
				_expressionDescriptor = (ExpressionDescriptor)info.GetValue("_expressionDescriptor", typeof(ExpressionDescriptor));
			}

			_dataTypeDescriptor = (IDataTypeDescriptor)info.GetValue("_dataTypeDescriptor", typeof(IDataTypeDescriptor));
			// The initial value is either a TextValue or a plain string; the string is kept aside
			// because the data type needed to parse it may not be fully usable until
			// deserialization completes.
			if (info.CanGetValue("_initialValue", typeof(TextValue)))
			{
				_initialValue = (TextValue)info.GetValue("_initialValue", typeof(TextValue));
			}
			else
			{
				_deserializedInitialValue = info.GetString("_initialValue");
			}

			_units = info.GetString("_units");
			_description = info.GetString("_description");
			_nonVolatileGroupId = info.GetUInt32("_nonVolatileGroupId");
			// Applies the same float rule as the full constructor, so a computed parameter read
			// back here ends with the same data type as one built directly.
			FixComputedParamDataType();
		}

		/// <summary>
		/// Writes every field, nulls included, under the names the deserializing constructor reads;
		/// only the converted _initialValue is written, never _deserializedInitialValue. Virtual so
		/// the structure-field subclass can append its own entries.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_name", _name);
			info.AddValue("_communicationProperties", _communicationProperties);
			info.AddValue("_address", _address);
			info.AddValue("_access", _access);
			info.AddValue("_dataTypeDescriptor", _dataTypeDescriptor);
			info.AddValue("_readSecurityLevel", _readSecurityLevel);
			info.AddValue("_writeSecurityLevel", _writeSecurityLevel);
			info.AddValue("_initialValue", _initialValue);
			info.AddValue("_minimum", _minimum);
			info.AddValue("_maximum", _maximum);
			info.AddValue("_units", _units);
			info.AddValue("_description", _description);
			info.AddValue("_nonVolatileGroupId", _nonVolatileGroupId);
			info.AddValue("_expressionDescriptor", _expressionDescriptor);
		}

		[OnDeserialized()]
		public void InitializeLegacyInitialValue(StreamingContext context)
		{
			// An empty or whitespace-only string leaves _initialValue unset.
			if (!string.IsNullOrWhiteSpace(_deserializedInitialValue))
			{
				_initialValue = _dataTypeDescriptor.CreateValue(_deserializedInitialValue);
			}
		}

		/// <summary>
		/// Exact, case-sensitive linear scan over the stored entries, used for an entry that may be
		/// missing.
		/// </summary>
		private static bool IsSerialized(string name, SerializationInfo info)
		{
			foreach (var entry in info)
			{
				if (entry.Name.Equals(name))
				{
					return true;
				}
			}
			return false;
		}

		#endregion Serialization

		#region Properties

		public ParameterName Name { get { return _name; } }

		public CommunicationProperties CommunicationProperties { get { return _communicationProperties; } }

		public AccessType Access { get { return _access; } set { _access = value; } }

		public IDataTypeDescriptor DataTypeDescriptor
		{
			get { return _dataTypeDescriptor; }
		}

		public int ReadSecurityLevel
		{
			get { return _readSecurityLevel; }
		}

		public int WriteSecurityLevel
		{
			get { return _writeSecurityLevel; }
		}

		public TextValue InitialValue { get { return _initialValue; } set { _initialValue = value; } }

		public RangeLimitDescriptor Maximum { get { return _maximum; } set { _maximum = value; } }

		public RangeLimitDescriptor Minimum { get { return _minimum; } set { _minimum = value; } }

		public string Units { get { return _units; } set { _units = value; } }

		public string Description { get { return _description; } }

		public uint NonVolatileGroupId
		{
			get { return _nonVolatileGroupId; }
		}

		public uint? Address
		{
			get { return _address; }
		}

		public ExpressionDescriptor ExpressionDescriptor
		{
			get { return _expressionDescriptor; }
		}

		/// <summary>
		/// The parameter a computed parameter is computed from; null for any other.
		/// </summary>
		public ParameterName ComputedBaseParameterName
		{
			get { return _expressionDescriptor == null ? null : _expressionDescriptor.ParameterName; }
		}

		/// <summary>
		/// True when an expression names a base parameter, or when the data type is a bit field or
		/// a structure field; an expression without a base parameter name alone does not make a
		/// parameter derived.
		/// </summary>
		public bool IsDerived
		{
			get
			{
				return _expressionDescriptor != null && _expressionDescriptor.ParameterName != null ||
					   _dataTypeDescriptor is IBitFieldDataTypeDescriptor ||
					   _dataTypeDescriptor is StructureFieldDescriptor;
			}
		}

		public bool SupportsTextSearch
		{
			get { return _dataTypeDescriptor.SupportsTextSearch; }
		}

		#endregion Properties

		public override string ToString() { return _name.DisplayName; }

		#region IEquatable<ParameterDescriptor> Members

		/// <summary>
		/// Compares every field, including the mutable Access, InitialValue, Minimum, Maximum and
		/// Units, so two descriptors can stop being equal after a setter runs; the hash uses only
		/// the immutable name.
		/// </summary>
		public override bool Equals(object other)
		{
			var otherPd = other as ParameterDescriptor;
			if (otherPd == null) { return false; }
			return Equals(_name, otherPd._name) && Equals(_communicationProperties, otherPd._communicationProperties) &&
				   Equals(_access, otherPd._access) && Equals(_dataTypeDescriptor, otherPd._dataTypeDescriptor) &&
				   Equals(_readSecurityLevel, otherPd._readSecurityLevel) && Equals(_writeSecurityLevel, otherPd._writeSecurityLevel) &&
				   Equals(_initialValue, otherPd._initialValue) && Equals(_minimum, otherPd._minimum) &&
				   Equals(_maximum, otherPd._maximum) && Equals(_units, otherPd._units) &&
				   Equals(_description, otherPd._description) && Equals(_nonVolatileGroupId, otherPd._nonVolatileGroupId) &&
				   Equals(_address, otherPd._address) && Equals(_expressionDescriptor, otherPd._expressionDescriptor);
		}

		#endregion IEquatable<ParameterDescriptor> Members

		#region GetHashCode Members

		public override int GetHashCode()
		{
			// Uses only the immutable name, which Equals also compares, so equal descriptors hash
			// alike.
			return _name != null ? _name.GetHashCode() : 0;
		}

		#endregion

		#region IParameterDescriptor Members

		public bool CanParse(TextValue inputValue)
		{
			return _dataTypeDescriptor.CanParse(inputValue);
		}

		public bool IsPartialInputValid(TextValue inputValue)
		{
			return _dataTypeDescriptor.IsPartialInputValid(inputValue);
		}

		/// <summary>
		/// Only None and HiddenRead count as read-only; every other access value,
		/// DeviceOnlyHiddenWrite included, is treated as writable here.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return _access == AccessType.None || _access == AccessType.HiddenRead;
			}
		}

		public bool IsHidden
		{
			get
			{
				return _access == AccessType.HiddenRead || _access == AccessType.HiddenWrite || _access == AccessType.DeviceOnlyHiddenWrite;
			}
		}

		/// <summary>
		/// A WgTimeDescriptor type always allows it; otherwise the result is false only for a
		/// setting with no initial value and no expression. For example, ReadWrite with a null
		/// initial value and no expression gives false, while the same parameter with an initial
		/// value gives true.
		/// </summary>
		public bool AllowSettingsCreationFromDefaultValues
		{
			get
			{
				if (DataTypeDescriptor is WgTimeDescriptor) { return true; }
				return !(_initialValue == null && IsSetting && ExpressionDescriptor == null);
			}
		}

		/// <summary>
		/// DeviceOnlyHiddenWrite is neither read-only nor a setting.
		/// </summary>
		public bool IsSetting
		{
			get
			{
				return _access == AccessType.ReadWrite || _access == AccessType.HiddenWrite;
			}
		}

		#endregion IParameterDescriptor Members

		#region Other public methods

		/// <summary>
		/// For numeric types this formats the constant value of _minimum, so _minimum must not be
		/// null; other types give an empty string.
		/// </summary>
		public string MinimumString(string numberFormat, IFormatProvider provider)
		{
			return _dataTypeDescriptor is INumericDescriptor
				? ((INumericDescriptor)_dataTypeDescriptor).Format(_minimum.ConstantValue, numberFormat, provider)
				: string.Empty;
		}

		public string MaximumString(string numberFormat, IFormatProvider provider)
		{
			return _dataTypeDescriptor is INumericDescriptor
				? ((INumericDescriptor)_dataTypeDescriptor).Format(_maximum.ConstantValue, numberFormat, provider)
				: string.Empty;
		}

		#endregion Other public methods

		#region Private methods

		/// <summary>
		/// Returns false and writes a trace line on the first failed check: an invalid minimum or
		/// maximum dependency, a base parameter missing from the map, or a writable computed
		/// parameter whose base is read-only. When all checks pass, it rewrites this descriptor's
		/// constant range limits, so it changes state as well as validating.
		/// </summary>
		internal bool ValidateDependencies(IDictionary parameterDescriptors)
		{
			if ((_minimum != null && !_minimum.ValidateDependencies(parameterDescriptors)) ||
			    (_maximum != null && !_maximum.ValidateDependencies(parameterDescriptors)))
			{
				Trace.WriteLine("Parameter " + Name.DisplayName + " has an invalid minimum or maximum dependency.");
				return false;
			}

			if (ExpressionDescriptor == null)
			{
				return true;
			}

			if (ExpressionDescriptor.ParameterName != null)
			{
				// The map is keyed by ParameterName; a null result means the base parameter is
				// absent.
				var baseDesc = (ParameterDescriptor)parameterDescriptors[ExpressionDescriptor.ParameterName];
				if (baseDesc == null)
				{
					Trace.WriteLine(Name.DisplayName + " references parameter " +
						ExpressionDescriptor.ParameterName.DisplayName + " that is not in the SID file.");
					return false;
				}

				if (baseDesc.IsReadOnly && !IsReadOnly)
				{
					Trace.WriteLine("Computed Parameter " + Name.DisplayName + " is writeable but the base parameter isn't.");
					return false;
				}

				// Runs only after both checks pass, so a rejected parameter keeps its limits.
				DeriveRangeLimits(baseDesc);
			}
			else if (_dataTypeDescriptor is IArrayDescriptor)
			{
				// Reached only when there is an expression without a base parameter name; limits
				// are then fitted to the array's device data type.
				DeriveArrayRangeLimits(((IArrayDescriptor)_dataTypeDescriptor).DeviceDataType);
			}

			return true;
		}

		/// <summary>
		/// Each constant limit is replaced by the expression evaluated on the base parameter's
		/// matching limit; non-constant limits stay as they are.
		/// </summary>
		private void DeriveRangeLimits(ParameterDescriptor baseDesc)
		{
			if (ExpressionDescriptor == null)
			{
				return;
			}

			if (_minimum.IsConstant)
			{
				_minimum = DerivedRangeLimit(baseDesc.Minimum.ConstantValue, _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue);
			}

			if (_maximum.IsConstant)
			{
				_maximum = DerivedRangeLimit(baseDesc.Maximum.ConstantValue, _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue);
			}
		}

		/// <summary>
		/// Starts from the default and keeps the evaluated result only when it lies strictly
		/// between the data type's default minimum and maximum; any exception during evaluation
		/// also keeps the default. For example, a base maximum of 100 under an expression that
		/// scales by 0.1 gives 10, which is inside the float range and is used.
		/// </summary>
		private RangeLimitDescriptor DerivedRangeLimit(TextValue baseRangeLimit, TextValue defaultRangeLimit)
		{
			var rangeLimitValue = defaultRangeLimit;

			try
			{
				var derivedRangeLimit = ExpressionDescriptor.Evaluate(baseRangeLimit, string.Empty, CultureInfo.InvariantCulture);
				bool IsLimitFinite = (derivedRangeLimit.AsDouble() > _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble())
					&& (derivedRangeLimit.AsDouble() < _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble());
				if (IsLimitFinite)
				{
					rangeLimitValue = derivedRangeLimit;
				}
			}
			catch { }

			// The result is always a constant limit.
			return new RangeLimitDescriptor(true, rangeLimitValue);
		}

		/// <summary>
		/// Each constant limit is inverted to the device data type and evaluated forward again, so
		/// it becomes a value the expression can actually yield from a raw device value. When the
		/// inverse is out of range for the device type, that type's own default limit is evaluated
		/// instead, which gives the furthest value the raw type can reach.
		/// </summary>
		private void DeriveArrayRangeLimits(IDataTypeDescriptor deviceDataType)
		{
			if (ExpressionDescriptor == null)
			{
				return;
			}

			if (_minimum != null && _minimum.IsConstant)
			{
				TextValue baseRangeLimit;
				try
				{
					// The following can throw an ArgumentOutOfRangeException
					baseRangeLimit = ExpressionDescriptor.InverseEvaluate(_minimum.ConstantValue, CultureInfo.InvariantCulture, deviceDataType);
				}
				catch (ArgumentOutOfRangeException)
				{
					baseRangeLimit = deviceDataType.DefaultMinimumRangeLimit().ConstantValue;
				}
				_minimum = new RangeLimitDescriptor(true, ExpressionDescriptor.Evaluate(baseRangeLimit, null, CultureInfo.InvariantCulture));
			}

			if (_maximum != null && _maximum.IsConstant)
			{
				TextValue baseRangeLimit;
				try
				{
					// The following can throw an ArgumentOutOfRangeException
					baseRangeLimit = ExpressionDescriptor.InverseEvaluate(_maximum.ConstantValue, CultureInfo.InvariantCulture, deviceDataType);
				}
				catch (ArgumentOutOfRangeException)
				{
					baseRangeLimit = deviceDataType.DefaultMaximumRangeLimit().ConstantValue;
				}
				_maximum = new RangeLimitDescriptor(true, ExpressionDescriptor.Evaluate(baseRangeLimit, null, CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// A null limit gives the default; a constant limit the data type cannot parse throws for a
		/// writable parameter and falls back to the default for a read-only one; any other limit,
		/// non-constant ones included, is returned unchanged.
		/// </summary>
		private RangeLimitDescriptor GetRangeLimit(
			RangeLimitDescriptor limit,
			RangeLimitDescriptor defaultLimit,
			string limitName)
		{
			if (limit == null)
			{
				return defaultLimit;
			}

			if (limit.IsConstant && !_dataTypeDescriptor.CanParse(limit.ConstantValue))
			{
				if (!IsReadOnly)
				{
					throw new ArgumentException(string.Format("The {0} range limit is invalid", limitName));
				}

				return defaultLimit;
			}

			return limit;
		}

		/// <summary>
		/// This method modifies the PD in the class to use a different data type. for computed parameters 
		/// the expression could use OR/AND or modulus, these are integer only operations
		/// if we keep the int backed data type we will lose the precision of that operator.
		/// The expression statement always brings back a single(float) as a result.
		/// can only be called from the constructor
		/// </summary>
		private void FixComputedParamDataType()
		{
			// Array types keep their declared descriptor; their limits are handled by
			// DeriveArrayRangeLimits against the array's device data type.
			if (_expressionDescriptor != null && !(_dataTypeDescriptor is IArrayDescriptor))
			{
				_dataTypeDescriptor = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
			}
		}

		#endregion Private methods
	}

	/// <summary>
	/// Each instance is built from a structure field and its base parameter; the name is the base's
	/// escaped name, a dot and the field name, so base "Motor" with field "Speed" gives
	/// "Motor.Speed". The address is always null, so communicationProperties must be given or the
	/// core constructor throws; security levels and non-volatile group are fixed at 0, and limits,
	/// expression, units and description come from the field.
	/// </summary>
	[Serializable]
	public class StructureFieldParameterDescriptor : ParameterDescriptor, ISerializable
	{
		private ParameterName _baseParameterName;
		private int _fieldIndex;

		public StructureFieldParameterDescriptor(
			CommunicationProperties communicationProperties,
			AccessType access,
			TextValue initialValue,
			StructureFieldDescriptor field,
			ParameterName baseParameterName,
			int index)
			: base(
				baseParameterName.EscapedName + "." + field.Name,
				communicationProperties,
				null,
				access,
				field.DataTypeDescriptor,
				0,
				0,
				initialValue,
				field.Minimum,
				field.Maximum,
				field.ExpressionDescriptor,
				field.Units,
				field.Description,
				0)
		{
			_baseParameterName = baseParameterName;
			_fieldIndex = index;
		}

		#region Serialization

		/// <summary>
		/// Reads the base entries first, then the two entries written by GetObjectData below.
		/// </summary>
		protected StructureFieldParameterDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_baseParameterName = (ParameterName)info.GetValue("_baseParameterName", typeof(ParameterName));
			_fieldIndex = info.GetInt32("_fieldIndex");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("_baseParameterName", _baseParameterName);
			info.AddValue("_fieldIndex", _fieldIndex);
		}

		#endregion Serialization

		#region Properties

		public int Index
		{
			get { return _fieldIndex; }
		}

		public ParameterName BaseParameterName
		{
			get { return _baseParameterName; }
		}

		#endregion Properties
	}
}
