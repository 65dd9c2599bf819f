using System;
using System.ComponentModel;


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
        /// <summary>
        /// The security of a session, or null when its device has none.
        /// </summary>
        ISecurity CreateSecurity(ISession session);
        /// <summary>
        /// Starts saving the values of the given non-volatile groups; disposing the result stops
        /// it. A ParameterDocument takes this as its CreateSaveValuesOperationDelegate.
        /// </summary>
        IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, SaveFinishedDelegate saveFinishedDelegate,
                                              SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject);
    }
}
