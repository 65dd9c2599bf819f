/*
 * Backs a WPF search view. The view calls Search and NavigateToSearchResult, while the owner
 * supplies the actual work as delegates through Navigate, StartSearch and PagesService and sends
 * matches back through SetSearchResults. Search hands the text to the StartSearch delegate and
 * remembers it, so UpdatePagesService can swap the pages being searched and rerun the same query.
 * Results arrive grouped by navigation adaptor and are flattened into a list of SearchResult rows
 * for binding, each row pairing a match with the adaptor that can navigate to its page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Obtanix.ToolKit.Search
{
    internal class SearchViewModel : DependencyObject, ISearchUI
    {
        public static readonly DependencyProperty AllowParameterValueSearchProperty =
            DependencyProperty.Register("AllowParameterValueSearch", typeof(bool), typeof(SearchViewModel), new UIPropertyMetadata(false));

        /// <summary>
        /// Null until the first SetSearchResults call; each call replaces the whole collection
        /// rather than editing it.
        /// </summary>
        public static readonly DependencyProperty SearchResultsProperty =
            DependencyProperty.Register("SearchResults", typeof(ObservableCollection<SearchResult>), typeof(SearchViewModel), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedSearchResultProperty =
            DependencyProperty.Register("SelectedSearchResult", typeof(SearchResult), typeof(SearchViewModel), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SearchResultCountProperty =
            DependencyProperty.Register("SearchResultCount", typeof(int), typeof(SearchViewModel), new UIPropertyMetadata(0));

        /// <summary>
        /// These three delegates start null and are set only by Navigate, StartSearch and
        /// PagesService.
        /// </summary>
        private Navigate _navigateToPage;
        private StartSearch _startSearch;
        private SetPagesService _setPagesService;
        private string _searchText;

        public SearchViewModel(bool allowParameterValueSearch)
        {
            AllowParameterValueSearch = allowParameterValueSearch;
        }

        public bool AllowParameterValueSearch
        {
            get { return (bool)GetValue(AllowParameterValueSearchProperty); }
            set { SetValue(AllowParameterValueSearchProperty, value); }
        }

        public ObservableCollection<SearchResult> SearchResults
        {
            get { return (ObservableCollection<SearchResult>)GetValue(SearchResultsProperty); }
            set { SetValue(SearchResultsProperty, value); }
        }

        public SearchResult SelectedSearchResult
        {
            get { return (SearchResult)GetValue(SelectedSearchResultProperty); }
            set { SetValue(SelectedSearchResultProperty, value); }
        }

        public int SearchResultCount
        {
            get { return (int)GetValue(SearchResultCountProperty); }
            set { SetValue(SearchResultCountProperty, value); }
        }

        /// <summary>
        /// The argument must be a string or null; null, empty and whitespace-only text all return
        /// false.
        /// </summary>
        public bool CanSearch(object searchText)
        {
            return !string.IsNullOrWhiteSpace((string)searchText);
        }

        /// <summary>
        /// The StartSearch delegate must be set before this is called; results come back later
        /// through SetSearchResults.
        /// </summary>
        public void Search(object searchText)
        {
            _searchText = (string)searchText;
            _startSearch(_searchText);
        }

        /// <summary>
        /// True only when SelectedSearchResult is set, since NavigateToSearchResult reads it and
        /// needs one to be set.
        /// </summary>
        public bool CanNavigateToSearchResult()
        {
            return SelectedSearchResult != null;
        }

        public void NavigateToSearchResult()
        {
            // Passes the selected row's adaptor object to the Navigate delegate, which must
            // already be set.
            _navigateToPage(SelectedSearchResult.NavigationObject);
        }

        public void UpdatePagesService(IPagesService pagesService)
        {
            // Does nothing until PagesService has supplied a delegate. After the switch, the last
            // non-blank query is rerun so results match the new pages; if no search has run yet,
            // none starts.
            if (_setPagesService != null)
            {
                _setPagesService(pagesService);
                if (!string.IsNullOrWhiteSpace(_searchText) && _startSearch != null)
                {
                    _startSearch(_searchText);
                }
            }
        }

        public void Navigate(Navigate navigate)
        {
            _navigateToPage = navigate;
        }

        public void StartSearch(StartSearch startSearch)
        {
            _startSearch = startSearch;
        }

        public void PagesService(SetPagesService setPagesService)
        {
            _setPagesService = setPagesService;
        }

        public void SetSearchResults(IDictionary<INavigationAdaptor, List<SearchResultItem>> results)
        {
            // Each adaptor key contributes one row per item in its list, in the dictionary's
            // enumeration order: two adaptors with two items and one item give three rows, the
            // first two sharing an adaptor. An empty dictionary yields an empty collection and a
            // count of 0.
            ObservableCollection<SearchResult> flattenedResults = new ObservableCollection<SearchResult>();
            if (results.Count > 0)
            {
                foreach (var parameterResultItem in results)
                {
                    foreach (var searchResultItem in parameterResultItem.Value)
                    {
                        flattenedResults.Add(new SearchResult(parameterResultItem.Key, searchResultItem));
                    }
                }
            }
            SearchResults = flattenedResults;
            SearchResultCount = SearchResults.Count;
        }

        /// <summary>
        /// Read-only row exposing a match's text and the page name and navigation object of the
        /// adaptor it was found through.
        /// </summary>
        public class SearchResult
        {
            private readonly SearchResultItem _searchResultItem;
            private readonly INavigationAdaptor _navigationAdaptor;

            public SearchResult(INavigationAdaptor navigationAdaptor, SearchResultItem searchResultItem)
            {
                _navigationAdaptor = navigationAdaptor;
                _searchResultItem = searchResultItem;
            }

            public object NavigationObject
            {
                get { return _navigationAdaptor.NavigationObject; }
            }

            public string Page
            {
                get { return _navigationAdaptor.ObjectName; }
            }

            public string MatchingText
            {
                get { return _searchResultItem.FullText; }
            }

            public string Notes
            {
                get
                {
                    // Empty for matches known to be visible, so only uncertain matches show a
                    // note.
                    if (!_searchResultItem.MayNotBeVisible)
                    {
                        return string.Empty;
                    }
                    return "May not be visible.";
                }
            }
        }
    }
}
