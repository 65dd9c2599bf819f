/*
 * Creates Servlink sessions over TCP: for each device identifier it builds a connection builder
 * from host and port, skips devices whose identifier already has a session, and hands each new
 * session to the caller with its connect failures forwarded. The synchronizing object given at
 * construction goes to each connection builder and polling group created here.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using Obtanix.Tcp;

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// Servlink over TCP/IP, as a protocol of the TCP network: a session for each device
    /// (host and port) that has none yet, reporting on the synchronizing object.
    /// </summary>
    public class ApplicationProtocolFactory : Servlink.ApplicationProtocolFactory, ITcpApplicationProtocolFactory
    {
        private readonly ISynchronizeInvoke _synchronizingObject;

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject;
        }

        public int? DefaultPort => ConnectionBuilder.DefaultPort;

        public bool IsPortConfigurable => true;

        public IParameterPollingGroup CreatePollingGroup()
        {
            return new ServlinkParameterPollingGroup(_synchronizingObject);
        }

        public void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired, Action<Exception, string> connectFailed,
                                  Action<DataAccess.ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            foreach (NetworkProperties.DeviceIdentifier deviceId in deviceIds)
            {
                // The builder's Identifier is what containsSession checks, so devices are compared
                // by the identifier the builder derives from host and port.
                var connectionBuilder = new ConnectionBuilder(deviceId.Host, deviceId.Port, _synchronizingObject);
                if (containsSession(connectionBuilder.Identifier))
                {
                    continue;
                }
                var session = new Session(interfaceDescriptoinRequired, connectionBuilder);
                // The failure callback receives the failing session's identifier, so a single
                // handler serves every session built in this call.
                session.ConnectFailed += (failedSession, exception) => connectFailed(exception, failedSession.Identifier);
                sessionCreated(session);
            }
        }

        public NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port)
        {
            return new NetworkProperties.DeviceIdentifier(host, port);
        }

        public override string ToString()
        {
            return "Servlink";
        }
    }
}
