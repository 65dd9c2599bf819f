using System;
using System.Windows;
using System.Windows.Input;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// A view model for the network selection control
    /// </summary>
    public class NetworkSelectionViewModel : IDisposable
    {
        private bool _loadingApplication;
        private INetwork _selectedNetwork;

        /// <summary>
        /// Creates a new NetworkSelectionViewModel
        /// </summary>
        /// <param name="networks">The networks to include in the UI</param>
        /// <param name="loadingApplication">True if an application is being loaded</param>
        public NetworkSelectionViewModel(NetworkCollection networks, bool loadingApplication)
        {
            Networks = networks;
            _loadingApplication = loadingApplication;

            NetworkSelectionEnabled = true;

            // Register to listen for network status changes (Connected, Disconnected, etc)
            foreach (INetwork n in Networks)
            {
                // Each network keeps this view model referenced and notified until Dispose
                // unsubscribes.
                n.StatusChanged += Network_NetworkStatusChanged;
            }

            // Selects the first network only. An empty collection leaves SelectedNetwork null.
            foreach (INetwork n in networks)
            {
                SelectedNetwork = n;
                break;
            }
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            // Networks has a private setter, so this is the same collection the constructor
            // subscribed to.
            foreach (INetwork n in Networks)
            {
                n.StatusChanged -= Network_NetworkStatusChanged;
            }
        }

        /// <summary>
        /// Gets or sets whether the network selection control can be changed
        /// </summary>
        public bool NetworkSelectionEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected network
        /// </summary>
        public INetwork SelectedNetwork
        {
            get
            {
                return _selectedNetwork;
            }
            set
            {
                // Raises no change notification and does not requery commands.
                _selectedNetwork = value;
            }
        }

        /// <summary>
        /// Gets the network collection
        /// </summary>
        public NetworkCollection Networks
        {
            get;
            private set;
        }

        /// <summary>
        /// Called when the status of a network changes
        /// </summary>
        /// <param name="network">The network</param>
        private void Network_NetworkStatusChanged (Obtanix.DataAccess.INetwork network)
        {
            // Only a status change of the selected network makes WPF re-evaluate CanExecute on its
            // commands. Changes on other networks are ignored.
            if (network == SelectedNetwork)
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
