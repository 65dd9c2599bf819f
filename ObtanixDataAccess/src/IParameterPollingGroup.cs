/*
 * Disposable set of IUpdateValue items, added and removed per user object, with an Enabled switch
 * and an UpdateRate.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface IParameterPollingGroup : IDisposable
    {
        bool Enabled { get; set; }
        void Add(IUpdateValue parameter, object user);
        void Remove(IUpdateValue parameter, object user);
        void Clear();
        int UpdateRate { get; set; }
    }
}
