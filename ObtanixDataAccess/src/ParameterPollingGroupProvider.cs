/*
 * Hands out shared polling groups by Priority: the first two constructors build a 250 ms Default
 * group and a 1000 ms Low group, optionally with a custom update group factory, while the other
 * two key supplied groups by their UpdateRate cast to Priority. Dispose and Clear are passed on to
 * every group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obtanix.DataAccess
{
    public class ParameterPollingGroupProvider : IParameterPollingGroupProvider, IDisposable
    {
        private Dictionary<Priority, IParameterPollingGroup> _pollingGroups;

        public ParameterPollingGroupProvider(ISynchronizeInvoke synchronizingObject)
        {
            _pollingGroups = new Dictionary<Priority, IParameterPollingGroup>
                {
                    { Priority.Default, new ParameterPollingGroup(250, synchronizingObject) },
                    { Priority.Low, new ParameterPollingGroup(1000, synchronizingObject) }
                };
        }

        public ParameterPollingGroupProvider(ISynchronizeInvoke synchronizingObject, ParameterPollingGroup.UpdateGroupFactoryMethod createUpdateGroup)
        {
            _pollingGroups = new Dictionary<Priority, IParameterPollingGroup>
                {
                    { Priority.Default, new ParameterPollingGroup(250, synchronizingObject, createUpdateGroup) },
                    { Priority.Low, new ParameterPollingGroup(1000, synchronizingObject, createUpdateGroup) }
                };
        }

        public ParameterPollingGroupProvider(IEnumerable<IParameterPollingGroup> pollingGroups)
        {
            _pollingGroups = new Dictionary<Priority, IParameterPollingGroup>();
            foreach (var pollingGroup in pollingGroups)
            {
                // Two supplied groups with the same UpdateRate map to the same key, and
                // Dictionary.Add throws ArgumentException for the second.
                _pollingGroups.Add((Priority)pollingGroup.UpdateRate, pollingGroup);
            }
        }

        public ParameterPollingGroupProvider(IParameterPollingGroup pollingGroup)
        {
            _pollingGroups = new Dictionary<Priority, IParameterPollingGroup>
                {
                    { (Priority)pollingGroup.UpdateRate, pollingGroup }
                };
        }

        public IParameterPollingGroup GetParameterPollingGroup(Priority updatePriority)
        {
            // Asking for a priority that has no group throws KeyNotFoundException.
            return _pollingGroups[updatePriority];
        }

        public void Dispose()
        {
            foreach (var pollingGroup in _pollingGroups)
            {
                pollingGroup.Value.Dispose();
            }
        }

        public void Clear()
        {
            foreach (var pollingGroup in _pollingGroups)
            {
                pollingGroup.Value.Clear();
            }
        }
    }
}
