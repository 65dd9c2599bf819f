/*
 * Checks three things against fake devices and a fake network: that a polling group holds back its
 * next round until every read is answered, that a device's parameter document outlives its session
 * and is handed back when the same device reconnects, and that Servlink DA log-in through the
 * device's security changes which writes are restricted. Each test drives callbacks by pumping a
 * SyncQueue until a condition holds. Helpers such as OpenDocument, OpenSid and Name come in
 * through the static Engine import. ConnectedDevice builds a security test's device and returns
 * only once its security has initialized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using static Obtanix.Tests.DataAccess.Engine;

namespace Obtanix.Tests.DataAccess
{
    /// <summary>
    /// Polling groups, devices on a network, and Servlink DA log-in through a device's document.
    /// </summary>
    public class PollingAndSecurityTests
    {
        [Test]
        public void APollingRoundWaitsForEveryAnswerBeforeTheNextStarts()
        {
            FakeDevice device;
            // OpenDocument hands back the fake device behind the document through the out
            // parameter, so the test can hold back its replies and change its memory.
            ParameterDocument document = OpenDocument(out device);
            var sync = new SyncQueue();
            using (var pollingGroup = new ParameterPollingGroup(20, sync))
            {
                // With Deferred set, the device answers a read only when Reply is called. A slow
                // link is simulated this way, and the pending replies can be counted.
                device.Deferred = true;
                IBasicParameter speed = document.Parameter(Name("Pump.Speed"));
                IBasicParameter pressure = document.Parameter(Name("Pump.Pressure"));
                var values = new List<string>();
                // Each update records the speed's text, so the list gives the order of the values
                // the group delivered.
                speed.ValueUpdated += p => values.Add(speed.TextValue.AsString());
                // The same owner object, this, is passed again when the parameter is removed.
                speed.AddToPollingGroup(pollingGroup, this);
                pressure.ValueUpdated += p => { };
                // Pressure joins the group too, so one round holds two reads.
                pressure.AddToPollingGroup(pollingGroup, this);

                DateTime until = DateTime.Now.AddMilliseconds(150);
                sync.Pump(new FakeDevice(), () => DateTime.Now > until);
                // Two pending replies mean one read for each parameter and no second round, even
                // though the test pumped for 150 ms.
                Assert.AreEqual(2, device.PendingReplies, "one round of reads while none was answered");

                // Answering the round delivers the first value, 1500. The memory change that
                // follows is what the next round reads back as 1600.
                device.Reply();
                device.Memory["Pump.Speed"] = "1600";
                sync.Pump(device, () => values.Count == 2);
                Assert.AreEqual(new[] { "1500", "1600" }, values);

                // A reconnect drops the round's reads, and polling goes on once connected.
                var session = (FakeSession)document.Session;
                until = DateTime.Now.AddMilliseconds(100);
                sync.Pump(new FakeDevice(), () => DateTime.Now > until);
                // The reconnect comes while a round may still be outstanding. The 1700 awaited
                // below can only come from a round started after the connection is back.
                session.Reconnect();
                device.Memory["Pump.Speed"] = "1700";
                sync.Pump(device, () => values.Contains("1700"));

                speed.RemoveFromPollingGroup(pollingGroup, this);
                pressure.RemoveFromPollingGroup(pollingGroup, this);
                // With both parameters removed, the group is empty. Over 100 ms of pumping the
                // device's read count must stay as it was.
                int reads = device.Reads;
                until = DateTime.Now.AddMilliseconds(100);
                sync.Pump(device, () => DateTime.Now > until);
                Assert.AreEqual(reads, device.Reads);
            }
        }

        [Test]
        public void ADeviceFindsItsDocumentAgainAfterItsSessionIsReplaced()
        {
            SidDocument sid = OpenSid();
            var device = new FakeDevice();
            var network = new FakeNetwork(new SyncQueue());
            var session = new FakeSession(device, sid);
            network.Add(session);
            var toolDevice = new DesignedDeviceApplication(new DeviceName("Pump"), sid);
            var registry = new ParameterDocumentUserRegistry();
            // Every device the network creates reports its document's availability to the
            // registry. This is how the registry follows documents as sessions come and go.
            network.DeviceCreated += d => { d.ParameterDocumentAvailable += registry.ParametersAvailable; d.ParameterDocumentUnavailable += registry.ParametersUnavailable; };

            Device first = network.CreateDevice(new DeviceBinding(session, toolDevice));
            first.OpenParameterDocument();
            IParameterDocument document = first.ParameterDocument;
            Assert.IsTrue(registry.ContainsParameterDocuments);
            Assert.IsTrue(document.IsAssociatedWithDevice(new DeviceName("Pump")));
            // A second DeviceBinding built from the same session and designed device finds the
            // same device, so the lookup compares bindings by content.
            Assert.AreSame(document, network.GetDevice(new DeviceBinding(session, toolDevice)).ParameterDocument);

            // Suspending communications makes the document unavailable to the registry. Restoring
            // them makes it available again, without a new device.
            network.SuspendCommunications();
            Assert.IsFalse(registry.ContainsParameterDocuments);
            network.RestoreCommunications();
            Assert.IsTrue(registry.ContainsParameterDocuments);

            network.Disconnect(new ISession[] { session });
            Assert.IsFalse(registry.ContainsParameterDocuments);
            Assert.IsNull(document.Session);
            // Disconnecting the session removes its device and detaches the document from the
            // session. The document object itself stays in the test's hands.
            Assert.AreEqual(0, network.Devices.Length);

            var newSession = new FakeSession(device, sid);
            network.Add(newSession);
            Device second = network.CreateDevice(new DeviceBinding(newSession, toolDevice));
            second.OpenParameterDocument();
            // A new session to the same FakeDevice and SID yields the very same document, now
            // bound to the new session.
            Assert.AreSame(document, second.ParameterDocument);
            Assert.AreSame(newSession, document.Session);
            Assert.IsTrue(registry.ContainsParameterDocuments);

            // A session with another id, "device-2", on the same designed application gets a
            // document of its own. The reuse above depends on the device behind the session.
            var otherDevice = new FakeSession(new FakeDevice(), sid, "device-2");
            network.Add(otherDevice);
            Device third = network.CreateDevice(new DeviceBinding(otherDevice, toolDevice));
            third.OpenParameterDocument();
            Assert.AreNotSame(document, third.ParameterDocument);
        }

        [Test]
        public void ARegistryMadeAfterConnectingHasTheDocumentsAlreadyOpenAndFollowsTheirDevices()
        {
            SidDocument sid = OpenSid();
            var network = new FakeNetwork(new SyncQueue());
            var session = new FakeSession(new FakeDevice(), sid);
            network.Add(session);
            Device device = network.CreateDevice(new DeviceBinding(session, new DesignedDeviceApplication(new DeviceName("Pump"), sid)));
            device.OpenParameterDocument();

            // The registry is built only after the document is open. It learns of the network
            // through the provider and must pick up documents that are already open.
            var registry = new ParameterDocumentUserRegistry(new NetworkProvider(network));
            Assert.IsTrue(registry.ContainsParameterDocuments);
            network.SuspendCommunications();
            Assert.IsFalse(registry.ContainsParameterDocuments);
            network.RestoreCommunications();
            Assert.IsTrue(registry.ContainsParameterDocuments);
        }

        /// <summary>
        /// Hands its network to each new listener at once, as the main window does.
        /// </summary>
        private class NetworkProvider : INetworkProvider
        {
            public NetworkProvider(INetwork network) => Network = network;
            public INetwork Network { get; }
            /// <summary>
            /// Adding a handler calls it at once with the network. Removing one does nothing, and
            /// no later change is ever raised.
            /// </summary>
            public event Action<INetwork> NetworkChanged { add { value(Network); } remove { } }
        }

        [Test]
        public void LoggingInSetsTheLevelThatAuthorizesWritesAndLoggingOutClearsIt()
        {
            var sync = new SyncQueue();
            FakeSession session;
            Device device = ConnectedDevice(sync, out session);
            IBasicParameter speed = device.ParameterDocument.Parameter(Name("Pump.Speed"));
            Assert.IsTrue(device.SupportsSecurity);
            // Before any log-in, writes to the speed are restricted.
            Assert.IsTrue(speed.IsWriteRestricted);

            bool loggedIn = false;
            // Logging in at level 1 with "oper" succeeds. Any error callback fails the test.
            device.Security.LogIn("oper", 1, security => loggedIn = true, (security, e) => Assert.Fail(e.Message));
            sync.Pump(session.Device, () => loggedIn);
            Assert.IsTrue(device.IsLoggedIn);
            Assert.IsTrue(session.AuthorizedAt(1));
            // The session is authorized at the requested level 1 but not at 2, so the log-in
            // grants no higher level.
            Assert.IsFalse(session.AuthorizedAt(2));
            Assert.IsFalse(speed.IsWriteRestricted);

            bool loggedOut = false;
            device.Security.LogOut(security => loggedOut = true, (security, e) => Assert.Fail(e.Message));
            sync.Pump(session.Device, () => loggedOut);
            Assert.IsFalse(device.IsLoggedIn);
            // Logging out puts the write restriction back.
            Assert.IsTrue(speed.IsWriteRestricted);
        }

        [Test]
        public void AWrongPasswordFailsTheLogInAndARightOneForTheDeviceWorksThroughItsCredentials()
        {
            var sync = new SyncQueue();
            FakeSession session;
            Device device = ConnectedDevice(sync, out session);

            Exception failure = null;
            device.Security.LogIn("wrong", 1, security => Assert.Fail("logged in"), (security, e) => failure = e);
            sync.Pump(session.Device, () => failure != null);
            // A wrong password reaches the error callback with the device's message, and the
            // device stays logged out.
            Assert.AreEqual("Invalid Password", failure.Message);
            Assert.IsFalse(device.IsLoggedIn);

            // The credentials are keyed by the session's device id together with its SID
            // specification. Device.LogIn uses the entry for its own key, here level 2 with
            // "service".
            var credentials = new Dictionary<DeviceIdAndSidSpecification, object>
            {
                { new DeviceIdAndSidSpecification(session.DeviceId, session.SidDocument.Specification), new SecurityCredentials(2, "service") }
            };
            bool loggedIn = false;
            device.LogIn(credentials, d => loggedIn = true, d => Assert.Fail("failed"));
            sync.Pump(session.Device, () => loggedIn);
            Assert.IsTrue(session.AuthorizedAt(2));
        }

        [Test]
        public void ALoggedInDeviceLogsInAgainAfterItsSessionReconnects()
        {
            var sync = new SyncQueue();
            FakeSession session;
            Device device = ConnectedDevice(sync, out session);
            bool loggedIn = false;
            device.Security.LogIn("oper", 1, security => loggedIn = true, null);
            sync.Pump(session.Device, () => loggedIn);

            // A reconnect clears the log-in. The device then logs in again by itself with the
            // credentials it last used, which is why the wait below ends.
            session.Reconnect();
            Assert.IsFalse(device.IsLoggedIn);
            sync.Pump(session.Device, () => device.IsLoggedIn);

            bool reLogInFailed = false;
            device.SecurityReLogInFailed += d => reLogInFailed = true;
            // After the device's operator password changes, the automatic re-log-in must fail.
            // That failure is reported through SecurityReLogInFailed, and the device stays logged
            // out.
            session.Device.OperatorPassword = "changed";
            session.Reconnect();
            sync.Pump(session.Device, () => reLogInFailed);
            Assert.IsFalse(device.IsLoggedIn);
        }

        /// <summary>
        /// The device is bound with no designed application. Security only works after
        /// SecurityInitialized, so the helper pumps until that event has fired.
        /// </summary>
        private static Device ConnectedDevice(SyncQueue sync, out FakeSession session)
        {
            SidDocument sid = OpenSid();
            // Replies come later, as from a real link.
            session = new FakeSession(new FakeDevice { Deferred = true }, sid);
            var network = new FakeNetwork(sync);
            network.Add(session);
            Device device = network.CreateDevice(new DeviceBinding(session, null));
            bool initialized = false;
            // The handler is attached before the document opens, so the event cannot be missed.
            device.SecurityInitialized += d => initialized = true;
            device.OpenParameterDocument();
            sync.Pump(session.Device, () => initialized);
            return device;
        }
    }
}
