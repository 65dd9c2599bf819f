/*
 * Integration tests that drive the XCP protocol factory of a TcpNetwork against an in-process
 * XcpDevice served on a loopback port. Each test first sets raw device memory with Poke. It then
 * connects through Connect, which gives the session the SID from Pump.sid and opens the parameter
 * document. Replies are awaited by pumping the shared SyncQueue until a callback has set a flag.
 * Results are checked through parameter values and by reading device memory back with Peek. SetUp
 * starts a new device and server for every test, and TearDown disposes the network before it stops
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
using Obtanix.Tcp;
using Obtanix.Tests.DataAccess;
using Obtanix.Xcp;

namespace Obtanix.Tests.Xcp
{
    /// <summary>
    /// A TcpNetwork with the XCP factory against the XCP device stand-in, hosted in-process on a
    /// loopback port. The device is big-endian with MAX_CTO 8, so values of more than 7 bytes are
    /// read with SET_MTA and UPLOAD, and every write goes in DOWNLOAD blocks.
    /// </summary>
    public class XcpTests
    {
        /// <summary>
        /// The same identifier is given to the device, so the platform check before a firmware load
        /// can match.
        /// </summary>
        private const string PlatformId = "PUMP-CTRL-A";
        /// <summary>
        /// Shared by the protocol factory, the network and the load procedure; tests wait for
        /// asynchronous results by pumping it with a stop condition.
        /// </summary>
        private SyncQueue _sync;
        private XcpDevice _device;
        private XcpTcpServer _server;
        /// <summary>
        /// Assigned by Connect or CreateNetwork and still null in a test that never connects, hence
        /// the null-conditional Dispose in TearDown.
        /// </summary>
        private TcpNetwork _network;

        private static string DataPath(string name) => Path.Combine(TestContext.CurrentContext.TestDirectory, "Xcp", "Data", name);

        [SetUp]
        public void StartDevice()
        {
            _sync = new SyncQueue();
            // The 65536-byte array is the memory that Poke and Peek touch directly, so tests can
            // set and check values without using the protocol.
            _device = new XcpDevice(new byte[65536], 0, "PUMP-1.0", PlatformId, false, 8, false);
            _server = new XcpTcpServer(_device);
            // Port 0 lets the system pick a free port; Connect reads it back through _server.Port.
            _server.Start(0);
        }

        [TearDown]
        public void StopDevice()
        {
            _network?.Dispose();
            _server.Stop();
        }

        [Test]
        public void ParametersOfASidAreReadAndWrittenOnTheDevice()
        {
            // 0x05DC is 1500, which Pump.Speed is expected to read from address 256 in big-endian
            // order.
            Poke(256, 0x05, 0xDC);
            // 0x40200000 is the IEEE 754 single-precision form of 2.5, expected as Pump.Gain.
            Poke(260, 0x40, 0x20, 0x00, 0x00);
            // The label ends with a zero byte, and the text read stops before it.
            Poke(264, Encoding.ASCII.GetBytes("Main pump\0"));
            // Three 16-bit elements, 1, -2 (0xFFFE) and 3, start Pump.Curve; the other seven
            // elements are the zeros already in memory.
            Poke(512, 0x00, 0x01, 0xFF, 0xFE, 0x00, 0x03);
            IParameterDocument document = Connect().ParameterDocument;
            Assert.AreEqual("PUMP-1.0", document.Session.ApplicationId.ToString());

            IBasicParameter speed = Read(document.Parameter(new ParameterName("Pump.Speed")));
            Assert.AreEqual("1500", speed.ValueAsString(null, CultureInfo.InvariantCulture));
            Assert.AreEqual("2.5", Read(document.Parameter(new ParameterName("Pump.Gain"))).ValueAsString(null, CultureInfo.InvariantCulture));
            Assert.AreEqual("Main pump", Read(document.Parameter(new ParameterName("Pump.Label"))).ValueAsString(null, CultureInfo.InvariantCulture));
            IArrayParameter curve = Read(document.GetArrayParameter(new ParameterName("Pump.Curve")));
            Assert.AreEqual("1 -2 3 0 0 0 0 0 0 0", curve.TextValue.ToString());

            bool? written = null;
            speed.WriteValue(new TextValue("2000"), succeeded => written = succeeded);
            // WriteValue only queues the write; the callback reports success once the queue has
            // been pumped far enough.
            _sync.Pump(new FakeDevice(), () => written != null);
            Assert.IsTrue(written);
            // 2000 is 0x07D0, written big-endian over the old 1500.
            CollectionAssert.AreEqual(new byte[] { 0x07, 0xD0 }, Peek(256, 2));

            written = null;
            // Starting at index 3, elements 3 to 5 land at 512 + 3 × 2 = 518, with -300 as 0xFED4
            // and 400 as 0x0190. The window from 516 also shows that element 2 (3) and element 6
            // (0) are untouched.
            curve.WriteValues(3, new[] { new TextValue("-300"), new TextValue("400"), new TextValue("5") }, succeeded => written = succeeded);
            _sync.Pump(new FakeDevice(), () => written != null);
            Assert.IsTrue(written);
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x03, 0xFE, 0xD4, 0x01, 0x90, 0x00, 0x05, 0x00, 0x00 }, Peek(516, 10));
            Assert.AreEqual("1 -2 3 -300 400 5 0 0 0 0", curve.TextValue.ToString());
        }

        [Test]
        public void AnArrayTooLongForOneShortDownloadIsWrittenWholeOnADeviceWithALargerMaxCto()
        {
            // Replaces the SetUp device with one whose MAX_CTO is 16, on a new port, before
            // anything connects.
            _server.Stop();
            _device = new XcpDevice(new byte[65536], 0, "PUMP-1.0", PlatformId, false, 16, false);
            _server = new XcpTcpServer(_device);
            _server.Start(0);
            IArrayParameter curve = Read(Connect().ParameterDocument.GetArrayParameter(new ParameterName("Pump.Curve")));

            bool? written = null;
            // Ten two-byte elements from index 0 make 20 bytes, and each must land from address
            // 512 as a zero byte followed by its value.
            curve.WriteValues(0, Enumerable.Range(1, 10).Select(i => new TextValue(i.ToString())).ToArray(), succeeded => written = succeeded);
            _sync.Pump(new FakeDevice(), () => written != null);
            Assert.IsTrue(written);
            CollectionAssert.AreEqual(Enumerable.Range(1, 10).SelectMany(i => new byte[] { 0, (byte)i }), Peek(512, 20));
        }

        [Test]
        public void TheEventListIsReadWhenItsStateChangesAndCommandsGoToTheSelectedEvent()
        {
            // Two entries, each a 32-bit number and a 16-bit value: 7 with 0x012C = 300, and 9
            // with 5, as the event strings below confirm.
            Poke(768, 0, 0, 0, 7, 0x01, 0x2C, 0, 0, 0, 9, 0, 5);
            // The 32-bit word at 896 is 1 here and becomes 2 before the command; only that change
            // brings a new read of the list.
            Poke(896, 0, 0, 0, 1, 0, 2);
            IParameterDocument document = Connect().ParameterDocument;
            IEventStatusParameter alarms = document.GetEventStatusParameter(new ParameterName("Pump.Alarms"));
            IStructure[] events = null;
            alarms.StatusChanged += values => events = values;
            alarms.UpdateValue();
            _sync.Pump(new FakeDevice(), () => events != null);
            Assert.AreEqual(new[] { "7 300", "9 5" }, events.Select(e => string.Join(" ", e.Value.Select(v => v.AsString()))));
            // A cast to the concrete EventStatusParameter is needed to call ExtractAttributeValue,
            // which turns the first event into its text for the second attribute.
            Assert.AreEqual("Overpressure", ((global::Obtanix.DataAccess.EventStatusParameter)alarms).ExtractAttributeValue(events[0], alarms.Descriptor.Attributes[1]).AsString());

            // The same state: the list is not read again (a read queued after it tells when it is done).
            events = null;
            // Only the first entry changes, from 7 to 8, while the word at 896 stays 1.
            Poke(768, 0, 0, 0, 8);
            alarms.UpdateValue();
            Read(document.Parameter(new ParameterName("Pump.Speed")));
            Assert.IsNull(events);

            // A command writes the event to the selector, then the command, and reads the state.
            Poke(896, 0, 0, 0, 2, 0, 1);
            alarms.Command(alarms.Descriptor.Commands.Single(c => !c.IsCommandAll), new[] { 9 });
            _sync.Pump(new FakeDevice(), () => events != null);
            // From address 912, the selector holds event 9 as a 32-bit value and the command byte
            // 1 follows it.
            CollectionAssert.AreEqual(new byte[] { 0, 0, 0, 9, 1 }, Peek(912, 5));
            // With the state at 2, the list read after the command holds the single changed entry,
            // 8 with 300.
            Assert.AreEqual("8 300", string.Join(" ", events.Single().Value.Select(v => v.AsString())));
        }

        [Test]
        public void SettingsAreSavedFromTheDeviceIntoAFileAndLoadedFromTheFileIntoIt()
        {
            Poke(256, 0x05, 0xDC);
            Poke(260, 0x40, 0x20, 0x00, 0x00);
            Poke(512, 0x00, 0x01, 0xFF, 0xFE, 0x00, 0x03);
            IParameterDocument document = Connect().ParameterDocument;
            // A unique file name under the temp folder keeps runs apart; the file is deleted once
            // loading is done.
            string path = Path.Combine(Path.GetTempPath(), "Pump " + Guid.NewGuid() + ".wset");
            bool finished = false;
            string failure = null;
            var save = new SaveSettingsProcedure(document, new SettingsFile(path), true, false, () => finished = true, reason => failure = reason);
            // The handler answers ReadyForGroups with every group descriptor of the SID, so all
            // parameters are saved.
            save.ReadyForGroups += saved => save.ContinueSaveWithGroups(saved.SidDocument.GroupDescriptors.Values.Cast<GroupDescriptor>().ToList());
            save.Start();
            _sync.Pump(new FakeDevice(), () => finished || failure != null);
            Assert.IsNull(failure);

            // Zeroing 512 bytes from 256 clears speed, gain and curve, so the checks below pass
            // only if loading the file wrote them back.
            Array.Clear(_device.Memory, 256, 512);
            finished = false;
            var load = new LoadSettingsProcedure(new SettingsFile(path), document, _sync, () => finished = true, reason => failure = reason, null, null, false, false);
            load.Start();
            _sync.Pump(new FakeDevice(), () => finished || failure != null);
            File.Delete(path);
            Assert.IsNull(failure);
            // The zero bytes are either gaps between values or elements that were already zero
            // when saved.
            CollectionAssert.AreEqual(new byte[] { 0x05, 0xDC, 0, 0, 0x40, 0x20, 0x00, 0x00 }, Peek(256, 8));
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x01, 0xFF, 0xFE, 0x00, 0x03, 0, 0 }, Peek(512, 8));
        }

        [Test]
        public void ASessionWhoseLinkBreaksConnectsAgainAndAbortsWhenTheDeviceIsGone()
        {
            Device device = Connect();
            ISession session = device.Session;
            IBasicParameter speed = Read(device.ParameterDocument.Parameter(new ParameterName("Pump.Speed")));
            // The port is kept so that the replacement server listens where the session last
            // connected.
            int port = _server.Port;
            bool reconnecting = false, reconnected = false, aborted = false;
            session.Reconnecting += s => reconnecting = true;
            // The flag is set only when Connected is raised as a reconnection.
            session.Connected += (s, isReconnecting) => reconnected = isReconnecting;
            session.Aborted += s => aborted = true;

            // Stopping the server breaks the session's link; the next update then makes the
            // session reconnect to the new server on the same port.
            _server.Stop();
            _server = new XcpTcpServer(_device);
            _server.Start(port);
            speed.UpdateValue();
            _sync.Pump(new FakeDevice(), () => reconnected);
            Assert.IsTrue(reconnecting);
            Assert.IsTrue(Read(speed).IsValued);

            // With nothing listening, reconnection fails, so the session aborts and the parameter
            // loses its value.
            _server.Stop();
            speed.UpdateValue();
            _sync.Pump(new FakeDevice(), () => aborted);
            Assert.AreEqual(Status.Aborted, session.Status);
            Assert.IsFalse(speed.IsValued);
        }

        [Test]
        public void AWAppFileIsLoadedIntoTheDeviceThroughItsSoftboot()
        {
            Device device = Connect();
            IFirmware firmware = WAppDocument.Open(DataPath("Pump.wapp")).Firmware;
            // 40 + 50 + 300 = 390 bytes across softboot and application, which is the final count
            // the progress callback reports.
            Assert.AreEqual(40 + 50 + 300, firmware.TotalSoftBootBytes + firmware.TotalApplicationBytes);
            Assert.AreEqual("PUMP-2.0", firmware.SidId);
            bool finished = false, matched = false;
            string failure = null;
            int written = 0;
            var loader = new FirmwareLoader(() => finished = true, reason => failure = reason);
            Assert.IsTrue(loader.IsCompatible(firmware));

            loader.GetPlatformId(firmware, _network, device.Session, () => matched = true, () => Assert.Fail("Platform mismatch"));
            _sync.Pump(new FakeDevice(), () => matched);
            // StartLoading is called only after the platform match callback has run.
            loader.StartLoading(null, null, null, count => written = count, null);
            _sync.Pump(new FakeDevice(), () => finished || failure != null);
            Assert.IsNull(failure);
            Assert.AreEqual(390, written);
            // Loading leaves the network with no sessions, so reading the new application needs a
            // fresh Connect.
            Assert.AreEqual(0, _network.Sessions.Length);
            CollectionAssert.AreEqual(Enumerable.Range(0, 40).Select(i => (byte)(0xA0 + i)), Peek(32768, 40));
            // The new application id lands at address 0 with a zero terminator, and the new
            // session below reports it.
            Assert.AreEqual("PUMP-2.0\0", Encoding.ASCII.GetString(Peek(0, 9)));
            CollectionAssert.AreEqual(Enumerable.Range(0, 50).Select(i => (byte)i), Peek(16384, 50));

            // The device answers with the new application.
            ISession session = null;
            _network.SessionCreated += created => session = created;
            _network.Connect(true, null);
            _sync.Pump(new FakeDevice(), () => session != null && session.ApplicationId != null);
            Assert.AreEqual("PUMP-2.0", session.ApplicationId.ToString());
        }

        [Test]
        public void OnlyAWAppPackageOpensAsAWAppFile()
        {
            // Pump.sid is a SID file, not a WApp package, so Open refuses it with FormatException.
            Assert.Throws<FormatException>(() => WAppDocument.Open(DataPath("Pump.sid")));
        }

        [Test]
        public void AConnectionToAPortWhereNothingListensFailsForItsDevice()
        {
            // Starting and stopping a listener on port 0 yields a port that was free a moment ago,
            // so the connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _network = CreateNetwork(port);
            string failed = null;
            bool disconnected = false;
            _network.Disconnected += network => disconnected = true;
            _network.Connect(true, deviceId => failed = deviceId);
            _sync.Pump(new FakeDevice(), () => failed != null);
            // The failure callback gets the device identifier, which here is the host and port
            // joined by a colon.
            Assert.AreEqual("127.0.0.1:" + port, failed);
            Assert.AreEqual(0, _network.Sessions.Length);
            // A failed connection still raises Disconnected and leaves no sessions.
            Assert.IsTrue(disconnected);
        }

        /// <summary>
        /// The handler is attached before UpdateValue, so an update that completes during the pump
        /// is not missed. The handler stays attached afterwards, and the parameter is returned so
        /// that calls can be chained.
        /// </summary>
        private T Read<T>(T parameter) where T : IUpdateValue
        {
            bool updated = false;
            parameter.ValueUpdated += p => updated = true;
            parameter.UpdateValue();
            _sync.Pump(new FakeDevice(), () => updated);
            return parameter;
        }

        /// <summary>
        /// Each created session is answered with the SID read from Pump.sid. The wait ends once a
        /// session exists and is connected, and any reported failure fails the test.
        /// </summary>
        private Device Connect()
        {
            SidDocument sid = new SidDocument(new MemoryStream(File.ReadAllBytes(DataPath("Pump.sid"))));
            ISession session = null;
            string failed = null;
            _network = CreateNetwork(_server.Port);
            _network.SessionCreated += created =>
            {
                session = created;
                session.SidRequested += requesting => requesting.SidDocument = sid;
            };
            _network.Connect(true, deviceId => failed = deviceId);
            _sync.Pump(new FakeDevice(), () => session != null && session.IsConnected);
            Assert.IsNull(failed);

            // The device is bound to the connected session before its parameter document is
            // opened.
            Device device = _network.CreateDevice(new DeviceBinding(session, null));
            device.OpenParameterDocument();
            return device;
        }

        /// <summary>
        /// Makes a single loopback identifier on the given port the network's list of last
        /// connected devices, and Connect(true, ...) then uses that list.
        /// </summary>
        private TcpNetwork CreateNetwork(int port)
        {
            var factory = new global::Obtanix.Xcp.Tcp.ApplicationProtocolFactory(_sync);
            var network = new TcpNetwork(new PropertiesStore(), _sync, new ITcpApplicationProtocolFactory[] { factory });
            ((NetworkProperties)network.Properties).LastConnectedDeviceIdentifiers = new[] { factory.CreateDeviceIdentifier("127.0.0.1", port) };
            return network;
        }

        /// <summary>
        /// Writes straight into device memory, outside the protocol, so tests can change state
        /// between requests.
        /// </summary>
        private void Poke(int address, params byte[] bytes) => Array.Copy(bytes, 0, _device.Memory, address, bytes.Length);

        private byte[] Peek(int address, int count) => _device.Memory.Skip(address).Take(count).ToArray();

        /// <summary>
        /// Network properties kept for the test only.
        /// </summary>
        private class PropertiesStore : INetworkPropertiesStore
        {
            public event Action NetworkPropertiesChanged;
            /// <summary>
            /// Returning the defaults gives every network fresh properties, and saving keeps
            /// nothing.
            /// </summary>
            public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties) => defaultProperties;
            public void SaveNetworkProperties(string networkName, INetworkProperties properties) { }
            public string GetLastUsedNetworkName() => TcpNetwork.Name;
        }
    }
}
