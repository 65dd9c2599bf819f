/*
 * Wraps a page as a history entry that has its own Guid, created once per instance. Equality goes
 * by that Guid, not by the page, so two entries for the same page stay distinct. The wrapper
 * forwards the page's name changes as its own NameChanged event and uses the page name as its
 * text.
 */
using System;

namespace Obtanix.ToolKit.Tool
{
    internal class PageHistoryItem : IHistoryItem
    {
        internal PageHistoryItem( Page page )
        {
            _page = page;
            _page.NameChanged += new Action<Page>( _page_NameChanged );
        }

        private void _page_NameChanged( Page page )
        {
            // Forwards only when someone is subscribed and the reporting page's Guid matches the
            // wrapped page.
            if( NameChanged != null && _page.Guid == page.Guid )
            {
                NameChanged.Invoke( this );
            }
        }

        internal Page Page
        {
            get
            {
                return _page;
            }
        }

        public override bool Equals( object obj )
        {
            if( obj != null && obj is IHistoryItem )
            {
                // Any IHistoryItem whose Guid matches this item's history Guid counts as equal.
                return ( (IHistoryItem)obj ).Guid.Equals( _histroyGuid );
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return _page.Name.ToString();
        }

        public event Action<IHistoryItem> NameChanged;

        public Guid Guid { get { return _histroyGuid; } }

        /// <summary>
        /// Generated once at construction and never changed afterwards.
        /// </summary>
        private readonly Guid _histroyGuid = Guid.NewGuid();

        private readonly Page _page;
    }
}
