/*
 * Holds one structure-parameter value in memory, starting from the descriptor's initial value, and
 * exposes it through the value-update interface without any device or session access. WriteValue
 * stores the new value at once, reports success, raises ValueUpdated and then marks the cache
 * changed, which raises Changed. UpdateValue reads nothing and only re-raises ValueUpdated with
 * the value already held. Serialization stores the descriptor and the current value under two
 * fixed keys.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Class intended to be used to hold structure parameter values without having to update settings file appropriately.
    /// For example a RtIO structure parameter.
    /// This always reads the initial sid value upon construction.
    /// </summary>
    [Serializable]
    internal class StructureParameterValueCache : IStructureParameterValueCache, IUpdateValue, ISerializable
    {
        #region Constructor

        private readonly StructureParameterDescriptor _descriptor;

        /// <summary>
        /// Constructor
        /// </summary>
        public StructureParameterValueCache(StructureParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            // Seeds the value from the descriptor, so IsValued is true from construction unless
            // InitialValue is null; HasChanges starts false.
            TextValue = _descriptor.InitialValue;
        }

        /// <summary>
        /// Chains to the first constructor, so the initial value is read first and then replaced by
        /// value, without raising any event or marking changes.
        /// </summary>
        public StructureParameterValueCache(StructureParameterDescriptor descriptor, TextValue value)
            : this(descriptor)
        {
            TextValue = value;
        }

        /// <summary>
        /// Deserialization constructor; the key strings must match the ones written in
        /// GetObjectData, or GetValue throws.
        /// </summary>
        protected StructureParameterValueCache(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (StructureParameterDescriptor)info.GetValue("_descriptor", typeof(StructureParameterDescriptor));
            TextValue = (TextValue)info.GetValue("TextValue", typeof(TextValue));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("TextValue", TextValue);
        }

        #endregion.

        #region IUpdateValue Members.

        /// <summary>
        /// Raised by WriteValue and by both UpdateValue overloads, always with this cache as the
        /// argument.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated;

        /// <summary>
        /// Only adds the handler and does not call it with the current value; the handler runs on
        /// the next write or update.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public DateTime ValueUpdatedTime { get; set; }

        public bool IsWriting { get { return false; } }

        /// <summary>
        /// Valued exactly when TextValue is non-null, so writing null makes the cache unvalued.
        /// </summary>
        public bool IsValued { get { return (TextValue != null); } }

        public void BeUnvalued() { }

        /// <summary>
        /// The write always succeeds and priority is ignored; the callback gets true before
        /// ValueUpdated listeners run, and Changed fires last.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            TextValue = value;
            if (writeFinished != null)
            {
                writeFinished(true);
            }
            IndicateValueUpdated();
            // Set on every write, even when the value is unchanged, and Changed is raised even if
            // HasChanges was already true.
            HasChanges = true;
        }

        public void AbortReadRequest() { }

        public void AbortWriteRequest() { }

        public bool IsReadRestricted { get { return false; } }

        public bool IsWriteRestricted { get { return false; } }

        public TextValue TextValue
        {
            get; private set;
        }
        #endregion.

        #region IContainerItem Members.
        private bool _hasChanges;
        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            // Every assignment raises Changed, including ClearChanges when nothing had changed.
            private set
            {
                _hasChanges = value;
                // Copies the handler to a local so an unsubscription between the null check and
                // the call cannot leave a null delegate.
                var eh = Changed;
                if (eh != null)
                    eh();
            }
        }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public event Action Changed;

        #endregion.

        #region IUpdateValue Members.
        /// <summary>
        /// Signals that the current value was updated
        /// </summary>
        /// <param name="priority">Not used</param>
        public void UpdateValue(int priority)
        {
            UpdateValue();
        }

        public void UpdateValue()
        {
            IndicateValueUpdated();
        }

        public ISession Session
        {
            get
            {
                return null;
            }
            set
            {
                throw new InvalidOperationException("The method or operation is not implemented.");
            }
        }
        #endregion.

        /// <summary>
        /// With no subscribers this does nothing; otherwise each handler gets this cache.
        /// </summary>
        private void IndicateValueUpdated()
        {
            if (ValueUpdated != null)
            {
                ValueUpdated(this);
            }
        }
    }
}
