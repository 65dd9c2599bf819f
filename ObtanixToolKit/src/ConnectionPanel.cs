/*
 * Strip along the bottom of a network selection panel, with a Connect button and a checkbox. The
 * button does nothing itself: clicking it raises DeviceConnectionRequested. The checkbox is kept
 * in step both ways with the shared UseDefaultPort setting. The owner must enable the button
 * through ConnectButtonEnabled, because the designer creates it disabled.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Obtanix.ToolKit
{
    partial class ConnectionPanel : UserControl
    {
        public event Action DeviceConnectionRequested;

        public ConnectionPanel()
        {
            InitializeComponent();

            ApplicationProperties.Singleton.PropertyChanged += ApplicationPropertyChanged;
            // When the setting is true, this raises CheckedChanged, which writes the same value
            // back to the setting.
            _alwaysConnectCheckBox.Checked = ApplicationProperties.Singleton.UseDefaultPort;
        }

        internal ToolKit.Communications.NetworkSelectionPanel NetworkSelectionPanel { get { return _networkSelectionPanel; } }

        internal bool ConnectButtonEnabled { set { _connectButton.Enabled = value; } }


        private void _connectButton_Click(object sender, EventArgs e)
        {
            if (DeviceConnectionRequested != null)
                DeviceConnectionRequested();
        }

        private void _alwaysConnectCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ApplicationProperties.Singleton.UseDefaultPort = _alwaysConnectCheckBox.Checked;
        }

        private void ApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The loop ends because CheckBox only raises CheckedChanged when Checked actually
            // changes.
            if (e.PropertyName.Equals("UseDefaultPort"))
                _alwaysConnectCheckBox.Checked = ApplicationProperties.Singleton.UseDefaultPort;
        }
    }
}
