using System;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Lets the user pick a network in a NetworkSelectionPanel and edit its properties; tells
    /// whether a connection can be made on the pick. While an application is loaded, only
    /// networks that can load applications are listed.
    /// </summary>
    public class NetworkSelectionPanelController : IDisposable
    {
        private readonly NetworkSelectionPanel _panel;
        private bool _allowNewConnections = true;
        private bool _connectionAllowed;

        public event Action<bool> ConnectionAllowedChanged;

        public NetworkSelectionPanelController(NetworkSelectionPanel panel, NetworkCollection networks, bool loadingApplication)
        {
            _panel = panel;
            foreach (INetwork network in networks.Where(n => !loadingApplication || n.SupportsApplicationLoading))
            {
                _panel.NetworkList.Items.Add(network);
            }
            _panel.NetworkList.SelectedIndexChanged += SelectedIndexChanged;
            INetwork lastUsed = networks[ApplicationProperties.Singleton.GetLastUsedNetworkName() ?? string.Empty];
            if (lastUsed != null && _panel.NetworkList.Items.Contains(lastUsed))
            {
                _panel.NetworkList.SelectedItem = lastUsed;
            }
            else if (_panel.NetworkList.Items.Count > 0)
            {
                _panel.NetworkList.SelectedIndex = 0;
            }
        }

        public INetwork SelectedNetwork
        {
            get { return _panel.NetworkList.SelectedItem as INetwork; }
        }

        /// <summary>
        /// Whether the user may pick another network. Setting it also tells the listeners
        /// whether a connection can be made now (they subscribe after the first pick).
        /// </summary>
        public bool NetworkSelectionEnabled
        {
            set
            {
                _panel.NetworkList.Enabled = value;
                UpdateConnectionAllowed(true);
            }
        }

        /// <summary>
        /// Whether a connection may be made at all (false while the network is busy).
        /// </summary>
        public bool AllowNewConnections
        {
            set
            {
                _allowNewConnections = value;
                UpdateConnectionAllowed(false);
            }
        }

        public void Dispose()
        {
            _panel.NetworkList.SelectedIndexChanged -= SelectedIndexChanged;
            _panel.PropertyGrid.SelectedObject = null;
        }

        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            INetwork network = SelectedNetwork;
            _panel.PropertyGrid.SelectedObject = network == null ? null : network.Properties;
            UpdateConnectionAllowed(false);
        }

        private void UpdateConnectionAllowed(bool notify)
        {
            INetwork network = SelectedNetwork;
            bool allowed = _allowNewConnections && network != null && network.CanConnect;
            if (allowed != _connectionAllowed || notify)
            {
                _connectionAllowed = allowed;
                if (ConnectionAllowedChanged != null)
                {
                    ConnectionAllowedChanged(allowed);
                }
            }
        }
    }
}
