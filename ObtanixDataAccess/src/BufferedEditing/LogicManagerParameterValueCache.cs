/*
 * Keeps an editable local copy of a logic manager parameter that is filled from, and can follow,
 * its online counterpart. UpdateValue starts listening to the online parameter and, when no value
 * is cached yet, asks it to refresh so its update handler copies the value in. Writes only replace
 * the local value, report success at once, raise ValueUpdated and set HasChanges, after which
 * online updates stop overwriting it until ClearChanges. Read and write restrictions come from the
 * session's authorization at the descriptor's security levels.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess.BufferedEditing
{
    /// <summary>
    /// Represents an online logic manager parameter with editable cache.
    /// </summary>
    class LogicManagerParameterValueCache : ILogicManagerParameterValueCache, IUpdateValue
    {
        readonly LogicManagerDescriptor _descriptor;
        /// <summary>
        /// Null until the first online update or local write arrives.
        /// </summary>
        LogicManagerValue               _value;
        ISession                        _session;
        readonly ILogicManagerParameter _onlineParameter;
        /// <summary>
        /// Once true, online values are ignored so that local edits are kept.
        /// </summary>
        bool                            _hasChanges;
        /// <summary>
        /// Guards the online subscription so repeated UpdateValue calls add only one handler.
        /// </summary>
        bool                            _listeningToOnlineUpdates;

        public LogicManagerParameterValueCache(ISession session, LogicManagerDescriptor descriptor, IParameterDocument onlineParameterDocument)
        {
            _session = session;
            _descriptor = descriptor;
            // The online parameter is looked up once by descriptor name; the constructor does not
            // subscribe to it.
            _onlineParameter = onlineParameterDocument.GetLogicManagerParameter(_descriptor.Name);
        }

        #region Implementation of ILogicManagerParameterReader

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            // Same as adding to ValueUpdated directly; nothing is raised on subscribing.
            ValueUpdated += valueUpdated;
        }

        public DateTime ValueUpdatedTime { get; set; }

        public LogicManagerValue Value
        {
            get { return _value; }
        }

        public ISession Session
        {
            get { return _session; }
            set { _session = value; }
        }

        public bool IsReadRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        #endregion

        #region Implementation of ILogicManagerParameterUpdater

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        /// <summary>
        /// Stops listening to online updates to hold the current value rather than
        /// updating it with the online values.  This is needed for cases where the
        /// device transitions to or from the read-only mode during a data exchange
        /// project so that we don't overwrite our in-progress edits.
        /// </summary>
        public void BeUnvalued()
        {
            _onlineParameter.ValueUpdated -= OnlineParameterValueUpdated;
            _listeningToOnlineUpdates = false;
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            // The value is stored locally only; writeFinished is told of success before listeners
            // are notified.
            _value = value;
            if (writeFinished != null)
            {
                writeFinished(true);
            }
            IndicateValueUpdated();
            // Set after ValueUpdated fires, so Changed is raised last, and on every write even if
            // the value is the same.
            HasChanges = true;
        }

        public bool WriteAllowed
        {
            get { return true; }
        }

        public bool IsWriting
        {
            get { return false; }
        }

        #endregion

        #region Implementation of IAbort<WriteFinishedDelegate>

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        #endregion

        #region Implementation of ILogicManagerParameterDocumentEdit

        public bool HasChanges
        {
            get { return _hasChanges; }
            private set
            {
                _hasChanges = value;
                // Raised on every assignment, including when clearing an already clean cache.
                if (Changed != null)
                {
                    Changed();
                }
            }
        }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public event Action Changed;

        #endregion

        #region Implementation of IUpdateValue

        public void UpdateValue()
        {
            if (!_listeningToOnlineUpdates)
            {
                // BeUnvalued resets the flag, so the next UpdateValue call subscribes again.
                _onlineParameter.ValueUpdated += OnlineParameterValueUpdated;
                _listeningToOnlineUpdates = true;
            }

            if (Value == null)
            {
                // Updating the online parameter will cause it to be copied to the cache.
                ((IUpdateValue)_onlineParameter).UpdateValue();
            }
            else
            {
                // With a value already cached, listeners get it again without contacting the
                // online parameter.
                IndicateValueUpdated();
            }
        }

        public void UpdateValue(int priority)
        {
            // The priority is ignored.
            UpdateValue();
        }

        #endregion

        void IndicateValueUpdated()
        {
            if (ValueUpdated != null)
            {
                ValueUpdated(this);
            }
        }

        void OnlineParameterValueUpdated(IUpdateValue param)
        {
            // Online values arriving while edits are pending are dropped; after ClearChanges the
            // next online update replaces the edited value.
            if (!HasChanges)
            {
                _value = (LogicManagerValue)_onlineParameter.Value;
                IndicateValueUpdated();
            }
        }
    }
}
