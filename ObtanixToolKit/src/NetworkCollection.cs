using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Can;
using Obtanix.Can.Kvaser;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;
using Obtanix.Tcp;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The networks the program can connect on: the TCP/IP network (Servlink and XCP devices),
    /// one Servlink network for each serial port of the shared serial host and one XCP network
    /// for each channel of the CAN adapters. Their properties are kept in the application
    /// properties.
    /// </summary>
    public class NetworkCollection : IEnumerable<INetwork>
    {
        private readonly List<INetwork> _networks = new List<INetwork>();
        private readonly INetworkPropertiesStore _propertiesStore;

        private NetworkCollection(INetworkPropertiesStore propertiesStore)
        {
            _propertiesStore = propertiesStore;
        }

        /// <summary>
        /// Without a shared serial client (the host is not running) there are no serial networks.
        /// </summary>
        public static NetworkCollection CreateNetworks(ISynchronizeInvoke synchronizingObject, SharedSerialClient sharedSerialClient, IServiceProvider serviceProvider)
        {
            INetworkPropertiesStore store = (serviceProvider == null ? null : serviceProvider.GetService(typeof(INetworkPropertiesStore)) as INetworkPropertiesStore)
                                            ?? ApplicationProperties.Singleton;
            var networks = new NetworkCollection(store);
            networks._networks.AddRange(TcpNetwork.CreateNetworks(store, synchronizingObject, new ITcpApplicationProtocolFactory[]
            {
                new Obtanix.Servlink.Tcp.ApplicationProtocolFactory(synchronizingObject),
                new Obtanix.Xcp.Tcp.ApplicationProtocolFactory(synchronizingObject)
            }));
            networks.RefreshSerialPorts(synchronizingObject, sharedSerialClient);
            // One CAN network (XCP) for each channel of the Kvaser driver, where the program has one.
            var kvaserDriver = serviceProvider == null ? null : serviceProvider.GetService(typeof(IKvaserDriver)) as IKvaserDriver;
            if (kvaserDriver != null)
            {
                networks._networks.AddRange(CanNetwork.CreateNetworks(store, synchronizingObject, KvaserChannel.CreateChannels(kvaserDriver),
                    new ICanApplicationProtocolFactory[] { new Obtanix.Xcp.Can.ApplicationProtocolFactory(synchronizingObject) }));
            }
            return networks;
        }

        /// <summary>
        /// The network of that name (a serial port's name, or the TCP/IP network's); null if none.
        /// </summary>
        public INetwork this[string name]
        {
            get { return _networks.FirstOrDefault(network => network.ToString() == name); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public INetwork NetworkThatOwns(ISession session)
        {
            return _networks.FirstOrDefault(network => network.OwnsSession(session));
        }

        /// <summary>
        /// The sessions of all networks.
        /// </summary>
        public ISession[] Sessions
        {
            get { return _networks.SelectMany(network => network.Sessions).ToArray(); }
        }

        /// <summary>
        /// Adds a network for each serial port that came and disposes the network of each port
        /// that went, unless it has sessions.
        /// </summary>
        public void RefreshSerialPorts(ISynchronizeInvoke synchronizingObject, SharedSerialClient sharedSerialClient)
        {
            if (sharedSerialClient == null)
            {
                return;
            }
            INetwork[] current = ServlinkSerialNetwork.CreateNetworks(_propertiesStore, sharedSerialClient);
            foreach (INetwork network in current)
            {
                if (Contains(network.ToString()))
                {
                    network.Dispose();
                }
                else
                {
                    _networks.Add(network);
                }
            }
            foreach (INetwork gone in _networks.OfType<ServlinkSerialNetwork>()
                         .Where(network => network.Sessions.Length == 0 && !current.Any(port => port.ToString() == network.ToString())).ToList())
            {
                _networks.Remove(gone);
                gone.Dispose();
            }
        }

        public IEnumerator<INetwork> GetEnumerator()
        {
            return _networks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
