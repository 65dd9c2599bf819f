/*
 * A panel holding a title label and a right separator that starts hidden; every other child counts
 * as a row. AddControl places a row under the lowest existing row. OnControlAdded and
 * OnControlRemoved then hook or unhook the row's resize requests, realign the value columns, and
 * raise RowAdded or RowRemoved. Clear suppresses RowRemoved. Register stores the registry and
 * polling group provider and passes them to the children. Rows added later through AddControl are
 * registered with the stored registry and provider.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A titled group of parameter rows on a page. Rows are stacked under the title in the order they
    /// are added, and the value columns of all rows are lined up at the widest identifier; a line can
    /// be drawn down the right edge. Adding or removing a row raises RowAdded or RowRemoved, so the
    /// group's descriptor can keep its rows (and the other controls bound to it) in step. Services
    /// are asked of the control that holds the group.
    /// </summary>
    [System.ComponentModel.Designer(typeof(ParameterGroupDesigner))]
    public class ParameterGroup : Panel, IServiceProvider, IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// Rows start below this band, which is also the title label's height.
        /// </summary>
        private const int TitleHeight = 20;
        private const int SeparatorWidth = 6;

        private readonly Label _titleLabel = new Label();
        private readonly Separator _rightSeparator = new Separator();
        private LocalizedString _title = new LocalizedString(string.Empty);
        private bool _showRightSeparator;
        /// <summary>
        /// Set only during Clear, so the removals it makes raise no RowRemoved.
        /// </summary>
        private bool _clearing;
        /// <summary>
        /// Kept so that rows added later join the same registry; it is null when the group is not
        /// registered.
        /// </summary>
        private ParameterDocumentUserRegistry _registry;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

        public event Action<Control, ParameterGroup> RowAdded;
        public event Action<Control, ParameterGroup> RowRemoved;
        public event EventHandler TitleChanged;
        public event EventHandler ShowRightSeparatorChanged;

        public ParameterGroup()
        {
            // A bold form of the panel's own font.
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _titleLabel.AutoEllipsis = true;
            // The label gets the panel's width at construction; its left and right anchors then
            // stretch it with the panel.
            _titleLabel.SetBounds(0, 0, Width, TitleHeight);
            _titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            _rightSeparator.Orientation = Separator.Directions.Vertical;
            // The separator is placed at the right edge at full height; its anchors keep it there
            // as the panel resizes.
            _rightSeparator.SetBounds(Width - SeparatorWidth, 0, SeparatorWidth, Height);
            _rightSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            _rightSeparator.Visible = false;

            Controls.Add(_titleLabel);
            Controls.Add(_rightSeparator);
        }

        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                // object.Equals copes with null, and an equal title raises no TitleChanged.
                if (Equals(_title, value))
                {
                    return;
                }
                _title = value ?? new LocalizedString(string.Empty);
                _titleLabel.Text = _title.ToString();
                TitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ShowRightSeparator
        {
            get { return _showRightSeparator; }
            set
            {
                if (_showRightSeparator == value)
                {
                    return;
                }
                _showRightSeparator = value;
                _rightSeparator.Visible = value;
                ShowRightSeparatorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds a row below the last one.
        /// </summary>
        public void AddControl(Control row)
        {
            // The new row goes under the lowest bottom of any row, not under the row added last.
            // For example, with rows spanning 20–45 and 45–70 the new row goes at 70; with no rows
            // it goes at 20.
            int top = TitleHeight;
            foreach (Control control in Controls)
            {
                if (IsRow(control))
                {
                    top = Math.Max(top, control.Bottom);
                }
            }
            row.Location = new Point(0, top);
            // Adding goes through OnControlAdded, which aligns the rows and raises RowAdded.
            Controls.Add(row);
            // A row added after the group registered (as the settings editor adds its rows)
            // joins the same registry.
            IParameterDocumentUserRegistryUser user = row as IParameterDocumentUserRegistryUser;
            // Registration happens after the row is in Controls.
            if (_registry != null && user != null)
            {
                user.Register(_registry, _pollingGroupProvider);
            }
        }

        /// <summary>
        /// Removes and disposes every row; the title and separator stay. No RowRemoved is raised.
        /// </summary>
        public void Clear()
        {
            _clearing = true;
            try
            {
                // The loop runs backwards, so removing a control does not shift the controls still
                // to be visited.
                for (int i = Controls.Count - 1; i >= 0; i--)
                {
                    Control control = Controls[i];
                    if (IsRow(control))
                    {
                        Controls.Remove(control);
                        // Each removal still passes through OnControlRemoved, which unhooks the
                        // row and realigns the rest.
                        control.Dispose();
                    }
                }
            }
            finally
            {
                _clearing = false;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // The title label and separator are not rows; they are added in the constructor.
            if (!IsRow(e.Control))
            {
                return;
            }
            IParameterGroupRow row = e.Control as IParameterGroupRow;
            if (row != null)
            {
                // When the row asks to be resized, all rows are realigned.
                row.AddRowResizeRequestListener(AlignRows);
            }
            AlignRows();
            // Raised for any row placed in Controls, whether or not it came through AddControl.
            RowAdded?.Invoke(e.Control, this);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            if (!IsRow(e.Control))
            {
                return;
            }
            IParameterGroupRow row = e.Control as IParameterGroupRow;
            if (row != null)
            {
                // Unhooked so that a removed row no longer realigns this group.
                row.RemoveRowResizeRequestListener(AlignRows);
            }
            // When the widest row is removed, the remaining rows move their value columns left to
            // the new widest edge.
            AlignRows();
            if (!_clearing)
            {
                RowRemoved?.Invoke(e.Control, this);
            }
        }

        /// <summary>
        /// Puts the value column of every row at the widest identifier's preferred edge.
        /// </summary>
        private void AlignRows()
        {
            // For example, preferred edges of 80, 120 and 95 put every row at 120. Controls that
            // are not IParameterGroupRow are neither measured nor moved.
            int valueLeftEdge = 0;
            foreach (Control control in Controls)
            {
                IParameterGroupRow row = control as IParameterGroupRow;
                if (row != null)
                {
                    valueLeftEdge = Math.Max(valueLeftEdge, row.PreferredValueComponentLeftEdge);
                }
            }
            foreach (Control control in Controls)
            {
                IParameterGroupRow row = control as IParameterGroupRow;
                // Only rows whose edge differs are set.
                if (row != null && row.ValueComponentLeftEdge != valueLeftEdge)
                {
                    row.ValueComponentLeftEdge = valueLeftEdge;
                }
            }
        }

        private bool IsRow(Control control)
        {
            // Compared by reference, so every other child, whatever its type, counts as a row.
            return control != _titleLabel && control != _rightSeparator;
        }

        public new object GetService(Type serviceType)
        {
            // When there is no such parent, Component.GetService asks the site, if any.
            IServiceProvider provider = Parent as IServiceProvider;
            return provider != null ? provider.GetService(serviceType) : base.GetService(serviceType);
        }

        #region IParameterDocumentUserRegistryUser

        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Stored before the children are registered, so AddControl can register later rows.
            _registry = registry;
            _pollingGroupProvider = pollingGroupProvider;
            foreach (Control control in Controls)
            {
                IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
                if (user != null)
                {
                    user.Register(registry, pollingGroupProvider);
                }
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            _registry = null;
            foreach (Control control in Controls)
            {
                IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
                if (user != null)
                {
                    // Children are unregistered from the registry passed in, not from the stored
                    // one.
                    user.Unregister(registry);
                }
            }
        }

        #endregion
    }
}
