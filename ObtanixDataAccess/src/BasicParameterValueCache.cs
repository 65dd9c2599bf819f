/*
 * Holds one parameter's last read or written text value for a session and tracks a single pending
 * write. Derived classes start the reads and writes and report back through UpdateFinished,
 * ReadValueFinished and WriteOperationFinished. Those store the value and raise ValueUpdated, and
 * a successful write also raises Changed and the one-shot write callback. A session change or
 * reconnect drops the value and aborts outstanding reads and writes.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    public abstract class BasicParameterValueCache : IBasicParameterValueCache, IUpdateValue
    {
        private readonly ParameterDescriptor _descriptor;
        private TextValue _value;
        private ISession _session;
        private WriteFinishedDelegate _writeFinished;

        public abstract IBasicParameterValueCache Clone();

        /// <summary>
        /// _session starts null, so SetSession only attaches the reconnect handler and aborts
        /// nothing.
        /// </summary>
        protected BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            SetSession(session);
        }

        /// <summary>
        /// Copies only the session and descriptor; the value, subscribers and change flag start
        /// empty.
        /// </summary>
        protected BasicParameterValueCache(BasicParameterValueCache other)
            : this(other._session, other._descriptor)
        {
        }

        #region ValueUpdated
        public event Action<IUpdateValue> ValueUpdated;

        /// <summary>
        /// Unlike BasicParameter, this adds no duplicate check, and the event's add has no
        /// immediate callback.
        /// </summary>
        public virtual void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }
        #endregion

        public TextValue TextValue
        {
            get
            {
                if (!IsValued)
                {
                    throw new InvalidOperationException("Parameter is not valued");
                }
                return _value;
            }
        }

        /// <summary>
        /// A null value is the only unvalued state; failed reads, session changes and reconnects
        /// set it to null.
        /// </summary>
        public bool IsValued
        {
            get { return _value != null; }
        }

        public virtual void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        public abstract void AbortReadRequest();

        /// <summary>
        /// Drops the stored callback so a later completion does not invoke it.
        /// </summary>
        public void AbortWriteRequest()
        {
            AbortWrite();
            _writeFinished = null;
        }

		protected abstract void AbortWrite();

		public abstract bool IsWriting { get; }

		public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
			WriteValue(value, writeFinished, 1);
        }

		public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
		{
			Write(writeFinished, delegate() { BeginWrite(value, priority, writeLock); });
		}

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(writeFinished, delegate () { BeginWrite2(value, priority, null); });
        }

        protected virtual void BeginWrite2(TextValue value, int priority, object writeLock = null)
        {
            BeginWrite(value, priority, writeLock);
        }

        /// <summary>
        /// Only one write may be pending at a time. The callback is stored before beginWrite so
        /// that a completion inside beginWrite still finds it.
        /// </summary>
        private void Write(WriteFinishedDelegate writeFinished, Action beginWrite)
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("Write already pending");
            }
            _writeFinished = writeFinished;
            beginWrite();
        }

		protected abstract void BeginWrite(TextValue value, int priority, object writeLock = null);

        public void UpdateValue()
        {
            // Default read priority is 250, unlike the write default of 1.
            UpdateValue(250);
        }

		public abstract void UpdateValue(int priority);

		public DateTime ValueUpdatedTime { get; set; }
		
		public bool IsReadRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        public void ReadValueFinished(bool succeeded, TextValue value)
        {
            // A failed read clears the value, so subscribers see IsValued as false.
            _value = (succeeded) ? value : null;
            IndicateValueUpdated();
        }

        protected void UpdateFinished(bool didSucceed, DataStream valueStream)
        {
            ReadValueFinished(didSucceed, GetTextValue(didSucceed, valueStream));
		}

        private void IndicateValueUpdated()
        {
			if (ValueUpdated != null)
			{
				ValueUpdated(this);
			}
		}

		#region ISessionAssociation Members
		public ISession Session
		{
			get
			{
				return _session;
			}
			set
			{
				SetSession(value);
				// SessionAssigned runs only on property assignment, not from the constructor.
				SessionAssigned();
			}
		}
		#endregion

		#region Modifiable Support
		public bool HasChanges { get; private set; }

		public virtual void ClearChanges()
		{
			SetChanged(false);
		}

		public event Action Changed;

		protected void SetChanged(bool changed)
		{
			HasChanges = changed;
			if (Changed != null)
			{
				Changed();
			}
		}
		#endregion

		protected virtual void SessionAssigned()
		{
			//for derived class use
		}

		private void SetSession(ISession session)
		{
			// Clears the value before the swap because it came from the previous session.
			_value = null;
			if (_session != null)
			{
				_session.Reconnecting -= SessionReconnecting;
				AbortReadRequest();
                AbortWriteRequest();
			}
			_session = session;
			if (_session != null)
			{
				_session.Reconnecting += SessionReconnecting;
			}
        }

        protected void WriteOperationFinished(bool suceeded, DataStream valueStream)
        {
            WriteOperationFinished(suceeded, GetTextValue(suceeded, valueStream));
        }

        /// <summary>
        /// A failed write keeps the old value and raises neither ValueUpdated nor Changed, but the
        /// callback still gets false. Changed is raised here without setting HasChanges.
        /// </summary>
        protected void WriteOperationFinished(bool suceeded, TextValue value)
		{
            if (suceeded)
            {
                _value = value;
                IndicateValueUpdated();
                if (Changed != null)
                {
                    Changed();
                }
            }
            IndicateWriteFinished(suceeded);
        }

        private void IndicateWriteFinished(bool suceeded)
        {
            if (_writeFinished != null)
            {
                // The field is cleared before the invoke so that a callback starting a new write
                // can store its own callback.
                WriteFinishedDelegate writeFinished = _writeFinished;
                _writeFinished = null;
                writeFinished(suceeded);
            }
        }

		/// <summary>
		/// Any error while reading the stream becomes null, which the callers store as unvalued.
		/// </summary>
		private TextValue GetTextValue(bool streamContainsValue, DataStream stream)
		{
			try
			{
				return (streamContainsValue)
					? _descriptor.DataTypeDescriptor.ReadValueFromStream(stream)
					: null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// On reconnect, drops the value and aborts the pending read and write.
		/// </summary>
		private void SessionReconnecting(ISession session)
        {
            BeUnvalued();
            AbortWriteRequest();
			_value = null;
        }
    }
}
