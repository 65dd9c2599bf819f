using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.Servlink
{
    /// <summary>
    /// The Servlink protocol for a network's parameter documents, whatever carries it.
    /// </summary>
    public class ApplicationProtocolFactory : IApplicationProtocolFactory
    {
        private readonly Parameter.ParameterBuilder _parameterBuilder = new Parameter.ParameterBuilder();

        public IParameterBuilder ParameterBuilder => _parameterBuilder;

        /// <summary>
        /// Protocol properties belong to CAN protocols, which Servlink is not one of.
        /// </summary>
        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return false;
        }

        public IUpdateGroup CreateUpdateGroup(DataAccess.ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(priority, updated);
        }

        /// <summary>
        /// The security the session's SID names; the session keeps it, so that its Security,
        /// IsLoggedIn and AuthorizedAt answer from it.
        /// </summary>
        public ISecurity CreateSecurity(DataAccess.ISession session)
        {
            session.CreateSecurity();
            return session.Security;
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, SaveFinishedDelegate saveFinishedDelegate,
                                                     SaveFailedDelegate saveFailedDelegate, DataAccess.ISession session, ISynchronizeInvoke synchronizeObject)
        {
            return ((Session)session).SaveValues(groupIds ?? new uint[0], () => saveFinishedDelegate(), failure => saveFailedDelegate(failure));
        }

        public virtual void Dispose()
        {
        }
    }
}
