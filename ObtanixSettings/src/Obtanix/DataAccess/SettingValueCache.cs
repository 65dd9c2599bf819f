using System;
using System.Linq;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Holds the value of a setting in a settings file. There is no device behind it: a write
    /// completes at once, and the value stays whether anyone listens or not, as it is the file's
    /// content.
    /// </summary>
    [Serializable]
    internal abstract class SettingValueCache<T> : IUpdateValue where T : class
    {
        protected T _value;
        [NonSerialized]
        private bool _hasChanges;

        [field: NonSerialized]
        public event Action<IUpdateValue> ValueUpdated;

        [field: NonSerialized]
        public event Action Changed;

        protected SettingValueCache(T value)
        {
            _value = value;
        }

        public bool IsValued => _value != null;

        public bool IsWriting => false;

        public bool IsReadRestricted => false;

        public bool IsWriteRestricted => false;

        public bool HasChanges => _hasChanges;

        public DateTime ValueUpdatedTime { get; set; }

        /// <summary>
        /// There is never a session, and setting one throws.
        /// </summary>
        public ISession Session
        {
            get { return null; }
            set { throw new InvalidOperationException("A setting in a settings file has no session."); }
        }

        public void ClearChanges()
        {
            _hasChanges = false;
            Changed?.Invoke();
        }

        /// <summary>
        /// Does nothing: the file's value is kept.
        /// </summary>
        public void BeUnvalued() { }

        /// <summary>
        /// Nothing is ever pending.
        /// </summary>
        public void AbortReadRequest() { }

        public void AbortWriteRequest() { }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// The value held is always current, so it is reported at once.
        /// </summary>
        public void UpdateValue()
        {
            ValueUpdated?.Invoke(this);
        }

        public void UpdateValue(int priority)
        {
            UpdateValue();
        }

        /// <summary>
        /// The writer is told of success before listeners hear of the new value.
        /// </summary>
        protected void Write(T value, WriteFinishedDelegate writeFinished)
        {
            _value = value;
            writeFinished?.Invoke(true);
            UpdateValue();
            _hasChanges = true;
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// The value of a basic or an array setting; an array's value is in device units.
    /// </summary>
    [Serializable]
    internal class SettingValueCache : SettingValueCache<TextValue>, IBasicParameterValueCache, IArrayParameterValueCache
    {
        public SettingValueCache(TextValue value)
            : base(value)
        {
        }

        public TextValue TextValue
        {
            get { return _value; }
            set { Write(value, null); }
        }

        public bool IsMultiParameterArray => false;

        public TextValue GetElementValue(uint index)
        {
            return _value[index];
        }

        public IBasicParameterValueCache Clone()
        {
            return new SettingValueCache(_value);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
            Write(value, writeFinished);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(value, writeFinished);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(value, writeFinished);
        }

        public void ReadValueFinished(bool succeeded, TextValue value)
        {
            if (succeeded)
            {
                _value = value;
                UpdateValue();
            }
        }

        /// <summary>
        /// Replaces the elements from beginIndex on.
        /// </summary>
        public void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            TextValue[] elements = _value == null ? new TextValue[beginIndex + values.Length] : _value.Elements.ToArray();
            Array.Copy(values, 0, elements, beginIndex, values.Length);
            Write(new TextValue(elements), writeFinished);
        }

        public void WriteValues2(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, values, writeFinished, priority, writeLock);
        }
    }

    /// <summary>
    /// The value of a logic manager setting.
    /// </summary>
    [Serializable]
    internal class LogicManagerSettingValueCache : SettingValueCache<LogicManagerValue>, ILogicManagerParameterValueCache
    {
        public LogicManagerSettingValueCache(LogicManagerValue value)
            : base(value)
        {
        }

        public LogicManagerValue Value => _value;

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            Write(value, writeFinished);
        }
    }
}
