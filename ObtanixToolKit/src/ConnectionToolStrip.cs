/*
 * Provides a tool strip with a checkable Connect button and a Disconnect button, and turns their
 * clicks into events for the owner. ConnectButtonClicked carries the Connect button's checked
 * state. The owner drives both buttons' Enabled state and clears the check through the public
 * members.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit
{
    public class ConnectionToolStrip : ToolStripEx
    {
        private ToolStripButton _connectButton;
        private ToolStripButton _disconnectButton;

        public event Action<bool> ConnectButtonClicked;
        public event Action DisconnectRequested;

        public ConnectionToolStrip()
        {
            _connectButton = new ToolStripButton("Connect",Obtanix.ToolKit.Properties.Resources.Connect, new EventHandler(ConnectButton_Clicked), "ConnectButton");
            _connectButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            // With CheckOnClick, the button toggles Checked before Click fires, so
            // ConnectButton_Clicked passes the new state: true after a press that checks it, false
            // after a press that unchecks it.
            _connectButton.CheckOnClick = true;
            this.Items.Add(_connectButton);

            _disconnectButton = new ToolStripButton("Disconnect", Obtanix.ToolKit.Properties.Resources.Disconnect, DisconnectButtonClicked, "DisconnectButton");
            _disconnectButton.ToolTipText = "Disconnect All Devices";
            _disconnectButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            // The button starts disabled, and only the DisconnectButtonEnabled setter turns it on.
            _disconnectButton.Enabled = false;
            this.Items.Add(_disconnectButton);

            // Keeps this strip's items out of ToolStripManager merges.
            this.AllowMerge = false;
        }

        public void ResetConnectionButton()
        {
            // Setting Checked does not raise Click, so this call does not raise
            // ConnectButtonClicked.
            _connectButton.Checked = false;
        }

        public bool DisconnectButtonEnabled
        {
            get{return _disconnectButton.Enabled;}
            set{_disconnectButton.Enabled = value;}
        }

        public bool ConnectButtonEnabled
        {
            get {return _connectButton.Enabled;}
            set {_connectButton.Enabled = value;}
        }

        private void ConnectButton_Clicked(object sender, EventArgs e)
        {
            if (ConnectButtonClicked != null)
            {
                ConnectButtonClicked(_connectButton.Checked);
            }
        }

        private void DisconnectButtonClicked(object sender, EventArgs e)
        {
            if (DisconnectRequested != null)
            {
                DisconnectRequested();
            }
        }
    }
}
