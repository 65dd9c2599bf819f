using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.Can;
using Obtanix.Can.Kvaser;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
using Obtanix.Tests.Servlink;
using Obtanix.Xcp;

namespace Obtanix.Tests.Can
{
    /// <summary>
    /// A CanNetwork on the Kvaser channel of the driver stand-in, whose virtual bus carries the
    /// frames to XCP device stand-ins (MAX_CTO 8, big-endian). The channel's notify window and the
    /// synchronizing object live on the test's thread, which runs their messages while it waits.
    /// </summary>
    public class CanTests
    {
        /// <summary>
        /// Each device is told apart by its command and response CAN identifiers.
        /// </summary>
        private static readonly XcpProtocolProperties.DeviceIdentifier Pump1 = Identifier(0x7E0, 0x7E8);
        private static readonly XcpProtocolProperties.DeviceIdentifier Pump2 = Identifier(0x7E1, 0x7E9);
        private Form _synchronizer;
        private VirtualCanBus _bus;
        private KvaserDriver _driver;
        private XcpDevice _device;
        private CanNetwork _network;

        private static string DataPath(string name) => Path.Combine(TestContext.CurrentContext.TestDirectory, "Xcp", "Data", name);

        [SetUp]
        public void StartBus()
        {
            _synchronizer = new Form();
            // Reading Handle creates the window on this thread, so its messages reach the Pump
            // loop.
            IntPtr window = _synchronizer.Handle;
            _bus = new VirtualCanBus();
            _driver = new KvaserDriver(_bus, 1);
            // Pump1 at 500 kbit is on the bus in every test; tests add or replace devices as they
            // need.
            _device = AttachDevice(Pump1, 500000);
        }

        [TearDown]
        public void StopBus()
        {
            // The network closes before the window it posts messages through.
            _network?.Dispose();
            _synchronizer.Dispose();
        }

