/*
 * PageCollection keeps no page list of its own: its pages are the children of a tool-graph
 * container node, and it forwards add, insert, move and delete to that node, raising a matching
 * event after each change. It relays each page's NameChanged as its own PageNameChanged, so pages
 * are subscribed in the constructor, OnDeserialization, FixupOnDeserializationFinished and
 * CreateNewPage, and unsubscribed in DeletePage. Serialization writes only the container node. For
 * streams whose context version is 28 or lower, pages come from a stored list and are attached
 * later, once FixupOnDeserializationFinished supplies the node. Most members read the container
 * node without a null check, so they need it set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Obtanix.Localize;
using Obtanix.Utility;
using Obtanix.DataAccess;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class PageCollection : ISerializable, IServiceProvider, IDisposable, IDeserializationCallback, IEnumerable<Page>
    {
        //these are used during serialization
        private ArrayList _deserializedPages;

        /// <summary>
        /// owner is the collection raising the event; changed is the page that was added, deleted,
        /// renamed or moved.
        /// </summary>
        public delegate void PageListChangedDelegate(PageCollection owner, Page changed);

        public PageCollection( Obtanix.ToolKit.ToolGraph.Node containerNode )
        {
            // Pages already under the node are subscribed right away so their renames are relayed.
            _containerNode = containerNode;

            RegisterPageNameChangedEventHandler();
        }

        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // Pages are not written separately; they travel as children of the node, and the
            // "_pages" key read by the old-format branch below is never written here.
            info.AddValue( "_containerNode", _containerNode );
        }

        public PageCollection( SerializationInfo info, StreamingContext context )
        {
            // A missing or foreign context is treated as the current format. For example, version
            // 29 reads the node, while version 28 reads the stored page list.
            DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;

            //if they're not null, we get them later.
            if ( documentSerializationContext == null || documentSerializationContext.Version > 28 )
            {
                _containerNode = (Obtanix.ToolKit.ToolGraph.Node) info.GetValue("_containerNode", typeof(Obtanix.ToolKit.ToolGraph.Node));
            }
            else
            {
                // The container node stays null on this path until FixupOnDeserializationFinished
                // is called.
                _deserializedPages = (ArrayList) info.GetValue("_pages", typeof(ArrayList));
            }
        }

        //set the container node after deserialization is complete. note that
        //this is called for control configs and I/O configs.  we need both.
        public void FixupOnDeserializationFinished( Obtanix.ToolKit.ToolGraph.Node containerNode )
        {
            // The node passed in replaces any node read during deserialization.
            _containerNode = containerNode;

            if ( _deserializedPages != null )
            {
                // Stored pages are appended in their stored order, subscribed, and then asked to
                // finish their own fixup.
                foreach ( Page page in _deserializedPages )
                {
                    _containerNode.AddChild( page );
                    page.NameChanged += Page_NameChanged;
                    page.FixupOnDeserializationFinished();
                }

                // Clearing the list means a second call does not add the same pages to the node
                // again.
                _deserializedPages = null;
            }
        }

        /// <summary>
        /// On the old-format path the node is still null here, so nothing is subscribed; those
        /// pages are subscribed in FixupOnDeserializationFinished instead.
        /// </summary>
        public void OnDeserialization( object sender )
        {
            RegisterPageNameChangedEventHandler();
        }

        public void Dispose()
        {
            // After Dispose, members that read the node without a null check throw
            // NullReferenceException; GetIndexOf, GetNextPage and GetPreviousPage return -1 or
            // null instead.
            _containerNode = null;

            ClearDelegates();
        }

        private void ClearDelegates()
        {
            _pageAdded = null;
            _pageDeleted = null;
            _pageNameChanged = null;
            _pageMoved = null;
        }

        public int PageCount
        {
            get
            {
                return _containerNode.Children.Count;
            }
        }

        public Obtanix.ToolKit.ToolGraph.Node ContainerNode
        {
            get
            {
                return _containerNode;
            }            
        }

        public void Clear()
        {
            // Always deleting child 0 avoids enumerating a collection while it shrinks; each
            // removal raises PageDeleted.
            while ( _containerNode.Children.Count > 0 )
            {
                Page page = _containerNode.Children[ 0 ] as Page;
                DeletePage( page );
            }
        }

        private PageListChangedDelegate _pageAdded;
        public event PageListChangedDelegate PageAdded
        {
            add
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                // The read, combine and compare-exchange steps are retried until no other thread
                // has replaced the field in between, so concurrent subscriptions are not lost. The
                // three events below use the same pattern.
                do
                {
                    original = _pageAdded;
                    updated = (PageListChangedDelegate)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageAdded, updated, original ) != original );
            }
            remove
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageAdded;
                    updated = (PageListChangedDelegate)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageAdded, updated, original ) != original );
            }
        }
        private PageListChangedDelegate _pageDeleted;
        public event PageListChangedDelegate PageDeleted
        {
            add
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageDeleted;
                    updated = (PageListChangedDelegate)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageDeleted, updated, original ) != original );
            }
            remove
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageDeleted;
                    updated = (PageListChangedDelegate)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageDeleted, updated, original ) != original );
            }
        }
        private PageListChangedDelegate _pageNameChanged;
        public event PageListChangedDelegate PageNameChanged
        {
            add
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageNameChanged;
                    updated = (PageListChangedDelegate)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageNameChanged, updated, original ) != original );
            }
            remove
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageNameChanged;
                    updated = (PageListChangedDelegate)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageNameChanged, updated, original ) != original );
            }
        }
        private PageListChangedDelegate _pageMoved;
        public event PageListChangedDelegate PageMoved
        {
            add
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageMoved;
                    updated = (PageListChangedDelegate)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageMoved, updated, original ) != original );
            }
            remove
            {
                PageListChangedDelegate original;
                PageListChangedDelegate updated;
                do
                {
                    original = _pageMoved;
                    updated = (PageListChangedDelegate)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _pageMoved, updated, original ) != original );
            }
        }

        private void RegisterPageNameChangedEventHandler()
        {
            // There is no duplicate check: running this twice over the same pages subscribes them
            // twice, and each rename then raises PageNameChanged twice.
            if ( _containerNode != null )
            {
                foreach ( Page page in _containerNode.Children )
                {
                    page.NameChanged += Page_NameChanged;
                }
            }
        }

        /// <summary>
        /// This is a linear scan by reference. It returns -1 when there is no node or the page is
        /// not a child.
        /// </summary>
        public int GetIndexOf( Page page )
        {
            if ( _containerNode == null )
            {
                return -1;
            }

            int index = 0;
            foreach ( Page child in _containerNode.Children )
            {
                if ( child == page )
                {
                    return index;
                }
                ++index;
            }

            return -1;
        }

        /// <summary>
        /// With pages A, B, C: a null current page gives A, B gives C, and C or a page that is not
        /// present gives null.
        /// </summary>
        public Page GetNextPage( Page currentPage )
        {
            if ( _containerNode == null )
            {
                return null;
            }

            IEnumerator enumerator = _containerNode.Children.GetEnumerator();
            while ( enumerator.MoveNext() )
            {
                if ( currentPage == null )
                {
                    return enumerator.Current as Page;
                }
                if ( enumerator.Current == currentPage )
                {
                    if ( enumerator.MoveNext() )
                    {
                        return enumerator.Current as Page;
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// With pages A, B, C: B gives A, A gives null, and a page that is not present gives null.
        /// </summary>
        public Page GetPreviousPage( Page currentPage )
        {
            if ( _containerNode == null )
            {
                return null;
            }

            IEnumerator enumerator = _containerNode.Children.GetEnumerator();
            Page prevPage = null;
            while ( enumerator.MoveNext() )
            {
                if ( enumerator.Current == currentPage )
                {
                    return prevPage;
                }
                prevPage = enumerator.Current as Page;
            }
            return null;
        }

        public bool HasNext( Page currentPage )
        {
            // Because GetNextPage(null) returns the first page, HasNext(null) is true whenever
            // there is at least one page.
            return ( GetNextPage(currentPage) != null );
        }

        public bool HasPrevious( Page currentPage )
        {
            return ( GetPreviousPage(currentPage) != null );
        }

        public void InsertNewPageBefore( PageCollectionEnumerator enumerator )
        {
            InsertNewPageAt( enumerator.PageIndex );
        }

        public void InsertNewPageAfter( PageCollectionEnumerator enumerator )
        {
            // The new page goes right after the enumerator's page; a PageIndex of 2 inserts at 3.
            InsertNewPageAt( enumerator.PageIndex + 1 );
        }

        public bool IsEmpty
        {
            // This is true for no pages and also when every page reports itself empty, so it is
            // not the same as PageCount being zero.
            get
            {
                foreach ( Page page in _containerNode.Children )
                {
                    if ( !page.IsEmpty )
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public Page InsertNewPageAt( int index )
        {
            // CreateNewPage has already subscribed the page, so its renames are relayed once it is
            // inserted.
            Page newPage = CreateNewPage();

            InsertPageAt( index, newPage );

            return newPage;
        }

        /// <summary>
        /// Unlike pages made by CreateNewPage, a page passed to InsertPageAt or AddPage is not
        /// subscribed to NameChanged by these methods.
        /// </summary>
        public void InsertPageAt( int index, Page page )
        {
            _containerNode.InsertChild( page, index );

            if ( _pageAdded != null )
            {
                _pageAdded( this, page );
            }
        }

        public void AddPage( Page page )
        {
            _containerNode.AddChild( page );

            if ( _pageAdded != null )
            {
                _pageAdded( this, page );
            }
        }

        public void DeletePageAt( PageCollectionEnumerator enumerator )
        {
            // A null enumerator is ignored; a null current page is ignored by DeletePage.
            if ( enumerator == null )
            {
                return;
            }
            DeletePage( enumerator.Current );
        }

        public void DeletePage( Page page )
        {
            if ( page == null )
            {
                return;
            }

            // Unsubscribing happens first, and removal happens before the event, so PageDeleted
            // handlers see a page that is no longer a child.
            page.NameChanged -= Page_NameChanged; 

            _containerNode.RemoveChild( page );            

            if ( _pageDeleted != null )
            {
                _pageDeleted( this, page );
            }
        }

        public void MovePage( PageCollectionEnumerator enumerator, int destinationIndex )
        {
            // The page moved and reported is the enumerator's current page; the destination index
            // is passed unchanged to the node.
            _containerNode.MoveChild( enumerator.Current, destinationIndex );

            if ( _pageMoved != null )
            {
                _pageMoved( this, enumerator.Current );
            }
        }

        public bool Contains( Page page )
        {
            foreach ( Obtanix.ToolKit.ToolGraph.Node node in _containerNode.Children )
            {
                // page exists in this collection
                if ( node == page )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares Guid values; GetPage below does the same and returns the first match.
        /// </summary>
        public bool Contains( Guid guid )
        {
            foreach ( Page page in _containerNode.Children )
            {
                if ( page.Guid.Equals( guid ) )
                {
                    return true;
                }
            }
            return false;
        }

        private Page CreateNewPage()
        {
            // Names are tried as Page1, Page2 and so on, and the first free one is taken. For
            // example, with Page1 and Page3 present, the new page is Page2.
            int i = 1;
            string pageName;

            // Generate a page name that is not in use already
            do 
            {
                pageName = "Page" + i;
                ++i;
            }
            while ( IsUsed( pageName ) );

            Page newPage = new Page( pageName );
            newPage.NameChanged += Page_NameChanged;
            return newPage;
        }

        private bool IsUsed( string pageName )
        {
            // check to see if the input page name is in use
            foreach ( Page page in _containerNode.Children )
            {                
                // Only the default text of each name is checked, with a case-sensitive ordinal
                // comparison, so an existing "page1" does not block "Page1".
                if ( pageName.Equals( page.Name.DefaultText ) )
                {
                    return true;
                }
            }

            return false;
        }

        public IServiceProvider ServiceProvider
        {
            set
            {
                _serviceProvider = value;
            }
            get
            {
                return _serviceProvider;
            }
        }

        /// <summary>
        /// Every subscribed page's rename is passed on with this collection as the owner.
        /// </summary>
        private void Page_NameChanged( Page page )
        {
            if ( _pageNameChanged != null )
            {
                _pageNameChanged( this, page );
            }
        }

        public object GetService( Type serviceType )
        {
            // Without a provider set, every service request yields null.
            if ( _serviceProvider == null )
            {
                return null;
            }
            return _serviceProvider.GetService( serviceType );
        }

        // ---- IEnumerable<Page> IMPLEMENTATION ----
        System.Collections.Generic.IEnumerator<Page> IEnumerable<Page>.GetEnumerator()
        {
            // All three enumerator entry points return the same PageCollectionEnumerator type over
            // this collection.
            return new PageCollectionEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new PageCollectionEnumerator( this );
        }

        public PageCollectionEnumerator GetEnumerator()
        {
            return new PageCollectionEnumerator( this );
        }

        public Page GetPage( Guid guid )
        {
            foreach ( Page page in _containerNode.Children )
            {
                if ( page.Guid.Equals( guid ) )
                {
                    return page;
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns an empty string, whatever the pages are.
        /// </summary>
        public override string ToString()
        {
            // parent node knows Page Collection's name.  
            return string.Empty;
        }

        #region --- members ---        
        Obtanix.ToolKit.ToolGraph.Node _containerNode;
        IServiceProvider _serviceProvider;
        #endregion ---- members ---
    }    
}
