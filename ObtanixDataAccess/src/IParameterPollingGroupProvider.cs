/*
 * Returns the IParameterPollingGroup for an update Priority and offers Clear.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface IParameterPollingGroupProvider : IDisposable
    {
        IParameterPollingGroup GetParameterPollingGroup(Priority updatePriority);
        void Clear();
    }
}
