/*
 * Represents a structured parameter whose whole value lives in an IStructureParameterValueCache,
 * with individual fields read and replaced by index through the descriptor's data type. Cache
 * updates are timestamped and forwarded to ValueUpdated subscribers; when nobody is subscribed,
 * the cached value is dropped and update requests are skipped. Writes are validated up front and
 * then queued on the ParameterWriteScheduler. The scheduled callback writes through the cache and
 * reports back to the scheduler on success and on failure. The cache subscription is made in the
 * constructor and again after deserialization, because event handlers are not part of the
 * serialized state, and the scheduler is taken from the document at that point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StructureParameter : IParameter, IUpdateValue, ISerializable
    {
        /// <summary>
        /// Reattaches to the cache, since neither serializer stores the subscription, and takes the
        /// write scheduler from the IParameterDocument carried in the DocumentSerializationContext;
        /// the cast throws if the context holds another type.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
            _valueCache.ValueUpdated += ValueCacheUpdated;
            var paramDocument = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, "IParameterDocument");
            _parameterWriteScheduler = paramDocument.ParameterWriteScheduler; 
        }

        #region JsonConstructors

        /// <summary>
        /// Subscribes to the cache immediately, so cache updates arrive even before anyone
        /// subscribes here; with no subscribers, SignalValueUpdated simply drops them.
        /// </summary>
        public StructureParameter(IStructureParameterValueCache structureParameterValueCache, StructureParameterDescriptor descriptor, ParameterWriteScheduler parameterWriteScheduler)
        {
            _valueCache = structureParameterValueCache;
            _valueCache.ValueUpdated += ValueCacheUpdated;
            _descriptor = descriptor;
            _parameterWriteScheduler = parameterWriteScheduler;
        }

        /// <summary>
        /// Leaves every field unset for Json.NET; the scheduler and the cache subscription are set
        /// only in Deserialized.
        /// </summary>
        [JsonConstructor]
        public StructureParameter()
        {
        }
        #endregion JsonConstructors
     
        #region IParameter Contract

        #region IUpdateValue Contract
        public TextValue TextValue
        {
            get 
            {
                // Throws rather than returning null while unvalued, so GetFieldValue,
                // InsertFieldValue and other callers need IsValued to be true first.
                if(!(IsValued))
                {
                    throw new System.InvalidOperationException("Parameter is not valued");
                }

                return _valueCache.TextValue;
            }
        }
  
        #endregion // IUpdateValue Contract
        #region ISerializable Interface
        /// <summary>
        /// Restores descriptor and cache only; the scheduler and the cache subscription are
        /// restored by Deserialized.
        /// </summary>
        protected StructureParameter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (StructureParameterDescriptor)info.GetValue("_descriptor", typeof(StructureParameterDescriptor));
            _valueCache = (IStructureParameterValueCache)info.GetValue("_valueCache", typeof(IStructureParameterValueCache));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_valueCache", _valueCache);
        }
        #endregion //ISerializable Interface
        #region IProvideDescriptor Contract

        public StructureParameterDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
        }
        #endregion
        #region IRename Contract

        public ISession Session
        {
            get
            {
                return _valueCache.Session; ;
            }
            set
            {
                _valueCache.Session = value;
            }
        }

        #endregion

        #region IWritable
        public void UpdateValue()
        {
            // With no subscribers, SignalValueUpdated would drop any fetched value straight away,
            // so no update is requested; callers subscribe first.
            if (_valueUpdated == null)
            {
                return;
            }

          ((IUpdateValue)_valueCache).UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            if (_valueUpdated == null)
            {
                return;
            }

            ((IUpdateValue)_valueCache).UpdateValue(priority);
        }
        #endregion // IWritable
        #region IBasicParameter Contract

        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }

        public bool IsWriteable
        {
            get { return !_descriptor.IsReadOnly; }
        }

        public bool IsWriting
        {
            get { return _valueCache.IsWriting; }
        }
        public void AbortWriteRequest()
        {
            _valueCache.AbortWriteRequest();
            // The scheduler is told this parameter's write is finished even on abort, just as
            // after a completed write.
            _parameterWriteScheduler.WriteFinished(this);
        }
        public bool IsValued
        {
            get { return _valueCache.IsValued; }
        }

        /// <summary>
        /// Only another StructureParameter can match. Two unvalued parameters count as the same,
        /// and a valued one never matches an unvalued one.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            var otherStructParam = other as StructureParameter;
            if (otherStructParam == null)
            {
                return false;
            }

            if (!IsValued)
            {
                return !otherStructParam.IsValued;
            }

            return otherStructParam.IsValued && Object.Equals(TextValue, otherStructParam.TextValue);
        }

        /// <summary>
        /// Counts as comparable when the other is a structure with the same number of fields; field
        /// types are not compared.
        /// </summary>
        public bool IsComparableTo(IParameter otherParam)
        {
            var otherStructureParam = otherParam as StructureParameter;
            return otherStructureParam != null && Descriptor.Fields.Count == otherStructureParam.Descriptor.Fields.Count;
        }

        public bool IsReadRestricted
        {
            get { return _valueCache.IsReadRestricted; }
        }

        public bool IsWriteRestricted
        {
            get { return _valueCache.IsWriteRestricted; }
        }

        public bool IsHidden
        {
            get { return _descriptor.IsHidden; }
        }

        #region IRead Contract

        public event System.Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // A handler already subscribed is ignored. When a value is already cached, the new
                // handler, and only that handler, is called at once.
                if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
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
                // Removing the last handler clears the cache, so a later subscriber waits for a
                // fresh update.
                _valueUpdated -= value;

                // If the delegate is empty, dump the cached value.
                if (_valueUpdated == null)
                {
                    BeUnvalued();
                }
            }
        }

        /// <summary>
        /// Subscribe to the ValueUpdated event without syncronously calling the call back immediately.
        /// </summary>
        /// <param name="valueUpdated">delegate to be setup as a handler for the event</param>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            // Adds the handler without the immediate call; duplicate handlers are still ignored.
            if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
            {
                return;
            }
            _valueUpdated += valueUpdated;

        }

        /// <summary>
        /// Set from the local clock on each cache update; it is also writable, and
        /// StructureFieldParameter forwards its own setter here.
        /// </summary>
        public DateTime ValueUpdatedTime
        {
            get { return _valueUpdatedTime; }
            set { _valueUpdatedTime=value; }
        }
        #endregion // IRead Contract

        #region IExport Contract
        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
        }
        #endregion // IExport Contract

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        /// <summary>
        /// An unvalued parameter yields an empty array instead of throwing.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            if (IsValued)
            {
                return TextValue.GetMatches(regex);
            }
            else
            {
                return new string[0];
            }
        }

        #region IModified Contract
        public bool HasChanges
        {
            get { return _valueCache.HasChanges; }
        }

        /// <summary>
        /// The cache holds a single SignalChanged while there is at least one subscriber, so every
        /// handler is called once per change.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add
            {
                // Only the change from no handlers to one attaches SignalChanged to the cache, so
                // it is attached at most once.
                bool hadNoHandlers = _changed == null;
                _changed += value;
                if (hadNoHandlers && _changed != null)
                    _valueCache.Changed += SignalChanged;
            }
            remove
            {
                // Detaches from the cache only when the last handler leaves.
                bool hadHandlers = _changed != null;
                _changed -= value;
                if (hadHandlers && _changed == null)
                    _valueCache.Changed -= SignalChanged;
            }
        }

        private void SignalChanged()
        {
            if (_changed != null)
            {
                _changed(this);
            }
        }
        #endregion // IModified Contract

        #endregion // IBasicParameter Contract

        #endregion // IParameter Contract

        #region Concrete Members
        #region GenericParameter Cache Updated
        private void ValueCacheUpdated(IUpdateValue updateValue)
        {
            // Stamps local time, not UTC, before notifying.
            _valueUpdatedTime = DateTime.Now;
            SignalValueUpdated();
        }

        private void SignalValueUpdated()
        {
            if (_valueUpdated != null)
            {
                _valueUpdated(this);
            }
            else
            {
                // With no subscribers, a cache update is discarded rather than kept; together with
                // UpdateValue's early return, this means values stay cached only while someone
                // listens.
                BeUnvalued();
            }
        }
        #endregion // GenericParameter Cache Updated

        private void BeUnvalued()
        {
            _valueCache.BeUnvalued();
        }
        #endregion // Concrete Members

        [JsonProperty("Descriptor")]
        private readonly StructureParameterDescriptor _descriptor;

        /// <summary>
        /// Not serialized; set by the constructor or from the document in Deserialized.
        /// </summary>
        private ParameterWriteScheduler _parameterWriteScheduler;

        /// <summary>
        /// Null means no subscribers; UpdateValue, SignalValueUpdated and the remove accessor all
        /// branch on it.
        /// </summary>
        private System.Action<IUpdateValue> _valueUpdated;
        private Action<IParameter> _changed;
        private System.DateTime _valueUpdatedTime;

        [JsonProperty("ValueCache")]
        private IStructureParameterValueCache _valueCache;

        #region IWrite Contract

        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // Copies this structure's value into the structure with the same name in
            // parameterDocument. If that structure is not found, writeFinished gets false. If this
            // one is valued, the copy happens now; otherwise it happens when a fresh value
            // arrives.
            _asychronousWriteParameter = parameterDocument.GetStructureParameter(_descriptor.Name);
            _asychronousWriteFinished = writeFinished;
            if (_asychronousWriteParameter == null)
            {
                Trace.WriteLine(string.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
                writeFinished(false);
            }
            else if (IsValued)
            {
                ValueUpdatedForAsynchronousWrite(this);
            }
            else
            {
                // The handler is subscribed before UpdateValue, which would return early with no
                // subscribers; the add does not call back because the parameter is unvalued.
                ValueUpdated += ValueUpdatedForAsynchronousWrite;
                UpdateValue();
            }
        }

        private void ValueUpdatedForAsynchronousWrite(IUpdateValue parameter)
        {
            // Writes null if no value is cached. It then unsubscribes, which clears the cache if
            // this was the only handler, clears the pending request and marks the cache as having
            // no changes.
            _asychronousWriteParameter.WriteValue(IsValued ? TextValue : null, _asychronousWriteFinished);
            ValueUpdated -= ValueUpdatedForAsynchronousWrite;
            _asychronousWriteParameter = null;
            _asychronousWriteFinished = null;
            _valueCache.ClearChanges();
        }

        /// <summary>
        /// Holds one pending document-to-document write; a second call of WriteValue with a
        /// document before this one completes replaces it.
        /// </summary>
        private StructureParameter _asychronousWriteParameter = null;
        private WriteFinishedDelegate _asychronousWriteFinished = null;

        /// <summary>
        /// Uses the default priority of 1.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, 1, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Checks writeability, authorization and parseability before anything is queued. Any
            // exception from these checks or from ScheduleWrite is traced and rethrown, wrapped in
            // an Exception whose message names the parameter.
            try
            {
                //verify validity before scheduling write
                if (!IsWriteable)
                {
                    throw new InvalidOperationException("The parameter is not writable");
                }

                if (IsWriteRestricted)
                {
                    throw new InvalidOperationException("Not authorized to write");
                }

                if (!IsValidValue(value))
                {
                    throw new ArgumentException("Invalid value");
                }

                //schedule write
                _parameterWriteScheduler.ScheduleWrite(this, (object newWriteLock) =>
                {
                    // The scheduler's WriteFinished is called before the caller's callback on
                    // every outcome: on cache completion with the cache's result, or with false
                    // when starting the cache write throws.
                    try
                    {
                        //write value
                        _valueCache.WriteValue(value, (succeeded)=> 
                            {
                                //signal write finished
                                _parameterWriteScheduler.WriteFinished(this);
                                if (writeFinished != null)
                                {
                                    writeFinished(succeeded);
                                }
                            }, priority);
                    }
                    catch (Exception ex)
                    {
                        //signal write finished
                        _parameterWriteScheduler.WriteFinished(this);
                        Trace.WriteLine(string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, ex.Message), "Data Access");
                        if (writeFinished != null)
                        {
                            writeFinished(false);
                        }
                    }
                }, writeLock);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, ex.Message);
                Trace.WriteLine(msg, "Data Access");
                throw new Exception(msg, ex);
            }
        }

        #endregion // IWritable Contract

        public TextValue GetFieldValue(int fieldIndex)
        {
            // Extracts the field by index through the data type; throws while unvalued, since it
            // reads TextValue.
            return _descriptor.DataType.ExtractFieldValue(TextValue, fieldIndex );
        }

        public TextValue InsertFieldValue(TextValue fieldValue, int fieldIndex)
        {
            // Returns the whole structure value with one field replaced; nothing is written or
            // cached here.
            return _descriptor.DataType.InsertFieldValue(TextValue, fieldValue, fieldIndex);
        }

        public bool IsValidValue(TextValue inputValue)
        {
            // Only checks that the text parses as this structure type; field write constraints are
            // checked by StructureFieldParameter.
            return _descriptor.DataType.CanParse(inputValue);
        }
    }
}
