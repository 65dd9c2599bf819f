using System.Collections.Generic;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Tracks which parameters hold changes (values not yet saved to non-volatile memory, or
    /// buffered edits not yet written). An item counts as changed while it reports HasChanges;
    /// StatusChanged is raised when the whole status flips.
    /// </summary>
    public class ChangeStatus : IChangeStatus
    {
        private readonly List<object> _changedItems = new List<object>();

        public event ChangeStatusEventHandler StatusChanged;

        public bool HasChanges => _changedItems.Count > 0;

        public void ListenForChanges(IParameter parameter)
        {
            parameter.Changed += ParameterChanged;
        }

        /// <summary>
        /// A parameter that no longer has changes leaves the set; any other item joins it.
        /// </summary>
        public void ItemChanged(object item)
        {
            bool hadChanges = HasChanges;
            IParameter parameter = item as IParameter;
            if (parameter != null && !parameter.HasChanges)
            {
                _changedItems.Remove(item);
            }
            else if (!_changedItems.Contains(item))
            {
                _changedItems.Add(item);
            }
            SignalIfFlipped(hadChanges);
        }

        public void Reset()
        {
            bool hadChanges = HasChanges;
            _changedItems.Clear();
            SignalIfFlipped(hadChanges);
        }

        /// <summary>
        /// The non-volatile groups of the changed parameters, each once.
        /// </summary>
        public uint[] GetChangedNVGroupIds()
        {
            return _changedItems.OfType<IBasicOrArrayParameter>().Select(parameter => parameter.Descriptor.NonVolatileGroupId).Distinct().ToArray();
        }

        private void ParameterChanged(IParameter parameter)
        {
            ItemChanged((object)parameter);
        }

        private void SignalIfFlipped(bool hadChanges)
        {
            if (hadChanges != HasChanges)
            {
                StatusChanged?.Invoke(this);
            }
        }
    }

    /// <summary>
    /// The status of a document that tracks no changes: it never has any.
    /// </summary>
    public sealed class NullChangeStatus : IChangeStatus
    {
        public static readonly NullChangeStatus SINGLETON = new NullChangeStatus();

        private NullChangeStatus()
        {
        }

        public event ChangeStatusEventHandler StatusChanged
        {
            add { }
            remove { }
        }

        public bool HasChanges => false;

        public void ListenForChanges(IParameter parameter)
        {
        }

        public void ItemChanged(object item)
        {
        }

        public void Reset()
        {
        }

        public uint[] GetChangedNVGroupIds()
        {
            return new uint[0];
        }
    }
}
