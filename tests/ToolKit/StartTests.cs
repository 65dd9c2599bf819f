/*
 * Checks the start-up pieces that run outside the WPF main window: the registered services and the
 * licence, the start panel's links and the recent files it lists, the diagnostics trace listener
 * and its export, and two tool controllers connecting to a device over TCP on a local port. Each
 * test gets a fresh temporary folder, which is deleted afterwards. Tests that change shared state,
 * such as the application properties or the global trace listeners, restore it in a finally block.
 * The connection tests assemble the network collection, the panels and the tool controller by
 * hand, then wait on the UI for the session before they assert anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Stubs;
using Obtanix.Tcp;
using Obtanix.Tests.Servlink;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.Tool;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// The program's start as far as it runs here (its WPF window runs on Windows only): the
    /// services Main registers, the start panel, the connection panel with the communications
    /// panel and the log-in dialog against the Servlink device stand-in, the diagnostics log.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Named by a new GUID, created in SetUp and deleted recursively in TearDown.
        /// </summary>
        private string _directory;

        [SetUp]
        public void SetUp()
        {
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(_directory, true);
        }

        [Test]
        public void TheLicenceIsRefused_SoTheDeveloperFeaturesStayClosed_AndTheSidsComeFromTheFoldersButWhileASealedToolIsOpen()
        {
            // A new application object rather than the singleton, so the services registered here
            // belong to this test alone.
            var services = new ToolKitApplication();
            services.RegisterServices();
            var licence = (ILicenseProvider)services.GetService(typeof(ILicenseProvider));
            bool changed = false;
            // With the licence refused the event must not fire, which shows as changed staying
            // false.
            licence.LicenseAuthorizationChanged += () => changed = true;
            licence.AuthorizeLicense();
            Assert.IsFalse(licence.IsDeveloperLicenseAuthorized);
            Assert.IsFalse(changed);

            // The start panel as the main window shows it: no tool is created without the licence.
            using (var window = new Form())
            {
                var start = new StartPanel { Dock = DockStyle.Fill };
                // The panel is given the licence state as the main window gives it; with false,
                // the create link is hidden and the open link stays visible.
                start.SetLinkLabelsVisibility(licence.IsDeveloperLicenseAuthorized);
                window.Controls.Add(start);
                window.Show();
                Assert.IsFalse(Ui.Find<LinkLabel>(start, "_createToolLink").Visible);
                Assert.IsTrue(Ui.Find<LinkLabel>(start, "_openToolLink").Visible);
            }
            // The main window's New and the tool bar's Design follow the licence.
            StringAssert.Contains("Executed=\"NewTool\" CanExecute=\"MainToolBarViewModel.DeveloperLicenseAuthorized\"", Xaml.Text("MainView.xaml"));
            // Line endings are normalised first, so the expected text, which spans a line break
            // and indentation, matches the file however it was checked out.
            StringAssert.Contains("IsChecked=\"{Binding Designing}\" IsEnabled=\"{Binding CanDesign}\"\n                  Visibility=\"{Binding DeveloperLicenseAuthorized,", Xaml.Text("MainViewToolBar.xaml").Replace("\r\n", "\n"));

            // With no tool open, SID documents come from the file store.
            Assert.IsInstanceOf<SidFileStore>(services.GetService(typeof(ISidDocumentProvider)));
            var tools = new ToolDocuments();
            // The services follow the tool events from here: opening a SidFolder makes it the SID
            // provider, and closing the tool brings the file store back.
            services.FollowToolDocuments(tools);
            var sealedTool = new SidFolder();
            tools.Open(sealedTool);
            Assert.AreSame(sealedTool, services.GetService(typeof(ISidDocumentProvider)));
            tools.Close();
            Assert.IsInstanceOf<SidFileStore>(services.GetService(typeof(ISidDocumentProvider)));
        }

        [Test]
        public void TheStartPanelAsksForToolsAndSettingsFiles_TheRecentOnesThatStillExist()
        {
            ApplicationProperties properties = ApplicationProperties.Singleton;
            // Both lists are kept and put back in the finally block, since the properties object
            // is a singleton shared by every test.
            StringCollection tools = properties.ToolMRUList, settings = properties.SettingsMRUList;
            string tool = Path.Combine(_directory, "Pump.wtool"), settingsFile = Path.Combine(_directory, "Pump.wset");
            File.WriteAllText(tool, string.Empty);
            File.WriteAllText(settingsFile, string.Empty);
            // Gone.wtool is never written, so only Pump.wtool appears among the recent tools.
            properties.ToolMRUList = new StringCollection { Path.Combine(_directory, "Gone.wtool"), tool };
            properties.SettingsMRUList = new StringCollection { settingsFile };
            try
            {
                var requests = new List<string>();
                using (var start = new StartPanel())
                {
                    start.CreateToolRequested += () => requests.Add("create");
                    start.OpenToolRequested += path => requests.Add("tool " + path);
                    start.NewSettingsRequested += () => requests.Add("from device");
                    start.EditSettingsRequested += () => requests.Add("settings");
                    start.OpenSettingsFileRequested += path => requests.Add("settings " + path);
                    LinkLabel[] links = Ui.FindAll<LinkLabel>(start).ToArray();
                    // Six links in order: two tool actions, the one existing recent tool, two
                    // settings actions and the recent settings file.
                    CollectionAssert.AreEqual(new[] { "Create a new tool", "Open a tool...", "Pump.wtool", "Save the settings of a device to a new file...", "Open a settings file...", "Pump.wset" },
                        links.Select(link => link.Text));
                    // The fourth link, saving settings from a device, starts disabled.
                    Assert.IsFalse(links[3].Enabled, "settings come from a device once the serial host runs");
                    // Enabled before the clicks so that every link raises its request.
                    start.AllowSettingsCreationFromDevice(true);
                    // The click order gives the request order below; the Open a tool link passes
                    // an empty path, which produces "tool ".
                    foreach (LinkLabel link in links)
                    {
                        Click(link);
                    }
                }
                CollectionAssert.AreEqual(new[] { "create", "tool ", "tool " + tool, "from device", "settings", "settings " + settingsFile }, requests);
            }
            finally
            {
                properties.ToolMRUList = tools;
                properties.SettingsMRUList = settings;
            }
        }

        private static void Click(LinkLabel link)
        {
            // OnLinkClicked is protected, so it is invoked by reflection with the link's first
            // Link; it raises LinkClicked as a user's click would.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        [Test]
        public void TheDiagnosticsLogHoldsTheTraceStampedAndIsExported()
        {
            // The listener writes to a diagnostics stream whose text and export are reached
            // through static members.
            var listener = new ToolKitDiagnosticTraceListner(new ToolKitDiagnosticsFileStream());
            // Added to the process-wide listeners, so the finally block removes and closes it even
            // when an assertion fails.
            Trace.Listeners.Add(listener);
            try
            {
                Trace.WriteLine("Opening tool: Pump.wtool");
                // Flushed first so the line has reached the stream before its text is read.
                listener.Flush();
                // Each line starts with a stamp in the form year-month-day
                // hours:minutes:seconds.milliseconds, then the traced text.
                StringAssert.IsMatch(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} Opening tool: Pump.wtool", ToolKitDiagnosticsFileStream.AsText);
                string export = Path.Combine(_directory, "log.txt");
                ToolKitDiagnosticsFileStream.Export(export);
                // The exported file must hold exactly the stream's text.
                Assert.AreEqual(ToolKitDiagnosticsFileStream.AsText, File.ReadAllText(export));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                listener.Close();
            }
        }

        /// <summary>
        /// The main window's part, as App does it: the connection panel picks a network of the
        /// collection and asks to connect on it; the tool controller shows its session in the
        /// communications panel, where the user binds it to the tool's device, which then asks
        /// for the log-in.
        /// </summary>
        [Test]
        public void AConnectionPanelNetworkConnectsToTheDevice_BoundInTheCommunicationsPanel_ItLogsInThroughTheDialog()
        {
            ServlinkDevice device = Pump.Device();
            var server = new ServlinkTcpServer(device);
            server.Start(0);
            // Pump.sid is registered with the services before the session connects.
            Services.Register(Pump.Data("Pump.sid"));
            // A container whose parent is the singleton, so any service not added here is looked
            // up in the application.
            var services = new ServiceContainer(ToolKitApplication.Singleton);
            services.AddService(typeof(INetworkPropertiesStore), new PropertiesStore());
            var messages = new UserMessages();
            using (var window = new Form { Size = new System.Drawing.Size(800, 600) })
            using (var tool = new ToolDocument(Pump.Sid()))
            {
                window.Show();
                // Exactly one network is expected, and it is used as the TCP network.
                NetworkCollection networks = NetworkCollection.CreateNetworks(window, null, services);
                var tcp = (TcpNetwork)networks.Single();
                var properties = (NetworkProperties)tcp.Properties;
                var servlink = properties.Protocols.OfType<Obtanix.Servlink.Tcp.ApplicationProtocolFactory>().Single();
                // The last connected identifier points at the local server's port and Servlink is
                // selected, so Connect reaches this server.
                properties.LastConnectedDeviceIdentifiers = new[] { servlink.CreateDeviceIdentifier("127.0.0.1", server.Port) };
                properties.SelectedProtocol = servlink;

                var connection = new ConnectionPanel();
                // The connect button follows whether a connection is allowed, and the panel's
                // connect request connects the selected network, with failures added to messages.
                var selection = new NetworkSelectionPanelController(connection.NetworkSelectionPanel, networks, false);
                selection.ConnectionAllowedChanged += allowed => connection.ConnectButtonEnabled = allowed;
                selection.NetworkSelectionEnabled = true;
                connection.DeviceConnectionRequested += () => selection.SelectedNetwork.Connect(true, id => messages.Messages.Add("failed " + id));
                var controller = new ToolController(new System.Windows.Window(), tool, new BindingCache(Path.Combine(_directory, "Pump.wbind")), networks, window, messages, ToolKitApplication.Singleton);
                var communications = (CurrentCommunicationsPanel)controller.CommunicationsPanel;
                communications.Dock = DockStyle.Bottom;
                window.Controls.Add(communications);
                window.Controls.Add(connection);
                try
                {
                    Assert.AreSame(tcp, connection.NetworkSelectionPanel.NetworkList.SelectedItem);
                    // The log-in (a modal dialog: answered from its own message loop) is refused
                    // with a wrong password and given with the right one.
                    var answers = new List<string>();
                    // After ten seconds with no answer left to give, the dialog is closed, so the
                    // test cannot wait forever.
                    DateTime end = DateTime.Now.AddSeconds(10);
                    // A WinForms timer ticks on the UI thread, so it keeps running inside the
                    // modal dialog's own message loop and can answer the dialog there.
                    var timer = new Timer { Interval = 20 };
                    timer.Tick += (sender, e) =>
                    {
                        SecurityLoginDialog dialog = Application.OpenForms.OfType<SecurityLoginDialog>().FirstOrDefault(f => f.Visible);
                        if (dialog == null)
                        {
                            return;
                        }
                        bool refused = Ui.FindAll<Label>(dialog).Any(l => l.Text.StartsWith("Log-in failed"));
                        // The first time it sees the dialog it types "wrong"; the second time, and
                        // only once the failure label shows, it types "oper"; after that it types
                        // nothing.
                        string password = answers.Count == 0 ? "wrong" : answers.Count == 1 && refused ? "oper" : null;
                        if (password != null)
                        {
                            // Each answer notes whether the session was already logged in; the
                            // expected list has no such suffix, so neither log-in may be done
                            // before its answer.
                            answers.Add(password + (tcp.Sessions.Single().IsLoggedIn ? " logged in" : string.Empty));
                            Ui.Find<TextBox>(dialog, "_passwordTextBox").Text = password;
                            Ui.Find<Button>(dialog, "_logInButton").PerformClick();
                        }
                        else if (DateTime.Now > end)
                        {
                            dialog.Close();
                        }
                    };
                    // Started before the connect click, so it is already polling when the log-in
                    // dialog appears.
                    timer.Start();
                    Ui.Find<Button>(connection, "_connectButton").PerformClick();
                    DataGridView grid = Ui.Find<DataGridView>(communications, "_grid");
                    // Waits for one connected device and one row in the communications grid.
                    Ui.WaitFor(() => tcp.ConnectedDeviceCount == 1 && grid.Rows.Count == 1, "the session");
                    ISession session = tcp.Sessions.Single();
                    Assert.AreEqual("PUMP-1.0", grid.Rows[0].Cells[1].Value);
                    // The fourth column holds the binding, which reads <None> until the user picks
                    // a device.
                    Assert.AreEqual("<None>", grid.Rows[0].Cells[3].FormattedValue);

                    // The user binds the session to the tool's device.
                    grid.CurrentCell = grid.Rows[0].Cells[3];
                    grid.Rows[0].Cells[3].Value = tool.CurrentOnlineView.DeviceApplications[0];
                    Ui.WaitFor(() => answers.Count == 2 && !Application.OpenForms.OfType<SecurityLoginDialog>().Any(f => f.Visible), "the log-in");
                    // Disposed once both answers are in, so it stops ticking for later tests.
                    timer.Dispose();
                    CollectionAssert.AreEqual(new[] { "wrong", "oper" }, answers);
                    // The oper log-in authorizes level 1 but not level 2.
                    Assert.IsTrue(session.AuthorizedAt(1));
                    Assert.IsFalse(session.AuthorizedAt(2));
                    Assert.AreEqual(tool.CurrentOnlineView.DeviceApplications[0].Name.ToString(), grid.Rows[0].Cells[3].FormattedValue);
                    Assert.IsNotNull(tcp.GetDevice(session).ParameterDocument);
                    // No connection failure was reported along the way.
                    CollectionAssert.IsEmpty(messages.Messages);
                }
                finally
                {
                    // Released in order: the controller, then the network, then the server.
                    controller.Dispose();
                    tcp.Dispose();
                    server.Stop();
                }
            }
        }

        /// <summary>
        /// A tool sealed with a SID file not named after its identifier: while it is open it is the
        /// only SID provider, and the tool controller gives a device that connects its SID from it.
        /// </summary>
        [Test]
        public void ASealedToolGivesTheDeviceThatConnectsItsSid()
        {
            // A copy of Pump.sid under another name, reached only through the sealed tool written
            // below.
            string sidFile = Path.Combine(_directory, "Boiler.sid");
            File.Copy(RunMode.DataPath("Pump.sid"), sidFile);
            // An XCP device reporting PUMP-1.0, served over TCP on a port the system chooses.
            var server = new XcpTcpServer(new XcpDevice(new byte[4096], 0, "PUMP-1.0", "PUMP", false, 8, false));
            server.Start(0);
            var messages = new UserMessages();
            using (var window = new Form())
            using (var tool = new ToolDocument(new SidDocument(sidFile)))
            {
                string toolFile = Path.Combine(_directory, "Pump.wtool"), sealedFile = Path.Combine(_directory, "Pump.wstool");
                // The tool is saved to a plain tool file first, then written as a sealed file that
                // bundles the SID file.
                using (Stream stream = File.Create(toolFile))
                {
                    tool.SaveTo(toolFile, stream);
                }
                ToolDeploymentUIController.Write(sealedFile, tool, new[] { sidFile });
                window.Show();
                // WindowSync is passed where the other test passes the window, and the wait below
                // runs through it.
                var sync = new WindowSync();
                // A container without a parent, so the sealed tool added below is its only SID
                // provider.
                var services = new ServiceContainer();
                services.AddService(typeof(INetworkPropertiesStore), new PropertiesStore());
                NetworkCollection networks = NetworkCollection.CreateNetworks(sync, null, services);
                var tcp = (TcpNetwork)networks.Single();
                var properties = (NetworkProperties)tcp.Properties;
                // XCP is selected and its last identifier points at the local server, so Connect
                // reaches that server.
                properties.SelectedProtocol = properties.Protocols.OfType<Obtanix.Xcp.Tcp.ApplicationProtocolFactory>().Single();
                properties.LastConnectedDeviceIdentifiers = new[] { properties.SelectedProtocol.CreateDeviceIdentifier("127.0.0.1", server.Port) };
                using (SealedToolDocument sealedTool = SealedToolDocument.Open(sealedFile, "Pump"))
                {
                    services.AddService(typeof(ISidDocumentProvider), sealedTool);
                    var controller = new ToolController(new System.Windows.Window(), sealedTool.ToolDocument, new BindingCache(Path.Combine(_directory, "Pump.wbind")), networks, window, messages, services);
                    try
                    {
                        tcp.Connect(true, id => messages.Messages.Add("failed " + id));
                        // Ends on either a reported failure or a connected session; a failure
                        // stops the wait early and then fails the empty-messages check.
                        sync.WaitFor(() => messages.Messages.Count > 0 || tcp.Sessions.Any(session => session.IsConnected), "the connection");
                        CollectionAssert.IsEmpty(messages.Messages);
                        // The session's SID is the sealed copy of Pump.sid, whose specification is
                        // Pump Test-1.
                        Assert.AreEqual("Pump Test-1", tcp.Sessions.Single().SidDocument.Specification);
                    }
                    finally
                    {
                        controller.Dispose();
                        tcp.Dispose();
                        server.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Tools opened and closed, as the main window tells of them.
        /// </summary>
        private class ToolDocuments : IToolDocumentProvider
        {
            public event Action<object> ToolDocumentOpened;

            public event Action ToolDocumentClosed;

            /// <summary>
            /// Holds no document; the services only react to the two events.
            /// </summary>
            public ToolDocument ToolDocument => null;

            /// <summary>
            /// Raises the event directly and throws if nothing has subscribed, so
            /// FollowToolDocuments has to run before Open or Close.
            /// </summary>
            public void Open(object tool) => ToolDocumentOpened(tool);

            public void Close() => ToolDocumentClosed();
        }
    }

    /// <summary>
    /// The program's XAML, copied beside the tests.
    /// </summary>
    internal static class Xaml
    {
        /// <summary>
        /// Reads from ToolKit/Xaml under the test directory; a missing file throws, which fails the
        /// test.
        /// </summary>
        public static string Text(string file) => File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "ToolKit", "Xaml", file));
    }
}
