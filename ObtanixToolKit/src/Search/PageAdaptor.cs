namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Acts as an adaptor between <see cref="Obtanix.ToolKit.Tool.Page"/> and <see cref="INavigationAdaptor"/>.
    /// </summary>
    public sealed class PageAdaptor : INavigationAdaptor
    {
        #region Private Members

        private Obtanix.ToolKit.Tool.Page _page;

        #endregion

        /// <summary>
        /// Constructor for the <see cref="PageAdaptor"/>.
        /// </summary>
        /// <param name="page">A <see cref="Obtanix.ToolKit.Tool.Page"/> object.</param>
        public PageAdaptor(Obtanix.ToolKit.Tool.Page page)
        {
            // The page is stored as given. If it is null, ObjectName throws when read.
            _page = page;
        }

        #region INavigationAdaptor Members

        /// <summary>
        /// The Navigation Object.
        /// </summary>
        public object NavigationObject
        {
            get { return _page; }
        }

        /// <summary>
        /// The Name of the object.
        /// </summary>
        public string ObjectName
        {
            // The search result name is whatever the page's ToString returns.
            get { return _page.ToString(); }
        }

        #endregion
    }
}
