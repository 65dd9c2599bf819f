using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.DataSerialization;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// Encapsulates a array paramter which an array of Protocol Values.
	/// </summary>
	/// <remarks>
	/// This object does not execute any connection related work . Its primary duty is to serve as a element level higher layer interface to an
	/// array parameter.
	/// </remarks>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public partial class ArrayParameter : IArrayParameter, ISerializable
	{
		#region Class variables

		/// <summary>
		/// The data access descriptor of the array cast as a ParameterDescriptor
		/// </summary>
		[JsonProperty(PropertyName = "Descriptor")]
		private readonly ParameterDescriptor _descriptor;
		private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;
		private readonly Queue<ArrayWrite> _deferredWrites = new Queue<ArrayWrite>();
		private ParameterWriteScheduler _parameterWriteScheduler;
		private bool _isDisposed;
		private Action<IUpdateValue> _valueUpdated;
		private Action<IParameter> _changed;
		private DateTime _valueUpdatedTime = DateTime.MinValue;

		/// <summary>
		/// This is the heart of the class. This item stores the protocol values. Any state stored here is serializable.
		/// </summary>
		[JsonProperty(PropertyName = "ArrayParameterValueCache")]
		private IArrayParameterValueCache _arrayParameterValueCache;
		private ArrayWrite _currentWrite;
		private IArrayParameter _asychronousWriteParameter;
		private WriteFinishedDelegate _asychronousWriteFinished;

		#endregion

		#region Constructors

		/// <summary>
		/// Construct an Array parameter.
		/// </summary>
		/// <param name="arrayParameterValueCache">The base array we are encapsulating.  This is the object that is shared between different applications.  It takes care
		/// 				of the details of the protocol and storing the data.</param>
		/// <param name="descriptor">The Descriptor of the discrete set for this parameter</param>
		/// <param name="paramDocument"></param>
		public ArrayParameter( IArrayParameterValueCache arrayParameterValueCache, ParameterDescriptor descriptor, IParameterDocument paramDocument )
		{
			_arrayParameterValueCache = arrayParameterValueCache;
			_arrayParameterValueCache.ValueUpdated += ValueCacheUpdated;
			_descriptor = descriptor;
			_writeConstraint = BasicParameter.CreateWriteConstraint(paramDocument, _descriptor);
			_parameterWriteScheduler = paramDocument.ParameterWriteScheduler;
			if (_arrayParameterValueCache.Session != null) _arrayParameterValueCache.Session.Reconnecting += SessionReconnecting;

		}

		/// <summary>
		/// This is needed by serialization. The properties are set elsewhere.
		/// </summary>
		[JsonConstructor]
		public ArrayParameter() {}

		/// <summary>
		/// Called by Protocol when a parameter is being destroyed
		/// </summary>
		public void Dispose()
		{
      // Reads and writes are aborted before the disposed flag is set, since members that check the
      // flag would otherwise throw during the teardown.
      _arrayParameterValueCache.AbortReadRequest();
      AbortWriteRequest();
      _arrayParameterValueCache.ValueUpdated -= ValueCacheUpdated;
      if (_arrayParameterValueCache.Session != null) _arrayParameterValueCache.Session.Reconnecting -= SessionReconnecting;
      _isDisposed = true;
		}

		#endregion

		#region Serialization/persistence
		/// <summary>
		/// Constructor required by Serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ArrayParameter(SerializationInfo info, StreamingContext context)
		{
			_arrayParameterValueCache = (IArrayParameterValueCache)info.GetValue("_arrayParameterValueCache", typeof(IArrayParameterValueCache));
			_descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
		}

		/// <summary>
		/// Required by serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_arrayParameterValueCache", _arrayParameterValueCache);
			info.AddValue("_descriptor", _descriptor);
		}

		/// <summary>
		/// Call back method called after deserialized.
		/// </summary>
		/// <param name="context"></param>
		[OnDeserialized]
		public void Deserialized(StreamingContext context)
		{
			_arrayParameterValueCache.ValueUpdated += ValueCacheUpdated;
			// The deserialization context must be a DocumentSerializationContext holding an
			// IParameterDocument under this key. Otherwise the cast throws or the dereference
			// fails.
			IParameterDocument paramDocument = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, "IParameterDocument");
			// The constraint is built from the retrieved document, as in the main constructor.
			_writeConstraint = BasicParameter.CreateWriteConstraint(paramDocument, _descriptor);
			_parameterWriteScheduler = paramDocument.ParameterWriteScheduler;
		}

		#endregion

		#region Public methods

		private TextValue CachedValue
		{
			get
			{
				return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.TextValue, null, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The data access descriptor of the array cast as a ParameterDescriptor
		/// </summary>
		public ParameterDescriptor Descriptor
		{
			get { return _descriptor; }
		}

		/// <summary>
		/// The number of elements in the array.
		/// </summary>
		public int Size
		{
			get
			{
				return ArrayDescriptor.Size;
			}
		}

		/// <summary>
		/// Tells you if this parameter is supposed to be visible.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				return this._descriptor.IsHidden;
			}
		}
		/// <summary>
		/// The engineering units of the value.
		/// </summary>
		public string Units
		{
			get
			{
				return _descriptor.Units;
			}
			set
			{
				_descriptor.Units = value;
			}
		}


		/// <summary>
		/// Performs a lookup on assuming each element of the array, when the array is sorted in ascending order, is the left hand side of an implied interval and that lhs0 = -inifinity and
		/// lhsn+1=+inifinity.  So lhs0 is -infinity, lhs1 = array[0], lhs2 = array[1], etc, and lhsn+1 is +infinity.  If isInclusive is set to true, the lookup will be determined to
		/// be inclusive in that value == lhsn in this lookup.  In other words, if we have the array
		/// -100, 0, 100  and setting isInclusive to true... this lookup function will return 1 for the value 0. 
		/// </summary>
		/// <param name="value">The value to lookup</param>
		/// <param name="isInclusive">IsInclusive has the meaning describedd in the function description.</param>
		/// <returns>The index of the current sorted value.</returns>
		public int AscendingLookup(TextValue value, bool isInclusive)
		{
			// Elements are assumed sorted ascending, so the first element at or above the value
			// gives the interval index. For example with -100, 0, 100 and the value 0, inclusive
			// returns 1 and exclusive returns 2. A value above every element returns Size.
			for (uint i = 0; i < Size; i++)
			{
				if (isInclusive)
				{
					if (NumericDescriptor.Compare(CachedElementValue(i), value) >= 0) return (int)i;
				}
				else
				{
					if (NumericDescriptor.Compare(CachedElementValue(i), value) > 0) return (int)i;
				}
			}
			return Size;
		}

		///<summary>
		/// The Text value of the parameter.  If this value is accessed while the paramter IsValued is false, an
		/// InvalidOperationException will be thrown.
		///</summary>
		/// <exception cref="System.InvalidOperationException">Raised when this parameter has no value</exception>
		public TextValue TextValue
		{
			get
			{
				if (!IsValued) throw new InvalidOperationException("Parameter is not valued");
				return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.TextValue, null, CultureInfo.InvariantCulture);
			}
			set
			{
          _arrayParameterValueCache.TextValue = ArrayDescriptor.UserToDevice(value);
			}
		}

		/// <summary>
		/// The Name of the array parameter.
		/// </summary>
		public ParameterName Name
		{
			get
			{
				return _descriptor.Name;
			}
		}
		/// <summary>
		/// The session through which this array can talk to the protocol.
		/// </summary>
		public ISession Session
		{
			get
			{
				return _arrayParameterValueCache.Session;
			}
			set
			{
				// Moves the reconnect handler from the old session to the new one. Any in-flight
				// or queued writes are then dropped and the scheduler released, because they
				// belonged to the previous session.
				ISession session = _arrayParameterValueCache.Session;
				if (session != null) session.Reconnecting -= SessionReconnecting;
				session = value;
				if (session != null) session.Reconnecting += SessionReconnecting;

				_arrayParameterValueCache.Session = session;
				_currentWrite = null;
				_deferredWrites.Clear();
				_parameterWriteScheduler.WriteFinished(this);
			}
		}

		/// <summary>
		/// A value that indicates if the values for this array are restricted to be monotonically increasing.
		/// </summary>
		public bool IsMonotonicRestricted
		{
			get
			{
				return ArrayDescriptor.IsMonotonicRestricted;
			}
		}

		/// <summary>
		/// Identifies whether the parameter can only be read when initialized.
		/// </summary>
		public bool IsReadRestricted
		{
			get { return (_arrayParameterValueCache.IsReadRestricted); }
		}

		/// <summary>
		/// Identifies whether the parameter can only be written when the device is reset to configure state.
		/// </summary>
		public bool IsWriteRestricted
		{
			get
			{
				return (_arrayParameterValueCache.IsWriteRestricted);
			}
		}


		/// <summary>
		/// Write restriction string, human readable version of write restrictions set using a scripting file
		/// </summary>
		public string WriteConstraintString
		{
			get
			{
				if (_isDisposed) throw new ObjectDisposedException(GetType().ToString());
				if (_writeConstraint == null) return string.Empty;
				return _writeConstraint.ToString();
			}
		}

		/// <summary>
		/// The time the value was last updated.
		/// </summary>
		public DateTime ValueUpdatedTime
		{
			get
			{
				return _valueUpdatedTime;
			}
			set
			{
				_valueUpdatedTime = value;
			}
		}

		/// <summary>
		/// Identifies whether this parameter has a value.
		/// </summary>
		public bool IsValued
		{
			get
			{
				return _arrayParameterValueCache.IsValued;
			}
		}

		/// <summary>
		/// Returns a boolean indicating whether the given IParameter has the same value as this ArrayParameter.  "Value" includes
		/// both its TextValue, ValueUpdatedTime, and other update data.
		/// </summary>
		/// <param name="other">Another IParameter to compare to</param>
		/// <returns>Whether the other IParameter has the same value as this IParameter</returns>
		public bool HasSameValueAs(IParameter other)
		{
			IArrayParameter p = other as IArrayParameter;
			if (p == null)
				return false;

			if (!IsValued)
				return !p.IsValued;

			return p.IsValued && object.Equals(TextValue, p.TextValue);
		}

		/// <summary>
		/// This function indicates wether this parameter's value is directly comparable to another parameter's value.
		/// </summary>
		/// <para>A relational IParameter komparator should only be used to compare two values directly if it returns
		/// true, or if the IParameters have identical data types.</para>
		/// <param name="otherParam">The parameter to compare against</param>
		/// <returns>A boolean indicating if the value of this object can be directly compared to the value of the 
		/// parameter passed into the function.</returns>
		public bool IsComparableTo( IParameter otherParam )
		{
			if( otherParam is IArrayParameter )
			{
				return Size.Equals(((IArrayParameter)otherParam).Size);
			}
			return false;
		}

		/// <summary>
		/// Whether the parameter is something that can be written by a user.
		/// </summary>
		public bool IsWriteable
		{
			get
			{
				return !_descriptor.IsReadOnly;
			}
		}

		 /// <summary>
		/// Indicates if a write is currently in process.
		/// </summary>
		public bool IsWriting
		{
			get
			{
				// Queued writes count as writing even when the cache has no request in flight.
				return _arrayParameterValueCache.IsWriting || _deferredWrites.Count > 0;
			}
		}

		/// <summary>
		/// A reconnect abandons queued writes without calling their finished callbacks, and frees
		/// the scheduler slot so other writes can proceed.
		/// </summary>
		private void SessionReconnecting(ISession session)
		{
			_currentWrite = null;
			_deferredWrites.Clear();
			_parameterWriteScheduler.WriteFinished(this);
		}

		/// <summary>
		/// Aborts an outstanding write request
		/// </summary>
		public void AbortWriteRequest()
		{
			// Cancels the write in the cache first, then drops local state. Queued writes get no
			// completion callback.
			_arrayParameterValueCache.AbortWriteRequest();
			_currentWrite = null;
			_deferredWrites.Clear();
			_parameterWriteScheduler.WriteFinished(this);
		}


		/// <summary>
		/// Indicates whether the given TextValue will be accepted as a potential value on the given index, taking restrictions into account (such as preset constraints and arting dependencies).
		/// </summary>
		/// <param name="valueIndex">The array index that the given value will be assigned to.</param>
		/// <param name="inputValue">The potential new value for the given index of the TextArrayValue.</param>
		/// <returns>Whether or not the new value is valid.</returns>
		public bool IsValidValue(uint valueIndex, TextValue inputValue)
		{
			if (!_descriptor.CanParse(inputValue)) return false;
			return BuildWriteConstraint(valueIndex, CachedValue).IsValid(inputValue);
		}

		/// <summary>
		/// Indicates whether the given TextValue array subrange will be accepted on the given index, taking restrictions into account (such as preset constraints and arting dependencies).
		/// </summary>
		/// <param name="beginIndex">The array index that the first value will be assigned to.</param>
		/// <param name="inputValue">The potential new TextValue array to write to the parameter.</param>
		/// <returns>Whether or not the new value is valid.</returns>
		private bool IsValidValue(uint beginIndex, TextValue[] inputValue)
		{
			// Neighbour limits are taken from the array as it would look after the whole subrange
			// is applied, so several adjacent values can move together without each being checked
			// against stale neighbours.
			TextValue newValue = new TextValue(GetProposedNewArrayValues(beginIndex, inputValue));
			for (uint i = 0; i < inputValue.Length; i++)
			{
				if (!_descriptor.CanParse(inputValue[i])) return false;
				if (!BuildWriteConstraint(beginIndex + i, newValue).IsValid(inputValue[i])) return false;
			}
			return true;
		}

		private TextValue[] GetProposedNewArrayValues(uint beginIndex, TextValue[] newValues)
		{
			if (!IsValued)
			{
				// Without a cached value there is nothing to merge a partial write into, so only a
				// full-length write starting at index 0 is accepted.
				if (beginIndex != 0 || newValues.Length != ArrayDescriptor.Size) throw new InvalidOperationException("Cannot write a partial value to a unvalued array");
				return newValues;
			}
			// Copies the cached elements so the merge below never changes the cache. Indices past
			// the array size would throw here, since no bounds check is made.
			TextValue[] proposedNewValue = new TextValue(CachedValue.Elements).Elements;
			uint n = beginIndex;
			for (uint i = 0; i < newValues.Length; i++)
			{
				proposedNewValue[n] = newValues[i];
				n++;
			}
			return proposedNewValue;
		}

		/// <summary>
		/// Indicates whether the given TextValue will be accepted as a potential value of the array, taking restrictions into account (such as preset constraints and arting dependencies).
		/// </summary>
		/// <param name="inputValue">The potential new value for the given index of the TextArrayValue.</param>
		/// <returns>Whether or not the new value is valid.</returns>
		public bool IsValidPartialValue(TextValue inputValue)
		{
			return _descriptor.IsPartialInputValid(inputValue);
		}

		/// <summary>
		/// Export the parameter data using the formatter.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="numberFormat"></param>
		/// <param name="cultureInfo"></param>
		public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
		{
			formatter.RenderArrayParameter(Name, FormattedValues(numberFormat, cultureInfo), Units);
		}

		/// <summary> Create an array of string values formatted as directed.</summary>
		/// <param name="numberFormat"> Number format string.</param>
		/// <param name="cultureInfo">  Info about the culture.</param>
		/// <returns>   An array of string. </returns>
		public string[] FormattedValues(string numberFormat, CultureInfo cultureInfo)
		{
			string[] formattedValues = new string[Size];
			for (uint i = 0; i < formattedValues.Length; i++)
			{
				formattedValues[i] = GetValue(i, numberFormat, cultureInfo);
			}
			return formattedValues;
		}

		/// <summary>
		/// Returns the current representation of the parameter's value as a string.
		/// </summary>
		/// <param name="valueIndex">Index to read.</param>
		/// <param name="numberFormat">Format string used to format the value.</param>
		/// <param name="cultureInfo">Culture info used to determine the decimal and thousands separator when formatting.</param>
		public string GetValue(uint valueIndex, string numberFormat, CultureInfo cultureInfo)
		{
      return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.GetElementValue(valueIndex), numberFormat, cultureInfo).AsString();
		}


		/// <summary>
		/// Raised every time the ArrayParameter is updated (either initialized or changed).
		/// Does not make sure the event is synchronized with the UI thread, you must do that
		/// from within the event handler.
		/// </summary>
		/// <requirement nameref="UR_PARAM_CHANGE_PULL"/>
		public event Action<IUpdateValue> ValueUpdated
		{
			// A handler that is already subscribed is ignored, so it is never invoked twice. A new
			// subscriber to an already valued parameter is called at once with the current value.
			add
			{
				if (_valueUpdated != null)
				{
					if (Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
						return;
				}
				_valueUpdated += value;
				if ( IsValued )
					value( this );
			}
			remove
			{
				_valueUpdated -= value;
				// When the last subscriber leaves, the cached value is dropped and any pending
				// read cancelled, so nothing keeps polling for an unobserved value.
				if (_valueUpdated == null) BeUnvalued();
			}
		}

		/// <summary>
		/// Subscribe to the ValueUpdated event, without an immediate call back to the subscriber.
		/// </summary>
		public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
		{
			if (_valueUpdated != null)
			{
				if (Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
					return;
			}
			_valueUpdated += valueUpdated;
		}

		/// <summary>
		/// Adds to the specified polling group identifying the given user as the use that added it.
		/// User must be added here as well as through the polling group.  The user is available via the Users property for
		/// derived classes.
		/// </summary>
		/// <param name="pollingGroup">The polling group to add to</param>
		/// <param name="user">The user to add</param>
		public void AddToPollingGroup( IParameterPollingGroup pollingGroup, object user )
		{
			pollingGroup.Add( this, user );
		}

		/// <summary>
		/// Remove from the specified polling group identifying the given user as the use that removed it.
		/// User must be removed here as well as through the polling group.
		/// </summary>
		/// <param name="pollingGroup">The polling group to remove from</param>
		/// <param name="user">The user to remove</param>
		public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
		{
			pollingGroup.Remove( this, user );
		}

		#endregion

		#region Private methods

		private void IndicateValueUpdated()
		{
			// With no subscribers, an arriving value is discarded immediately, so the parameter
			// stays unvalued until someone listens.
			if (_valueUpdated != null)
        _valueUpdated(this);
			else
				BeUnvalued();
		}

		private void BeUnvalued()
		{
			_arrayParameterValueCache.BeUnvalued();
			_arrayParameterValueCache.AbortReadRequest();
		}

		private void ValueCacheUpdated(IUpdateValue updateValue)
		{
			_valueUpdatedTime = DateTime.Now;
			IndicateValueUpdated();
		}

		#endregion

		#region Updating


		/// <summary>
    /// Update the parameter value: if the Session is open and the parameter has not been set to immediate update, will retrieve 
    /// any immediate values from the protocol immediately and create a polling request for 
		/// non-updated values. Otherwise, returns the values from the most previous read.  Requests with this method will be scheduled on the current threads
		/// priority.
		/// </summary>
		/// <exception cref="ArgumentException">One or more of the requested update parameters are not recognized</exception>
		public void UpdateValue()
		{
			if (_isDisposed)
				throw new ObjectDisposedException(GetType().ToString());
			_arrayParameterValueCache.UpdateValue();
		}

		/// <summary>
    /// Update the parameter value with Priority: if the Session is open and the parameter has not been set to immediate update, will retrieve 
    /// any immediate values from the protocol immediately and create a polling request for 
    /// non-updated values. Otherwise, returns the values from the most previous read.  Requests with this method will be scheduled based
    /// on the priority given to the function class.
    /// </summary>
    /// <exception cref="ArgumentException">One or more of the requested update parameters are not recognized</exception>
    /// <param name="priority"></param>
		public void UpdateValue(int priority )
		{
			// This priority overload does nothing without subscribers, unlike the parameterless
			// overload, which always requests a read.
			if (_valueUpdated == null)
				return;
      _arrayParameterValueCache.UpdateValue(priority);
		}

		private bool WritesOverlap(uint beginIndex, TextValue[] newValues)
		{
			foreach (ArrayWrite pendingWrite in _deferredWrites)
			{
				if (pendingWrite.Overlaps(beginIndex, newValues)) return true;
			}
			return false;
		}

		private void TraceInvalidValues(TextValue[] invalidValues)
		{
			try
			{
				StringBuilder builder = new StringBuilder();
				foreach (TextValue value in invalidValues)
				{
					builder.Append(value.ToString());
					builder.Append(", ");
				}
				// This drops the trailing ", ". With no values the length arithmetic throws, and
				// the catch swallows it so the trace never disrupts the write.
				Trace.WriteLine(String.Format("Invalid array parameter values being written for {0}. Values requested: {1}", Name.DisplayName, builder.ToString(0, builder.Length - 2)));
			}
			catch { }
		}

		/// <summary>
		/// Write this array to the parameter database, may only be used with valued arrays
		/// </summary>
		/// <param name="parameterDocument">Document which contains the parameter to write to</param>
		/// <param name="writeFinished">Function to call with the results</param>
		public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
		{
			// Only one asynchronous copy may be in progress, because the target and callback are
			// held in single fields and a second call overwrites them.
			_asychronousWriteParameter = parameterDocument.GetArrayParameter(_descriptor.Name);
			_asychronousWriteFinished = writeFinished;
			if (_asychronousWriteParameter == null)
			{
				Trace.WriteLine(String.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
				writeFinished(false);
				return;
			}

			if (IsValued)
			{
				ValueUpdatedForAsynchronousWrite(this);
			}
			else
			{
				// Not valued yet: the write is deferred until a read arrives. The handler removes
				// itself after the first call, so the copy happens only once.
				ValueUpdated += ValueUpdatedForAsynchronousWrite;
				UpdateValue();
			}
		}

		private void ValueUpdatedForAsynchronousWrite(IUpdateValue parameter)
		{
			// By the time the update arrives the value may have been dropped again, in which case
			// null values are passed on.
			TextValue[] values = IsValued ? TextValue.Elements : null;
			_asychronousWriteParameter.WriteValues(0, values, _asychronousWriteFinished);
			ValueUpdated -= ValueUpdatedForAsynchronousWrite;
			_asychronousWriteParameter = null;
			_asychronousWriteFinished = null;
			// After the copy is handed to the target, local pending changes are marked as cleared.
			_arrayParameterValueCache.ClearChanges();
		}

		/// <summary>
		/// Function to write a subrange of the parameter.  Function is buffered to allow multiple threads to concurrently make requests.
		/// Only the latest value for an index is seen in the case of overlap.
		/// </summary>
		/// <param name="beginIndex">Value index of the first value to set.</param>
		/// <param name="newValues">values to set</param>
		/// <param name="writeFinished">Function to call when the write is finished</param>
		/// <param name="writeLock">Lock for the session which is locked while writes are in the pipeline</param>
		public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, object writeLock = null)
		{
			WriteValues(beginIndex, newValues, writeFinished, _arrayParameterValueCache.WriteValues, 1, writeLock);
		}

		/// <summary>
    /// Function to write a subrange of the parameter with setting the priority.  
    /// Function is buffered to allow multiple threads to concurrently make requests.
		/// Only the latest value for an index is seen in the case of overlap.
		/// </summary>
		/// <param name="beginIndex">Value index of the first value to set.</param>
		/// <param name="newValues">values to set</param>
		/// <param name="writeFinished">Function to call when the write is finished</param>
    /// <param name="priority"></param>
    /// <param name="writeLock">Lock for the session which is locked while writes are in the pipeline</param>
		public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
		{
      WriteValues(beginIndex, newValues, writeFinished, _arrayParameterValueCache.WriteValues2, priority, writeLock);
		}

		/// <summary>
		/// Runs when each queued write completes. A failure drops every queued write, because later
		/// writes may depend on this one. After the caller is notified, the next queued write
		/// starts under the same lock; only when the queue is empty is the scheduler told this
		/// parameter is idle.
		/// </summary>
		private void WriteFinished(ArrayWrite write, object writeLock)
		{
			if (write.Succeeded)
				_valueUpdatedTime = DateTime.Now;
			else
				_deferredWrites.Clear();
			write.IndicateFinished();
			// Because the queue is drained here one item at a time, only one write is ever in
			// flight for this parameter.
			if (_deferredWrites.Count > 0)
			{
				_currentWrite = _deferredWrites.Dequeue();
				_currentWrite.Begin(WriteFinished, writeLock);
				return;
			}
			_currentWrite = null;
			_parameterWriteScheduler.WriteFinished(this);
		}

    /// <summary>
    /// Write restriction string to the specified culture and format
    /// </summary>
    public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
		{
			if (_isDisposed)
				throw new ObjectDisposedException(GetType().ToString());

			if (_writeConstraint == null)
        return string.Empty;

      return _writeConstraint.ToString(numberFormat, cultureInfo);
		}

    /// <summary>
    /// Retirn the write restriction at the specified index
    /// </summary>
    public string GetWriteConstraintString(uint valueIndex, string numberFormat, CultureInfo cultureInfo)
		{
			if (_isDisposed)
				throw new ObjectDisposedException(GetType().ToString());

			return BuildWriteConstraint(valueIndex, CachedValue).ToString(numberFormat, cultureInfo);
		}

    /// <summary>
    /// Return the write restriction object at the specified index
    /// </summary>
    public IWriteConstraint GetWriteConstraint(uint valueIndex)
		{
			return BuildWriteConstraint(valueIndex, CachedValue);
		}

		/// <summary>
		/// Builds the limits for one element. For monotonic arrays the limits come from the
		/// neighbours in the given array, so the caller chooses whether those are the cached values
		/// or the proposed values after a multi-element write.
		/// </summary>
		private IWriteConstraint BuildWriteConstraint(uint valueIndex, TextValue proposedChangedValue)
		{
			if (IsMonotonicRestricted)
			{
				RangeLimitDescriptor minLimit;
				// A null element in the proposed array, or the first slot, falls back to the
				// configured minimum instead of the left neighbour. This cast assumes the write
				// constraint is a RangeWriteConstraint whenever the array is monotonic restricted.
				if (valueIndex == 0 || proposedChangedValue[valueIndex] == null)
				{
					minLimit = new RangeLimitDescriptor(true, ((RangeWriteConstraint) _writeConstraint).Minimum);
				}
				else
				{
					// The bound is exclusive (false), so the new value must be strictly greater
					// than the left neighbour. For example with neighbours 10 and 30, index 1
					// accepts values between 10 and 30 but not 10 or 30 themselves.
					minLimit = new RangeLimitDescriptor(false, proposedChangedValue[valueIndex-1]);
				}
				RangeLimitDescriptor maxLimit;
				// The last slot, or a null proposed element, is capped by the configured maximum;
				// otherwise the right neighbour is an exclusive upper bound.
				if (valueIndex == ArrayDescriptor.Size - 1 || proposedChangedValue[valueIndex] == null)
				{
					maxLimit = new RangeLimitDescriptor(true, ((RangeWriteConstraint)_writeConstraint).Maximum);
				}
				else
				{
					maxLimit = new RangeLimitDescriptor(false, proposedChangedValue[valueIndex+1]);
				}
				return new RangeWriteConstraint(minLimit, maxLimit, NumericDescriptor, null);
			}
      return _writeConstraint;
    }


    /// <summary>
    /// Property to determine if the given array parameter is one or more unique parameters tied together as an array
    /// </summary>
    public bool IsMultiParameterArray
    {
      get { return _arrayParameterValueCache.IsMultiParameterArray; }
    }

		/// <summary>
		/// Return an array of indexes where the two arrays differ.  This function assumes that both arrays are the same length.
		/// </summary>
		public int[] GetDifferenceIndexes(IArrayParameter otherArray)
		{
			// Null, not an empty array, means one side has no value. Equal arrays give an empty
			// result.
			if (!IsValued || !otherArray.IsValued) return null;
			TextValue myArray = TextValue;
			TextValue otherValue = otherArray.TextValue;
			List<int> differenceIndexes = new List<int>();
			for (int i = 0; i < myArray.ElementCount; i++)
			{
				if (!myArray[i].Equals(otherValue[i])) differenceIndexes.Add(i);
			}
			return differenceIndexes.ToArray();
		}

		/// <summary>
		/// Adds the specified TextValue to the array element at the specified index and returns the results as a string.
		/// </summary>
		/// <param name="valueIndex"></param>
		/// <param name="addValue"></param>
		/// <param name="numberFormat"></param>
		/// <param name="cultureInfo"></param>
		/// <returns></returns>
		public string GetAddedValue(uint valueIndex, TextValue addValue, string numberFormat, CultureInfo cultureInfo)
		{
			return NumericDescriptor.Add(CachedElementValue(valueIndex), numberFormat, cultureInfo, addValue);
		}

		/// <summary>
		/// Subtract the specified TextValue from the array element at the specified index and returns the results as a string.
		/// </summary>
		/// <param name="valueIndex"></param>
		/// <param name="subtractValue"></param>
		/// <param name="numberFormat"></param>
		/// <param name="cultureInfo"></param>
		/// <returns></returns>
		public string GetSubtractedValue(uint valueIndex, TextValue subtractValue, string numberFormat, CultureInfo cultureInfo)
		{
			return NumericDescriptor.Subtract(CachedElementValue(valueIndex), numberFormat, cultureInfo, subtractValue);
		}

		/// <summary>
		/// Multiplies the array element at the specified index by the specified TextValue and returns the results as a string.
		/// </summary>
		/// <param name="valueIndex"></param>
		/// <param name="multiplyValue"></param>
		/// <param name="numberFormat"></param>
		/// <param name="cultureInfo"></param>
		/// <returns></returns>
		public string GetMultipliedValue(uint valueIndex, TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo)
		{
			return NumericDescriptor.Multiply(CachedElementValue(valueIndex), numberFormat, cultureInfo, multiplyValue);
		}

		/// <summary>
		/// Divides the array element at the specified index by the specified TextValue and returns the results as a string.
		/// </summary>
		/// <param name="valueIndex"></param>
		/// <param name="divideValue"></param>
		/// <param name="numberFormat"></param>
		/// <param name="cultureInfo"></param>
		/// <returns></returns>
		public string GetDividedValue(uint valueIndex, TextValue divideValue, string numberFormat, CultureInfo cultureInfo)
		{
			return NumericDescriptor.Divide(CachedElementValue(valueIndex), numberFormat, cultureInfo, divideValue);
		}

		private TextValue CachedElementValue(uint index)
		{
			return ArrayDescriptor.DeviceToUser(_arrayParameterValueCache.TextValue[index], null, CultureInfo.InvariantCulture);
		}

		private INumericDescriptor NumericDescriptor
		{
			get
			{
				return (INumericDescriptor)_descriptor.DataTypeDescriptor;
			}
		}

    /// <summary>
    /// Get the has code for this object
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

		private IArrayDescriptor ArrayDescriptor
		{
			get
			{
				return (IArrayDescriptor)_descriptor.DataTypeDescriptor;
			}
		}
		/// <summary>
		/// NOT SUPPORTED FOR ARRAYS!
		/// </summary>
		public string[] GetMatchingValues(Regex regex)
		{
			return new string[0];
		}

		/// <summary>
		/// Indicates if there is a change pending upload to the device for this parameter that has not been transmitted.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				return _arrayParameterValueCache.HasChanges;
			}
		}

		/// <summary>
    /// Raised every time the an element of the ArrayParameter changes.
    /// Does not make sure the event is synchronized with the UI thread, you must do that
    /// from within the event handler.
 		/// </summary>
		public event Action<IParameter> Changed
		{
      add
			{
      bool wasEmpty = _changed == null;
      _changed += value;
				if (wasEmpty && _changed != null) _arrayParameterValueCache.Changed += SignalChanged;
      }
      remove
			{
				_changed -= value;
				if (_changed == null) _arrayParameterValueCache.Changed -= SignalChanged;
			}
		}

		private void SignalChanged()
		{
			if (_changed != null) _changed(this);
		}

		#endregion

    /// <summary>
    /// If Begin throws, the scheduler is released and the failure path of WriteFinished still runs.
    /// That clears the queue and notifies the caller with Succeeded left false.
    /// </summary>
    private void BeginCurrentWrite(object newWriteLock)
    {
      try
      {
        _currentWrite.Begin(WriteFinished, newWriteLock);
      }
      catch (Exception e)
      {
        _parameterWriteScheduler.WriteFinished(this);
        Trace.WriteLine(String.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, e.Message), "Data Access");
        WriteFinished(_currentWrite, newWriteLock);
      }
    }
  }
}
