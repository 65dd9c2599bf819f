/*
 * Wraps a NavigationHistory and a PageCollection for the main window's history controls. It raises
 * PropertyChanged for the history list and for back/forward availability whenever the history
 * reports a change. Back, forward and jump requests take the entry returned by the history and ask
 * the pages service to show that entry's page. Reassigning PageHistory or Pages moves the event
 * subscriptions, so the old objects stop notifying. When a page is deleted from the collection,
 * its entries are removed from the history.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The page history of the main window: back and forward through the pages visited, and the
    /// list of all of them (shown on request; choosing one goes to it and hides the list). Pages
    /// deleted from the view leave the history.
    /// </summary>
    public class PageHistoryViewModel : INotifyPropertyChanged
    {
        private readonly IPagesService _pagesService;
        private NavigationHistory _pageHistory;
        private PageCollection _pages;
        private bool _allHistoryShowing;

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action HideAllHistoryRequested;

        public PageHistoryViewModel(IPagesService pagesService)
        {
            _pagesService = pagesService;
        }

        public NavigationHistory PageHistory
        {
            get { return _pageHistory; }
            // Unhooks the old history before hooking the new one, then raises the notifications on
            // every assignment, so bindings refresh even when null is set.
            set
            {
                if (_pageHistory != null)
                {
                    _pageHistory.Changed -= HistoryChanged;
                }
                _pageHistory = value;
                if (_pageHistory != null)
                {
                    _pageHistory.Changed += HistoryChanged;
                }
                HistoryChanged();
            }
        }

        public PageCollection Pages
        {
            get { return _pages; }
            set
            {
                if (_pages != null)
                {
                    _pages.PageDeleted -= PageDeleted;
                }
                _pages = value;
                if (_pages != null)
                {
                    _pages.PageDeleted += PageDeleted;
                }
            }
        }

        public IHistoryItem[] EntireHistory
        {
            // Callers get an empty array rather than null before a history is set.
            get { return _pageHistory == null ? new IHistoryItem[0] : _pageHistory.EntireHistory; }
        }

        public bool AllHistoryShowing
        {
            get { return _allHistoryShowing; }
            set
            {
                _allHistoryShowing = value;
                SignalPropertyChanged("AllHistoryShowing");
            }
        }

        public bool CanNavigateBackwards
        {
            get { return _pageHistory != null && _pageHistory.CanGoBack; }
        }

        public bool CanNavigateForwards
        {
            get { return _pageHistory != null && _pageHistory.CanGoForward; }
        }

        public void BackwardNavigationRequested()
        {
            if (CanNavigateBackwards)
            {
                // The entry returned by GoBack is displayed through the pages service.
                ShowPage(_pageHistory.GoBack());
            }
        }

        public void ForwardNavigationRequested()
        {
            if (CanNavigateForwards)
            {
                ShowPage(_pageHistory.GoForward());
            }
        }

        /// <summary>
        /// Goes to an entry chosen in the list of all history, and hides the list.
        /// </summary>
        public void NavigateTo(IHistoryItem item)
        {
            if (_pageHistory != null)
            {
                ShowPage(_pageHistory.GoTo(item));
            }
            // The list is hidden even when no history is set.
            HideAllHistoryRequested?.Invoke();
        }

        private void ShowPage(IHistoryItem item)
        {
            // Entries that are not PageHistoryItem are skipped, and no page is shown for them.
            PageHistoryItem pageItem = item as PageHistoryItem;
            if (pageItem != null)
            {
                _pagesService.GoToPage(pageItem.Page);
            }
        }

        private void PageDeleted(PageCollection pages, Page page)
        {
            if (_pageHistory != null)
            {
                // Removes every page entry whose page is the deleted one.
                _pageHistory.Remove(item => item is PageHistoryItem && ((PageHistoryItem)item).Page == page);
            }
        }

        private void HistoryChanged()
        {
            // All three are raised together, since any change to the history can affect each of
            // them.
            SignalPropertyChanged("EntireHistory");
            SignalPropertyChanged("CanNavigateBackwards");
            SignalPropertyChanged("CanNavigateForwards");
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
