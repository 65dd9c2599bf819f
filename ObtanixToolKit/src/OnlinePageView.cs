using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The run-mode page view of the main window: it shows one page of the current view at a time
    /// with its controls on the devices of the network (through a parameter document user
    /// registry that follows the network provider's network), polls the values of the page shown
    /// in one polling group of that network, and keeps the history of the pages visited.
    /// </summary>
    public class OnlinePageView : PageView
    {
        private readonly NavigationHistory _navigationHistory = new NavigationHistory();
        private INetworkProvider _networkProvider;
        private IParameterPollingGroup _pollingGroup;

        public OnlinePageView()
        {
        }

        public OnlinePageView(IView view, INetworkProvider networkProvider)
            : base(view)
        {
            NetworkProvider = networkProvider;
        }

        public INetworkProvider NetworkProvider
        {
            get { return _networkProvider; }
            set
            {
                Clear();
                if (ParameterDocumentUserRegistry != null)
                {
                    ParameterDocumentUserRegistry.Dispose();
                }
                _networkProvider = value;
                ParameterDocumentUserRegistry = value == null ? null : new ParameterDocumentUserRegistry(value);
            }
        }

        public NavigationHistory NavigationHistory
        {
            get { return _navigationHistory; }
        }

        /// <summary>
        /// Another view: its history starts anew.
        /// </summary>
        public new IView View
        {
            get { return base.View; }
            set
            {
                base.View = value;
                _navigationHistory.Clear();
            }
        }

        protected override ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupDelegate
        {
            get { return GetPollingGroup; }
        }

        private IParameterPollingGroup GetPollingGroup()
        {
            INetwork network = _networkProvider == null ? null : _networkProvider.Network;
            if (_pollingGroup == null || (_pollingGroup == NullParameterPollingGroup.Singleton && network != null))
            {
                _pollingGroup = network == null ? NullParameterPollingGroup.Singleton : network.CreatePollingGroup();
            }
            return _pollingGroup;
        }

        /// <summary>
        /// Shows a page, as the last entry of the history unless it is the entry shown now (as
        /// after going back or forward).
        /// </summary>
        public new void GoToPage(Page page)
        {
            Clear();
            base.GoToPage(page);
            PageHistoryItem current = _navigationHistory.Current as PageHistoryItem;
            if (page != null && (current == null || current.Page != page))
            {
                _navigationHistory.Add(new PageHistoryItem(page));
            }
        }

        /// <summary>
        /// Keeps what the user left on the page shown (its scroll position).
        /// </summary>
        public void Save()
        {
            if (CurrentPage != null)
            {
                CurrentPage.ScrollPosition = new System.Drawing.Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            }
        }

        /// <summary>
        /// Keeps what the user left on the pages, before the tool is saved. Only the page shown has
        /// controls.
        /// </summary>
        public void SaveAll()
        {
            Save();
        }

        /// <summary>
        /// Takes the page's controls away (off the devices); the history stays.
        /// </summary>
        public void Clear()
        {
            base.GoToPage(null);
            if (_pollingGroup != null && _pollingGroup != NullParameterPollingGroup.Singleton)
            {
                _pollingGroup.Dispose();
            }
            _pollingGroup = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                NetworkProvider = null;
            }
            base.Dispose(disposing);
        }
    }
}
