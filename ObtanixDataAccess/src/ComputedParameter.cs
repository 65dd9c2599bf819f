/*
 * Exposes a numeric parameter whose value is derived from another numeric parameter in the same
 * parameter document through the descriptor's expression. Reads evaluate the expression on the
 * base value, and writes apply the inverse expression before forwarding to the base. Initialize
 * binds the base by ComputedBaseParameterName, derives this parameter's limits from the base's
 * limits and installs a ComputedWriteConstraint. It runs from the public constructor or, after
 * deserialization, from the document context's DeserializationFinished event; until then the base
 * is null. Value-updated notifications are relayed from the base with this object as sender, and
 * most other members delegate directly to the base.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// With opt-in JSON, only the two JsonProperty fields are written; the binary path writes only
    /// the descriptor through GetObjectData and rebinds the base from the document afterwards.
    /// </summary>
    [Serializable]
	[JsonObject(MemberSerialization.OptIn)]
    public class ComputedParameter : IBasicParameter, INumericParameter, ISerializable
    {
        /// <summary>
        /// The reference is readonly but the object is not: Initialize replaces its Minimum and
        /// Maximum, and the Units setter writes into it.
        /// </summary>
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly ParameterDescriptor _descriptor;
        /// <summary>
        /// The JSON-restored instance is replaced by the document's own parameter when Initialize
        /// runs after deserialization finishes.
        /// </summary>
        [JsonProperty(PropertyName = "BaseParameter")]
        private INumericParameter _baseParameter;

        /// <summary>
        /// Backing delegate for ValueUpdated; this object is subscribed to the base only while this
        /// holds at least one handler and a base is bound.
        /// </summary>
        private Action<IUpdateValue> _valueUpdated;

        /// <summary>
        /// Stays in place unless Initialize finds a writeable base or the WriteConstraint setter
        /// replaces it.
        /// </summary>
        private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;

        /// <summary>
        /// Throws InvalidOperationException for a non-numeric data type, and Initialize throws if
        /// paramDoc has no numeric parameter under the base name.
        /// </summary>
        public ComputedParameter(ParameterDescriptor descriptor, IParameterDocument paramDoc)
        {
            if (!(descriptor.DataTypeDescriptor is INumericDescriptor))
            {
                throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", descriptor.Name));
            }

            _descriptor = descriptor;
            Initialize(paramDoc);
        }

		/// <summary>
		/// Leaves fields for JSON to fill; Deserialized then registers the callback that binds the
		/// real base.
		/// </summary>
		[JsonConstructor]
        // default constructor for json deserialization
        public ComputedParameter()
        {
        }

        /// <summary>
        /// The base is cloned, but the descriptor and write constraint are shared, and that
        /// constraint still refers to the original's base. Handlers are not copied, so the clone
        /// starts with no subscribers and no subscription to its base.
        /// </summary>
        private ComputedParameter(ComputedParameter other)
        {
            _descriptor = other._descriptor;
            _baseParameter = (INumericParameter)other._baseParameter.Clone();
            _writeConstraint = other._writeConstraint;
        }

        private void Initialize(IParameterDocument paramDoc)
        {
            // Because of the "as" cast, a base that exists but is not numeric is treated the same
            // as a missing one.
            _baseParameter = paramDoc.Parameter(_descriptor.ComputedBaseParameterName) as INumericParameter;
            if (_baseParameter == null)
            {
                string message = $"Base Parameter {_descriptor.ComputedBaseParameterName} not found in parameter document.";
                Trace.WriteLine(message);
                throw new NullReferenceException(message);
            }

            // With an expression that multiplies by 10, base limits 0 and 5 become 0 and 50 here;
            // each limit keeps the base limit's Inclusive flag.
            if (_baseParameter.IsWriteable)
            {
                _descriptor.Minimum = new RangeLimitDescriptor(
                    _baseParameter.Descriptor.Minimum.Inclusive,
                    new TextValue(DataTypeAsNumeric.FormatValue(ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue), CultureInfo.InvariantCulture)));

                _descriptor.Maximum = new RangeLimitDescriptor(
                    _baseParameter.Descriptor.Maximum.Inclusive,
                    new TextValue(DataTypeAsNumeric.FormatValue(ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue), CultureInfo.InvariantCulture)));

                // The ComputedWriteConstraint constructor sees the same writeable base and assigns
                // Minimum and Maximum again, using round-trip "r" formatting, so its values are
                // the ones left on the descriptor.
                _writeConstraint = CreateWriteConstraint(_descriptor);
            }

            // Handlers added while no base was bound could not subscribe then; this connects them
            // once binding happens.
            if(_valueUpdated != null)
                _baseParameter.ValueUpdated += BaseParameterValueUpdated;
        }

        /// <summary>
        /// Only the descriptor is restored here. Without a DocumentSerializationContext, nothing
        /// calls Initialize, and the base stays null.
        /// </summary>
        protected ComputedParameter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor) info.GetValue("_descriptor", typeof (ParameterDescriptor));

            var docserCtx = context.GetAdditionalContext<DocumentSerializationContext>();
            if (docserCtx != null)
            {
                docserCtx.DeserializationFinished += BinaryDeserializationFinished;
            }
        }

		/// <summary>
		/// Runs for binary and JSON alike; registering only for JSON keeps Initialize from running
		/// twice, since the binary constructor already registered.
		/// </summary>
		[OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            if (context.UsingJsonSerialization())
            {
                var docserCtx = context.GetAdditionalContext<DocumentSerializationContext>();
                if (docserCtx != null)
                {
                    docserCtx.DeserializationFinished += JsonDeserializationFinished;
                }
            }
        }

        private void JsonDeserializationFinished(DocumentSerializationContext context)
        {
            // The document must have been stored as a temporary under the key "IParameterDocument"
            // before DeserializationFinished is raised.
            IParameterDocument paramDoc = (IParameterDocument) context.RetrieveTemporary(null, "IParameterDocument");
            Initialize(paramDoc);
        }

        private void BinaryDeserializationFinished(DocumentSerializationContext context)
        {
            IParameterDocument paramDoc = (IParameterDocument) context.RetrieveTemporary(null, "IParameterDocument");
            Initialize(paramDoc);
        }

        /// <summary>
        /// The base is left out on purpose, because it is looked up again in the document on load.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
        }

        public ParameterName Name => _descriptor.Name;

        /// <summary>
        /// Uses the base value's culture; a non-numeric base value is returned unchanged, and
        /// numeric results go through the data type's Format with a null number format.
        /// </summary>
        public TextValue TextValue => new TextValue(ComputeValue(_baseParameter.TextValue, null, _baseParameter.TextValue.CultureInfo), _baseParameter.TextValue.CultureInfo);
        public bool IsHidden => _descriptor.IsHidden;

        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                //we will allow only one instance of a handler to be added to the event.
                //also, there is a chance param object has not been initialized yet, then try next time.
                if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
                    return;

                // If this is the first handler and a base is bound, it subscribes to the base
                // without an immediate call. Otherwise, when the base already holds a value,
                // SignalValueUpdated calls every registered handler at once, not only the new one.
                _valueUpdated += value;

                if(_valueUpdated.GetInvocationList().Length == 1 && _baseParameter != null)
                    _baseParameter.ValueUpdated += BaseParameterValueUpdated;
                else if(_baseParameter != null && _baseParameter.IsValued)
                    SignalValueUpdated();
            }
            remove
            {
                _valueUpdated -= value;
                
                // Dropping the last handler unsubscribes from the base so the base no longer calls
                // into this object.
                if(_valueUpdated == null && _baseParameter != null)
                    _baseParameter.ValueUpdated -= BaseParameterValueUpdated;
            }
        }

        /// <summary>
        /// Applies the same duplicate check as the event and, like the event, the first handler
        /// subscribes to the base, but it never calls back immediately. While the base is unbound,
        /// the handler fires only after Initialize has subscribed to the base.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            //we will allow only one instance of a handler to be added to the event.
            if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
                return;

            _valueUpdated += valueUpdated;

            // With the base still unbound, nothing is subscribed here; Initialize makes the
            // subscription later.
            if(_valueUpdated.GetInvocationList().Length == 1 && _baseParameter != null)
                _baseParameter.ValueUpdated += BaseParameterValueUpdated;
        }

        private void SignalValueUpdated()
        {
            // Passes this object rather than the base, so subscribers see the computed parameter
            // as the sender.
            _valueUpdated?.Invoke(this);

        }

        public DateTime ValueUpdatedTime
        {
            get { return _baseParameter.ValueUpdatedTime; }
            set { _baseParameter.ValueUpdatedTime = value; }
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _baseParameter.AddToPollingGroup(pollingGroup, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _baseParameter.RemoveFromPollingGroup(pollingGroup, user);
        }

        /// <summary>
        /// Returns an empty array whatever the pattern.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            return new string[] { };
        }

        public bool HasChanges => _baseParameter.HasChanges;

        /// <summary>
        /// Handlers are attached to the base itself, so they receive whatever argument the base
        /// raises with.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add { _baseParameter.Changed += value; }
            remove { _baseParameter.Changed -= value; }
        }

        public ParameterDescriptor Descriptor => _descriptor;

        /// <summary>
        /// Null-guarded so these report false before the base is bound rather than throwing.
        /// </summary>
        public bool IsReadRestricted => _baseParameter != null && _baseParameter.IsReadRestricted;

        public bool IsWriteRestricted => _baseParameter != null && _baseParameter.IsWriteRestricted;

        public IWriteConstraint WriteConstraint
        {
            get
            {
                return _writeConstraint;
            }
            // A later Initialize call replaces this value when the base is writeable.
            set
            {
                _writeConstraint = value;
             }
        }
        
        public string WriteConstraintString => _writeConstraint.ToString();

        public uint NonVolatileGroupId => _descriptor.NonVolatileGroupId;

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return _writeConstraint.ToString(numberFormat, cultureInfo);
        }

        /// <summary>
        /// If the incremented computed value fails the write constraint, the constraint's Maximum
        /// is returned instead, formatted with the caller's format and culture.
        /// </summary>
        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);
            
            var toReturn = new TextValue(DataTypeAsNumeric.Increment(value, numberFormat, cultureInfo, incrementPercentage), cultureInfo);
            return _writeConstraint.IsValid(toReturn) ? toReturn.AsString() : DataTypeAsNumeric.Format(_writeConstraint.Maximum, numberFormat, cultureInfo);
        }

        /// <summary>
        /// Mirrors increment: a value rejected by the constraint is replaced by the constraint's
        /// Minimum.
        /// </summary>
        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);

            var toReturn = new TextValue(DataTypeAsNumeric.Decrement(value, numberFormat, cultureInfo, decrementPercentage), cultureInfo);
            return _writeConstraint.IsValid(toReturn) ? toReturn.AsString() : DataTypeAsNumeric.Format(_writeConstraint.Minimum, numberFormat, cultureInfo);
        }


        /// <summary>
        /// Unlike increment and decrement, this and the other arithmetic helpers below do not check
        /// the result against the write constraint.
        /// </summary>
        public string GetAddedValue(TextValue addValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);

            return DataTypeAsNumeric.Add(value, numberFormat, cultureInfo, addValue);
        }

        public string GetSubtractedValue(TextValue subtractValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);

            return DataTypeAsNumeric.Subtract(value, numberFormat, cultureInfo, subtractValue);
        }

        public string GetMultipliedValue(TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);

            return DataTypeAsNumeric.Multiply(value, numberFormat, cultureInfo, multiplyValue);
        }

        public string GetDividedValue(TextValue divideValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);

            return DataTypeAsNumeric.Divide(value, numberFormat, cultureInfo, divideValue);
        }

        /// <summary>
        /// Shared guard for the arithmetic helpers, which all work on the computed value, not the
        /// base value.
        /// </summary>
        private void VerifyArgumentToNumericOperation(TextValue value)
        {
            if (value.IsNumeric == false)
                throw new InvalidOperationException("Can't perform operation on non-numeric value.");
        }

        /// <summary>
        /// Comes from this descriptor's read-only flag, not from whether the base is writeable.
        /// </summary>
        public bool IsWriteable => _descriptor.IsReadOnly == false;

        public bool IsWriting => _baseParameter.IsWriting;

        public string Units
        {
            get => _descriptor.Units;
            set => _descriptor.Units = value;
        }

        public string ValueAsString(string numberFormat, CultureInfo cultureInfo)
        {
            return ComputeValue(_baseParameter.TextValue, numberFormat, cultureInfo);
        }

        public bool IsValued => _baseParameter.IsValued;

        /// <summary>
        /// Compares computed text values, so another parameter matches only if its TextValue equals
        /// this computed text.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            var otherParam = other as IBasicParameter;
            return otherParam != null && TextValue.Equals(otherParam.TextValue);
        }

        public bool IsComparableTo(IParameter otherParam)
        {
            return otherParam is IBasicParameter;
        }

        /// <summary>
        /// Non-numeric input is returned as is. Numeric input is inverse-computed into the base
        /// domain and evaluated again, so the text shown is what a write of that value would
        /// produce.
        /// </summary>
        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            if(!value.IsNumeric)
                return value.AsString();

            return ComputeValue(InverseCompute(value, cultureInfo), numberFormat, cultureInfo);
        }

        public IBasicParameter Clone()
        {
            return new ComputedParameter(this);
        }
        
        public void AbortWriteRequest()
        {
            _baseParameter.AbortWriteRequest();
        }

        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            _baseParameter.WriteValue(parameterDocument, writeFinished);
        }

        /// <summary>
        /// Uses a default priority of 1.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, 1, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            try
            {
                // The caller's value is in computed units; it is inverse-computed in its own
                // culture before the base sees it.
                _baseParameter.WriteValue(InverseCompute(value, value.CultureInfo), writeFinished, priority, writeLock);
            }
            catch (InvalidOperationException exception)
            {
                // Only InvalidOperationException is wrapped, with a timestamp and this parameter's
                // name; other exceptions propagate unchanged.
                string message = $"{DateTime.Now}: Parameter ({_descriptor.Name}) write failed: {exception.Message}.";
                Trace.WriteLine(message);
                throw new InvalidOperationException(message, exception);
            }
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Same translation as WriteValue, but failures are neither traced nor wrapped.
            _baseParameter.WriteValue2(InverseCompute(value, value.CultureInfo), writeFinished, priority, writeLock);
        }

        public bool IsValidValue(TextValue inputValue)
        {
            try
            {
                // Both the base's own validation of the inverse value and this constraint must
                // pass; parse or range failures from the inverse computation count as invalid.
                return _baseParameter.IsValidValue(InverseCompute(inputValue, inputValue.CultureInfo)) && _writeConstraint.IsValid(inputValue);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks only the shape of partial input against the numeric data type, without involving
        /// the base.
        /// </summary>
        public bool IsValidPartialValue(TextValue inputValue)
        {
            return DataTypeAsNumeric.IsPartialInputValid(inputValue);
        }

        public bool IsDerived => true;

        public override string ToString()
        {
            return _descriptor.Name.DisplayName;
        }

        /// <summary>
        /// Hashes by name, so two instances with the same descriptor name fall in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return _descriptor.Name.GetHashCode();
        }

        public ISession Session { get { return _baseParameter.Session;} set { _baseParameter.Session = value;} }
        
        /// <summary>
        /// Both overloads are null-guarded, so calls before binding are ignored.
        /// </summary>
        public void UpdateValue()
        {
            if (_baseParameter != null)
                _baseParameter.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            if (_baseParameter != null)
                _baseParameter.UpdateValue(priority);
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        /// <summary>
        /// Checked again on every access and throws the same InvalidOperationException as the
        /// constructor.
        /// </summary>
        private INumericDescriptor DataTypeAsNumeric
        {
            get
            {
                INumericDescriptor dataType = _descriptor.DataTypeDescriptor as INumericDescriptor;
                if (dataType == null)
                {
                    throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
                }
                return dataType;
            }
        }

        private void BaseParameterValueUpdated(IUpdateValue parameter)
        {
            SignalValueUpdated();
        }

        private double ComputeValue(TextValue value)
        {
            return _descriptor.ExpressionDescriptor.Evaluate(value);
        }

        private string ComputeValue(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            if (!value.IsNumeric)
                return value.AsString();

            // A base value of 2 with an expression that multiplies by 1.5 gives 3, written in the
            // general format and then reformatted with the caller's numberFormat.
            TextValue numericValue = new TextValue(ComputeValue(value).ToString((string)null, cultureInfo), cultureInfo);
            return DataTypeAsNumeric.Format(numericValue, numberFormat, cultureInfo);
        }

        private TextValue InverseCompute(TextValue value, CultureInfo cultureInfo)
        {
            // The base data type descriptor is passed in so the inverse result is expressed in the
            // base's data type.
            return _descriptor.ExpressionDescriptor.InverseEvaluate(value, cultureInfo, _baseParameter.Descriptor.DataTypeDescriptor);
        }

        private IWriteConstraint CreateWriteConstraint(ParameterDescriptor descriptor)
        {
            return new ComputedWriteConstraint(descriptor, _baseParameter);
        }

        private INumericDescriptor BaseDataTypeAsNumeric => (INumericDescriptor)_baseParameter.Descriptor.DataTypeDescriptor;
    }
}
