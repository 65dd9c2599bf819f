// Helpers of the run-mode tests (the main window's part in run mode, the device stand-ins on a
// loopback port, reading what a control shows): not product code.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tcp;
using Obtanix.Tests.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// What the main window (App) does for run mode: it holds the online page view of the tool's
    /// current view, gives the controls the pages service, and is the network provider.
    /// </summary>
    internal class MainWindowStandIn : Form, IServiceProvider, IPagesService, INetworkProvider, ILicenseProvider
    {
        private INetwork _network;
        private Action<INetwork> _networkChanged;

        public MainWindowStandIn(ToolDocument tool)
        {
            Tool = tool;
            Size = new System.Drawing.Size(1000, 800);
            PageView = new OnlinePageView(tool.CurrentOnlineView, this) { Dock = DockStyle.Fill };
            tool.InitializePageView(PageView);
            Controls.Add(PageView);
            Show();
        }

        public ToolDocument Tool { get; }

        public OnlinePageView PageView { get; }

        public event Action<Page> PageChanged;

        public INetwork Network
        {
            get { return _network; }
            set
            {
                _network = value;
                _networkChanged?.Invoke(value);
            }
        }

        public event Action<INetwork> NetworkChanged
        {
            add
            {
                _networkChanged += value;
                value(_network);
            }
            remove { _networkChanged -= value; }
        }

        public PageCollection PageCollection => Tool.CurrentOnlineView.Pages;

        public void GoToPage(Page page)
        {
            PageView.GoToPage(page);
            PageChanged?.Invoke(page);
        }

        public new object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPagesService) || serviceType == typeof(INetworkProvider))
            {
                return this;
            }
            if (serviceType == typeof(ILicenseProvider))
            {
                return this;
            }
            return serviceType == typeof(ISettingsPagesService) ? Tool : null;
        }

        /// <summary>
        /// No developer licence: the tool runs as a user runs it.
        /// </summary>
        public bool IsDeveloperLicenseAuthorized => false;

        public event Action LicenseAuthorizationChanged;

        public void AuthorizeLicense()
        {
        }

        /// <summary>
        /// The control of the page shown whose descriptor is the one given.
        /// </summary>
        public T Control<T>(object descriptor) where T : Control => Find(PageView, descriptor) as T;

        private static Control Find(Control parent, object descriptor)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = child.Tag == descriptor ? child : Find(child, descriptor);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Runs the network's callbacks and the windows' messages on the test's thread while it waits.
    /// </summary>
    internal class WindowSync : SyncQueue
    {
        public void WaitFor(Func<bool> done, string what)
        {
            try
            {
                Pump(null, () => { Application.DoEvents(); return done(); }, 10);
            }
            catch (AssertionException)
            {
                Assert.Fail("Timed out waiting for " + what);
            }
        }

        /// <summary>
        /// Runs the callbacks queued now (while a modal window runs the messages).
        /// </summary>
        public void RunQueued()
        {
            bool first = true;
            Pump(null, () => first ? first = false : true);
        }

        /// <summary>
        /// Closes the message boxes shown while the action runs; returns the caption of the last.
        /// </summary>
        public static string DismissMessageBoxes(Action action)
        {
            string caption = null;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Modal)
                        {
                            caption = form.Text;
                            form.Close();
                            return;
                        }
                    }
                };
                timer.Start();
                action();
            }
            return caption;
        }
    }

    internal static class RunMode
    {
        public static string DataPath(string name) => Path.Combine(TestContext.CurrentContext.TestDirectory, "ToolKit", "Data", name);

        public static SidDocument OpenSid(string name) => new SidDocument(new MemoryStream(File.ReadAllBytes(DataPath(name))));

        /// <summary>
        /// Connects a network whose sessions get the SID; the device of its session is bound to
        /// the tool's device, and its parameter document opened.
        /// </summary>
        public static Device Connect(INetwork network, SidDocument sid, ToolDocument tool, WindowSync sync)
        {
            network.SessionCreated += session => session.SidRequested += s => s.SidDocument = sid;
            string failed = null;
            network.Connect(true, id => failed = id);
            sync.WaitFor(() => failed != null || (network.Sessions.Length == 1 && network.Sessions[0].IsConnected), "the connection");
            Assert.IsNull(failed, "the connection failed");
            Device device = network.CreateDevice(new DeviceBinding(network.Sessions[0], tool.CurrentOnlineView.DeviceApplications[0]));
            device.OpenParameterDocument();
            return device;
        }

        public static TcpNetwork TcpNetwork(ITcpApplicationProtocolFactory factory, int port, WindowSync sync)
        {
            var network = new TcpNetwork(new Servlink.PropertiesStore(), sync, new[] { factory });
            var properties = (NetworkProperties)network.Properties;
            properties.LastConnectedDeviceIdentifiers = new[] { factory.CreateDeviceIdentifier("127.0.0.1", port) };
            properties.SelectedProtocol = factory;
            return network;
        }

        /// <summary>
        /// A private field of a control (the parts it shows its value in).
        /// </summary>
        public static T Field<T>(object control, string name) =>
            (T)control.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);

        public static object Call(object control, string method, params object[] arguments) =>
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, arguments);
    }
}
