using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess.BufferedEditing
{
    /// <summary>
    /// An editable copy of an online parameter's value (a scalar or a structure). It takes the
    /// online value while it holds no edit; a write is kept here at once and counts as a change
    /// until ClearChanges, and the document's writer later copies it to the device. Nothing is
    /// ever pending, so there is no request to abort.
    /// </summary>
    class BufferedValueCache : IBasicParameterValueCache, IStructureParameterValueCache
    {
        private readonly IUpdateValue _onlineParameter;
        private readonly Func<TextValue> _onlineValue;
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        private TextValue _value;
        private bool _hasChanges;
        private bool _listeningToOnlineUpdates;

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        /// <param name="onlineValue">The online parameter's value in the form the cache holds, or null while it has none.</param>
        public BufferedValueCache(ISession session, IUpdateValue onlineParameter, Func<TextValue> onlineValue, int readSecurityLevel, int writeSecurityLevel)
        {
            Session = session;
            _onlineParameter = onlineParameter;
            _onlineValue = onlineValue;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
        }

        public ISession Session { get; set; }

        public DateTime ValueUpdatedTime { get; set; }

        /// <summary>
        /// Setting it is an edit.
        /// </summary>
        public TextValue TextValue
        {
            get { return _value; }
            set { Keep(value, null); }
        }

        public bool IsValued => _value != null;

        public bool IsWriting => false;

        public bool HasChanges => _hasChanges;

        public bool IsReadRestricted => !Session.AuthorizedAt(_readSecurityLevel);

        public bool IsWriteRestricted => !Session.AuthorizedAt(_writeSecurityLevel);

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// Starts following the online value; asks the online parameter for one while there is
        /// none here.
        /// </summary>
        public void UpdateValue()
        {
            if (!_listeningToOnlineUpdates)
            {
                _onlineParameter.ValueUpdated += OnlineParameterValueUpdated;
                _listeningToOnlineUpdates = true;
            }
            if (_value == null)
            {
                _onlineParameter.UpdateValue();
            }
            else
            {
                IndicateValueUpdated();
            }
        }

        public void UpdateValue(int priority)
        {
            UpdateValue();
        }

        /// <summary>
        /// Stops following the online value, so an edit in progress is kept.
        /// </summary>
        public void BeUnvalued()
        {
            _onlineParameter.ValueUpdated -= OnlineParameterValueUpdated;
            _listeningToOnlineUpdates = false;
        }

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
            Keep(value, writeFinished);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            Keep(value, writeFinished);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Keep(value, writeFinished);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Keep(value, writeFinished);
        }

        public void ReadValueFinished(bool succeeded, TextValue value)
        {
            _value = succeeded ? value : null;
            IndicateValueUpdated();
        }

        /// <summary>
        /// The copy follows the same online parameter and starts with this value, unedited.
        /// </summary>
        public IBasicParameterValueCache Clone()
        {
            return new BufferedValueCache(Session, _onlineParameter, _onlineValue, _readSecurityLevel, _writeSecurityLevel) { _value = _value };
        }

        /// <summary>
        /// The kept edits are no longer changes; the online value is taken again from its next
        /// update.
        /// </summary>
        public void ClearChanges()
        {
            _hasChanges = false;
            Changed?.Invoke();
        }

        /// <summary>
        /// The write succeeds at once; listeners hear of the value before HasChanges turns true.
        /// </summary>
        protected void Keep(TextValue value, WriteFinishedDelegate writeFinished)
        {
            _value = value;
            writeFinished?.Invoke(true);
            IndicateValueUpdated();
            _hasChanges = true;
            Changed?.Invoke();
        }

        private void IndicateValueUpdated()
        {
            ValueUpdated?.Invoke(this);
        }

        private void OnlineParameterValueUpdated(IUpdateValue onlineParameter)
        {
            if (!_hasChanges)
            {
                _value = _onlineValue();
                IndicateValueUpdated();
            }
        }
    }
}
