namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// FullText is fixed at construction. Only the visibility flag can change afterwards.
    /// </summary>
    public sealed class SearchResultItem
    {
        private bool _mayNotBeVisible;
        private readonly string _fullText;

        public SearchResultItem(bool mayNotBeVisible, string fullText)
        {
            _mayNotBeVisible = mayNotBeVisible;
            _fullText = fullText;
        }

        /// <summary>
        /// If set to true, this indicates that the materials
        /// containing the FullText may not be visible to the user
        /// because they are minimized or hidden.
        /// </summary>
        public bool MayNotBeVisible
        {
            get { return _mayNotBeVisible; }
            set { _mayNotBeVisible = value; }
        }

        public string FullText
        {
            get { return _fullText; }
        }
    }
}