        [Test]
        public void ParametersAreReadAndWrittenOnEachDeviceOfTheBus()
        {
            XcpDevice other = AttachDevice(Pump2, 500000);
            Poke(_device, 256, 0x05, 0xDC);
            Poke(_device, 512, 0x00, 0x01, 0xFF, 0xFE, 0x00, 0x03);
            Poke(other, 256, 0x00, 0x2A);
            Device[] devices = Connect(BaudRateMode.Baud_500KBit, Pump1, Pump2);
            // A session's Identifier is its command identifier written in hexadecimal.
            IParameterDocument document = devices.Single(d => d.Session.Identifier == "0x7E0").ParameterDocument;
            IParameterDocument otherDocument = devices.Single(d => d.Session.Identifier == "0x7E1").ParameterDocument;

            // Both devices are asked at once: each session takes only its device's answer.
            IBasicParameter speed = document.Parameter(new ParameterName("Pump.Speed"));
            IBasicParameter otherSpeed = otherDocument.Parameter(new ParameterName("Pump.Speed"));
            int updated = 0;
            speed.ValueUpdated += p => updated++;
            otherSpeed.ValueUpdated += p => updated++;
            speed.UpdateValue();
            otherSpeed.UpdateValue();
            // Both reads are in flight at once; the counter reaches 2 only when each answer has
            // arrived.
            Pump(() => updated == 2);
            Assert.AreEqual("1500", speed.ValueAsString(null, CultureInfo.InvariantCulture));
            Assert.AreEqual("42", otherSpeed.ValueAsString(null, CultureInfo.InvariantCulture));
            // The array has ten entries; only three were poked, so the rest read as zero.
            Assert.AreEqual("1 -2 3 0 0 0 0 0 0 0", Read(document.GetArrayParameter(new ParameterName("Pump.Curve"))).TextValue.ToString());

            bool? written = null;
            speed.WriteValue(new TextValue("2000"), succeeded => written = succeeded);
            Pump(() => written != null);
            Assert.IsTrue(written);
            // 2000 is 0x07D0, written only to Pump1; Pump2 still holds 42 (0x002A).
            CollectionAssert.AreEqual(new byte[] { 0x07, 0xD0 }, _device.Memory.Skip(256).Take(2));
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x2A }, other.Memory.Skip(256).Take(2));
        }

        [Test]
        public void AWAppFileIsLoadedOverTheBus()
        {
            Device device = Connect(BaudRateMode.Baud_500KBit, Pump1).Single();
            IFirmware firmware = WAppDocument.Open(DataPath("Pump.wapp")).Firmware;
            bool finished = false, matched = false;
            string failure = null;
            var loader = new global::Obtanix.Xcp.FirmwareLoader(() => finished = true, reason => failure = reason);

            // Loading may only start once the device's platform matched the image.
            loader.GetPlatformId(firmware, _network, device.Session, () => matched = true, () => Assert.Fail("Platform mismatch"));
            Pump(() => matched);
            loader.StartLoading(null, null, null, count => { }, null);
            // Programming takes longer than a read, so it gets 20 seconds.
            Pump(() => finished || failure != null, 20);
            Assert.IsNull(failure);
            Assert.AreEqual("PUMP-2.0\0", Encoding.ASCII.GetString(_device.Memory, 0, 9));
            // The image's payload of bytes 0 to 49 lands at 16384.
            CollectionAssert.AreEqual(Enumerable.Range(0, 50).Select(i => (byte)i), _device.Memory.Skip(16384).Take(50));

            // The device answers with the new application.
            ISession session = null;
            _network.SessionCreated += created => session = created;
            // Reconnecting makes a new session that reports the application just loaded.
            _network.Connect(true, null);
            Pump(() => session != null && session.ApplicationId != null);
            Assert.AreEqual("PUMP-2.0", session.ApplicationId.ToString());
        }

        [Test]
        public void WithAutoDetectionTheChannelFindsTheRateOfTheBus()
        {
            // Replaces the bus and driver from StartBus, so the only device present runs at 250
            // kbit and the channel must find that rate itself.
            _bus = new VirtualCanBus();
            _driver = new KvaserDriver(_bus, 1);
            _device = AttachDevice(Pump1, 250000);
            Poke(_device, 256, 0x05, 0xDC);
            Device device = Connect(BaudRateMode.AutoDetection, Pump1).Single();
            Assert.AreEqual("1500", Read(device.ParameterDocument.Parameter(new ParameterName("Pump.Speed"))).ValueAsString(null, CultureInfo.InvariantCulture));
        }

        private static XcpProtocolProperties.DeviceIdentifier Identifier(uint command, uint response) =>
            new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(command, false), new CanIdentifier(response, false), "Pump");

        private XcpDevice AttachDevice(XcpProtocolProperties.DeviceIdentifier id, int bitRate)
        {
            var device = new XcpDevice(new byte[65536], 0, "PUMP-1.0", "PUMP-CTRL-A", false, 8, false);
            // The command and response identifiers are unwrapped to raw numbers for the device;
            // GoOn puts it on the bus.
            new XcpCanDevice(_bus, device, bitRate, id.CommandId.Value, id.ResponseId.Value, false).GoOn();
            return device;
        }

        private Device[] Connect(BaudRateMode baudRate, params XcpProtocolProperties.DeviceIdentifier[] ids)
        {
            // The SID is read into memory once and the same document is given to every session.
            SidDocument sid = new SidDocument(new MemoryStream(File.ReadAllBytes(DataPath("Pump.sid"))));
            var factory = new global::Obtanix.Xcp.Can.ApplicationProtocolFactory(_synchronizer);
            _network = (CanNetwork)CanNetwork.CreateNetworks(new PropertiesStore(), _synchronizer, KvaserChannel.CreateChannels(_driver), new ICanApplicationProtocolFactory[] { factory }).Single();
            var properties = (CanNetwork.NetworkProperties)_network.Properties;
            properties.BaudRate = baudRate;
            // The network connects to exactly these identifier pairs, taken as the devices last
            // connected.
            properties.CurrentProtocol = new XcpProtocolProperties { LastConnectedDeviceIdentifiers = ids };
            var sessions = new List<ISession>();
            _network.SessionCreated += created =>
            {
                sessions.Add(created);
                // Each session asks for its SID after it is created; answering here supplies it
                // without a file dialog.
                created.SidRequested += requesting => requesting.SidDocument = sid;
            };
            _network.Connect(true, failed => Assert.Fail("Not connected: " + failed));
            // Waits until every requested device has a connected session.
            Pump(() => sessions.Count == ids.Length && sessions.All(s => s.IsConnected));
            return sessions.Select(session =>
            {
                Device device = _network.CreateDevice(new DeviceBinding(session, null));
                device.OpenParameterDocument();
                return device;
            }).ToArray();
        }

        private T Read<T>(T parameter) where T : IUpdateValue
        {
            bool updated = false;
            // The handler stays subscribed after the read.
            parameter.ValueUpdated += p => updated = true;
            parameter.UpdateValue();
            Pump(() => updated);
            return parameter;
        }

        /// <summary>
        /// Runs the thread's window messages until done holds; fails after the seconds.
        /// </summary>
        private static void Pump(Func<bool> done, int seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // Fails the test once the deadline passes, rather than waiting forever on a device
                // that never answers.
                Assert.Less(DateTime.Now, end, "Timed out");
                Application.DoEvents();
                // A short sleep keeps the loop from spinning while the bus threads work.
                Thread.Sleep(5);
            }
        }

        private static void Poke(XcpDevice device, int address, params byte[] bytes) => Array.Copy(bytes, 0, device.Memory, address, bytes.Length);
    }
}
