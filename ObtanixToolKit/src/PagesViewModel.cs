using System;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The Page menu and tool bar: going to the previous or next page of the view, and (while the
    /// tool is designed) inserting a page before or after the one shown and deleting it. The home
    /// page is not one of the view's pages here: it can't be gone to by next/previous, nor deleted.
    /// </summary>
    public class PagesViewModel : INotifyPropertyChanged
    {
        private readonly IUserInteraction _userInteraction;
        private readonly IPagesService _pagesService;
        private Page _currentPage;

        public event PropertyChangedEventHandler PropertyChanged;

        public PagesViewModel(IUserInteraction userInteraction, IPagesService pagesService)
        {
            _userInteraction = userInteraction;
            _pagesService = pagesService;
            _pagesService.PageChanged += PageChanged;
        }

        public Page CurrentPage
        {
            get { return _currentPage; }
        }

        private PageCollection Pages
        {
            get { return _pagesService.PageCollection; }
        }

        private bool IsDesigning
        {
            get
            {
                IApplicationStateService state = _pagesService as IApplicationStateService;
                return state != null && state.Designing;
            }
        }

        private void PageChanged(Page page)
        {
            _currentPage = page;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentPage"));
        }

        public void GotoPreviousPage()
        {
            if (CanGotoPreviousPage())
            {
                _pagesService.GoToPage(Pages.GetPreviousPage(_currentPage));
            }
        }

        public bool CanGotoPreviousPage()
        {
            if (!IsViewPage(_currentPage))
            {
                return false;
            }
            Page previous = Pages.GetPreviousPage(_currentPage);
            return previous != null && !(previous is ToolHomePage);
        }

        public void GotoNextPage()
        {
            if (CanGotoNextPage())
            {
                _pagesService.GoToPage(Pages.GetNextPage(_currentPage));
            }
        }

        public bool CanGotoNextPage()
        {
            return IsViewPage(_currentPage) && Pages.HasNext(_currentPage);
        }

        public void InsertPageBefore()
        {
            if (CanInsertPageBefore())
            {
                _pagesService.GoToPage(Pages.InsertNewPageAt(Pages.GetIndexOf(_currentPage)));
            }
        }

        public bool CanInsertPageBefore()
        {
            return IsDesigning && IsViewPage(_currentPage);
        }

        public void InsertPageAfter()
        {
            if (CanInsertPageAfter())
            {
                _pagesService.GoToPage(Pages.InsertNewPageAt(Pages.GetIndexOf(_currentPage) + 1));
            }
        }

        public bool CanInsertPageAfter()
        {
            return IsDesigning && IsViewPage(_currentPage);
        }

        /// <summary>
        /// Deletes the page shown and shows the one after it (or before it, for the last); a
        /// view keeps at least one page.
        /// </summary>
        public void DeletePage()
        {
            if (!CanDeletePage())
            {
                return;
            }
            if (ViewPageCount <= 1)
            {
                _userInteraction.InformUser(null, "A view must have at least one page.");
                return;
            }
            Page deleted = _currentPage;
            Page next = Pages.GetNextPage(deleted) ?? Pages.GetPreviousPage(deleted);
            _pagesService.GoToPage(next);
            Pages.DeletePage(deleted);
        }

        public bool CanDeletePage()
        {
            return IsDesigning && IsViewPage(_currentPage);
        }

        private int ViewPageCount
        {
            get
            {
                int count = 0;
                foreach (Page page in Pages)
                {
                    if (!(page is ToolHomePage))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        private bool IsViewPage(Page page)
        {
            return page != null && !(page is ToolHomePage) && Pages != null && Pages.Contains(page);
        }
    }
}
