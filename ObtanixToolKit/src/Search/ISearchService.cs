using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Represents the method that will handle the NavigateEvent.
    /// </summary>
    /// <param name="targetNavigation">The object requesting navigation.</param>
    public delegate void Navigate(
        object targetNavigation);

    /// <summary>
    /// Represents the method that will handle the SearchEvent.
    /// </summary>
    /// <param name="pattern">The string containing the search pattern.</param>
    public delegate void StartSearch(
        string pattern);

    /// <summary>
    /// Handed to the host through ISearchUI.PagesService so the search code can be given the pages
    /// service it needs.
    /// </summary>
    public delegate void SetPagesService(
        IPagesService pageViewService);

    internal interface ISearchable
    {
        /// <summary>
        /// Returns the matches for the expression under the given regex options, searching within
        /// the supplied parameter document.
        /// </summary>
        List<SearchResultItem> SearchText(
            string searchExpression,
            RegexOptions options,
            ISearchableParameterDocument parameterDocument);
    }

    /// <summary>
    /// The purpose of the interface is to help separate the concerns of
    /// searching and navigation. This interface is to be implemented by
    /// the host (user interface).
    /// </summary>
    /// <remarks>
    /// The search code is pretty independent of the host
    /// and could be used by many hosts. This interface helps isolate the
    /// user interface code from the rest of the search code. All
    /// communication between the host and the search code will occur
    /// through this interface (through the search code).
    /// </remarks>
    public interface ISearchUI
    {
        /// <summary>
        /// Method to enact the passed NavigateEvent.
        /// </summary>
        void Navigate(
            Navigate nav);

        /// <summary>
        /// Method to enact the passed Search object. This method
        /// should generally consist of just a call to search.Search()
        /// where the implementer of this interface pushes its own data
        /// to the search object.
        /// </summary>
        void StartSearch(
            StartSearch search);

        /// <summary>
        /// Results are grouped by the adaptor that can navigate to them, so each list belongs to
        /// one navigable object.
        /// </summary>
        void SetSearchResults(
            IDictionary<INavigationAdaptor, List<SearchResultItem>> results);

        /// <summary>
        /// The host invokes the passed delegate to supply its IPagesService to the search code.
        /// </summary>
        void PagesService(
            SetPagesService setPagesService);
    }

    /// <summary>
    /// Wraps an object the host can navigate to, with a name for showing in search results.
    /// </summary>
    public interface INavigationAdaptor
    {
        object NavigationObject { get; }
        string ObjectName { get; }
    }
}
