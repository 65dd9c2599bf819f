using System;
using System.Collections;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Walks the pages of a PageCollection in their order, and remembers where it stands: PageIndex
    /// is the position of Current, which PageCollection uses to insert, delete and move pages. Current
    /// can be set to a page of the collection (the page being shown); a page not in the collection
    /// leaves the enumerator before the first page.
    /// </summary>
    public class PageCollectionEnumerator : IEnumerator<Page>
    {
        private readonly PageCollection _pages;
        private int _pageIndex = -1;

        public PageCollectionEnumerator(PageCollection pages)
        {
            _pages = pages;
        }

        public int PageIndex
        {
            get { return _pageIndex; }
        }

        public Page Current
        {
            get
            {
                if (_pageIndex < 0 || _pageIndex >= _pages.PageCount)
                {
                    return null;
                }
                return _pages.ContainerNode.Children[_pageIndex] as Page;
            }
            set
            {
                _pageIndex = _pages.GetIndexOf(value);
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            if (_pageIndex < _pages.PageCount)
            {
                _pageIndex++;
            }
            return _pageIndex < _pages.PageCount;
        }

        public void Reset()
        {
            _pageIndex = -1;
        }

        public void Dispose()
        {
        }
    }
}
