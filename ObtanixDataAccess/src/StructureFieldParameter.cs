/*
 * Exposes one field of a StructureParameter as a standalone parameter, so callers can read,
 * validate, format, write and do numeric arithmetic on that field alone. A read takes the whole
 * structure's value and extracts the field at the descriptor's Index. A write splices the new
 * field text into the current structure value and hands the full value to the structure's own
 * write path. Sessions, polling, change tracking and update requests are delegated to the parent
 * StructureParameter, and this class stays subscribed to the parent's ValueUpdated only while it
 * has subscribers of its own. The write constraint is the only field-specific state, built from
 * the parameter document at construction or after deserialization.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Serialized both through ISerializable (descriptor and parent) and through Json opt-in
    /// properties (Descriptor, BaseParameter); neither path stores the write constraint, which the
    /// OnDeserialized handler rebuilds.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StructureFieldParameter : IBasicParameter, IBasicOrArrayParameter, IUpdateValue, IParameter, INumericParameter, ISerializable
    {
        #region IBasicParameter Contract
        /// <summary>
        /// Supplies the field's Index into the parent structure, its data type and its name; the
        /// public constructors reject null here.
        /// </summary>
        [JsonProperty("Descriptor")]
        private readonly StructureFieldParameterDescriptor _descriptor;
        #endregion IBasicParameter Contract

        #region JsonConstructors
        /// <summary>
        /// Builds the write constraint from the document and this field's descriptor, then
        /// delegates to the main constructor.
        /// </summary>
        public StructureFieldParameter(StructureFieldParameterDescriptor descriptor, StructureParameter structureParameter, IParameterDocument paramDocument) :
            this(descriptor, BasicParameter.CreateWriteConstraint(paramDocument, descriptor), structureParameter)
        {
            // Do nothing
        }

        public StructureFieldParameter(StructureFieldParameterDescriptor descriptor, IWriteConstraint writeConstraint, StructureParameter structureParameter)
        {
            // Nearly every member dereferences these two, so a null fails here with an
            // ArgumentException; writeConstraint may be null, which IsValidValue treats as no
            // constraint.
            if(descriptor==null || structureParameter==null)
            {
                throw new ArgumentException();
            }

            _descriptor = descriptor;
            _structureParameter = structureParameter;
            _writeConstraint = writeConstraint;
        }

        /// <summary>
        /// Used by Json.NET, which then fills the opt-in fields; the write constraint stays
        /// NullWriteConstraint until Deserialized runs.
        /// </summary>
        [JsonConstructor]
        public StructureFieldParameter()
        {
            // Do nothing
        }

        /// <summary>
        /// Used by Clone: the copy shares the same descriptor, write constraint and parent, but
        /// starts with no ValueUpdated subscribers.
        /// </summary>
        private StructureFieldParameter(StructureFieldParameter other)
            : this(other._descriptor, other.WriteConstraint, other._structureParameter)
        {
            // Do nothing
        }

        #endregion

        #region ISerialize Implementation
        /// <summary>
        /// Restores only descriptor and parent; _writeConstraint keeps its initializer value until
        /// the OnDeserialized handler replaces it.
        /// </summary>
        protected StructureFieldParameter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (StructureFieldParameterDescriptor)info.GetValue("_descriptor", typeof(StructureFieldParameterDescriptor));
            _structureParameter = (StructureParameter)info.GetValue("_structureParameter", typeof(StructureParameter));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_structureParameter", _structureParameter);
        }

        /// <summary>
        /// Requires the streaming context to carry a DocumentSerializationContext, or the cast
        /// throws InvalidCastException; the IParameterDocument stored under that key is then used
        /// to rebuild the constraint the same way the document-taking constructor does.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            var paramDocument = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, "IParameterDocument");
            _writeConstraint = BasicParameter.CreateWriteConstraint(paramDocument, _descriptor);
        }
        #endregion // ISerialize Implementation

        #region IProvideDescriptor Contract
        public ParameterDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
        }
        #endregion

        #region IBasicParameter Contract

        #region IWriteConstraint Contract

        /// <summary>
        /// Starts as the NullWriteConstraint singleton and is replaced by the constructor or by
        /// Deserialized.
        /// </summary>
        private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;
        public IWriteConstraint WriteConstraint
        {
            get { return _writeConstraint; }
        }

        public string WriteConstraintString
        {
            get { return _writeConstraint.ToString(); }
        }

        public uint NonVolatileGroupId
        {
            get { return _descriptor.NonVolatileGroupId; }
        }

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return _writeConstraint.ToString(numberFormat, cultureInfo);
        }

        #endregion // IWriteConstraint Contract

        public string Units
        {
            get
            {
                return _descriptor.Units;
            }
            // Writes through to the descriptor, which Clone copies share by reference, so every
            // copy sees the new units.
            set
            {
                _descriptor.Units = value;
            }
        }

        /// <summary>
        /// Numeric fields go through the descriptor's formatter with the caller's format and
        /// culture; other fields return their raw text. Reading TextValue throws while the parent
        /// structure is not valued.
        /// </summary>
        public string ValueAsString(string numberFormat, CultureInfo cultureInfo)
        {
            if (_descriptor.DataTypeDescriptor is INumericDescriptor)
            {
                return ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(TextValue, numberFormat, cultureInfo);
            }
            else
            {
                return TextValue.AsString();
            }
        }

        public IBasicParameter Clone()
        {
            // Execute the private constructor
            return new StructureFieldParameter(this);
        }

        public void AbortWriteRequest()
        {
            _structureParameter.AbortWriteRequest();
        }

        #region IBasicOrArrayParameter Contract
        /// <summary>
        /// Copies the whole structure to the same-named structure in the other document, not just
        /// this field.
        /// </summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            _structureParameter.WriteValue(parameterDocument, writeFinished);
        }


        /// <summary>
        /// Replaces only this field in the current structure value, then writes the whole structure
        /// through the parent, which runs its own writability, authorization and parse checks.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            _structureParameter.WriteValue(InsertIntoBase(value), writeFinished, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            _structureParameter.WriteValue(InsertIntoBase(value), writeFinished, priority, writeLock);
        }

        /// <summary>
        /// Takes the same path as the priority overload above.
        /// </summary>
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            _structureParameter.WriteValue(InsertIntoBase(value), writeFinished, priority, writeLock);
        }

        /// <summary>
        /// Checks that the text parses as the field's type first, then applies the write
        /// constraint; a null constraint accepts any parseable value.
        /// </summary>
        public bool IsValidValue(TextValue inputValue)
        {
            if (!_descriptor.DataTypeDescriptor.CanParse(inputValue))
            {
                return false;
            }

            if (_writeConstraint == null)
            {
                return true;
            }

            return _writeConstraint.IsValid(inputValue);
        }

        /// <summary>
        /// Meant for input that may still be incomplete, so only the data type's partial-input rule
        /// applies, not the write constraint.
        /// </summary>
        public bool IsValidPartialValue(TextValue inputValue)
        {
            return _descriptor.DataTypeDescriptor.IsPartialInputValid(inputValue);
        }

        /// <summary>
        /// A field's value is always taken from its parent structure's value.
        /// </summary>
        public bool IsDerived
        {
            get { return true; }
        }
        #endregion IBasicOrArrayParameter Contract

        #region IParameter Contract
        public ISession Session
        {
            get
            {
                return _structureParameter.Session;
            }
            set
            {
                _structureParameter.Session = value;
            }
        }

        public void UpdateValue()
        {
            _structureParameter.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _structureParameter.UpdateValue(priority);
        }

        public ParameterName Name
        {
            get { return (_descriptor.Name); }
        }
        public TextValue TextValue
        {
            get
            {
                // Extracts the field at the descriptor's Index from the parent's full value, then
                // rewraps it with the parent value's CultureInfo. Both parent calls read the
                // parent's TextValue, which throws InvalidOperationException while the parent is
                // not valued.
                return new TextValue(_structureParameter.GetFieldValue(_descriptor.Index).AsString(), _structureParameter.TextValue.CultureInfo);
            }
        }

        public bool IsWriteable
        {
            get { return _structureParameter.IsWriteable; }
        }

        public bool IsWriting
        {
            get { return _structureParameter.IsWriting; }
        }

        public bool IsValued
        {
            get { return _structureParameter.IsValued; }
        }

        /// <summary>
        /// Compares this field's value with the TextValue of any IBasicParameter; the other need
        /// not be a field of the same structure.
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

        public bool IsReadRestricted
        {
            get { return _structureParameter.IsReadRestricted; }
        }


        public bool IsWriteRestricted
        {
            get { return _structureParameter.IsWriteRestricted; }
        }


        public bool IsHidden
        {
            get { return _descriptor.IsHidden; }
        }

        #region IUpdateValue Contract

        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // A handler already in the invocation list is ignored, so each handler is called
                // once per update.
                if(_valueUpdatedDelegate!=null && Array.IndexOf(_valueUpdatedDelegate.GetInvocationList(), value) >= 0)
                {
                    return;
                }
                _valueUpdatedDelegate += value;
                // The first handler attaches this field to the parent. The parent's add calls back
                // at once when valued, and that call reaches the new handler through
                // BaseParameterValueUpdated. For later handlers the immediate callback is raised
                // here instead, and it goes to every handler, not only the new one.
                if(_valueUpdatedDelegate.GetInvocationList().Length == 1 && _structureParameter != null)
                {
                    _structureParameter.ValueUpdated += BaseParameterValueUpdated;
                }
                else if (_structureParameter.IsValued)
                {
                    SignalValueUpdated();
                }
            }
            remove
            {
                // Once the last handler is gone the field detaches from the parent; if that leaves
                // the parent with no subscribers, the parent drops its cached value.
                _valueUpdatedDelegate -=  value;
                if (_valueUpdatedDelegate == null && _structureParameter != null)
                {
                    _structureParameter.ValueUpdated -= BaseParameterValueUpdated;
                }
            }
        }
    
        /// <summary>
        /// Subscribe to the ValueUpdated event without syncronously calling the call back immediately.
        /// </summary>
        /// <param name="valueUpdated">delegate to be setup as a handler for the event</param>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdatedDelegate != null && Array.IndexOf(_valueUpdatedDelegate.GetInvocationList(), valueUpdated) >= 0)
            {
                return;
            }

            // The first handler uses the parent's non-calling subscription, so nothing is invoked
            // at subscribe time.
            _valueUpdatedDelegate += valueUpdated;
            if (_valueUpdatedDelegate != null && _valueUpdatedDelegate.GetInvocationList().Length == 1 && _structureParameter != null)
            {
                _structureParameter.SubscribeValueUpdatedNoImmediateCallback(BaseParameterValueUpdated);
            }
        }

        /// <summary>
        /// Stored on the parent, so every field of one structure reports the same update time.
        /// </summary>
        public DateTime ValueUpdatedTime
        {
            get
            {
                return _structureParameter.ValueUpdatedTime;
            }
            set
            {
                _structureParameter.ValueUpdatedTime=value;
            }
        }
        
        #endregion // IUpdateValue Contract

        #endregion // IParameter Contract

        #region Value Equality
        public override string ToString()
        {
            return _descriptor.Name.DisplayName;
        }

        /// <summary>
        /// Hashes by name only, while Equals also requires equal descriptors and an equal parent
        /// structure.
        /// </summary>
        public override int GetHashCode()
        {
            return _descriptor.Name.GetHashCode();
        }

        public override bool Equals(object other)
        {
            var otherParameter = other as StructureFieldParameter;
            if(otherParameter == null) { return false; }
            return this._descriptor.Equals(otherParameter._descriptor) && this._structureParameter.Equals(otherParameter._structureParameter);
        }
        #endregion
    
        #region IExport Contract
        /// <summary>
        /// Renders the field as a basic name, value and units entry, using the caller's number
        /// format and culture.
        /// </summary>
        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }
        #endregion // IExport Contract

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _structureParameter.AddToPollingGroup(pollingGroup, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _structureParameter.RemoveFromPollingGroup(pollingGroup, user);
        }


        /// <summary>
        /// A field reports no regex matches; the parent's GetMatchingValues searches the whole
        /// structure text.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            return new string[0];
        }



        public bool HasChanges
        {
            get { return _structureParameter.HasChanges; }
        }

        /// <summary>
        /// Handlers are attached to the parent directly, so they receive the StructureParameter as
        /// their argument, not this field, and they fire on any change to the structure.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add
            {
                _structureParameter.Changed += value;
            }
            remove
            {
                _structureParameter.Changed -= value;
            }
        }

        #endregion // IBasicParameter Contract

        #region Concrete Members
        /// <summary>
        /// Formats numeric input with no number format and the invariant culture, so the text
        /// stored in the structure does not depend on the caller's culture; non-numeric input
        /// passes through as text. Returns the full structure value with this field replaced, and
        /// throws if the parent is not valued.
        /// </summary>
        private TextValue InsertIntoBase(TextValue fieldValue)
        {
            var numericDescriptor = _descriptor.DataTypeDescriptor as INumericDescriptor;
            var value = numericDescriptor != null ? numericDescriptor.Format(fieldValue, null, CultureInfo.InvariantCulture) : fieldValue.AsString();
            return _structureParameter.InsertFieldValue(new TextValue(value), _descriptor.Index);
        }

        /// <summary>
        /// Called both for parent updates and from the add accessor; does nothing when there are no
        /// handlers.
        /// </summary>
        private void SignalValueUpdated()
        {
            if (_structureParameter != null && _valueUpdatedDelegate != null)
            {
                _valueUpdatedDelegate(this);
            }
        }

        private void BaseParameterValueUpdated(IUpdateValue baseParameter)
        {
            SignalValueUpdated();
        }
        #endregion // Concrete Members

        /// <summary>
        /// Null means no subscribers; the event accessors use that to attach to or detach from the
        /// parent.
        /// </summary>
        private Action<IUpdateValue> _valueUpdatedDelegate;

        [JsonProperty("BaseParameter")]
        private readonly StructureParameter _structureParameter;

        /// <summary>
        /// Formats any given value with this field's type rules, using the same branching as
        /// ValueAsString.
        /// </summary>
        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            if (_descriptor.DataTypeDescriptor is INumericDescriptor)
            {
                return ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(value, numberFormat, cultureInfo);
            }
            else
            {
                return value.AsString();
            }
        }

        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            // Works on the field's current value, so it throws if the parent is not valued or the
            // value is not numeric.
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);
            string incrementedValue = DataTypeAsNumeric.Increment(value, numberFormat, cultureInfo, incrementPercentage);
            // The incremented text is checked in the caller's culture. If the constraint rejects
            // it, the constraint's Maximum is formatted and returned instead. The cast below
            // cannot yield null because DataTypeAsNumeric has already thrown for non-numeric
            // types.
            if (!_writeConstraint.IsValid(new TextValue(incrementedValue, cultureInfo)))
            {
                // Incremented value exceeds allowable maximum.
                return (_descriptor.DataTypeDescriptor as INumericDescriptor).Format(_writeConstraint.Maximum, numberFormat, cultureInfo);
            }
            else
            {
                return incrementedValue;
            }
        }

        /// <summary>
        /// Mirrors GetIncrementedValue: a result that the constraint rejects is replaced by the
        /// constraint's Minimum.
        /// </summary>
        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            TextValue value = TextValue;
            VerifyArgumentToNumericOperation(value);
            string decrementedValue = DataTypeAsNumeric.Decrement(value, numberFormat, cultureInfo, decrementPercentage);
            if (!_writeConstraint.IsValid(new TextValue(decrementedValue, cultureInfo)))
            {
                // Decremented value is below allowable minimum.
                return (_descriptor.DataTypeDescriptor as INumericDescriptor).Format(_writeConstraint.Minimum, numberFormat, cultureInfo);
            }
            else
            {
                return decrementedValue;
            }
        }

        /// <summary>
        /// Unlike increment and decrement, this method and the arithmetic methods below return
        /// results without checking them against the write constraint.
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
        /// Throws InvalidOperationException naming the parameter when the field's type is not
        /// numeric; all the numeric helpers go through it.
        /// </summary>
        private INumericDescriptor DataTypeAsNumeric
        {
            get
            {
                var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
                if (numeric == null)
                {
                    throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
                }

                return numeric;
            }
        }

        /// <summary>
        /// Requires a non-null value that reports itself numeric; each numeric helper calls this
        /// before DataTypeAsNumeric.
        /// </summary>
        private void VerifyArgumentToNumericOperation(TextValue value)
        {
            if (value == null || !value.IsNumeric)
            {
                throw new InvalidOperationException("Can't perform operation on non-numeric value.");
            }
        }
    }
}
