using System;


namespace Obtanix.DataAccess
{
    /// <summary>
    /// Creates protocol-specific parameter objects and update groups. Callers should check
    /// IsCompatible before use.
    /// </summary>
    public interface IApplicationProtocolFactory : IDisposable
    {
        IParameterBuilder ParameterBuilder { get; }
        bool IsCompatible(IProtocolProperties protocolProperties);
        /// <summary>
        /// The updated callback receives the same group that this method returns.
        /// </summary>
        IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated);
    }
}
