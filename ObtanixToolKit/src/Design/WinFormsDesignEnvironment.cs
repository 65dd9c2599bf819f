using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The Windows Forms designer of the main window: a design surface whose root is the page view
    /// of the view designed, the Design Tools window beside it, and the edit commands (cut, copy,
    /// paste, delete, bring to front, send to back) on the components selected. The services the
    /// program adds are shared with the designed settings editors' surfaces.
    /// </summary>
    public class WinFormsDesignEnvironment : IHostSurfaceManagerProvider
    {
        private readonly IServiceProvider _application;
        private readonly System.Windows.Window _mainWindow;
        private readonly HostSurfaceManager _hostSurfaceManager;
        private DesignSurface _designSurface;
        private DesignToolsForm _designToolsForm;
        private DesignToolsFormController _designToolsFormController;
        private bool _gettingService;
        private bool _copied;

        /// <summary>
        /// The application answers the services the designed components ask for and the surface
        /// does not; it gives the tool document (IToolDocumentProvider).
        /// </summary>
        public WinFormsDesignEnvironment(IServiceProvider application, System.Windows.Window mainWindow)
        {
            _application = application;
            _mainWindow = mainWindow;
            _hostSurfaceManager = new HostSurfaceManager(application);
            _hostSurfaceManager.Services.AddService(typeof(DragDropComponentsService), new DragDropComponentsService());
        }

        public HostSurfaceManager HostSurfaceManager
        {
            get { return _hostSurfaceManager; }
        }

        public bool IsLoaded
        {
            get { return _designSurface != null; }
        }

        /// <summary>
        /// The view of the design surface, shown in the main window's workspace.
        /// </summary>
        public Control DesignSurface
        {
            get { return _designSurface == null ? null : (Control)_designSurface.View; }
        }

        private ToolDocument ToolDocument
        {
            get
            {
                IToolDocumentProvider provider = (IToolDocumentProvider)_application.GetService(typeof(IToolDocumentProvider));
                return provider == null ? null : provider.ToolDocument;
            }
        }

        private IDesignerHost DesignerHost
        {
            get { return _designSurface == null ? null : (IDesignerHost)_designSurface.GetService(typeof(IDesignerHost)); }
        }

        private ISelectionService SelectionService
        {
            get { return _designSurface == null ? null : (ISelectionService)_designSurface.GetService(typeof(ISelectionService)); }
        }

        /// <summary>
        /// Makes the design surface, its root an online page view, with the user interface service
        /// given; the tool document shares the components designed.
        /// </summary>
        public void Load(IUIService uiService)
        {
            if (IsLoaded)
            {
                return;
            }
            AddService(typeof(IUIService), uiService);
            AddService(typeof(ISharingService), ToolDocument);
            _designSurface = _hostSurfaceManager.CreatePageSurface(new ServiceContainer(), typeof(OnlinePageView));
            ExtenderProviderService.Singleton.Service = (IExtenderProviderService)_designSurface.GetService(typeof(IExtenderProviderService));
            if (_designToolsFormController != null)
            {
                ConnectDesignToolsForm((OnlinePageView)GetRootComponent());
            }
        }

        /// <summary>
        /// Closes the design surface; the Design Tools window goes with it.
        /// </summary>
        public void Unload()
        {
            if (!IsLoaded)
            {
                return;
            }
            if (_designToolsForm != null)
            {
                _hostSurfaceManager.Services.RemoveService(typeof(System.Drawing.Design.IToolboxService));
                _designToolsFormController.Dispose();
                _designToolsForm.Dispose();
                _designToolsForm = null;
                _designToolsFormController = null;
            }
            ExtenderProviderService.Singleton.Service = null;
            PageView root = GetRootComponent() as PageView;
            if (root != null)
            {
                root.GoToPage(null);
            }
            DesignSurface surface = _designSurface;
            _designSurface = null;
            _copied = false;
            _hostSurfaceManager.Services.RemoveService(typeof(ISharingService));
            surface.Dispose();
        }

        public object GetRootComponent()
        {
            IDesignerHost host = DesignerHost;
            return host == null ? null : host.RootComponent;
        }

        /// <summary>
        /// Adds a service for the designed components of all the surfaces.
        /// </summary>
        public void AddService(Type serviceType, object service)
        {
            _hostSurfaceManager.Services.RemoveService(serviceType);
            _hostSurfaceManager.Services.AddService(serviceType, service);
        }

        /// <summary>
        /// The services of the design surface (and those added to it). The surface asks the
        /// application for what it does not have, and the application asks this again: that
        /// second question is not answered here.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (_gettingService)
            {
                return null;
            }
            _gettingService = true;
            try
            {
                return _designSurface != null ? _designSurface.GetService(serviceType) : _hostSurfaceManager.GetService(serviceType);
            }
            finally
            {
                _gettingService = false;
            }
        }

        /// <summary>
        /// The main window shows another view: the Design Tools window designs it (the one it
        /// designs stays as the user left it).
        /// </summary>
        public void ChangeDesigningView(IUserInteraction userInteraction, IView view)
        {
            if (_designToolsFormController != null && _designToolsFormController.View != view)
            {
                _designToolsFormController.View = view;
            }
        }

        #region Design Tools window

        public DesignToolsForm GetDesignToolsForm()
        {
            return _designToolsForm;
        }

        public DesignToolsFormController GetDesignToolsFormController()
        {
            return _designToolsFormController;
        }

        /// <summary>
        /// A new Design Tools window over the tool of the application, for the page view designed.
        /// </summary>
        public DesignToolsForm CreateDesignToolsForm(IServiceProvider application, OnlinePageView pageView)
        {
            if (_designToolsForm != null)
            {
                _designToolsFormController.Dispose();
                _designToolsForm.Dispose();
            }
            ToolDocument toolDocument = ToolDocument;
            _designToolsForm = new DesignToolsForm();
            _designToolsFormController = new DesignToolsFormController(_designToolsForm, toolDocument, pageView, application, _mainWindow);
            _designToolsFormController.ToolDocument = toolDocument;
            ConnectDesignToolsForm(pageView);
            return _designToolsForm;
        }

        public void ShowDesignToolsWindow(IServiceProvider application, OnlinePageView pageView)
        {
            if (_designToolsForm == null || _designToolsForm.IsDisposed)
            {
                CreateDesignToolsForm(application, pageView);
            }
            _designToolsForm.Show();
            _designToolsForm.Activate();
        }

        /// <summary>
        /// The Design Tools window shows the properties of the components selected on the surface,
        /// and its components list is the toolbox of the surfaces.
        /// </summary>
        private void ConnectDesignToolsForm(OnlinePageView pageView)
        {
            AddService(typeof(System.Drawing.Design.IToolboxService), _designToolsFormController.GetIToolboxService());
            if (!IsLoaded)
            {
                return;
            }
            _designToolsFormController.AddSelectionService(SelectionService);
            if (pageView != null && pageView.View != null)
            {
                _designToolsFormController.View = pageView.View;
            }
        }

        #endregion

        #region Edit commands

        /// <summary>
        /// Components of the page (not the page itself) are selected.
        /// </summary>
        public bool CanCutCopy(OnlinePageView pageView)
        {
            return SelectedControl(pageView) != null;
        }

        public bool CanDelete(OnlinePageView pageView)
        {
            return SelectedControl(pageView) != null;
        }

        /// <summary>
        /// Something has been cut or copied.
        /// </summary>
        public bool CanPaste()
        {
            MenuCommand command = FindCommand(StandardCommands.Paste);
            return _copied && command != null && command.Enabled;
        }

        public bool CanBringToFront(OnlinePageView pageView)
        {
            Control control = SelectedControl(pageView);
            return control != null && control.Parent is IControlCollectionService;
        }

        public bool CanSendToBack(OnlinePageView pageView)
        {
            return CanBringToFront(pageView);
        }

        public void Cut()
        {
            _copied |= Invoke(StandardCommands.Cut);
        }

        public void Copy()
        {
            _copied |= Invoke(StandardCommands.Copy);
        }

        public void Paste()
        {
            Invoke(StandardCommands.Paste);
        }

        public void Delete()
        {
            Invoke(StandardCommands.Delete);
        }

        public void BringToFront()
        {
            Control control = SelectedControl(GetRootComponent() as OnlinePageView);
            if (control != null && control.Parent is IControlCollectionService)
            {
                ((IControlCollectionService)control.Parent).BringToFront(control);
            }
        }

        public void SendToBack()
        {
            Control control = SelectedControl(GetRootComponent() as OnlinePageView);
            if (control != null && control.Parent is IControlCollectionService)
            {
                ((IControlCollectionService)control.Parent).SendToBack(control);
            }
        }

        /// <summary>
        /// The component selected on the surface when it is a control on the page view (at any
        /// depth) and not the page view itself.
        /// </summary>
        private Control SelectedControl(OnlinePageView pageView)
        {
            ISelectionService selectionService = SelectionService;
            Control control = selectionService == null ? null : selectionService.PrimarySelection as Control;
            if (control == null || pageView == null || control == pageView || !pageView.Contains(control))
            {
                return null;
            }
            return control;
        }

        private MenuCommand FindCommand(CommandID commandId)
        {
            IMenuCommandService menuCommands = _designSurface == null ? null : (IMenuCommandService)_designSurface.GetService(typeof(IMenuCommandService));
            return menuCommands == null ? null : menuCommands.FindCommand(commandId);
        }

        private bool Invoke(CommandID commandId)
        {
            MenuCommand command = FindCommand(commandId);
            if (command == null || !command.Enabled)
            {
                return false;
            }
            command.Invoke();
            return true;
        }

        #endregion
    }
}
