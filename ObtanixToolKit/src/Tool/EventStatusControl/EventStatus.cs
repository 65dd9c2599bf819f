/*
 * Shows the events of one device parameter in a list and sends the list's commands back to that
 * parameter. The registry hands the control a parameter document; ParametersAvailable looks up the
 * parameter and adopts its descriptor, and SecurityLevelChanged subscribes to StatusChanged and
 * joins the polling group only while reading is authorized. Every status change, column change and
 * detach rebuilds the rows through ShowEvents, which also re-enables the buttons.
 * ParametersUnavailable and Dispose unsubscribe and leave the polling group, so the parameter
 * stops driving the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// The event (alarm) list of an event status parameter: one row per event the device reports,
    /// one column per attribute, sortable by column; and a button per command of the list, the
    /// single commands acting on the events selected, the "all" command on every event. A missing
    /// parameter or one the security level may not read leaves the list empty with the reason
    /// under it.
    /// </summary>
    public class EventStatus : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IParameterAssociate
    {
        /// <summary>
        /// Each row's Tag holds the event's IStructure. Selection restore and commands read the
        /// event identifier back from it.
        /// </summary>
        private readonly ViewColumnListView _listView = new ViewColumnListView();
        private readonly FlowLayoutPanel _buttonPanel = new FlowLayoutPanel();
        private readonly Label _statusLabel = new Label();
        /// <summary>
        /// Until both names are set, this holds no device and the null parameter name.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private EventStatusDescriptor _descriptor;
        /// <summary>
        /// Never null, because the Commands setter replaces null with an empty dictionary.
        /// </summary>
        private Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> _commands = new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();
        /// <summary>
        /// Non-null only while attached, between a successful lookup in ParametersAvailable and
        /// ParametersUnavailable. ShowEvents, SetButtonsEnabled and CommandButtonClicked all test
        /// for this.
        /// </summary>
        private IEventStatusParameter _parameter;
        /// <summary>
        /// Kept so that Dispose can leave the polling group it joined.
        /// </summary>
        private IParameterPollingGroup _pollingGroup;

        public event EventHandler ParameterNameChanged;

        public event EventHandler DeviceNameChanged;

        public event EventHandler DescriptorChanged;

        public event EventHandler ColumnsChanged;

        /// <summary>
        /// A column's width was changed in the list.
        /// </summary>
        public event Action<ViewColumn> ColumnChanged;

        public EventStatus()
        {
            _listView.Dock = DockStyle.Fill;
            _listView.Name = "_listView";
            // The single commands depend on there being a selection, so each selection change
            // re-evaluates which buttons are enabled.
            _listView.SelectedIndexChanged += (sender, e) => SetButtonsEnabled();
            _statusLabel.Dock = DockStyle.Bottom;
            _statusLabel.Name = "_statusLabel";
            // With AutoSize off, the label keeps the fixed 18-pixel strip below instead of growing
            // with its text.
            _statusLabel.AutoSize = false;
            _statusLabel.Height = 18;
            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.Name = "_buttonPanel";
            _buttonPanel.Height = 31;
            // With right-to-left flow, the first button added sits at the right edge.
            _buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            // WinForms docks controls in reverse order of addition. The button panel, added last,
            // therefore takes the bottom edge, the status label sits above it, and the list fills
            // what remains.
            Controls.Add(_listView);
            Controls.Add(_statusLabel);
            Controls.Add(_buttonPanel);
            Size = new Size(550, 300);
        }

        #region Properties

        [Category("Data"), DisplayName("Parameter Name"), Description("The name of the event status parameter the list shows.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                ParameterNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Data"), DisplayName("Device"), Description("The name of the device that provides the parameter.")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                DeviceNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public EventStatusDescriptor Descriptor
        {
            get { return _descriptor; }
            set
            {
                _descriptor = value;
                // Each column is told of the new descriptor, presumably so that it can resolve its
                // attribute against it.
                foreach (ViewColumn column in _listView.Columns)
                {
                    column.DescriptorChanged(value);
                }
                DescriptorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The command buttons' captions by command.
        /// </summary>
        [Browsable(false)]
        public Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> Commands
        {
            get { return _commands; }
            set
            {
                // Any existing buttons are discarded before new ones are built from the new
                // dictionary.
                _commands = value ?? new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();
                _buttonPanel.Controls.Clear();
                // OrderByDescending on a bool puts true first, so "all" commands are added first
                // and appear rightmost.
                foreach (KeyValuePair<EventStatusDescriptor.CommandDescriptor, LocalizedString> command in _commands.OrderByDescending(c => c.Key.IsCommandAll))
                {
                    // The Tag carries the command so the click handler can send it without a
                    // lookup.
                    var button = new Button { Text = command.Value.ToString(), Tag = command.Key, AutoSize = true };
                    button.Click += CommandButtonClicked;
                    _buttonPanel.Controls.Add(button);
                }
                // New buttons take their enabled state from the current authorization, rows and
                // selection.
                SetButtonsEnabled();
            }
        }

        /// <summary>
        /// The columns, visible ones shown in their order.
        /// </summary>
        [Category("Appearance"), Description("The columns of the list.")]
        [Editor(typeof(ViewColumnCollectionEditor), typeof(UITypeEditor))]
        public ViewColumnCollection Columns
        {
            get
            {
                // Returns a new collection holding the same column objects. Adding, removing or
                // reordering in it changes nothing here until it is assigned back; changing a
                // column's own properties takes effect directly.
                var columns = new ViewColumnCollection();
                foreach (ViewColumn column in _columns)
                {
                    columns.Add(column);
                }
                return columns;
            }
            set
            {
                // The old columns' handlers are removed first, so a column that is assigned again
                // is not subscribed twice.
                foreach (ViewColumn column in _columns)
                {
                    column.WidthChanged -= ColumnWidthChanged;
                }
                _columns = value.ToList();
                foreach (ViewColumn column in _columns)
                {
                    column.WidthChanged += ColumnWidthChanged;
                    // Before any parameter has been found there is no descriptor, and the columns
                    // get one later through the Descriptor setter.
                    if (_descriptor != null)
                    {
                        column.DescriptorChanged(_descriptor);
                    }
                }
                _listView.Columns.Set(_columns.ToArray());
                // Cell values depend on the columns, so the rows are rebuilt.
                ShowEvents();
                ColumnsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private List<ViewColumn> _columns = new List<ViewColumn>();

        #endregion

        #region IParameterDocumentUser

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _pollingGroup = pollingGroup;
            // Only the parameter name is used for the lookup. If the lookup fails, _parameter
            // becomes null and the control counts as detached.
            _parameter = paramDocument.GetEventStatusParameter(_toolParameterName.ParameterName);
            if (_parameter == null)
            {
                ShowStatus("Error: the parameter is not available from the device's application program.");
                return;
            }
            // The descriptor is reassigned only when it differs, which spares the columns and the
            // DescriptorChanged listeners a redundant notification.
            if (_descriptor == null || !_descriptor.Equals(_parameter.Descriptor))
            {
                Descriptor = _parameter.Descriptor;
            }
            // Subscribing and polling go through the security check so that an unreadable list is
            // never polled.
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // The order is: unsubscribe, leave the polling group, then clear the reference that
            // ShowEvents tests. That leaves the rows empty.
            if (_parameter != null)
            {
                _parameter.StatusChanged -= StatusChanged;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            ShowStatus(string.Empty);
            ShowEvents();
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            // The handler and polling membership are always removed first. Repeated calls
            // therefore never subscribe twice, and an unauthorized list stays detached.
            _parameter.StatusChanged -= StatusChanged;
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
            if (!_parameter.IsReadAuthorized)
            {
                ShowStatus("Not Authorized: the current security level does not allow read access to this list.");
                ShowEvents();
                return;
            }
            ShowStatus(string.Empty);
            _parameter.StatusChanged += StatusChanged;
            _parameter.AddToPollingGroup(pollingGroup, this);
            _parameter.UpdateValue();
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        /// <summary>
        /// The argument is not read; the rows are rebuilt from the parameter's current Value.
        /// </summary>
        private void StatusChanged(IStructure[] values)
        {
            ShowEvents();
        }

        /// <summary>
        /// One row per event read, the selection kept by event identifier (its first value).
        /// </summary>
        private void ShowEvents()
        {
            // Selected identifiers are captured before the rows are cleared, because clearing
            // discards the selection.
            var selected = new HashSet<int>(_listView.SelectedItems.Cast<ListViewItem>().Select(item => EventIdentifier((IStructure)item.Tag)));
            _listView.BeginUpdate();
            _listView.Items.Clear();
            // The list stays empty when detached, when not authorized, or when there are no
            // columns.
            if (_parameter != null && _parameter.IsReadAuthorized && _listView.Columns.Count > 0)
            {
                foreach (IStructure value in _parameter.Value)
                {
                    var item = new ListViewItem { Tag = value };
                    // The first column fills the item's own text and the rest become subitems in
                    // column order. A null extracted value shows as an empty cell.
                    for (int i = 0; i < _listView.Columns.Count; i++)
                    {
                        TextValue text = _listView.Columns[i].ExtractValue(_parameter, value);
                        string shown = text == null ? string.Empty : text.AsString();
                        if (i == 0)
                            item.Text = shown;
                        else
                            item.SubItems.Add(shown);
                    }
                    _listView.AddItem(item);
                    // For example, if events 3 and 7 were selected and a refresh returns events 2,
                    // 3 and 5, only the row for event 3 is selected again.
                    item.Selected = selected.Contains(EventIdentifier(value));
                }
            }
            _listView.EndUpdate();
            SetButtonsEnabled();
        }

        private static int EventIdentifier(IStructure value)
        {
            // This treats the event's first value as an integer identifier.
            return value.Value[0].AsInt();
        }

        private void SetButtonsEnabled()
        {
            bool authorized = _parameter != null && _parameter.IsCommandAuthorized;
            foreach (Button button in _buttonPanel.Controls)
            {
                var command = (EventStatusDescriptor.CommandDescriptor)button.Tag;
                // Commands need command authorization. An "all" command also needs at least one
                // row, and any other command needs at least one selected row. For example, with
                // five rows and none selected, only "all" is enabled.
                button.Enabled = authorized && (command.IsCommandAll ? _listView.Items.Count > 0 : _listView.SelectedItems.Count > 0);
            }
        }

        private void CommandButtonClicked(object sender, EventArgs e)
        {
            var command = (EventStatusDescriptor.CommandDescriptor)((Button)sender).Tag;
            if (_parameter == null)
            {
                return;
            }
            // The selected identifiers are sent with every command, including an "all" command,
            // for which the array may be empty.
            int[] events = _listView.SelectedItems.Cast<ListViewItem>().Select(item => EventIdentifier((IStructure)item.Tag)).ToArray();
            _parameter.Command(command, events);
        }

        private void ShowStatus(string text)
        {
            _statusLabel.Text = text;
            // An empty text hides the label, so its strip takes no space.
            _statusLabel.Visible = text.Length > 0;
        }

        private void ColumnWidthChanged(object sender, EventArgs e)
        {
            // Listeners receive the column whose width changed, so they can store just that
            // column's new width.
            ColumnChanged?.Invoke((ViewColumn)sender);
        }

        protected override void Dispose(bool disposing)
        {
            // The parameter is detached only if it is still attached and a polling group is known;
            // otherwise there is nothing to release.
            if (disposing && _parameter != null && _pollingGroup != null)
            {
                ParametersUnavailable(_pollingGroup);
            }
            base.Dispose(disposing);
        }
    }
}
