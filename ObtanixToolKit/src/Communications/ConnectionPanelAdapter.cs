/*
 * Hosts a Windows Forms connection panel inside WPF and turns the panel's connect request into
 * execution of a routed command whose parameter is the currently selected network. Setting
 * Networks builds a network selection controller over the panel's selection area. That
 * controller's connection-allowed changes switch the panel's connect button on and off. The
 * NetworkSelectionEnabled value is kept on the adapter and pushed into the controller whenever one
 * exists.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.Communications;
using System.Windows.Input;

namespace Obtanix.ToolKit.Communications
{
    public class ConnectionPanelAdapter : FixedWindowsFormsHost
    {
        private NetworkSelectionPanelController _networkSelectionPanelController;
        private readonly ConnectionPanel _connectionPanel;
        /// <summary>
        /// Kept here so a value set before Networks is assigned still reaches the controller when
        /// it is created.
        /// </summary>
        private bool _networkSelectionEnabled = true;

        public ConnectionPanelAdapter()
        {
            _connectionPanel = new ConnectionPanel();
            _connectionPanel.DeviceConnectionRequested += DeviceConnectionRequested;

            // Add the control to a control host
            Child = _connectionPanel;

            // Set the width and height the control host to fit the child
            Width = _connectionPanel.Width;
            Height = _connectionPanel.Height;

            // Add some spacing between the control and the parent host container
            Padding = new Thickness(5);
        }

        /// <summary>
        /// Each change of Networks runs NetworksPropertyChanged, which builds a fresh controller
        /// over the same panel and replaces the previous one.
        /// </summary>
        public static readonly DependencyProperty NetworksProperty =
            DependencyProperty.Register("Networks", typeof(NetworkCollection),
                typeof(ConnectionPanelAdapter), new PropertyMetadata(NetworksPropertyChanged));

        /// <summary>
        /// A plain property rather than a dependency property, so it cannot be the target of a data
        /// binding and must be assigned directly.
        /// </summary>
        public RoutedCommand Command
        {
            get;
            set;
        }

        public bool NetworkSelectionEnabled
        {
            get
            {
                return _networkSelectionEnabled;
            }
            set
            {
                _networkSelectionEnabled = value;

                // Before Networks is set there is no controller; the stored value is applied later
                // in CreateNetworkSelectioncontroller.
                if (_networkSelectionPanelController != null)
                {
                    _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
                }
            }
        }

        private static void NetworksPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConnectionPanelAdapter connectionPanelAdapter = (ConnectionPanelAdapter)d;
            connectionPanelAdapter.CreateNetworkSelectioncontroller((NetworkCollection)e.NewValue);
        }

        public NetworkCollection Networks
        {
            get { return (NetworkCollection)GetValue(NetworksProperty); }
            set { SetValue(NetworksProperty, value); }
        }

        private void CreateNetworkSelectioncontroller(NetworkCollection networks)
        {
            _networkSelectionPanelController = new NetworkSelectionPanelController(_connectionPanel.NetworkSelectionPanel, networks, false);
            _networkSelectionPanelController.ConnectionAllowedChanged += _networkSelectionPanelController_ConnectionAllowedChanged;
            // Copies the stored flag so a value set before this controller existed still takes
            // effect.
            _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
        }

        private void DeviceConnectionRequested()
        {
            // Passing this as the target raises the routed command from the adapter, so command
            // bindings are looked up from this element upward.
            if (Command != null)            
                Command.Execute(this._networkSelectionPanelController.SelectedNetwork, this);            
        }

        private void _networkSelectionPanelController_ConnectionAllowedChanged(bool allowConnection)
        {
            // Skips the update once the panel has been disposed, since the handler keeps the
            // controller subscribed to this adapter.
            if (_connectionPanel != null && !_connectionPanel.IsDisposed)            
                _connectionPanel.ConnectButtonEnabled = allowConnection;            
        }
    }
}
