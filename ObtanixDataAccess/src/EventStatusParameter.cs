using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The list of active events of a device, kept up to date by polling, and the commands that
    /// apply to them. A protocol reads the list's state (and the events when it changed) and sends
    /// commands; it fills Values and calls SignalStatusChanged when it has read the list.
    /// </summary>
    public abstract class EventStatusParameter : IEventStatusParameter
    {
        private readonly EventStatusDescriptor _descriptor;
        private readonly List<IStructure> _values = new List<IStructure>();
        private ISession _session;
        private EventStatusChangedDelegate _statusChanged;

        public event Action<IUpdateValue> ValueUpdated;

        protected EventStatusParameter(ISession session, EventStatusDescriptor descriptor)
        {
            _session = session;
            _descriptor = descriptor;
            IsInitialRead = true;
        }

        #region Left to the protocol

        protected abstract bool IsUpdating { get; }

        protected abstract void AbortReadRequest();

        /// <summary>
        /// Applies the command to one event.
        /// </summary>
        protected abstract void Command(EventStatusDescriptor.CommandDescriptor command, int eventId);

        /// <summary>
        /// Sends the command itself (once the event it applies to is selected).
        /// </summary>
        protected abstract void BeginCommand(EventStatusDescriptor.CommandDescriptor command);

        protected abstract void BeginReadEventsState();

        #endregion

        public EventStatusDescriptor Descriptor => _descriptor;

        public ISession Session
        {
            get { return _session; }
            set
            {
                AbortReadRequest();
                _session = value;
                IsInitialRead = true;
                _values.Clear();
            }
        }

        public bool IsReadAuthorized => _session != null && _session.AuthorizedAt(_descriptor.ReadSecurityLevel);

        public bool IsCommandAuthorized => _session != null && _session.AuthorizedAt(_descriptor.WriteSecurityLevel);

        public IStructure[] Value => _values.ToArray();

        public DateTime ValueUpdatedTime { get; set; }

        /// <summary>
        /// True until the list has been read since the session was set or the last listener left.
        /// </summary>
        protected bool IsInitialRead { get; set; }

        /// <summary>
        /// The events read, in the device's order.
        /// </summary>
        protected IList<IStructure> Values => _values;

        protected bool HasStatusChangedListeners => _statusChanged != null;

        /// <summary>
        /// When the last listener leaves, the read is dropped and the list forgotten.
        /// </summary>
        public event EventStatusChangedDelegate StatusChanged
        {
            add { _statusChanged += value; }
            remove
            {
                _statusChanged -= value;
                if (_statusChanged == null)
                {
                    AbortReadRequest();
                    IsInitialRead = true;
                    _values.Clear();
                }
            }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// Reads the list's state unless a read is running or reading is not allowed.
        /// </summary>
        public void UpdateValue()
        {
            if (!IsUpdating && _session != null && _session.IsConnected && IsReadAuthorized)
            {
                BeginReadEventsState();
            }
        }

        public void UpdateValue(int priority)
        {
            UpdateValue();
        }

        /// <summary>
        /// A command for all events is sent once; any other is applied to each event in turn.
        /// </summary>
        public void Command(EventStatusDescriptor.CommandDescriptor command, int[] eventIds)
        {
            if (!IsCommandAuthorized)
            {
                throw new InvalidOperationException("Not authorized to command events");
            }
            if (command.IsCommandAll)
            {
                BeginCommand(command);
                return;
            }
            foreach (int eventId in eventIds)
            {
                Command(command, eventId);
            }
        }

        /// <summary>
        /// An event holds the values of the attributes read from the device, in their order; a
        /// constant attribute's value comes from the SID's event whose identifier is the event's
        /// first value. Null for an attribute or event the SID does not know.
        /// </summary>
        public TextValue ExtractAttributeValue(IStructure structure, IEventAttributeDescriptor attribute)
        {
            int storedIndex = 0;
            int constantIndex = 0;
            foreach (EventStatusDescriptor.AttributeDescriptor candidate in _descriptor.Attributes)
            {
                if (candidate.Equals(attribute))
                {
                    return candidate.IsConstant ? ConstantValue(structure, constantIndex) : structure.Value[storedIndex];
                }
                if (candidate.IsConstant)
                {
                    constantIndex++;
                }
                else
                {
                    storedIndex++;
                }
            }
            return null;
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
        /// Tells the listeners the list as read now.
        /// </summary>
        protected void SignalStatusChanged()
        {
            ValueUpdatedTime = PreciseClock.Now;
            _statusChanged?.Invoke(Value);
            ValueUpdated?.Invoke(this);
        }

        private TextValue ConstantValue(IStructure structure, int constantIndex)
        {
            int identifier = structure.Value[0].AsInt();
            EventStatusDescriptor.EventDescriptor knownEvent = _descriptor.Events.Find(e => e.Identifier == identifier);
            return knownEvent == null ? null : knownEvent.Constants[constantIndex];
        }
    }
}
