/*
 * Defines how a TCP application protocol plugs in: it reports a default port, creates polling
 * groups and device identifiers, and builds sessions for devices while reporting failures, new
 * sessions and existing ids through callbacks.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.Tcp
{
    public delegate bool ContainsSessionDelegate(string sessionId);

    public interface ITcpApplicationProtocolFactory : IApplicationProtocolFactory, IDisposable
    {
        int? DefaultPort { get; }
        bool IsPortConfigurable { get; }
        IParameterPollingGroup CreatePollingGroup();
        void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired, Action<Exception, string> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession);
        NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port);
    }
}
