using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows one page of a view at a time: the page's controls are created in run mode and handed
    /// to the parameter document user registry, which gives them their parameters while the page is
    /// shown. Going to another page (or reloading) disposes the controls of the page left. Services
    /// the controls ask for are asked of the control that holds the view.
    /// As the root of a design surface it shows the page's controls in design mode, sited on the
    /// surface: what the designer adds, removes and reorders there is added to, removed from and
    /// reordered in the page.
    /// </summary>
    [Designer(typeof(Design.PageViewDesigner), typeof(System.ComponentModel.Design.IRootDesigner))]
    public class PageView : Panel, IServiceProvider, IControlCollectionService
    {
        private IView _view;
        private Page _currentPage;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        /// <summary>
        /// Set while the page's controls are put on or taken off, which changes nothing in the page.
        /// </summary>
        private bool _loading;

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
            IDesignerHost host = DesignerHost;
            Control[] controls = page.GetContents(host != null, this);
            _loading = true;
            try
            {
                if (host != null)
                {
                    foreach (Control control in controls)
                    {
                        AddToContainer(host.Container, control);
                    }
                    page.ControlAdded += PageControlsChanged;
                    page.ControlRemoved += PageControlsChanged;
                }
                Controls.AddRange(controls);
            }
            finally
            {
                _loading = false;
            }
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
                _currentPage.ControlAdded -= PageControlsChanged;
                _currentPage.ControlRemoved -= PageControlsChanged;
            }
            _loading = true;
            try
            {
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
            }
            finally
            {
                _loading = false;
            }
            _currentPage = null;
        }

        /// <summary>
        /// The host of the design surface this view is the root of; null when it is not designed.
        /// </summary>
        private IDesignerHost DesignerHost
        {
            get { return Site != null && Site.DesignMode ? (IDesignerHost)Site.GetService(typeof(IDesignerHost)) : null; }
        }

        /// <summary>
        /// Sites a control of the tool, with the tool's controls inside it, in the container.
        /// </summary>
        internal static void AddToContainer(IContainer container, Control control)
        {
            container.Add(control);
            foreach (Control child in control.Controls)
            {
                if (child.Tag is IControlDescriptor)
                {
                    AddToContainer(container, child);
                }
            }
        }

        /// <summary>
        /// A control the designer puts on the page joins the page.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            ChangePage(e.Control, _currentPage == null ? null : new Action<Control>(_currentPage.AddControl));
        }

        /// <summary>
        /// A control the designer takes off the page (deleted, cut, or moved into a container)
        /// leaves the page.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            ChangePage(e.Control, _currentPage == null ? null : new Action<Control>(_currentPage.RemoveControl));
        }

        /// <summary>
        /// Makes the designer's change of a component of the tool in the page shown.
        /// </summary>
        private void ChangePage(Control control, Action<Control> change)
        {
            if (_loading || change == null || DesignerHost == null || !(control.Tag is IControlDescriptor))
            {
                return;
            }
            _loading = true;
            try
            {
                change(control);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// The page changed its controls itself (as the home page does with the tool properties
        /// panel): it is shown again.
        /// </summary>
        private void PageControlsChanged(Control control)
        {
            if (!_loading)
            {
                ReloadPage();
            }
        }

        #region IControlCollectionService

        public void SelectNextControl(ISelectionService selectionService)
        {
            Control control = selectionService.PrimarySelection as Control;
            if (control == null || control.Parent == null || control.Parent.Controls.Count == 0)
            {
                return;
            }
            int next = (control.Parent.Controls.IndexOf(control) + 1) % control.Parent.Controls.Count;
            selectionService.SetSelectedComponents(new Control[] { control.Parent.Controls[next] });
        }

        /// <summary>
        /// The control goes in front of the others on the page, as the first of the page's
        /// components.
        /// </summary>
        public void BringToFront(Control selection)
        {
            selection.BringToFront();
            MoveOnPage(selection, 0);
        }

        /// <summary>
        /// The control goes behind the others on the page, as the last of the page's components.
        /// </summary>
        public void SendToBack(Control selection)
        {
            selection.SendToBack();
            if (_currentPage != null)
            {
                MoveOnPage(selection, _currentPage.Children.Count - 1);
            }
        }

        private void MoveOnPage(Control selection, int index)
        {
            Node node = selection.Tag as Node;
            if (_currentPage != null && node != null && _currentPage.Children.Contains(node) && _currentPage.IndexOf(node) != index)
            {
                _currentPage.MoveChild(node, index);
            }
        }

        #endregion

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
