/*
 * Runs the Servlink device scenarios end to end. Each test starts a ServlinkTcpServer around a
 * fresh ServlinkDevice on a free port, connects a TcpNetwork to it through the statically imported
 * Pump helpers, and then checks the device's memory, identifier and files. Every asynchronous call
 * reports through callbacks, so each step waits on the shared Synchronizer until a flag or
 * captured value changes before it asserts. SetUp and TearDown own the server and the network. A
 * test that replaces the server, as the reconnect test does, stores the new one in _server so that
 * TearDown stops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Servlink;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
using Obtanix.Tcp;
using static Obtanix.Tests.Servlink.Pump;

namespace Obtanix.Tests.Servlink
{
    /// <summary>
    /// The jobs on a connected Servlink device (the stand-in over TCP): security log-in, saving
    /// values, a SID from its symbol table or from the device, and loading an application.
    /// </summary>
    public class ServlinkDeviceTests
    {
        /// <summary>
        /// The device the server answers for. Tests change its settings (image file, SID bytes,
        /// programming password) before connecting and read its Memory afterwards.
        /// </summary>
        private ServlinkDevice _device;
        private ServlinkTcpServer _server;
        /// <summary>
        /// Passed to the network and to the helpers, and waited on for each asynchronous result in
        /// a test.
        /// </summary>
        private Synchronizer _sync;
        private TcpNetwork _network;

        [SetUp]
        public void SetUp()
        {
            _device = Device();
            _server = new ServlinkTcpServer(_device);
            // The server starts on port 0 and the network then reads _server.Port, so it connects
            // to whatever port the server took.
            _server.Start(0);
            _sync = new Synchronizer();
            _network = TcpNetwork(_sync, _server.Port);
        }

        [TearDown]
        public void TearDown()
        {
            // The network is disposed before the server it is connected to is stopped.
            _network.Dispose();
            _server.Stop();
        }

        [Test]
        public void ADeviceLogsInAtASecurityLevelRefusesAWrongPasswordAndLogsInAgainAfterTheLinkIsBack()
        {
            Device pump = Connect(_network, _sync);
            IBasicParameter limit = pump.ParameterDocument.Parameter(Name("Pump.Limit"));
            // Before any log-in the limit cannot be written. The same parameter is checked again
            // after logging in at level 1.
            Assert.IsTrue(limit.IsWriteRestricted);

            Exception refused = null;
            // The success callback fails the test, so for the wrong password only the error path
            // is accepted, and its exception must be an UnauthorizedAccessException.
            pump.Security.LogIn("wrong", 1, s => Assert.Fail("logged in"), (s, e) => refused = e);
            _sync.WaitFor(() => refused != null, "the refusal");
            Assert.IsInstanceOf<UnauthorizedAccessException>(refused);
            Assert.IsFalse(pump.Session.IsLoggedIn);

            bool loggedIn = false;
            pump.Security.LogIn("oper", 1, s => loggedIn = true, (s, e) => Assert.Fail(e.Message));
            _sync.WaitFor(() => loggedIn, "the log-in");
            Assert.IsTrue(pump.Session.IsLoggedIn);
            // Level 1 is granted and level 2 is not, so the session is authorized at the level
            // asked for in LogIn and not above it.
            Assert.IsTrue(pump.Session.AuthorizedAt(1));
            Assert.IsFalse(pump.Session.AuthorizedAt(2));
            Assert.IsFalse(limit.IsWriteRestricted);
            Assert.IsTrue(Write(limit, "40", _sync));
            // The limit lives at 0x104 in device memory, so the text "40" written through the
            // parameter must arrive there as the number 40.
            Assert.AreEqual(40, Number(_device, 0x104));

            // The device goes away and comes back on the same port: the session reconnects and
            // the device logs in again.
            int port = _server.Port;
            // Stopping the server must clear IsLoggedIn as well as IsConnected, which is why the
            // later log-in is a fresh one.
            _server.Stop();
            _sync.WaitFor(() => !pump.Session.IsConnected, "the lost link");
            Assert.IsFalse(pump.Session.IsLoggedIn);
            // The new server uses the saved port and the same device object, so memory written
            // earlier is still in place.
            _server = new ServlinkTcpServer(_device);
            _server.Start(port);
            _sync.WaitFor(() => pump.Session.IsConnected && pump.Session.IsLoggedIn, "the log-in again");
            // Reading a value proves the restored session really talks to the device, not only
            // that its flags are set.
            Assert.AreEqual("1500", Read(pump.ParameterDocument.Parameter(Name("Pump.Speed")), _sync));
        }

        [Test]
        public void SavedValuesGoToTheDeviceImage()
        {
            // GetTempFileName creates an empty file, and the device writes its image there when
            // the document is saved.
            string image = Path.GetTempFileName();
            try
            {
                _device.ImageFile = image;
                IParameterDocument document = Connect(_network, _sync).ParameterDocument;
                Assert.IsTrue(Write(document.Parameter(Name("Pump.Speed")), "2100", _sync));
                string failure = null;
                bool saved = false;
                // Save reports through two callbacks. The wait ends on either one, and a non-null
                // failure fails the test.
                document.Save(() => saved = true, f => failure = f, _sync);
                _sync.WaitFor(() => saved || failure != null, "the save");
                Assert.IsNull(failure);
                byte[] stored = File.ReadAllBytes(image);
                // The image is laid out by memory address. Speed sits at 0x100 as a big-endian
                // 16-bit value, so 2100 (0x0834) is rebuilt as (0x08 << 8) | 0x34.
                Assert.AreEqual(2100, (stored[0x100] << 8) | stored[0x101]);
            }
            finally
            {
                // The temporary image is removed even when an assertion fails.
                File.Delete(image);
            }
        }

        /// <summary>
        /// What the SID builder reads from the device (its wizard builds the project and SID from it,
        /// tests/SidBuilder).
        /// </summary>
        [Test]
        public void TheDeviceSymbolTableGivesEachVariableItsTypeAddressAndAccess()
        {
            // The cast reaches the Servlink session type, which carries IsSymbolTableSupported and
            // is what CreateSidFromSymbolTable takes.
            var session = (Obtanix.Servlink.ISession)Connect(_network, _sync).Session;
            Assert.IsTrue(session.IsSymbolTableSupported);
            ISidDocument sid = null;
            List<string> warnings = null;
            var progress = new List<int>();
            // The progress callback records each count and returns false every time. The single
            // recorded entry, 6, means the table arrived in one report.
            ServlinkSidDocument.CreateSidFromSymbolTable(session, (total, count) => { progress.Add(count); return false; },
                (document, w) => { sid = document; warnings = w; }, error => Assert.Fail(error));
            _sync.WaitFor(() => sid != null, "the symbol table");
            Assert.AreEqual(new[] { 6 }, progress);
            Assert.AreEqual(new ApplicationIdentifier("PUMP-1.0"), sid.Identifier);
            // Of the variables the device lists, the timer has no matching type in the SID
            // builder, which gives exactly one warning.
            Assert.AreEqual(1, warnings.Count, "the timer has no type of the SID builder");
            var ratio = (ParameterDescriptor)sid.ParameterDescriptors[Name("Pump.Ratio")];
            Assert.IsInstanceOf<FloatDescriptor>(ratio.DataTypeDescriptor);
            // Both the address and the type come from the device's table: Ratio is at 0x108 and is
            // typed float.
            Assert.AreEqual(0x108u, ratio.Address);
            Assert.AreEqual(AccessType.ReadOnly, ((ParameterDescriptor)sid.ParameterDescriptors[Name("Pump.Pressure")]).Access);
        }

        [Test]
        public void ASessionTakesTheSidTheDeviceHolds()
        {
            // The device is given the bytes of a SID file so that the session can fetch them from
            // it.
            _device.Sid = File.ReadAllBytes(Data("Pump.sid"));
            string failure = null;
            // The third argument to Connect is given the session. There, GetSidFromDevice must
            // return true, and its failure callback must stay unset.
            Device pump = Connect(_network, _sync, s => Assert.IsTrue(s.GetSidFromDevice(null, f => failure = f)));
            Assert.IsNull(failure);
            Assert.AreEqual(new ApplicationIdentifier("PUMP-1.0"), pump.Session.SidDocument.Identifier);
            // The parameter document is built from the fetched SID, so Pump.Speed resolves and
            // reads its 1500.
            Assert.AreEqual("1500", Read(pump.ParameterDocument.Parameter(Name("Pump.Speed")), _sync));
        }

        [Test]
        public void AnScpFileLoadsIntoTheDeviceAfterTheProgrammingPasswordIsGiven()
        {
            // Loading needs this password. One of the log-in callbacks below answers with a
            // different one first.
            _device.ProgrammingPassword = "flash";
            Device pump = Connect(_network, _sync);
            var firmware = new ScpFirmware(Data("Pump.scp"));
            bool finished = false;
            string failure = null;
            var loader = new FirmwareLoader(() => finished = true, f => failure = f);
            // The file is checked against the loader and then against the connected device before
            // StartLoading. matched is asserted right after the call, so GetPlatformId calls back
            // before it returns.
            Assert.IsTrue(loader.IsCompatible(firmware));
            bool matched = false;
            loader.GetPlatformId(firmware, _network, pump.Session, () => matched = true, () => Assert.Fail("the platform differs"));
            Assert.IsTrue(matched);

            // As the firmware update procedure drives it, with a wrong password first.
            var seeds = new List<string>();
            var written = new List<int>();
            // Both log-in callbacks record the seed they are given. One answers with a wrong
            // password and the other with the programming password, and the load succeeds only
            // once the right one is given, so the device sends its seed twice.
            loader.StartLoading(null,
                (seed, session) => { seeds.Add(Encoding.ASCII.GetString(seed)); loader.ContinueLoadWithSecurityLogin("wrong"); },
                (seed, session) => { seeds.Add(Encoding.ASCII.GetString(seed)); loader.ContinueLoadWithSecurityLogin("flash"); },
                written.Add, null);
            _sync.WaitFor(() => finished || failure != null, "the load");
            Assert.IsNull(failure);
            Assert.AreEqual(new[] { ServlinkDevice.ProgrammingSeed, ServlinkDevice.ProgrammingSeed }, seeds);
            // The last progress count equals the file's total application bytes, so the whole
            // image was written.
            Assert.AreEqual(firmware.TotalApplicationBytes, written.Last());
            Assert.AreEqual("PUMP-2.0", _device.Identifier);
            // After the load, the identifier and the memory at 0x100 hold the values from the new
            // application.
            Assert.AreEqual(0x1234, Number(_device, 0x100));
            Assert.AreEqual(0xFF, _device.Memory[0x102], "erased");
            // The byte at 0x1000 + 527 is expected to be 527 × 7 kept to its low byte: 3689 & 0xFF
            // = 105.
            Assert.AreEqual((527 * 7) & 0xFF, _device.Memory[0x1000 + 527]);
            // When the load finishes, the network keeps no session open.
            Assert.AreEqual(0, _network.Sessions.Length);
        }
    }
}
