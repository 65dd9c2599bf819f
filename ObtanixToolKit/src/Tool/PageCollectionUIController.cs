/*
 * Connects a ToolPageExplorer to a PageCollection. The explorer's requests come in through its
 * events. Insert, delete, move and rename do nothing unless IsDesignMode is set and Pages is
 * assigned. Any add, delete, rename or move event from the collection makes the explorer list all
 * the pages again. The controller never shows a page itself; it raises ViewPageRequested, and its
 * owner shows the page.
 */
using System;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows a view's pages in a page explorer and, in design mode, carries out what the user asks
    /// there on the pages: insert a new page after the one selected, delete (after asking), move,
    /// rename and localize. A page inserted, or the one beside a page deleted, is asked to be
    /// shown.
    /// </summary>
    public class PageCollectionUIController
    {
        private readonly IWin32Window _owner;
        private readonly ToolPageExplorer _explorer;
        private PageCollection _pages;
        private bool _isDesignMode;

        /// <summary>
        /// Raised when the explorer asks to view a page, for a newly inserted page, and for the
        /// neighbour of a deleted page.
        /// </summary>
        public event Action<Page> ViewPageRequested;
        /// <summary>
        /// Sharing is offered where it is handled.
        /// </summary>
        public event Action<Page> SharePageRequested
        {
            // Handlers are attached straight to the explorer's event and are not passed through
            // the controller.
            add { _explorer.SharePageRequested += value; }
            remove { _explorer.SharePageRequested -= value; }
        }

        public PageCollectionUIController(IWin32Window owner, ToolPageExplorer explorer)
        {
            _owner = owner;
            _explorer = explorer;
            // The lambda reads ViewPageRequested each time it runs, so handlers added after
            // construction still receive the explorer's requests.
            _explorer.ViewPageRequested += page => ViewPageRequested?.Invoke(page);
            _explorer.InsertPageRequested += InsertPage;
            _explorer.DeletePageRequested += DeletePage;
            _explorer.MovePageRequested += MovePage;
            _explorer.LocalizePageRequested += LocalizePage;
            _explorer.PageRenamed += RenamePage;
        }

        /// <summary>
        /// The pages shown; they are shown again as they change.
        /// </summary>
        public PageCollection Pages
        {
            get { return _pages; }
            set
            {
                // Unhooks from the previous collection so that its changes no longer redraw this
                // explorer.
                if (_pages != null)
                {
                    _pages.PageAdded -= PagesChanged;
                    _pages.PageDeleted -= PagesChanged;
                    _pages.PageNameChanged -= PagesChanged;
                    _pages.PageMoved -= PagesChanged;
                }
                _pages = value;
                if (_pages != null)
                {
                    _pages.PageAdded += PagesChanged;
                    _pages.PageDeleted += PagesChanged;
                    _pages.PageNameChanged += PagesChanged;
                    _pages.PageMoved += PagesChanged;
                }
                // The explorer is refreshed at once, including when the value is null.
                _explorer.ShowPages(_pages);
            }
        }

        /// <summary>
        /// Whether the pages can be changed.
        /// </summary>
        public bool IsDesignMode
        {
            get { return _isDesignMode; }
            set
            {
                _isDesignMode = value;
                // The explorer is told each time the property is set, even when the value does not
                // change.
                _explorer.AllowEditing(value, LocalizationProvider.AddInAssigned);
            }
        }

        private void PagesChanged(PageCollection pages, Page page)
        {
            // Both arguments are ignored; the whole list is shown again.
            _explorer.ShowPages(_pages);
        }

        private void InsertPage(Page selected)
        {
            if (!_isDesignMode || _pages == null)
            {
                return;
            }
            // With the selected page at index 2 the new page goes to index 3; with nothing
            // selected it is appended at PageCount.
            int index = selected == null ? _pages.PageCount : _pages.GetIndexOf(selected) + 1;
            Page page = _pages.InsertNewPageAt(index);
            _explorer.SelectedPage = page;
            ViewPageRequested?.Invoke(page);
        }

        /// <summary>
        /// A view keeps at least one page of its own (besides the home page).
        /// </summary>
        private void DeletePage(Page page)
        {
            if (!_isDesignMode || _pages == null || !page.CanBeDeleted)
            {
                return;
            }
            // The count includes the page being deleted. For example, with a home page that cannot
            // be deleted and pages A and B, the count is 2 and A may go; after that B alone gives
            // 1 and is refused.
            int deletable = 0;
            foreach (Page other in _pages)
            {
                if (other.CanBeDeleted)
                {
                    deletable++;
                }
            }
            if (deletable <= 1)
            {
                MessageBox.Show(_owner, "A view must have at least one page.", ToolKitApplication.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show(_owner, string.Format("Page \"{0}\" and all of its components will be deleted permanently. Are you sure you want to do this?", page.DisplayName),
                                ToolKitApplication.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            // The neighbour is found before the deletion, and the next page is preferred over the
            // previous one. It is shown first, so the page being deleted is no longer the one in
            // view when it is removed.
            Page neighbour = _pages.GetNextPage(page) ?? _pages.GetPreviousPage(page);
            if (neighbour != null)
            {
                ViewPageRequested?.Invoke(neighbour);
            }
            _pages.DeletePage(page);
            // This can be null when the deleted page had no neighbour.
            _explorer.SelectedPage = neighbour;
        }

        private void MovePage(Page page, int index)
        {
            if (!_isDesignMode || _pages == null || !page.CanBeMoved)
            {
                return;
            }
            // MovePage takes an enumerator placed on the page; setting Current places it at the
            // page's index.
            PageCollectionEnumerator enumerator = _pages.GetEnumerator();
            enumerator.Current = page;
            _pages.MovePage(enumerator, index);
            _explorer.SelectedPage = page;
        }

        private void RenamePage(Page page, string newName, out bool cancel)
        {
            // Names that are empty or only whitespace are refused. cancel tells the explorer to
            // keep the old name. The untrimmed name is the one stored.
            cancel = !_isDesignMode || string.IsNullOrEmpty(newName.Trim());
            if (!cancel)
            {
                page.Name = new LocalizedString(newName);
            }
        }

        private void LocalizePage(Page page)
        {
            // The dialog starts from a new LocalizedString made from the page's name, and
            // page.Name is set to the dialog's LocalizedName once it closes.
            using (EditLocalizedNameDialog dialog = new EditLocalizedNameDialog("Page Name", new LocalizedString(page.Name)))
            {
                dialog.ShowDialog(_owner);
                page.Name = dialog.LocalizedName;
            }
        }
    }
}
