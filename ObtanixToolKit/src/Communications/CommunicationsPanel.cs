/*
 * A grid of network sessions with one row per session; each row keeps its session in its Tag, and
 * its last column is a list cell bound to the shared _toolDevices list. Update, both Add overloads
 * that take a session or a binding, and Show fill rows from sessions and bindings, adding any
 * device a row shows to that list. The _updating flag is raised around these row changes, so the
 * grid's events raise SelectedDeviceChanged and SelectionChanged only for the user's own picks and
 * clicks. Update, those Add overloads and Remove fall back to the entry given to
 * SetToolDeviceNone, so that entry is set first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// The devices the network has sessions with, one row each (device, application, status), and
    /// the tool's designed device each is bound to, chosen in the row's list ("&lt;None&gt;"
    /// unbinds).
    /// </summary>
    public class CommunicationsPanel : UserControl
    {
        private readonly DataGridView _grid = new DataGridView();
        private readonly DataGridViewComboBoxColumn _toolDeviceColumn = new DataGridViewComboBoxColumn();
        private readonly BindingList<DesignedDeviceApplication> _toolDevices = new BindingList<DesignedDeviceApplication>();
        /// <summary>
        /// The entry that means no device; it is null until SetToolDeviceNone is called.
        /// </summary>
        private DesignedDeviceApplication _toolDeviceNone;
        /// <summary>
        /// True while the code itself changes rows or cells, so the grid's events are not passed on
        /// as user actions.
        /// </summary>
        private bool _updating;

        /// <summary>
        /// The user bound the session to another designed device (or to "&lt;None&gt;").
        /// </summary>
        public event Action<ISession, DesignedDeviceApplication> SelectedDeviceChanged;

        public event Action<ISession[]> SelectionChanged;

        public CommunicationsPanel()
        {
            _grid.Name = "_grid";
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add(NewTextColumn("Device"));
            _grid.Columns.Add(NewTextColumn("Application"));
            _grid.Columns.Add(NewTextColumn("Status"));
            _toolDeviceColumn.HeaderText = "Tool Device";
            _toolDeviceColumn.CellTemplate = new DGVComboBoxItemCell();
            _toolDeviceColumn.DataSource = _toolDevices;
            _toolDeviceColumn.DisplayMember = "Name";
            _grid.Columns.Add(_toolDeviceColumn);
            _grid.CurrentCellDirtyStateChanged += GridCurrentCellDirtyStateChanged;
            _grid.CellValueChanged += GridCellValueChanged;
            _grid.SelectionChanged += GridSelectionChanged;
            // A list cell whose value is not in the data source raises DataError; the exception is
            // dropped instead of being thrown.
            _grid.DataError += delegate(object sender, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
            Controls.Add(_grid);
        }

        /// <summary>
        /// The designed devices of the tool's current view, offered in each row after
        /// "&lt;None&gt;".
        /// </summary>
        public DeviceApplications ToolDevices
        {
            set
            {
                // The list is rebuilt with the none entry first, and a null value leaves only that
                // entry. Each row whose device is no longer in the list is then set to the none
                // entry, so no cell holds a value the list cannot show.
                _updating = true;
                _toolDevices.Clear();
                _toolDevices.Add(_toolDeviceNone);
                if (value != null)
                {
                    foreach (DesignedDeviceApplication toolDevice in value)
                    {
                        _toolDevices.Add(toolDevice);
                    }
                }
                foreach (DataGridViewRow row in _grid.Rows)
                {
                    if (!_toolDevices.Contains(row.Cells[_toolDeviceColumn.Index].Value as DesignedDeviceApplication))
                    {
                        row.Cells[_toolDeviceColumn.Index].Value = _toolDeviceNone;
                    }
                }
                _updating = false;
            }
        }

        public ISession[] SelectedSessions
        {
            // Rows are sorted by index, so the sessions come in grid order and not in the order
            // they were selected.
            get { return _grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(row => row.Index).Select(row => (ISession)row.Tag).ToArray(); }
        }

        /// <summary>
        /// The entry that stands for no designed device.
        /// </summary>
        public void SetToolDeviceNone(DesignedDeviceApplication toolDevice)
        {
            // The new none entry takes the old one's place at the head of the list; rows that
            // still show the old entry are not changed.
            _toolDevices.Remove(_toolDeviceNone);
            _toolDeviceNone = toolDevice;
            _toolDevices.Insert(0, toolDevice);
        }

        /// <summary>
        /// Shows the sessions (rows of the others go) with their status and the designed device
        /// each is bound to.
        /// </summary>
        public void Update(ISession[] sessions, BindingCache bindings)
        {
            _updating = true;
            // Rows whose session is not in the new array are removed. ToList copies them first
            // because the row collection cannot change while it is being enumerated.
            foreach (DataGridViewRow row in _grid.Rows.Cast<DataGridViewRow>().Where(row => !sessions.Contains((ISession)row.Tag)).ToList())
            {
                _grid.Rows.Remove(row);
            }
            foreach (ISession session in sessions)
            {
                // An existing row is reused when its Tag is the same session object. A session
                // with no binding, or a null cache, shows the none entry.
                DataGridViewRow row = RowOf(session) ?? NewRow(session);
                DeviceBinding binding = bindings == null ? null : bindings.FindBinding(session);
                Show(row, binding == null ? _toolDeviceNone : binding.DesignedDevice);
            }
            _updating = false;
            // Raised once here, after _updating is cleared, because the rows removed or added
            // above may have changed the selection.
            OnSelectionChanged();
        }

        public void Add(ISession session)
        {
            _updating = true;
            Show(RowOf(session) ?? NewRow(session), _toolDeviceNone);
            _updating = false;
        }

        public void Add(DeviceBinding binding)
        {
            _updating = true;
            Show(RowOf(binding.Session) ?? NewRow(binding.Session), binding.DesignedDevice);
            _updating = false;
        }

        public void Add(DesignedDeviceApplication toolDevice)
        {
            if (!_toolDevices.Contains(toolDevice))
            {
                _toolDevices.Add(toolDevice);
            }
        }

        /// <summary>
        /// The rows bound to the designed device show "&lt;None&gt;".
        /// </summary>
        public void Remove(DesignedDeviceApplication toolDevice)
        {
            _updating = true;
            foreach (DataGridViewRow row in _grid.Rows)
            {
                // Cells are compared with the device by reference. They move to the none entry
                // before the device leaves the list, so no cell refers to an item the list no
                // longer has.
                if (row.Cells[_toolDeviceColumn.Index].Value == toolDevice)
                {
                    row.Cells[_toolDeviceColumn.Index].Value = _toolDeviceNone;
                }
            }
            _toolDevices.Remove(toolDevice);
            _updating = false;
        }

        private DataGridViewRow RowOf(ISession session)
        {
            // Matches by reference on the row's Tag and returns null when the session has no row
            // yet.
            return _grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(row => row.Tag == session);
        }

        private DataGridViewRow NewRow(ISession session)
        {
            DataGridViewRow row = _grid.Rows[_grid.Rows.Add()];
            row.Tag = session;
            return row;
        }

        private void Show(DataGridViewRow row, DesignedDeviceApplication toolDevice)
        {
            var session = (ISession)row.Tag;
            row.Cells[0].Value = session.DeviceId;
            row.Cells[1].Value = session.ApplicationId == null ? string.Empty : session.ApplicationId.ToString();
            row.Cells[2].Value = session.Status == null ? string.Empty : session.Status.ToString();
            // A device not yet offered is added to the list first, because a list cell can only
            // show a value from its data source. A null device is written to the cell as it is.
            if (toolDevice != null && !_toolDevices.Contains(toolDevice))
            {
                _toolDevices.Add(toolDevice);
            }
            row.Cells[_toolDeviceColumn.Index].Value = toolDevice;
        }

        private void GridCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits the list cell as soon as a value is picked, so CellValueChanged fires at
            // once and not when the cell loses focus.
            if (_grid.IsCurrentCellDirty && _grid.CurrentCell.ColumnIndex == _toolDeviceColumn.Index)
            {
                _grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void GridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores changes made by the code itself, the header row (index -1), the other
            // columns, and the case with no subscriber. A cell left empty is reported as the none
            // entry.
            if (_updating || e.RowIndex < 0 || e.ColumnIndex != _toolDeviceColumn.Index || SelectedDeviceChanged == null)
            {
                return;
            }
            DataGridViewRow row = _grid.Rows[e.RowIndex];
            SelectedDeviceChanged((ISession)row.Tag, row.Cells[e.ColumnIndex].Value as DesignedDeviceApplication ?? _toolDeviceNone);
        }

        private void GridSelectionChanged(object sender, EventArgs e)
        {
            if (!_updating)
            {
                OnSelectionChanged();
            }
        }

        private void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(SelectedSessions);
            }
        }

        private static DataGridViewTextBoxColumn NewTextColumn(string header)
        {
            return new DataGridViewTextBoxColumn { HeaderText = header, ReadOnly = true };
        }
    }
}
