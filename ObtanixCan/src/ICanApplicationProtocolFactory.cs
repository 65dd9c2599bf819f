using System;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    /// <summary>
    /// Lets a factory skip a device that already has a session.
    /// </summary>
    public delegate bool ContainsSessionDelegate(string sessionId);

    /// <summary>
    /// A device protocol over CAN: it opens the sessions to the devices its protocol properties
    /// name, on the network's channel.
    /// </summary>
    public interface ICanApplicationProtocolFactory : IApplicationProtocolFactory
    {
        /// <summary>
        /// Failures are reported through connectFailed on the synchronizing object, not thrown.
        /// </summary>
        void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptionRequired, Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession);

        void AbortBuildingSessions();

        /// <summary>
        /// Lets the protocol set the channel up for the frames it takes before sessions are built.
        /// </summary>
        void ConfigureMessageFilter(ICanChannel canChannel);
    }
}
