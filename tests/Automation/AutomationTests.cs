using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using Obtanix.Automation;
using Obtanix.Can.Kvaser;
using Obtanix.Sid;
using Obtanix.Stubs;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidBuilder;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.Tests.Automation
{
    /// <summary>
    /// The Automation library as a script calls it, against the device stand-ins: the XCP device
    /// over TCP (in-process on a loopback port), the XCP device on the virtual CAN bus and the
    /// Servlink device over TCP. Each session call blocks on its hidden dialog while the device
    /// answers.
    /// </summary>
    public class AutomationTests
    {
        /// <summary>
        /// Shared by every test through the server and through Peek, so what a session writes is
        /// seen here at once.
        /// </summary>
        private XcpDevice _device;
        private XcpTcpServer _server;
        private IpNetwork _network;
        /// <summary>
        /// Set by Open or by a test itself; TearDown disposes it before the network.
        /// </summary>
        private Session _session;
        private string _directory;

        /// <summary>
        /// Test data is resolved from the test directory, not the working directory, which one test
        /// changes.
        /// </summary>
        private static string Data(string name) => Path.Combine(TestContext.CurrentContext.TestDirectory, "Automation", "Data", name);

        [SetUp]
        public void SetUp()
        {
            // Values are stored big-endian: Pump.Speed is 0x05DC = 1500 and Pump.Gain 0x40200000
            // is the IEEE single 2.5.
            var memory = new byte[65536];
            Poke(memory, 256, 0x05, 0xDC);                      // Pump.Speed 1500
            Poke(memory, 260, 0x40, 0x20, 0x00, 0x00);          // Pump.Gain 2.5
            Poke(memory, 280, 0xFF, 0x38);                      // Pump.Pressure -200
            // Pump.Curve as four 16-bit words, read back as 1, -2, 3, 4 (0xFFFE is -2).
            Poke(memory, 512, 0x00, 0x01, 0xFF, 0xFE, 0x00, 0x03, 0x00, 0x04);
            // Pump.Flow's index array at 600 (0, 10, 20) and its output array at 610 (100, 200,
            // 300), with four bytes between them.
            Poke(memory, 600, 0x00, 0x00, 0x00, 0x0A, 0x00, 0x14);
            Poke(memory, 610, 0x00, 0x64, 0x00, 0xC8, 0x01, 0x2C);
            _device = new XcpDevice(memory, 0, "PUMP-1.0", "PUMP-CTRL-A", false, 8, false);
            _server = new XcpTcpServer(_device);
            // Port 0 lets the system pick a free port, which tests then read from _server.Port.
            _server.Start(0);
            // A script's sessions find nothing in the ToolKit's services but what it puts there.
            ToolKitApplication.Singleton.RemoveService(typeof(ISidDocumentProvider));
            // The CAN test adds its own Kvaser driver; removing it here keeps one test's driver
            // from reaching the next.
            ToolKitApplication.Singleton.RemoveService(typeof(IKvaserDriver));
            // A new directory per test, so saved settings, projects and logs from one test never
            // meet another's.
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
        }

        [TearDown]
        public void TearDown()
        {
            // The session goes before the network it was made on, and both before the server, so
            // the session closes while the device still answers.
            _session?.Dispose();
            _network?.Dispose();
            _server.Stop();
            Directory.Delete(_directory, true);
        }

        private Session Open()
        {
            // Kept in _network so TearDown disposes it even if the session cannot be made.
            _network = Tasks.CreateIpNetwork();
            _session = _network.CreateXcpTcpSession("127.0.0.1", _server.Port, Data("Pump.sid"));
            return _session;
        }

        private static void Poke(byte[] memory, int address, params byte[] bytes) => Array.Copy(bytes, 0, memory, address, bytes.Length);

        /// <summary>
        /// Reads the device's memory directly, bypassing the session, so it shows what actually
        /// reached the device.
        /// </summary>
        private byte[] Peek(int address, int count) => _device.Memory.Skip(address).Take(count).ToArray();

        [Test]
        public void ValuesAreReadAndWrittenByName()
        {
            Session session = Open();
            Assert.AreEqual("PUMP-1.0", session.ApplicationIdentifier);

            Value[] values = session.ReadValues(new[] { "Pump.Speed", "Pump.Gain", "Pump.Pressure" });
            // Data converts with the invariant culture so 2.5 is never written with a comma.
            Assert.AreEqual(new[] { "1500", "2.5", "-200" }, values.Select(v => Convert.ToString(v.Data, CultureInfo.InvariantCulture)));
            // A value read without trouble carries an empty error message, not null.
            Assert.IsTrue(values.All(v => v.ErrorMessage == string.Empty));

            // Errors come back one per name, in order, with an empty string for each success.
            string[] errors = session.WriteValues(new[] { "Pump.Speed", "Pump.Gain" }, new[] { "1750", "0.5" });
            Assert.AreEqual(new[] { "", "" }, errors);
            // 1750 is 0x06D6 and 0.5 is the IEEE single 0x3F000000; the two bytes between Speed
            // and Gain stay zero.
            CollectionAssert.AreEqual(new byte[] { 0x06, 0xD6, 0, 0, 0x3F, 0x00, 0x00, 0x00 }, Peek(256, 8));
        }

        [Test]
        public void WhatCannotBeReadOrWrittenIsReportedUnderItsName()
        {
            Session session = Open();
            Value missing = session.ReadValues(new[] { "Pump.Nothing" }).Single();
            Assert.AreEqual("Parameter cannot be found or is not a supported type.", missing.ErrorMessage);
            // A failed read carries no data, only the message.
            Assert.IsNull(missing.Data);

            // Out of range, not in the SID, not a number: each refused, the device left as it was.
            string[] errors = session.WriteValues(new[] { "Pump.Speed", "Pump.Nothing", "Pump.Gain" }, new[] { "5000", "1", "x" });
            Assert.AreEqual(new[] { "Value for Pump.Speed could not be written to the device.",
                                    "Parameter cannot be found or is not a supported type.",
                                    "Value x is not valid for setting Pump.Gain." }, errors);
            // Still 1500 and 2.5: the refusal of Speed and Gain left bytes 256 to 263 as SetUp
            // poked them.
            CollectionAssert.AreEqual(new byte[] { 0x05, 0xDC, 0, 0, 0x40, 0x20, 0, 0 }, Peek(256, 8));
        }

        [Test]
        public void ArraysAreReadAndWrittenByName()
        {
            Session session = Open();
            Assert.AreEqual("1, -2, 3, 4", session.ReadArrays(new[] { "Pump.Curve" }).Single().ToString());

            Assert.AreEqual(new[] { "" }, session.WriteArrays(new[] { "Pump.Curve" }, new[] { new[] { "5", "-6", "7", "8" } }));
            // -6 is written as 0xFFFA, two's complement in a big-endian word.
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x05, 0xFF, 0xFA, 0x00, 0x07, 0x00, 0x08 }, Peek(512, 8));
        }

        [Test]
        public void LookupTablesAreReadAndWrittenByName()
        {
            Session session = Open();
            LookupTableValue table = session.ReadLookupTables(new[] { "Pump.Flow" }).Single();
            Assert.AreEqual("0, 10, 20", string.Join(", ", table.IndexArray.Single().Select(Convert.ToString)));
            Assert.AreEqual("100, 200, 300", string.Join(", ", table.OutputArray.Select(Convert.ToString)));

            // One index array (a table may have several) and one output array; the timestamp and
            // empty error are required by the constructor.
            var written = new LookupTableValue(DateTime.Now, string.Empty, new[] { new IConvertible[] { 0, 20, 40 } }, new IConvertible[] { 1, 2, 3 });
            Assert.AreEqual(new[] { "" }, session.WriteLookupTables(new[] { "Pump.Flow" }, new[] { written }));
            // Index 0, 20, 40 at 600 and output 1, 2, 3 at 610; the four bytes between them stay
            // zero.
            CollectionAssert.AreEqual(new byte[] { 0, 0, 0, 20, 0, 40, 0, 0, 0, 0, 0, 1, 0, 2, 0, 3 }, Peek(600, 16));
        }

        [Test]
        public void TheEventsOfAnEventStatusAreReadWithTheirAttributes()
        {
            // Big-endian records read back as id 7 with time 300 (0x012C) and id 9 with time 5,
            // matching the expected lines below.
            Poke(_device.Memory, 768, 0, 0, 0, 7, 0x01, 0x2C, 0, 0, 0, 9, 0, 5);
            Poke(_device.Memory, 896, 0, 0, 0, 1, 0, 2);
            // The texts come from the SID, not from device memory.
            EventValue events = Open().ReadEvents("Pump.Alarms");
            Assert.AreEqual(string.Empty, events.ErrorMessage);
            Assert.AreEqual(new[] { "7 Overpressure 300", "9 Dry run 5" },
                events.Events.Select(e => string.Join(" ", new[] { "Id", "Text", "Time" }.Select(name => e.GetAttributeValue(name)))));
        }

        [Test]
        public void TheDevicesSettingsAreSavedToAFileComparedWithItAndLoadedFromIt()
        {
            string file = Path.Combine(_directory, "Pump.wset");
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _directory;   // the comparison keeps the device's settings there a while
            try
            {
                Session session = Open();
                // An empty name list and a comment; the file is then compared against the
                // untouched device and must match.
                session.SaveSettings(file, new string[0], "Before the change");
                Assert.IsTrue(session.DeviceSettingsMatch(file, new string[0]));

                // Speed becomes 42 behind the session's back, so the next comparison must see a
                // difference.
                Poke(_device.Memory, 256, 0x00, 0x2A);
                Assert.IsFalse(session.DeviceSettingsMatch(file, new string[0]));

                session.LoadSettings(file, true);
                // Loading the file restores 1500 (0x05DC) in the device.
                CollectionAssert.AreEqual(new byte[] { 0x05, 0xDC }, Peek(256, 2));
                Assert.IsTrue(session.DeviceSettingsMatch(file, new string[0]));
                // The comparison's temporary copy of the device's settings is removed once it is
                // done.
                Assert.IsFalse(File.Exists(Path.Combine(_directory, "Temp.wset")));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Test]
        public void AnApplicationIsProgrammedIntoTheDevice()
        {
            var progress = new List<string>();
            // The application image comes from the XCP tests' data, not this folder.
            string wapp = Path.Combine(TestContext.CurrentContext.TestDirectory, "Xcp", "Data", "Pump.wapp");
            _network = Tasks.CreateIpNetwork();
            _network.ProgramDeviceXcp(wapp, "127.0.0.1", _server.Port, p => progress.Add(p.Message));
            // Programming replaces the identifier at address 0, nul terminator included.
            Assert.AreEqual("PUMP-2.0\0", Encoding.ASCII.GetString(Peek(0, 9)));
            // Progress reports come in order through the callback, from the first message to the
            // final one.
            Assert.AreEqual("Initializing...", progress.First());
            Assert.AreEqual("Application loaded successfully.", progress.Last());
        }

        [Test]
        public void ASessionWithADeviceThatDoesNotAnswerFails()
        {
            // Starting and stopping a listener yields a loopback port that nothing listens on, so
            // the connect is refused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _network = Tasks.CreateIpNetwork();
            // The failure surfaces as a plain Exception whose message starts with the connect
            // failure.
            var failure = Assert.Throws<Exception>(() => _network.CreateXcpTcpSession("127.0.0.1", port, Data("Pump.sid")));
            StringAssert.StartsWith("Failed to connect", failure.Message);
        }

        [Test]
        public void ACanNetworkOpensASessionWithTheXcpDeviceOnItsBus()
        {
            var bus = new VirtualCanBus();
            // The CAN device shares _device, so it answers with the values SetUp poked: Speed
            // reads 1500.
            new XcpCanDevice(bus, _device, 500000, 0x7E0, 0x7E8, false).GoOn();
            // The driver over the virtual bus is what the CAN network finds among the ToolKit's
            // services after SetUp removed the others.
            ToolKitApplication.Singleton.AddService(typeof(IKvaserDriver), new KvaserDriver(bus, 1));
            using (CanNetwork network = Tasks.CreateCanNetwork("Virtual CAN 1", CanBaudRate.Baud_500KBit))
            using (Session session = network.CreateXcpSession(0x7E0, 0x7E8, Data("Pump.sid")))
            {
                Assert.AreEqual("1500", session.ReadValues(new[] { "Pump.Speed" }).Single().ToString());
            }
        }

        [Test]
        public void AServlinkSessionLogsInAndHasTheDeviceSaveItsValues()
        {
            // Scripts reach Servlink devices on the protocol's port, 666.
            ServlinkDevice device = Obtanix.Tests.Servlink.Pump.Device();
            // This test's device and server are its own; the XCP server from SetUp is simply not
            // used.
            var server = new ServlinkTcpServer(device);
            server.Start(666);
            try
            {
                _network = Tasks.CreateIpNetwork();
                _session = _network.CreateServlinkTcpSession("127.0.0.1", Obtanix.Tests.Servlink.Pump.Data("Pump.sid"), "oper", 1);
                // Written as user oper at level 1, as given when the session was created.
                Assert.AreEqual(new[] { "" }, _session.WriteValues(new[] { "Pump.Limit" }, new[] { "70" }));
                // Writing a value alone does not make the device save it.
                Assert.AreEqual(0, device.SaveCount);
                _session.SaveToNonvolatileMemory();
                Assert.AreEqual(1, device.SaveCount);
            }
            finally
            {
                _session?.Dispose();
                // Cleared so TearDown does not dispose the session a second time.
                _session = null;
                server.Stop();
            }
        }

        [Test]
        public void ASidIsBuiltOnceWhatTheObjectFileChangedInTheProjectIsSaved()
        {
            string objectFile = Path.Combine(TestContext.CurrentContext.TestDirectory, "SidBuilder", "Data", "Pump.out");
            string project = Path.Combine(_directory, "Pump.wsid_prj");
            // A project with an item the application no longer has.
            SidProjectDocument document = SidProjectDocument.Create(project, objectFile, new List<string>());
            // A 16-bit unsigned parameter at 0x10 that the object file does not contain.
            var gone = new Obtanix.Sid.Descriptors.ParameterDescriptor("Gone", null, 0x10u, AccessType.ReadWrite, new Obtanix.Sid.Descriptors.IntegerDescriptor(16, false), null, null, null);
            document.SidSpecDocument.ParameterDescriptors.Add(gone.Name, new SpecItemDescriptor(gone, document.SidSpecDocument));
            document.Save();

            // Without accepting the changes the build refuses and writes no SID.
            StringAssert.Contains("need to be reviewed and saved", Assert.Throws<Exception>(() => Tasks.BuildSid(project, objectFile, false)).Message);
            Assert.IsFalse(File.Exists(Path.Combine(_directory, "Pump.sid")));
            // Accepting them builds and returns the review messages, one of which names the item
            // gone from the application.
            StringAssert.Contains("Gone", Tasks.BuildSid(project, objectFile, true).Single());
            // The accepted changes were saved into the project, so the next plain build has
            // nothing left to report.
            Assert.IsEmpty(Tasks.BuildSid(project, objectFile, false));
            using (var sid = new SidDocument(Path.Combine(_directory, "Pump.sid")))
            {
                Assert.AreEqual("Pump", sid.Identifier.ToString());
            }
        }

        [Test]
        public void AnOfflineSettingsFileIsWrittenSavedOpenedAndMergedIntoAProgrammingImage()
        {
            string file = Path.Combine(_directory, "Offline.wset");
            // An offline settings object for the SID's device specification and its Tuning group,
            // with no device involved.
            using (Obtanix.Automation.Settings settings = Tasks.CreateSettings("Pump Control XCP-1", Data("Pump.sid"), new[] { "Tuning" }))
            {
                settings.SetValue("Pump.Speed", (ushort)1200);
                settings.SetValue("Pump.Gain", 0.5f);
                // 4000 is out of Pump.Speed's range, so the setter throws and the stored 1200
                // stays.
                Assert.Throws<Exception>(() => settings.SetValue("Pump.Speed", (ushort)4000));
                settings.SaveToFile(file);
            }
            Assert.IsTrue(Tasks.IsSettingsBasedOnSID(file, Data("Pump.sid")));
            Assert.IsFalse(Tasks.IsSettingsBasedOnSID(file, Path.Combine(TestContext.CurrentContext.TestDirectory, "Servlink", "Data", "Pump.sid")));

            using (Obtanix.Automation.Settings settings = Tasks.OpenSettings(file, Data("Pump.sid")))
            {
                // Stands for a programming image whose identifier at address 0 is PUMP-1.0; every
                // other address gives null.
                Func<uint, string> programmingFile = address => address == 0 ? "PUMP-1.0" : null;
                var merged = new Dictionary<uint, string>();
                IEnumerator<Obtanix.Automation.Settings.AddressValuePair> pairs = settings.GetMergeEnumerator(programmingFile);
                while (pairs.MoveNext())
                {
                    merged.Add(pairs.Current.Address, BitConverter.ToString(pairs.Current.Value));
                }
                // Each entry is a SID address with its big-endian bytes: 1200 is 04-B0, 0.5 is
                // 3F-00-00-00, and the Curve never set is eight zero bytes.
                Assert.AreEqual(new Dictionary<uint, string> { { 256, "04-B0" }, { 260, "3F-00-00-00" }, { 512, "00-00-00-00-00-00-00-00" } }, merged);

                // An image with another application identifier is refused both by the check and by
                // the merge.
                Assert.IsFalse(settings.IsCompatibleProgrammingFile(address => "PUMP-2.0"));
                Assert.Throws<Exception>(() => settings.GetMergeEnumerator(address => "PUMP-2.0"));
            }
        }

        [Test]
        public void TheSpecificationOfAToolIsMade()
        {
            string tool = Path.Combine(_directory, "Pump.wtool");
            using (Stream stream = File.Create(tool))
            {
                // A tool document built from the SID, saved through a stream the using block
                // closes before the specification reads the file.
                new Obtanix.ToolKit.Tool.ToolDocument(new SidDocument(Data("Pump.sid"))).SaveTo(tool, stream);
            }
            var specification = Tasks.CreateToolSpecification(tool);
            Assert.AreEqual("ServiceTool", specification.DocumentElement.Name);
            // The device application's specification comes from the SID the tool was built from.
            Assert.AreEqual("Pump Control XCP-1", specification.SelectSingleNode("ServiceTool/OnlineView/DeviceApplication/@Specification").Value);
        }

        [Test]
        public void TheTraceLogGetsEachTraceMessage()
        {
            string log = Path.Combine(_directory, "Trace.log");
            Tasks.StartTraceLog(log);
            // StartTraceLog adds its listener last to Trace.Listeners; it is taken to be removed
            // again.
            TraceListener listener = Trace.Listeners.OfType<ToolKitDiagnosticTraceListner>().Last();
            try
            {
                Trace.WriteLine("A script's message");
            }
            finally
            {
                // Removed and disposed so later tests do not write into this log, and so the file
                // is flushed before it is read.
                Trace.Listeners.Remove(listener);
                listener.Dispose();
            }
            // Each line starts with a timestamp to the millisecond before the message.
            StringAssert.IsMatch(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} A script's message", File.ReadAllText(log));
        }
    }
}
