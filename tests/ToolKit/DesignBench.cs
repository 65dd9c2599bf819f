// Helpers of the design-mode tests (the main window's part in design mode, user actions on the design
// surface and the Design Tools window): not product code.
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// What the main window (App) does to design a tool: it loads the design environment into its
    /// workspace, gives the surface's page view the tool's current view and the services the
    /// components ask for, shows the Design Tools window and goes to the page designed.
    /// </summary>
    internal class DesignWindowStandIn : Form, IServiceProvider, IPagesService, INetworkProvider, IToolDocumentProvider,
                                         IDesignToolsFormService, ILicenseProvider, IUserInteraction
    {
        private readonly WinFormsDesignEnvironment _designEnvironment;
        private readonly ToolDesignViewController _toolDesignViewController;
        private readonly DataLogProvider _dataLogProvider;

        public DesignWindowStandIn(ToolDocument tool)
        {
            ToolDocument = tool;
            _dataLogProvider = new DataLogProvider(tool, tool, this, state => { });
            Size = new System.Drawing.Size(1000, 800);
            Show();
            _designEnvironment = new WinFormsDesignEnvironment(this, null);
            _designEnvironment.Load(new UIService(this, this));
            Controls.Add(_designEnvironment.DesignSurface);
            _designEnvironment.DesignSurface.Dock = DockStyle.Fill;
            tool.IncludeHomePageInOnlineViews();
            PageView = (OnlinePageView)_designEnvironment.GetRootComponent();
            PageView.View = tool.CurrentOnlineView;
            PageView.NetworkProvider = this;
            tool.SharingUpdated += PageView.ReloadPage;
            tool.InitializePageView(PageView);
            _designEnvironment.AddService(typeof(IPagesService), this);
            _designEnvironment.AddService(typeof(INetworkProvider), this);
            _designEnvironment.AddService(typeof(ISettingsPagesService), tool);
            _designEnvironment.AddService(typeof(ILicenseProvider), this);
            _toolDesignViewController = new ToolDesignViewController(this, this, this, tool);
            _designEnvironment.ShowDesignToolsWindow(this, PageView);
            Application.DoEvents();
        }

        public ToolDocument ToolDocument { get; }

        public OnlinePageView PageView { get; }

        public WinFormsDesignEnvironment DesignEnvironment => _designEnvironment;

        public DesignToolsForm DesignTools => _designEnvironment.GetDesignToolsForm();

        public IDesignerHost Host => (IDesignerHost)_designEnvironment.GetService(typeof(IDesignerHost));

        public ISelectionService Selection => (ISelectionService)_designEnvironment.GetService(typeof(ISelectionService));

        /// <summary>
        /// Selects a component on the surface, as a click on it does.
        /// </summary>
        public void Select(object component)
        {
            Selection.SetSelectedComponents(new[] { component });
            Application.DoEvents();
        }

        /// <summary>
        /// Shows a tab of the Design Tools window, as a click on it does.
        /// </summary>
        public void ShowTab(string text)
        {
            TabControl tabs = Ui.FindAll<TabControl>(DesignTools).First();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(tab => tab.Text == text);
            Application.DoEvents();
        }

        /// <summary>
        /// A click of the left mouse button on the page designed, at a point of the page, as the
        /// window receives it.
        /// </summary>
        public void ClickPage(int x, int y)
        {
            IntPtr point = (IntPtr)((y << 16) | x);
            Message down = Message.Create(PageView.Handle, 0x201, (IntPtr)1, point);
            Message up = Message.Create(PageView.Handle, 0x202, IntPtr.Zero, point);
            PageView.WindowTarget.OnMessage(ref down);
            PageView.WindowTarget.OnMessage(ref up);
            Application.DoEvents();
        }

        /// <summary>
        /// Goes out of design mode as App does: the page view keeps what the user left, then the
        /// design environment goes.
        /// </summary>
        public void Unload()
        {
            PageView.Save();
            PageView.Clear();
            _designEnvironment.Unload();
            _toolDesignViewController.Dispose();
            _dataLogProvider.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _designEnvironment.IsLoaded)
            {
                Unload();
            }
            base.Dispose(disposing);
        }

        #region Services of the main window

        public event Action<Page> PageChanged;

        public PageCollection PageCollection => ToolDocument.CurrentOnlineView.Pages;

        public void GoToPage(Page page)
        {
            PageView.GoToPage(page);
            PageChanged?.Invoke(page);
        }

        public INetwork Network => null;

        public event Action<INetwork> NetworkChanged;

        public event Action<object> ToolDocumentOpened;

        public event Action ToolDocumentClosed;

        public DesignToolsForm GetDesignToolsForm() => _designEnvironment.GetDesignToolsForm();

        public DesignToolsFormController GetDesignToolsFormController() => _designEnvironment.GetDesignToolsFormController();

        public DesignToolsForm CreateDesignToolsForm() => _designEnvironment.CreateDesignToolsForm(this, PageView);

        /// <summary>
        /// As App answers: itself, then the design environment.
        /// </summary>
        public new object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPagesService) || serviceType == typeof(INetworkProvider) || serviceType == typeof(IToolDocumentProvider) ||
                serviceType == typeof(ILicenseProvider) || serviceType == typeof(IDesignToolsFormService))
            {
                return this;
            }
            if (serviceType == typeof(ISettingsPagesService))
            {
                return ToolDocument;
            }
            if (serviceType == typeof(DataLogProvider))
            {
                return _dataLogProvider;
            }
            return _designEnvironment == null ? null : _designEnvironment.GetService(serviceType);
        }

        /// <summary>
        /// No developer licence is granted here: the design environment takes the program's
        /// provider as it is.
        /// </summary>
        public bool IsDeveloperLicenseAuthorized => false;

        public event Action LicenseAuthorizationChanged;

        public void AuthorizeLicense()
        {
        }

        public string LastMessage { get; private set; }

        public void Wait()
        {
        }

        public void StopWaiting()
        {
        }

        public void InformUser(string title, string message)
        {
            LastMessage = message;
        }

        public void DisplayError(string title, string message)
        {
            LastMessage = message;
        }

        #endregion
    }
}
