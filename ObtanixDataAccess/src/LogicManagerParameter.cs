/*
 * Exposes a cached logic-manager value as a document parameter. Reads, restriction flags and the
 * session go to the value cache, and writes go through the write scheduler. When the cache reports
 * an update, the parameter records the time and passes the update to its subscribers; if it has
 * none, the cache is told to drop its value. It supports binary ISerializable and opt-in Json
 * serialization, and after deserialization it restores its cache subscription and scheduler from
 * the context. It can also copy its value into the same-named parameter of another document,
 * fetching the value first if needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicManagerParameter : ILogicManagerParameter, IUpdateValue, IParameter, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Supplies the name, hidden flag and the delay texts and units used by Export.
        /// </summary>
        [JsonProperty(PropertyName = "Descriptor")]
        readonly LogicManagerDescriptor _descriptor;

        /// <summary>
        /// Holds the actual value. Both the main constructor and Deserialized subscribe
        /// ValueCacheUpdated to its ValueUpdated event, so cache refreshes reach this parameter.
        /// </summary>
        [JsonProperty(PropertyName = "LogicManagerParameterValueCache")]
        ILogicManagerParameterValueCache _logicManagerParameterValueCache;

        /// <summary>
        /// Not serialized; after deserialization it is taken from the owning document in
        /// Deserialized.
        /// </summary>
        ParameterWriteScheduler _parameterWriteScheduler;

        Action<IUpdateValue> _valueUpdated;

        Action<IParameter> _changed;

        DateTime _valueUpdatedTime;

        /// <summary>
        /// Pending state for a copy into another document. It is set by
        /// WriteValue(IParameterDocument, ...) and cleared once the value has been passed on, so
        /// only one such copy can be pending at a time.
        /// </summary>
        ILogicManagerParameter _asychronousWriteParameter;

        WriteFinishedDelegate _asychronousWriteFinished;


        public LogicManagerParameter(ILogicManagerParameterValueCache logicManagerParameterValueCache, LogicManagerDescriptor descriptor, ParameterWriteScheduler parameterWriteScheduler)
        {
            _logicManagerParameterValueCache = logicManagerParameterValueCache;
            _logicManagerParameterValueCache.ValueUpdated += ValueCacheUpdated;
            _descriptor = descriptor;
            _parameterWriteScheduler = parameterWriteScheduler;
        }

        [JsonConstructor]
        public LogicManagerParameter()
        {
        }

        /// <summary>
        /// Binary deserialization restores only the descriptor and cache. Deserialized then
        /// restores the event hookup and scheduler.
        /// </summary>
        protected LogicManagerParameter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _descriptor = (LogicManagerDescriptor)info.GetValue("_descriptor", typeof(LogicManagerDescriptor));
            _logicManagerParameterValueCache = (ILogicManagerParameterValueCache)info.GetValue("_logicManagerParameterValueCache", typeof(ILogicManagerParameterValueCache));
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_logicManagerParameterValueCache", _logicManagerParameterValueCache);
        }

        /// <summary>
        /// Json.NET also calls OnDeserialized methods. The context must carry a
        /// DocumentSerializationContext holding an "IParameterDocument" temporary, otherwise the
        /// cast or lookup fails.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        public void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
            _logicManagerParameterValueCache.ValueUpdated += ValueCacheUpdated;
            var document = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, "IParameterDocument");
            _parameterWriteScheduler = document.ParameterWriteScheduler;
        }

        #region IParameter Members

        public LogicManagerDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
        }

        public ISession Session
        {
            get
            {
                return _logicManagerParameterValueCache.Session;
            }
            set
            {
                _logicManagerParameterValueCache.Session = value;
            }
        }

        public bool IsValidDelay(string input, CultureInfo cultureInfo)
        {
            return LogicManagerValue.IsValidDelay(input, cultureInfo);
        }

        public bool IsValidPartialDelay(string inputValue, CultureInfo cultureInfo)
        {
            return LogicManagerValue.IsValidPartialDelay(inputValue, cultureInfo);
        }

        /// <summary>
        /// With no subscriber, a refresh would go straight to SignalValueUpdated and be discarded
        /// by BeUnvalued, so the request is skipped.
        /// </summary>
        public void UpdateValue()
        {
            if (_valueUpdated == null)
                return;

            _logicManagerParameterValueCache.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            if (_valueUpdated == null)
                return;

            _logicManagerParameterValueCache.UpdateValue(priority);
        }

        public ParameterName Name
        {
            get
            {
                return _descriptor.Name;
            }
        }

        public object Value
        {
            get
            {
                return _logicManagerParameterValueCache.Value;
            }
            // Writes with no completion callback, at the default priority of 1.
            set
            {
                WriteValue(value, null, null);
            }
        }

        public bool IsWriteable
        {
            get
            {
                return true;
            }
        }

        public bool IsWriting
        {
            get
            {
                return _logicManagerParameterValueCache.IsWriting;
            }
        }

        /// <summary>
        /// The scheduler is told the write finished, so an aborted write does not leave it waiting.
        /// </summary>
        public void AbortWriteRequest()
        {
            _logicManagerParameterValueCache.AbortWriteRequest();
            _parameterWriteScheduler.WriteFinished(this);
        }

        public bool IsValued
        {
            get
            {
                return this.Value != null;
            }
        }

        /// <summary>
        /// Two unvalued parameters count as equal, and a valued one never equals an unvalued one.
        /// For example, 5 and null give false, and null and null give true.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            ILogicManagerParameter otherObject = other as ILogicManagerParameter;
            if (otherObject == null)
                return false;

            if (!IsValued)
                return !otherObject.IsValued;

            return otherObject.IsValued && object.Equals(this.Value, otherObject.Value);
        }

        public bool IsComparableTo(IParameter otherParam)
        {
            return (otherParam as ILogicManagerParameter) != null;
        }

        public bool IsReadRestricted
        {
            get
            {
                return _logicManagerParameterValueCache.IsReadRestricted;
            }
        }

        public bool IsWriteRestricted
        {
            get
            {
                return _logicManagerParameterValueCache.IsWriteRestricted;
            }
        }

        public bool IsHidden
        {
            get
            {
                return _descriptor.IsHidden;
            }
        }

        /// <summary>
        /// A handler that is already subscribed is ignored. A new handler is called at once if a
        /// value is present, so late subscribers still see the current value.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
                    return;

                _valueUpdated += value;
                if (IsValued)
                    value(this);
            }
            // Dropping the last subscriber discards the cached value, because nothing is listening
            // for refreshes any more.
            remove
            {
                _valueUpdated -= value;
                if (_valueUpdated == null)
                    BeUnvalued();
            }
        }

        /// <summary>
        /// Uses the same duplicate check as ValueUpdated but skips the immediate callback, for
        /// callers that only want future updates.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
                return;

            _valueUpdated += valueUpdated;
        }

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
        /// Renders nothing unless the value is a LogicManagerValue. The delay values are formatted
        /// with the given number format and culture.
        /// </summary>
        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            var value = this.Value as LogicManagerValue;
            if (value != null)
                formatter.RenderLogicManagerParameter(Name, value.ToString(), Descriptor.DelayOnText, value.DelayOnAsString(numberFormat, cultureInfo), Descriptor.DelayOffText, value.DelayOffAsString(numberFormat, cultureInfo), Descriptor.DelayUnits);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        /// <summary>
        /// Returns an empty array when unvalued; otherwise the cached value does the matching.
        /// </summary>
        public string[] GetMatchingValues(Regex regex)
        {
            if (this.Value != null)
                return _logicManagerParameterValueCache.Value.GetMatchingValues(regex);
            else
                return new string[0];
        }

        public bool HasChanges
        {
            get
            {
                return _logicManagerParameterValueCache.HasChanges;
            }
        }

        public event Action<IParameter> Changed
        {
            add
            {
                // The cache gets a single SignalChanged handler while there is at least one
                // subscriber here, and it is removed when the last subscriber leaves.
                bool hadNoHandlers = _changed == null;
                _changed += value;
                if (hadNoHandlers && _changed != null)
                    _logicManagerParameterValueCache.Changed += SignalChanged;
            }
            remove
            {
                bool hadHandlers = _changed != null;
                _changed -= value;
                if (hadHandlers && _changed == null)
                    _logicManagerParameterValueCache.Changed -= SignalChanged;
            }
        }

        #endregion

        /// <summary>
        /// Forwards cache changes to this parameter's Changed subscribers, passing this as the
        /// sender.
        /// </summary>
        void SignalChanged()
        {
            if (_changed != null)
                _changed(this);
        }

        /// <summary>
        /// The timestamp uses local time.
        /// </summary>
        void ValueCacheUpdated(IUpdateValue updateValue)
        {
            _valueUpdatedTime = DateTime.Now;
            SignalValueUpdated();
        }

        /// <summary>
        /// An update with no listener is discarded straight away rather than kept in the cache.
        /// </summary>
        void SignalValueUpdated()
        {
            if (_valueUpdated != null)
                _valueUpdated(this);
            else
                BeUnvalued();
        }

        void BeUnvalued()
        {
            _logicManagerParameterValueCache.BeUnvalued();
        }

        /// <summary>
        /// Copies this parameter's value into the parameter with the same descriptor name in
        /// another document. If the target is missing, the copy is traced and reported as failed.
        /// </summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            _asychronousWriteParameter = parameterDocument.GetLogicManagerParameter(_descriptor.Name);
            _asychronousWriteFinished = writeFinished;

            if (_asychronousWriteParameter == null)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
                writeFinished(false);
                return;
            }

            // A value already held is sent at once. Otherwise a temporary subscription waits for
            // the fetch started by UpdateValue; since the value is absent, subscribing does not
            // fire immediately.
            if (IsValued)
            {
                ValueUpdatedForAsynchronousWrite(this);
            }
            else
            {
                ValueUpdated += ValueUpdatedForAsynchronousWrite;
                UpdateValue();
            }
        }

        /// <summary>
        /// The value is handed to the target before the handler is removed, because removing the
        /// last subscriber unvalues the cache. Clearing changes afterwards marks this parameter as
        /// no longer modified.
        /// </summary>
        void ValueUpdatedForAsynchronousWrite(IUpdateValue parameter)
        {
            _asychronousWriteParameter.WriteValue(IsValued ? this.Value : null, _asychronousWriteFinished);
            ValueUpdated -= ValueUpdatedForAsynchronousWrite;
            _asychronousWriteParameter = null;
            _asychronousWriteFinished = null;
            _logicManagerParameterValueCache.ClearChanges();
        }

        /// <summary>
        /// Convenience overload that writes at priority 1.
        /// </summary>
        public void WriteValue(object value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, 1, writeLock);
        }

        /// <summary>
        /// A write-restricted parameter throws before anything is scheduled. Otherwise the
        /// scheduler runs the write under the optional writeLock. A value that is not a
        /// LogicManagerValue reaches the cache as null.
        /// </summary>
        public void WriteValue(object value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (IsWriteRestricted)
                throw new InvalidOperationException("Current security level prevents writing to this parameter.");

            _parameterWriteScheduler.ScheduleWrite(this, newWriteLock =>
            {
                try
                {
                    // The cache reports completion asynchronously, and the scheduler is released
                    // there before the caller's callback runs.
                    _logicManagerParameterValueCache.WriteValue(value as LogicManagerValue,
                                                                succeeded =>
                                                                {
                                                                    _parameterWriteScheduler.WriteFinished(this);
                                                                    if (writeFinished != null)
                                                                        writeFinished(succeeded);

                                                                },
                                                                priority);

                }
                catch (Exception exception)
                {
                    // If the cache throws, the scheduler is still released and the caller gets
                    // false, so a failed write does not block later writes to this parameter.
                    _parameterWriteScheduler.WriteFinished(this);
                    Trace.WriteLine(String.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, exception.Message), "Data Access");
                    if (writeFinished != null)
                        writeFinished(false);
                }
            }, writeLock);
        }
    }
}
