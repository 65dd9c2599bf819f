/*
 * Shows a list of device sessions and tells a host callback whether the single selected session is
 * connected. The constructor adds one row per session through AddSession, which subscribes the
 * panel to that session's Connected, Reconnecting and Aborted events. Those handlers refresh the
 * row's status cell and report the selection state again. UpdateDevices refreshes known rows and
 * adds unseen sessions, and Dispose unsubscribes from each tagged session.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Wizard {

    public class DeviceSelectionPanel : System.Windows.Forms.UserControl {
        public delegate void DeviceDoubleClickCallback();
        private event Action<bool> _deviceSelected;
        private event DeviceDoubleClickCallback _deviceDoubleClicked;

        private ListView _devicesListView;
        private System.Windows.Forms.ColumnHeader _deviceColumnHeader;
        private System.Windows.Forms.ColumnHeader _statusColumnHeader;

        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// Rows are added before the callbacks are attached, so auto-selecting the first row here
        /// finds no selection callback to invoke.
        /// </summary>
        public DeviceSelectionPanel(ISession[] sessions, Action<bool> deviceSelected, DeviceDoubleClickCallback deviceDoubleClicked) {
            InitializeComponent();
            foreach (ISession session in sessions) {
                AddSession(session);
            }
            _deviceSelected += deviceSelected;
            _deviceDoubleClicked += deviceDoubleClicked;
        }

        /// <summary>
        /// With no row selected, indexing SelectedItems throws, so read this only after the
        /// selection callback has reported true.
        /// </summary>
        public DeviceBinding SelectedDevice {
            get {
                return new DeviceBinding((ISession)_devicesListView.SelectedItems[0].Tag, null);
            }
        }

        protected override void Dispose(bool disposing) {
            if (!IsDisposed) {
                if (disposing) {
                    if (_components != null) {
                        _components.Dispose();
                    }
                    _deviceDoubleClicked = null;
                    _deviceSelected = null;
                    // Removes the handlers AddSession attached, so the sessions stop calling into
                    // this panel and its list view.
                    foreach (ListViewItem item in _devicesListView.Items) {
                        if (item.Tag is ISession) {
                            ISession session = item.Tag as ISession;
                            session.Aborted -= SessionStatus;
                            session.Connected -= SessionConnected;
                            session.Reconnecting -= SessionStatus;
                        }
                    }
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent() {
            _devicesListView = new ListView();
            _deviceColumnHeader = new System.Windows.Forms.ColumnHeader();
            _statusColumnHeader = new System.Windows.Forms.ColumnHeader();

            SuspendLayout();

            _devicesListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _devicesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { _deviceColumnHeader, _statusColumnHeader });
            _devicesListView.FullRowSelect = true;
            _devicesListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _devicesListView.HideSelection = false;
            _devicesListView.Location = new System.Drawing.Point(19, 15);
            _devicesListView.MultiSelect = false;
            _devicesListView.Name = "_devicesListView";
            _devicesListView.ShowGroups = false;
            _devicesListView.Size = new System.Drawing.Size(325, 219);
            _devicesListView.TabIndex = 0;
            _devicesListView.UseCompatibleStateImageBehavior = false;
            _devicesListView.View = View.Details;
            _devicesListView.DoubleClick += new System.EventHandler(this._devicesListView_DoubleClick);
            _devicesListView.SelectedIndexChanged += new System.EventHandler(this._devicesListView_SelectedIndexChanged);

            _deviceColumnHeader.Text = "Device";
            _deviceColumnHeader.Width = 200;

            _statusColumnHeader.Text = "Status";
            _statusColumnHeader.Width = 120;

            Controls.Add(_devicesListView);
            Name = "DeviceSelectionPanel";
            Size = new System.Drawing.Size(360, 264);

            ResumeLayout(false);
        }
        #endregion

        public void SessionConnected(ISession session, bool isReconnecting) {
            SessionStatus(session);
        }

        /// <summary>
        /// Finds the row by reference to its session and rewrites the status cell, which is
        /// sub-item 1 as set up in AddSession. It then reports the selection state again, because
        /// the selected session may have just connected or dropped. A session with no row is
        /// ignored.
        /// </summary>
        public void SessionStatus(ISession session) {
            foreach (ListViewItem item in _devicesListView.Items) {
                if (item.Tag == session) {
                    item.SubItems[1].Text = session.Status.ToString();
                    if (_deviceSelected != null) {
                        _deviceSelected(_devicesListView.SelectedItems.Count == 1 && ((ISession)_devicesListView.SelectedItems[0].Tag).IsConnected);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Matching rows get fresh device id and status text, and unseen sessions get new rows.
        /// Rows for sessions missing from the array stay in the list.
        /// </summary>
        public void UpdateDevices(ISession[] sessions, INetwork network) {
            bool devicePresent;
            foreach (ISession session in sessions) {
                devicePresent = false;
                foreach (ListViewItem item in _devicesListView.Items) {
                    if (item.Tag == session) {
                        item.Text = session.DeviceNetworkId;
                        item.SubItems[1].Text = session.Status.ToString();
                        devicePresent = true;
                        break;
                    }
                }
                if (!devicePresent) {
                    // it's a new device, add it
                    AddSession(session);
                }
            }
        }

        private void AddSession(ISession session) {
            ListViewItem item;
            item = new ListViewItem(session.DeviceNetworkId);
            item.Tag = session;
            item.SubItems.Add(session.Status.ToString());
            session.Connected += SessionConnected;
            session.Reconnecting += SessionStatus;
            session.Aborted += SessionStatus;
            _devicesListView.Items.Add(item);
            // Only the very first row added is auto-selected.
            if (_devicesListView.Items.Count == 1) {
                _devicesListView.Items[0].Selected = true;
            }
        }

        private void _devicesListView_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (_deviceSelected != null) {
                _deviceSelected(_devicesListView.SelectedItems.Count == 1 && ((ISession)_devicesListView.SelectedItems[0].Tag).IsConnected);
            }
        }

        private void _devicesListView_DoubleClick(object sender, System.EventArgs e) {
            // Acts only on the same condition reported as true to the selection callback: exactly
            // one connected session selected.
            if (_devicesListView.SelectedItems.Count != 1 || !((ISession)_devicesListView.SelectedItems[0].Tag).IsConnected) return;
            if (_deviceDoubleClicked != null) {
                _deviceDoubleClicked();
            }
        }

    }
}
