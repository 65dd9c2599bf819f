/*
 * Lists the pages in a list view under a tool strip of command buttons, and turns each button
 * click or double click into an event that carries the selected page, so the owner makes every
 * change. Apart from a name edited in place, the list changes only when ShowPages is called again.
 * UpdateButtons works out which buttons are shown and enabled from the selection and the two
 * permission flags. It runs after construction, after each change of selection, and after
 * ShowPages, the SelectedPage setter and AllowEditing. A rename goes through PageRenamed, whose
 * handler can reject the new name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The list of the pages of a view, with the commands on the page selected: edit (also by a
    /// double click), insert a new page after it, delete, move up or down, rename (by editing its
    /// name in the list), localize and share. The editing commands are offered only while editing
    /// is allowed.
    /// </summary>
    public class ToolPageExplorer : UserControl
    {
        /// <summary>
        /// A handler sets cancel to true to reject the new name; the list view then keeps the old
        /// label.
        /// </summary>
        public delegate void PageRenamedHandler(Page page, string newName, out bool cancel);

        private readonly System.Windows.Forms.ListView _pagesListView = new System.Windows.Forms.ListView();
        private readonly ToolStrip _toolStrip = new ToolStrip();
        private readonly ToolStripButton _editButton = new ToolStripButton("Edit");
        private readonly ToolStripButton _insertButton = new ToolStripButton("Insert");
        private readonly ToolStripButton _deleteButton = new ToolStripButton("Delete");
        private readonly ToolStripButton _moveUpButton = new ToolStripButton("Up");
        private readonly ToolStripButton _moveDownButton = new ToolStripButton("Down");
        private readonly ToolStripButton _localizeButton = new ToolStripButton("Localize");
        private readonly ToolStripButton _shareButton = new ToolStripButton("Share");
        /// <summary>
        /// Besides setting LabelEdit, this flag is checked again in BeforeLabelEdit, so a label
        /// edit started any other way is cancelled too.
        /// </summary>
        private bool _editingAllowed;
        private bool _localizingAllowed;

        public event Action<Page> ViewPageRequested;
        public event Action<Page> InsertPageRequested;
        public event Action<Page> DeletePageRequested;
        /// <summary>
        /// The int is the index the page should move to: the selected index plus the offset, so
        /// moving up the page at index 2 gives 1.
        /// </summary>
        public event Action<Page, int> MovePageRequested;
        public event Action<Page> LocalizePageRequested;
        public event Action<Page> SharePageRequested;
        public event PageRenamedHandler PageRenamed;

        public ToolPageExplorer()
        {
            SuspendLayout();
            _toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            _toolStrip.Items.AddRange(new ToolStripItem[] { _editButton, _insertButton, _deleteButton, _moveUpButton, _moveDownButton, _localizeButton, _shareButton });
            _editButton.Name = "_editButton";
            _insertButton.Name = "_insertButton";
            _deleteButton.Name = "_deleteButton";
            _moveUpButton.Name = "_moveUpButton";
            _moveDownButton.Name = "_moveDownButton";
            _localizeButton.Name = "_localizeButton";
            _shareButton.Name = "_shareButton";
            // The event field is read when the button is clicked, so handlers added after
            // construction are still reached.
            _editButton.Click += (sender, e) => Raise(ViewPageRequested);
            _insertButton.Click += (sender, e) => Raise(InsertPageRequested);
            _deleteButton.Click += (sender, e) => Raise(DeletePageRequested);
            // Up and Down go through Move, which passes a target index instead of the page alone.
            _moveUpButton.Click += (sender, e) => Move(-1);
            _moveDownButton.Click += (sender, e) => Move(1);
            _localizeButton.Click += (sender, e) => Raise(LocalizePageRequested);
            _shareButton.Click += (sender, e) => Raise(SharePageRequested);

            _pagesListView.Name = "_pagesListView";
            _pagesListView.Dock = DockStyle.Fill;
            _pagesListView.View = View.List;
            _pagesListView.MultiSelect = false;
            // Keeps the selection visible while the tool strip has focus, so the page the buttons
            // act on stays marked.
            _pagesListView.HideSelection = false;
            _pagesListView.SelectedIndexChanged += (sender, e) => UpdateButtons();
            _pagesListView.DoubleClick += (sender, e) => Raise(ViewPageRequested);
            _pagesListView.BeforeLabelEdit += (sender, e) => e.CancelEdit = !_editingAllowed;
            _pagesListView.AfterLabelEdit += PagesListView_AfterLabelEdit;

            // The list, docked Fill, is added before the tool strip; the strip, docked at the top
            // by default, is laid out first and the list fills what remains.
            Controls.Add(_pagesListView);
            Controls.Add(_toolStrip);
            ResumeLayout(false);
            // With editing not yet allowed, this leaves only Edit visible, and it is disabled
            // because nothing is selected.
            UpdateButtons();
        }

        /// <summary>
        /// Shows the pages; the page selected stays selected where it is one of them.
        /// </summary>
        public void ShowPages(IEnumerable<Page> pages)
        {
            // The selection is found again by reference, so only the same Page instance in the new
            // list is reselected; an equal but different object is not.
            Page selected = SelectedPage;
            _pagesListView.BeginUpdate();
            _pagesListView.Items.Clear();
            // Null pages leave the list empty.
            if (pages != null)
            {
                foreach (Page page in pages)
                {
                    _pagesListView.Items.Add(new ListViewItem(page.DisplayName) { Tag = page });
                }
            }
            _pagesListView.EndUpdate();
            // If nothing was selected, or the page is gone, every item ends up deselected.
            SelectedPage = selected;
            UpdateButtons();
        }

        public Page SelectedPage
        {
            // MultiSelect is off, so the first selected item is the only one.
            get { return _pagesListView.SelectedItems.Count == 0 ? null : (Page)_pagesListView.SelectedItems[0].Tag; }
            set
            {
                foreach (ListViewItem item in _pagesListView.Items)
                {
                    // Null deselects every item, because each item's Tag is a page.
                    item.Selected = item.Tag == value;
                }
                UpdateButtons();
            }
        }

        /// <summary>
        /// Offers the editing commands (localize only while translations are edited).
        /// </summary>
        public void AllowEditing(bool editingAllowed, bool localizingAllowed)
        {
            _editingAllowed = editingAllowed;
            _localizingAllowed = localizingAllowed;
            _pagesListView.LabelEdit = editingAllowed;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            Page page = SelectedPage;
            // Edit is never hidden; these four are shown only while editing is allowed.
            _insertButton.Visible = _deleteButton.Visible = _moveUpButton.Visible = _moveDownButton.Visible = _editingAllowed;
            // Whether anyone handles Share is checked only when the buttons are updated, so a
            // handler added later shows the button at the next update.
            _shareButton.Visible = _editingAllowed && SharePageRequested != null;
            _localizeButton.Visible = _editingAllowed && _localizingAllowed;
            _editButton.Enabled = page != null;
            // Insert needs no selection; Raise passes it a null page in that case.
            _insertButton.Enabled = _editingAllowed;
            _deleteButton.Enabled = page != null && page.CanBeDeleted;
            // The selected index is read only when a page is selected, because && stops at the
            // first false test. The first page gives CanMoveTo(-1) and the last gives
            // CanMoveTo(Count), so both ends are disabled.
            _moveUpButton.Enabled = page != null && page.CanBeMoved && CanMoveTo(_pagesListView.SelectedIndices[0] - 1);
            _moveDownButton.Enabled = page != null && page.CanBeMoved && CanMoveTo(_pagesListView.SelectedIndices[0] + 1);
            // The permission flags already decide whether these two are shown; enabling depends
            // only on the selection.
            _localizeButton.Enabled = _shareButton.Enabled = page != null;
        }

        private bool CanMoveTo(int index)
        {
            // The neighbour must itself be movable, so a page that can't be moved is never swapped
            // with a movable one.
            return index >= 0 && index < _pagesListView.Items.Count && ((Page)_pagesListView.Items[index].Tag).CanBeMoved;
        }

        private void Raise(Action<Page> request)
        {
            Page page = SelectedPage;
            // Insert is the only request raised with no page selected, and it then receives null.
            if (request != null && (page != null || request == InsertPageRequested))
            {
                request(page);
            }
        }

        private void Move(int offset)
        {
            Page page = SelectedPage;
            if (page != null && MovePageRequested != null)
            {
                // The target is not clamped here; the enabled state of Up and Down keeps it within
                // the list.
                MovePageRequested(page, _pagesListView.SelectedIndices[0] + offset);
            }
        }

        private void PagesListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Label is null when the user cancels or leaves the name unchanged. With no handler,
            // the list view keeps the new label and nothing else is told.
            if (e.Label == null || PageRenamed == null)
            {
                return;
            }
            bool cancel;
            // e.Item is the index of the edited item in the list.
            PageRenamed((Page)_pagesListView.Items[e.Item].Tag, e.Label, out cancel);
            e.CancelEdit = cancel;
        }
    }
}
