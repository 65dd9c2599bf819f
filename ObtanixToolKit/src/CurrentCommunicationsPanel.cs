/*
 * Wraps an inner communications panel with a row of four buttons (disconnect, log in, log out,
 * save values) and passes most calls straight through to that panel. The owner feeds sessions,
 * bindings and device applications in through the Update, Add and Remove methods. It switches the
 * buttons on and off through the internal Enabled properties, since all four start disabled. A
 * click reads the panel's current selection and, if it holds at least one session, raises the
 * matching request event with that selection; this control carries out none of those actions
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKit
{
    public partial class CurrentCommunicationsPanel : UserControl
    {
        #region Events

        /// <summary>
        /// Raised by the disconnect button with the selected sessions. Nothing is raised when no
        /// handler is attached or the selection is empty.
        /// </summary>
        public event Action<ISession[]> DeviceDisconnectionRequested;

        public event Action<ISession[]> DeviceLoginRequested;

        public event Action<ISession[]> DeviceLogoutRequested;

        public event Action<ISession[]> DeviceSaveValuesRequested;

        #endregion

        public CurrentCommunicationsPanel()
        {
            InitializeComponent();
        }

        internal DeviceApplications ToolDevices
        {
            set { _communicationsPanel.ToolDevices = value; }
        }

        #region Event Handlers

        /// <summary>
        /// The add and remove accessors attach handlers directly to the inner panel's event, so
        /// this control never raises it itself and a handler sees whatever arguments the inner
        /// panel passes.
        /// </summary>
        public event Action<ISession, DesignedDeviceApplication> SelectedDeviceChanged
        {
            add { _communicationsPanel.SelectedDeviceChanged += value; }
            remove { _communicationsPanel.SelectedDeviceChanged -= value; }
        }

        public event Action<ISession[]> SelectedSessionChanged
        {
            add { _communicationsPanel.SelectionChanged += value; }
            remove { _communicationsPanel.SelectionChanged -= value; }
        }

        #endregion

        public void SetToolDeviceNone(DesignedDeviceApplication toolDevice)
        {
            _communicationsPanel.SetToolDeviceNone(toolDevice);
        }

        #region API for CommunicationsPanel

        public void Update(ISession[] sessions, BindingCache bindings)
        {
            _communicationsPanel.Update(sessions, bindings);
        }        

        public void Update(DeviceApplications deviceApps)
        {
            // Does the same as setting ToolDevices; both assign the inner panel's device
            // applications.
            _communicationsPanel.ToolDevices = deviceApps;
        }

        public void Add(DeviceBinding binding)
        {
            _communicationsPanel.Add(binding);
        }

        public void Add(ISession session)
        {
            _communicationsPanel.Add(session);
        }

        public void Add(DesignedDeviceApplication toolDevice)
        {
            _communicationsPanel.Add(toolDevice);
        }

        public void Remove(DesignedDeviceApplication toolDevice)
        {
            _communicationsPanel.Remove(toolDevice);
        }

        #endregion

        #region API associated with the buttons

        /// <summary>
        /// Write-only, like SaveValuesButtonEnabled: the owner decides when each action applies, as
        /// the buttons don't follow the selection on their own.
        /// </summary>
        internal bool DisconnectButtonEnabled
        {
            set { _disconnectButton.Enabled = value; }
        }

        internal bool LoginButtonEnabled
        {
            get { return _loginButton.Enabled; }
            set { _loginButton.Enabled = value; }
        }

        internal bool LogoutButtonEnabled
        {
            get { return _logoutButton.Enabled; }
            set { _logoutButton.Enabled = value; }
        }

        internal bool SaveValuesButtonEnabled
        {
            set { _saveValuesButton.Enabled = value; }
        }

        internal ISession[] SelectedSessions
        {
            get { return _communicationsPanel.SelectedSessions; }
        }

        private void _disconnectButton_Click(Object sender, EventArgs e)
        {
            // An empty selection ends the click silently, so subscribers always receive at least
            // one session.
            if (_communicationsPanel.SelectedSessions.Length == 0)
                return;

            if (DeviceDisconnectionRequested != null)
                DeviceDisconnectionRequested(_communicationsPanel.SelectedSessions);
        }

        private void _loginButton_Click(Object sender, EventArgs e)
        {
            if (_communicationsPanel.SelectedSessions.Length == 0)
                return;

            if (DeviceLoginRequested != null)
                DeviceLoginRequested(_communicationsPanel.SelectedSessions);
        }

        private void _logoutButton_Click(Object sender, EventArgs e)
        {
            if (_communicationsPanel.SelectedSessions.Length == 0)
                return;

            if (DeviceLogoutRequested != null)
                DeviceLogoutRequested(_communicationsPanel.SelectedSessions);
        }

        private void _saveValuesButton_Click(Object sender, EventArgs e)
        {
            if (_communicationsPanel.SelectedSessions.Length == 0)
                return;

            if (DeviceSaveValuesRequested != null)
                DeviceSaveValuesRequested(_communicationsPanel.SelectedSessions);
        } 

        #endregion

    }
}
