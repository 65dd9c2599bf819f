/*
 * Drives the wizard's device path end to end against a Servlink device served over a local TCP
 * port. SetUp starts the server, shows the wizard window and builds a TCP network pointed at the
 * server's port, and TearDown releases all three. The test moves through the selector's panels by
 * waiting on UI state and clicking Next. It checks that a wrong password is refused before the
 * right one delivers a parameter document whose session carries the expected application id and
 * authorisation.
 */
using System;
using System.Linq;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Stubs;
using Obtanix.Tcp;
using Obtanix.Tests.Servlink;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// The wizards' device path (DeviceSelector over DeviceBuilder) against the Servlink device
    /// stand-in over TCP: connect, find the SID, choose the device, log in.
    /// </summary>
    public class DeviceWizardTests
    {
        private ServlinkDevice _device;
        private ServlinkTcpServer _server;
        private WizardUI _wizard;
        private TcpNetwork _network;

        [SetUp]
        public void SetUp()
        {
            _device = Pump.Device();
            _server = new ServlinkTcpServer(_device);
            // Port 0 leaves the choice of a free port to the system; the port actually bound is
            // read back through _server.Port when the network is built.
            _server.Start(0);
            _wizard = new WizardUI("Test", null);
            // The window is shown before the network is built, because the wizard is the
            // synchronising object that the network and the selector marshal their calls through.
            _wizard.Show();
            _network = Network(_wizard, _server.Port);
        }

        [TearDown]
        public void TearDown()
        {
            // The network goes before the window it marshals to, and the server is stopped last.
            _network.Dispose();
            _wizard.Dispose();
            _server.Stop();
        }

        /// <summary>
        /// The TCP network with the Servlink protocol to the stand-in, marshalling to the window.
        /// </summary>
        internal static TcpNetwork Network(System.ComponentModel.ISynchronizeInvoke sync, int port)
        {
            var servlink = new Obtanix.Servlink.Tcp.ApplicationProtocolFactory(sync);
            var network = new TcpNetwork(new PropertiesStore(), sync, new ITcpApplicationProtocolFactory[] { servlink });
            var properties = (NetworkProperties)network.Properties;
            // Seeding the last connected identifiers with the loopback address and the server's
            // port is how the network is pointed at the server started in SetUp.
            properties.LastConnectedDeviceIdentifiers = new[] { servlink.CreateDeviceIdentifier("127.0.0.1", port) };
            properties.SelectedProtocol = servlink;
            return network;
        }

        [Test]
        public void TheSelectorConnectsFindsTheSidAndLogsTheChosenDeviceIn()
        {
            // Registers the SID data so that the selector can find the SID of the device it
            // connects to.
            Services.Register(Pump.Data("Pump.sid"));
            IParameterDocument document = null;
            string failure = null;
            var progress = new ProgressPanel();
            _wizard.SwitchPanel(progress, "Connecting", string.Empty);
            // The two callbacks record the outcome: the first keeps its third argument, the
            // parameter document, and the second keeps the failure text. The using block disposes
            // the selector even if a wait gives up.
            using (new DeviceSelector(_network, false, _wizard, progress, true, ToolKitApplication.Singleton,
                       (network, session, parameters) => document = parameters, f => failure = f, _wizard))
            {
                // Next is clicked only when the list panel is showing and Next is enabled, so a
                // device is ready to be chosen.
                Ui.WaitFor(() => _wizard.CurrentPanel is DeviceSelectionPanel && _wizard.NextButtonEnabled, "the device list");
                _wizard.NextButtonPerformClick();
                Ui.WaitFor(() => _wizard.CurrentPanel is SecurityLoginPanel, "the log-in page");
                var login = (SecurityLoginPanel)_wizard.CurrentPanel;
                login.Password = "wrong";
                _wizard.NextButtonPerformClick();
                // The refusal shows as a label on the same log-in panel, and document stays null,
                // so no device was delivered.
                Ui.WaitFor(() => login.Controls.OfType<System.Windows.Forms.Label>().Any(l => l.Text.StartsWith("Log-in failed")), "the refusal");
                Assert.IsNull(document);
                login.Password = "oper";
                _wizard.NextButtonPerformClick();
                // The wait ends on either callback, so a failure stops it instead of letting it
                // run out.
                Ui.WaitFor(() => document != null || failure != null, "the device");
            }
            Assert.IsNull(failure);
            Assert.AreEqual("PUMP-1.0", document.Session.ApplicationId.ToString());
            Assert.IsTrue(document.Session.AuthorizedAt(1));
            Assert.IsFalse(document.Session.AuthorizedAt(2));
        }
    }
}
