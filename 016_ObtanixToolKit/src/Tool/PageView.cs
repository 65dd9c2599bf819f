using System;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows one page of a view at a time: the page's controls are created in run mode and handed
    /// to the parameter document user registry, which gives them their parameters while the page is
    /// shown. Going to another page (or reloading) disposes the controls of the page left. Services
    /// the controls ask for are asked of the control that holds the view.
    /// </summary>
    public class PageView : Panel, IServiceProvider
    {
        private IView _view;
        private Page _currentPage;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;

        public PageView()
        {
            AutoScroll = true;
        }

        public PageView(IView view)
            : this()
        {
            _view = view;
        }

        public IView View
        {
            get { return _view; }
            set
            {
                ClearPage();
                _view = value;
            }
        }

        public Page CurrentPage
        {
            get { return _currentPage; }
        }

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry
        {
            get { return _parameterDocumentUserRegistry; }
            set { _parameterDocumentUserRegistry = value; }
        }

        /// <summary>
        /// The polling group the page's controls poll in; none unless a subclass gives one.
        /// </summary>
        protected virtual ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupDelegate
        {
            get { return () => NullParameterPollingGroup.Singleton; }
        }

        public void GoToPage(Page page)
        {
            ClearPage();
            _currentPage = page;
            if (page == null)
            {
                return;
            }

            SuspendLayout();
            Control[] controls = page.GetContents(false, this);
            Controls.AddRange(controls);
            ResumeLayout(true);
            AutoScrollPosition = page.ScrollPosition;

            if (_parameterDocumentUserRegistry != null)
            {
                foreach (Control control in controls)
                {
                    IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
                    if (user != null)
                    {
                        user.Register(_parameterDocumentUserRegistry, PollingGroupDelegate);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the current page again, with its controls built anew from the tool.
        /// </summary>
        public void ReloadPage()
        {
            GoToPage(_currentPage);
        }

        /// <summary>
        /// Removes and disposes the controls of the page shown, after taking them off the registry;
        /// the page keeps its scroll position.
        /// </summary>
        private void ClearPage()
        {
            if (_currentPage != null)
            {
                _currentPage.ScrollPosition = new System.Drawing.Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            }
            while (Controls.Count > 0)
            {
                Control control = Controls[0];
                IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
                if (user != null && _parameterDocumentUserRegistry != null)
                {
                    user.Unregister(_parameterDocumentUserRegistry);
                }
                Controls.Remove(control);
                control.Dispose();
            }
            _currentPage = null;
        }

        public new object GetService(Type serviceType)
        {
            if (serviceType == typeof(IView))
            {
                return _view;
            }
            if (serviceType == typeof(DeviceApplications))
            {
                return _view != null ? _view.DeviceApplications : null;
            }
            IServiceProvider provider = Parent as IServiceProvider;
            return provider != null ? provider.GetService(serviceType) : base.GetService(serviceType);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearPage();
            }
            base.Dispose(disposing);
        }
    }
}
