/*
 * Wraps a parameter value cache and its descriptor to expose one parameter's value, validation,
 * writes and numeric arithmetic. Values reach subscribers through the cache's ValueUpdated event.
 * ValueCacheUpdated forwards an update only once the write constraint reports ready, and otherwise
 * waits for the constraint's WriteConstraintReady event. Writes are checked for writability,
 * authorization and validity, then queued on the document's ParameterWriteScheduler, which is told
 * WriteFinished on each completion or failure path once scheduling was reached. When the last
 * ValueUpdated subscriber leaves, the cache is made unvalued. Serialization keeps only the
 * descriptor and cache, and the constraint and scheduler are rebuilt from the document in the
 * deserialization context.
 */
using System;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.Globalization;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// Only fields marked JsonProperty go into JSON; binary serialization goes through
	/// GetObjectData and the protected constructor instead.
	/// </summary>
	[Serializable, JsonObject(MemberSerialization.OptIn)]
	public class BasicParameter : IBasicParameter, IBasicOrArrayParameter, IUpdateValue, IParameter, INumericParameter, System.Runtime.Serialization.ISerializable
    {
		[JsonProperty(PropertyName = "Descriptor")]
        private readonly ParameterDescriptor _descriptor;
		[NonSerialized]
		private ParameterWriteScheduler _parameterWriteScheduler;
        [NonSerialized]
        private Action<IUpdateValue> _valueUpdated;
        [NonSerialized]
        private Action<IParameter> _changed;
        [NonSerialized]
        private DateTime _valueUpdatedTime;

        [JsonProperty(PropertyName = "ParameterValueCache")] 
        private readonly IBasicParameterValueCache _parameterValueCache;
        [NonSerialized]
        private IBasicParameter _asychronousWriteParameter;
        [NonSerialized]
		private WriteFinishedDelegate _asychronousWriteFinished;
        [NonSerialized]
        private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;
		
        /// <summary>
        /// Builds the write constraint from the descriptor's type and range and takes the
        /// document's scheduler before handing off to the private constructor.
        /// </summary>
        public BasicParameter(IBasicParameterValueCache parameterValueCache, ParameterDescriptor descriptor, IParameterDocument paramDocument)
            : this(parameterValueCache, descriptor, CreateWriteConstraint(paramDocument, descriptor), paramDocument.ParameterWriteScheduler)
        {
        }

        //for deserialization only
        [JsonConstructor]
        public BasicParameter()
        {
        }

        /// <summary>
        /// Subscribes to the cache's ValueUpdated so every cache read or write reaches
        /// ValueCacheUpdated. Clone reuses this constructor with a cloned cache and the same
        /// descriptor, constraint and scheduler.
        /// </summary>
        private BasicParameter(IBasicParameterValueCache parameterValueCache, ParameterDescriptor descriptor, IWriteConstraint writeConstraint, ParameterWriteScheduler parameterWriteScheduler)
        {
            _parameterValueCache = parameterValueCache;
            _parameterValueCache.ValueUpdated += ValueCacheUpdated;
            _descriptor = descriptor;
            _writeConstraint = writeConstraint;
            _parameterWriteScheduler = parameterWriteScheduler;
        }

        #region Serialization
		/// <summary>
		/// Restores only the cache and descriptor; the event subscription, constraint and scheduler
		/// are set afterwards in Deserialized.
		/// </summary>
		protected BasicParameter(SerializationInfo info, StreamingContext context) {
			_parameterValueCache = (IBasicParameterValueCache)info.GetValue("_parameterValueCache", typeof(IBasicParameterValueCache));
			_descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
			
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("_parameterValueCache", _parameterValueCache);
			info.AddValue("_descriptor", _descriptor);
		}

        [OnDeserialized]
        public void Deserialized(StreamingContext context) { 
            _parameterValueCache.ValueUpdated += ValueCacheUpdated;
			// Expects the context's Context to be a DocumentSerializationContext holding the
			// owning document under the IParameterDocument type name; the constraint and scheduler
			// are taken from that document.
			IParameterDocument paramDoc = (IParameterDocument) ((DocumentSerializationContext) context.Context).RetrieveTemporary(null, typeof(IParameterDocument).Name);
			_writeConstraint = CreateWriteConstraint(paramDoc, _descriptor);
			_parameterWriteScheduler = paramDoc.ParameterWriteScheduler;
        }
        #endregion

		public IBasicParameterValueCache Cache
		{
			get {
                return _parameterValueCache;
            }
		}

		public ISession Session
        {
            get
            {
                return _parameterValueCache.Session;
            }
            set
            {
                _parameterValueCache.Session = value;
            }
        }
             
        public ParameterDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
        }

        public IWriteConstraint WriteConstraint
        {
            get
            {
                return _writeConstraint;
            }
            set
            {
                _writeConstraint = value;
            }
        }

        /// <summary>
        /// Empty when the constraint has been set to null through WriteConstraint.
        /// </summary>
        public string WriteConstraintString
        {
            get
            {
                if (_writeConstraint == null)
                {
                    return String.Empty;
                }
                return _writeConstraint.ToString();
            }
        }

        public uint NonVolatileGroupId
        {
            get { return _descriptor.NonVolatileGroupId; }
        }

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
		{
            if (_writeConstraint == null)
            {
                return String.Empty;
            }
            return _writeConstraint.ToString(numberFormat, cultureInfo);
		}

        public string Units
        {
            get { return _descriptor.Units; }
            set { _descriptor.Units = value; }
        }

        /// <summary>
        /// Numeric types are formatted with the given format and culture, and other types use the
        /// raw text. It reads the cache's value directly, bypassing the constraint readiness check
        /// in IsValued.
        /// </summary>
        public string ValueAsString(string numberFormat, CultureInfo cultureInfo)
        {
            if (_descriptor.DataTypeDescriptor is INumericDescriptor)
            {
                return ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(_parameterValueCache.TextValue, numberFormat, cultureInfo);
            }
            return _parameterValueCache.TextValue.AsString();
        }

        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            if (_descriptor.DataTypeDescriptor is INumericDescriptor)
            {
                return ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(value, numberFormat, cultureInfo);
            }
            return value.AsString();
        }

        /// <summary>
        /// The clone shares the descriptor, constraint and scheduler but gets its own cache copy
        /// and starts with no subscribers.
        /// </summary>
        public IBasicParameter Clone()
        {
            return new BasicParameter(_parameterValueCache.Clone(), _descriptor, _writeConstraint, _parameterWriteScheduler);
        }


        /// <summary>
        /// Releases this parameter's scheduler slot after the cache drops its pending write.
        /// </summary>
        public void AbortWriteRequest()
		{
			_parameterValueCache.AbortWriteRequest();
			_parameterWriteScheduler.WriteFinished(this);
		}
			
        /// <summary>
        /// Copies this parameter's value to the parameter with the same descriptor in another
        /// document. If the target is missing, the callback gets false at once. If no value is held
        /// yet, a temporary ValueUpdated handler requests a read and performs the write when the
        /// value arrives.
        /// </summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
		{
			_asychronousWriteParameter = parameterDocument.Parameter(_descriptor);
			_asychronousWriteFinished = writeFinished;
			if (_asychronousWriteParameter == null)
			{
				System.Diagnostics.Trace.WriteLine(String.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
				writeFinished(false);
				return;
			}
			if (IsValued)
			{
                ValueUpdatedForAsynchronousWrite(this);
            }
			else
			{
				ValueUpdated += ValueUpdatedForAsynchronousWrite;
				// UpdateValue does nothing without subscribers, so the handler must be attached
				// before the read is requested.
				UpdateValue();
			}
        }

        private void ValueUpdatedForAsynchronousWrite(IUpdateValue parameter)
        {
            // Passes null to the target when no value arrived.
            _asychronousWriteParameter.WriteValue(IsValued ? TextValue : null, _asychronousWriteFinished, null);
            // Removing the handler after the write was handed off may leave no subscribers, which
            // makes the cache unvalued. ClearChanges then resets HasChanges.
            ValueUpdated -= ValueUpdatedForAsynchronousWrite;
            _asychronousWriteParameter = null;
            _asychronousWriteFinished = null;
            _parameterValueCache.ClearChanges();
        }

		/// <summary>
		/// Default write priority is 1.
		/// </summary>
		public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, 1, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValue(value, writeFinished, priority, _parameterValueCache.WriteValue, writeLock);
        }

        /// <summary>
        /// Follows the same validation and scheduling path but delegates to the cache's
        /// WriteValue2.
        /// </summary>
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValue(value, writeFinished, priority, _parameterValueCache.WriteValue2, writeLock);
        }

        /// <summary>
        /// Validation runs synchronously and reports errors by throwing through FailWrite. The
        /// cache write itself runs when the scheduler invokes the delegate with its own write lock.
        /// Each completion path inside the delegate calls WriteFinished before the caller's
        /// callback.
        /// </summary>
        private void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, Action<TextValue, WriteFinishedDelegate, int, object> writeAction, object writeLock)
		{
            // Records whether scheduling was reached, which decides whether the outer catch must
            // release the slot.
            bool validated = false;
            try
            {
                if (!IsWriteable) { throw new InvalidOperationException("The parameter is not writable"); }
                if (IsWriteRestricted) { throw new InvalidOperationException("Not authorized to write"); }
                // Uses IsValidValue: the data type must parse the value and, when a constraint is
                // set, the constraint must accept it.
                if (!IsValidValue(value)) { throw new ArgumentException(String.Format("Invalid value ({0})", value)); }
                validated = true;
                _parameterWriteScheduler.ScheduleWrite(this, delegate(object newWriteLock) {
                    try
                    {
                        writeAction(value, delegate(bool succeeded) {
                            _parameterWriteScheduler.WriteFinished(this);
                            if (writeFinished != null)
                            {
                                writeFinished(succeeded);
                            }
                        }, priority, newWriteLock);
                    }
                    catch (Exception e)
                    {
                        // An exception from the cache write itself, such as a write already
                        // pending, is reported through the callback with false instead of
                        // propagating out of the scheduler.
                        _parameterWriteScheduler.WriteFinished(this);
                        System.Diagnostics.Trace.WriteLine(GetWriteFailureMessage(e), "Data Access");
                        if (writeFinished != null)
                        {
                            writeFinished(false);
                        }
                    }
				}, writeLock);
            }
            catch (Exception e)
			{
				// Also runs when validation fails before anything was scheduled; the slot is
				// released only when scheduling was reached.
				if (validated)
				{
					_parameterWriteScheduler.WriteFinished(this);
				}
				FailWrite(e);
            }
		}


		/// <summary>
		/// Logs the message, then rethrows it wrapped with the original exception as
		/// InnerException.
		/// </summary>
		private void FailWrite(Exception e)
        {
			string message = GetWriteFailureMessage(e);
            System.Diagnostics.Trace.WriteLine(message, "Data Access");
            throw new Exception(message, e);
        }

        private string GetWriteFailureMessage(Exception e)
        {
            // Hidden parameters keep their name out of logs and exception messages.
            string paramName = IsHidden ? "<HiddenParameter>" : _descriptor.Name.ToString();
            return "Write to parameter (" + paramName + ") failed: " + e.Message + ".";
        }

        public bool IsValidValue(TextValue inputValue)
        {
            if (!_descriptor.DataTypeDescriptor.CanParse(inputValue))
            {
                return false;
            }
            // With no constraint, being parseable is enough.
            if (_writeConstraint == null)
            {
                return true;
            }
            return _writeConstraint.IsValid(inputValue);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            return _descriptor.DataTypeDescriptor.IsPartialInputValid(inputValue);
        }

        public bool IsDerived
        {
            get { return false; }
        }

        /// <summary>
        /// Reads are requested only while something subscribes to ValueUpdated. Without subscribers
        /// the call returns early, and SignalValueUpdated would drop the value anyway.
        /// </summary>
        public void UpdateValue()
        {
            if (_valueUpdated == null) { return; }
            ((IUpdateValue)_parameterValueCache).UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            if (_valueUpdated == null) { return; }
            ((IUpdateValue)_parameterValueCache).UpdateValue(priority);
        }

        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }

        public TextValue TextValue
        {
            get {
                // Throws both when the cache is empty and while the write constraint is not ready.
                if (!IsValued) { throw new InvalidOperationException("Parameter is not valued"); }
                return _parameterValueCache.TextValue;
            }
        }

        public bool IsWriteable
        {
            get { return !_descriptor.IsReadOnly; }
        }

        public bool IsValued
        {
            // A value counts only once the write constraint is ready, matching ValueCacheUpdated,
            // which holds back notifications until then.
            get { return _parameterValueCache.IsValued && _writeConstraint.IsReady(); }
        }

		/// <summary>
		/// Two unvalued basic parameters count as equal, while a valued and an unvalued one never
		/// do. Otherwise the text values are compared with Equals. Parameters that are not
		/// IBasicParameter never match.
		/// </summary>
		public bool HasSameValueAs(IParameter other)
		{
			IBasicParameter otherBasic = other as IBasicParameter;
			if (otherBasic == null)
			{
				return false;
			}
			if (!IsValued)
			{
				return !otherBasic.IsValued;
			}
			if (otherBasic.IsValued)
			{
				return Equals(TextValue, otherBasic.TextValue);
			} else {
				return false;
			}
		}

		public bool IsComparableTo(IParameter otherParam)
		{
			return otherParam is IBasicParameter;
		}

        public bool IsReadRestricted
        {
            get { return _parameterValueCache.IsReadRestricted; }
		}

		public bool IsWriteRestricted
        {
            get { return _parameterValueCache.IsWriteRestricted; }
        }

        public bool IsHidden
		{
			get { return _descriptor.IsHidden; }
		}

		public bool IsWriting
		{
			get { return _parameterValueCache.IsWriting; }
        }

        /// <summary>
        /// A handler already in the list is ignored, so it is called at most once per update. A new
        /// handler is called immediately if a value is already available. Removing the last handler
        /// calls the cache's BeUnvalued.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated
		{
        	add 
			{
                if ((_valueUpdated != null) && (Array.IndexOf((_valueUpdated.GetInvocationList()), value) >= 0))
                {
                    return;
                }
                _valueUpdated += value;
                if (IsValued)
				{
					value(this);
				}
			}
        	remove
        	{
        		_valueUpdated -= value;
        		if (_valueUpdated == null)
        		{
        			BeUnvalued();
        		}
        	}
        }

        /// <summary>
        /// Uses the same duplicate check as the add accessor but does not call the handler with the
        /// current value.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if ((_valueUpdated != null) && (Array.IndexOf((_valueUpdated.GetInvocationList()), valueUpdated) >= 0))
            {
                return;
            }
            _valueUpdated += valueUpdated;
        }

        /// <summary>
        /// ValueCacheUpdated sets this from PreciseClock on each cache update, including updates
        /// held back while the constraint is not ready.
        /// </summary>
        public DateTime ValueUpdatedTime
        {
            get { return _valueUpdatedTime; }
            set { _valueUpdatedTime = value; }
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, Object user)
        {
            pollingGroup.Add(this, user);
		}

		public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, Object user)
        {
            pollingGroup.Remove(this, user);
        }

        /// <summary>
        /// Returns an empty array when unvalued or when the descriptor does not support text
        /// search.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            if (IsValued && _descriptor.SupportsTextSearch)
            {
                return TextValue.GetMatches(regex);
            }
            return new string[] { };
        }


        #region Modifiable Support
        public bool HasChanges
        {
            get { return _parameterValueCache.HasChanges; }
        }

        /// <summary>
        /// The cache holds a single SignalChanged while there is at least one subscriber, so each
        /// cache change calls _changed once.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add
            {
               bool hadNoHandlers = _changed == null;
               _changed += value;
               // The second check matters when a null handler is added: the list stays empty, so
               // the cache is not hooked.
               if (hadNoHandlers && _changed != null)
                  _parameterValueCache.Changed += SignalChanged;
            }

            remove
            {
               bool hadHandlers = _changed != null;
               _changed -= value;
               if (hadHandlers && _changed == null)
                  _parameterValueCache.Changed -= SignalChanged;
            }
        }

        private void SignalChanged()
        {
            if (_changed != null)
            {
                _changed(this);
            }
        }
        #endregion


        #region Numeric Support
        /// <summary>
        /// Steps the current value up by the given percentage through the numeric descriptor. If
        /// the constraint rejects the result, the constraint's Maximum is returned instead,
        /// formatted the same way. The cache is read directly, so constraint readiness is not
        /// checked.
        /// </summary>
        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            TextValue textValue = _parameterValueCache.TextValue;
            VerifyArgumentToNumericOperation(textValue);
            string incrementedValue =
                DataTypeAsNumeric.Increment(textValue, numberFormat, cultureInfo, incrementPercentage);
            if (!_writeConstraint.IsValid(new TextValue(incrementedValue, cultureInfo)))
            {
                return (_descriptor.DataTypeDescriptor as INumericDescriptor).Format(_writeConstraint.Maximum, numberFormat, cultureInfo);
            }
            return incrementedValue;
        }

        /// <summary>
        /// Mirrors GetIncrementedValue, falling back to the constraint's Minimum.
        /// </summary>
        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            TextValue textValue = _parameterValueCache.TextValue;
            VerifyArgumentToNumericOperation(textValue);
            string translatedValue = DataTypeAsNumeric.Decrement(
                textValue, numberFormat, cultureInfo, decrementPercentage);
            if (!_writeConstraint.IsValid(new TextValue(translatedValue, cultureInfo)))
            {
                return (_descriptor.DataTypeDescriptor as INumericDescriptor).Format(_writeConstraint.Minimum, numberFormat, cultureInfo);
            }
            return translatedValue;
        }

        /// <summary>
        /// Unlike increment and decrement, this result and the other arithmetic results below are
        /// not checked against the write constraint.
        /// </summary>
        public string GetAddedValue(TextValue addValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue textValue = _parameterValueCache.TextValue;
            VerifyArgumentToNumericOperation(textValue);
            return DataTypeAsNumeric.Add(textValue, numberFormat, cultureInfo, addValue);
        }

        public string GetSubtractedValue(TextValue subtractValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue textValue = _parameterValueCache.TextValue;
            VerifyArgumentToNumericOperation(textValue);
            return DataTypeAsNumeric.Subtract(textValue, numberFormat, cultureInfo, subtractValue);
        }

        public string GetMultipliedValue(TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue textValue = _parameterValueCache.TextValue;
            VerifyArgumentToNumericOperation(textValue);
            return DataTypeAsNumeric.Multiply(textValue, numberFormat, cultureInfo, multiplyValue);
        }

        public string GetDividedValue(TextValue divideValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue textValue = _parameterValueCache.TextValue;
            VerifyArgumentToNumericOperation(textValue);
            return DataTypeAsNumeric.Divide(textValue, numberFormat, cultureInfo, divideValue);
        }

		/// <summary>
		/// Throws for non-numeric data types, so numeric operations fail before any arithmetic.
		/// </summary>
		private INumericDescriptor DataTypeAsNumeric
		{
			get
			{
				INumericDescriptor dataTypeDescriptor = _descriptor.DataTypeDescriptor as INumericDescriptor;
				if (dataTypeDescriptor == null)
				{
					throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
				}
				return dataTypeDescriptor;
			}
		}

        /// <summary>
        /// Checks the current value, not the operand.
        /// </summary>
        private void VerifyArgumentToNumericOperation(TextValue value)
        {
            if (value == null || !value.IsNumeric)
            {
                throw new InvalidOperationException("Can't perform operation on non-numeric value.");
            }
        }
        #endregion

		/// <summary>
		/// Timestamps every update. When the constraint is not ready, the notification waits for
		/// WriteConstraintReady, and removing before adding keeps a single subscription however
		/// many updates arrive first.
		/// </summary>
		private void ValueCacheUpdated(IUpdateValue updateValue)
		{
            _valueUpdatedTime = PreciseClock.Now;
            if (_writeConstraint.IsReady())
			{
				SignalValueUpdated();
			} else {
                _writeConstraint.WriteConstraintReady -= OnWriteConstraintReady;
                _writeConstraint.WriteConstraintReady += OnWriteConstraintReady;
			}
        }

		/// <summary>
		/// With no subscribers left, the arriving value is discarded and the cache is made
		/// unvalued.
		/// </summary>
		private void SignalValueUpdated()
		{
			if (_valueUpdated != null)
			{
				_valueUpdated(this);
			} else {
				BeUnvalued();
			}
		}

        private void BeUnvalued()
        {
            _parameterValueCache.BeUnvalued();
        }

        /// <summary>
        /// The handler stays subscribed after firing; the remove-then-add in ValueCacheUpdated
        /// keeps it from piling up.
        /// </summary>
        private bool OnWriteConstraintReady()
		{
			SignalValueUpdated();
			return true;
		}

		/// <summary>
		/// String types get a StringWriteConstraint. Other types get a range constraint only when
		/// both Maximum and Minimum are set, and otherwise the no-op singleton. For example, a
		/// descriptor with Maximum set but Minimum null gets no range check.
		/// </summary>
		public static IWriteConstraint CreateWriteConstraint(IParameterDocument paramDocument, ParameterDescriptor descriptor)
		{
            if (descriptor.DataTypeDescriptor is StringDescriptor)
            {
                return new StringWriteConstraint((StringDescriptor)descriptor.DataTypeDescriptor);
            }
            if ((descriptor.Maximum == null) || (descriptor.Minimum == null))
            {
                return NullWriteConstraint.SINGLETON;
            } else {
                return new RangeWriteConstraint(descriptor, paramDocument);
            }
        }
	}
}
