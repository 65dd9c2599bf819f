using System.Collections.Generic;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Represents a search interface over the pages.
    /// </summary>
    public sealed class SearchPages
    {
        #region Fields, properties

        private IPagesService _pagesService;
        private readonly ISearchUI _searchUI;
        private readonly ISearchableParameterDocument _parameterDocument;
        #endregion Fields, properties

        #region Methods, events

        #region Public
        /// <summary>
        /// A null document is replaced by NullParameterDocument, so pages always receive one. The
        /// search UI later drives navigation, searching and swapping the pages service through
        /// these callbacks.
        /// </summary>
        public SearchPages(IPagesService pagesService, ISearchUI searchUI, ISearchableParameterDocument parameterDocument)
        {
            _pagesService = pagesService;
            _searchUI = searchUI;
            _parameterDocument = parameterDocument ?? new NullParameterDocument();

            // hand the internal functions to the search UI
            _searchUI.Navigate(NavigateToPage);
            _searchUI.StartSearch(StartSearch);
            _searchUI.PagesService(SetPagesService);
        }
        #endregion Public
        #region Private

        void NavigateToPage(object targetNavigation)
        {
            if (targetNavigation is Tool.Page)
            {
                _pagesService.GoToPage((Tool.Page)targetNavigation);
            }
        }

        void SetPagesService(IPagesService pagesService)
        {
            _pagesService = pagesService;
        }

        /// <summary>
        /// Takes the user input for the search pattern, adds the escape characters to all the special
        /// characters. Performs a search over the pages service and returns a collection of 
        /// search results grouped by the containing page. Each page is handled using an adaptor.
        /// </summary>
        /// <param name="pattern">The search pattern.</param>
        void StartSearch(string pattern)
        {
            // Scan pages.
            var results = new Dictionary<INavigationAdaptor, List<SearchResultItem>>();
            // The user text is matched literally, so "a.b" becomes "a\.b". Matching ignores case.
            pattern = Regex.Escape(pattern);

            // Without a pages service, the empty result set is still handed to the UI, which
            // replaces any earlier results.
            if (_pagesService != null)
            {
                var enumerator = _pagesService.PageCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var page = enumerator.Current;
                    if (page != null)
                    {
                        var list = page.SearchText(pattern, RegexOptions.IgnoreCase, _parameterDocument);
                        if (list.Count > 0)
                        {
                            // Only pages with at least one hit get an entry.
                            results.Add(new PageAdaptor(page), list);
                        }
                    }
                }
            }

            _searchUI.SetSearchResults(results);
        }
        #endregion Private
        #endregion Methods, events
    }
}
