/*
 * Exercises the Servlink transports and their framing. The tests cover a serial network over a
 * pseudo-terminal pair with a ServlinkSerialLine answering as the device, a TcpNetwork against a
 * ServlinkTcpServer, a TCP listener that never answers, and the Frame decoder on its own. The link
 * tests follow the same course: start the device side, connect through the Pump helpers, read and
 * write parameters, then check the bytes in the device's Memory. One test also checks that a
 * failed serial connect leaves nothing behind that could take replies meant for a later TCP
 * connection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Servlink.Serial;
using Obtanix.Sid;
using Obtanix.Stubs;
using Obtanix.Tcp;
using static Obtanix.Tests.Servlink.Pump;

namespace Obtanix.Tests.Servlink
{
    /// <summary>
    /// The ToolKit's Servlink networks against the device stand-in: over a serial line (a
    /// pseudo-terminal pair) and over TCP; the link's framing and its loss.
    /// </summary>
    public class ServlinkNetworkTests
    {
        [Test]
        public void TheSerialNetworkReadsAndWritesTheDeviceOverAPseudoTerminal()
        {
            using (var pair = new PseudoTerminalPair())
            {
                ServlinkDevice device = Device();
                // The line serves the device on the pair's device end, and the network below opens
                // the product end.
                var line = new ServlinkSerialLine(pair.DeviceEnd, 0);
                line.Start(device);
                var sync = new Synchronizer();
                // The shared serial client is closed in the finally block together with the line,
                // whatever the outcome.
                SharedSerialClient client = SharedSerialHostActivation.ActivateHostSync(sync);
                try
                {
                    var network = new ServlinkSerialNetwork(new PropertiesStore(), client, pair.ProductEnd);
                    ((ServlinkSerialNetwork.NetworkProperties)network.Properties).BaudRateMode = BaudRateMode.AutoDetection;
                    IParameterDocument document = Connect(network, sync).ParameterDocument;

                    IBasicParameter speed = document.Parameter(Name("Pump.Speed"));
                    Assert.AreEqual("1500", Read(speed, sync));
                    Assert.IsTrue(Write(speed, "1750", sync));
                    // The value 1750 at 0x100 shows the write reached the device's speed variable.
                    Assert.AreEqual(1750, Number(device, 0x100));

                    IArrayParameter axis = document.GetArrayParameter(Name("Pump.Axis"));
                    // The array reads as its element values joined by spaces.
                    Assert.AreEqual("0 50 100", Read(axis, sync));
                    bool? written = null;
                    // Elements are two bytes apart from 0x120, so writing from index 1 fills 0x122
                    // and 0x124, while element 0 at 0x120 keeps its 0.
                    axis.WriteValues(1, new[] { new TextValue("60", CultureInfo.InvariantCulture), new TextValue("120", CultureInfo.InvariantCulture) }, ok => written = ok);
                    // The wait only needs the callback to have come. Device memory is what gets
                    // asserted.
                    sync.WaitFor(() => written.HasValue, "the array write");
                    Assert.AreEqual(new[] { 0, 60, 120 }, new[] { Number(device, 0x120), Number(device, 0x122), Number(device, 0x124) });
                    // The network is disposed inside try, so the client and the line close only
                    // after the network has stopped using them.
                    network.Dispose();
                }
                finally
                {
                    client.Close();
                    line.Close();
                }
            }
        }

        [Test]
        public void TheTcpNetworkReadsAndWritesTheDeviceWithTheServlinkProtocol()
        {
            ServlinkDevice device = Device();
            var server = new ServlinkTcpServer(device);
            // The server runs on a free port and is stopped after the using block has disposed the
            // network.
            server.Start(0);
            var sync = new Synchronizer();
            using (TcpNetwork network = TcpNetwork(sync, server.Port))
            {
                IParameterDocument document = Connect(network, sync).ParameterDocument;
                IBasicParameter label = document.Parameter(Name("Pump.Label"));
                Assert.IsTrue(Write(label, "P-7", sync));
                Assert.AreEqual("P-7", Read(label, sync));
                // The label's characters start at 0x110, so '7', the third character of "P-7",
                // lands at 0x112.
                Assert.AreEqual((byte)'7', device.Memory[0x112]);

                // Pressure's handle gives no write access; the device refuses the write.
                IBasicParameter pressure = document.Parameter(Name("Pump.Pressure"));
                // The raw write goes straight to the session, so it is the device, not the
                // parameter layer, that refuses it.
                var session = (Obtanix.Servlink.Session)network.Sessions[0];
                var write = new Message(Command.Write, null);
                // The arguments are the handle as 32 bits, then the 16-bit values 0 and 7.
                write.Arguments.WriteUInt32(pressure.Descriptor.CommunicationProperties.ServlinkHandle.Value);
                write.Arguments.WriteUInt16(0);
                write.Arguments.WriteUInt16(7);
                Reply reply = null;
                // The refusal comes back as the reply's status rather than as a thrown error.
                session.Execute(write, 1, r => reply = r);
                sync.WaitFor(() => reply != null, "the refusal");
                Assert.AreEqual(ReplyStatus.ReadOnly, reply.Status);
            }
            server.Stop();
        }

        [Test]
        public void ASerialLineWithNoDeviceLeavesNoReaderToTakeTheRepliesOfTheNextConnection()
        {
            var sync = new Synchronizer();
            using (var pair = new PseudoTerminalPair())
            {
                SharedSerialClient client = SharedSerialHostActivation.ActivateHostSync(sync);
                // Listening first, so that the product's socket is the next to take a descriptor let go.
                var server = new ServlinkTcpServer(Device());
                server.Start(0);
                try
                {
                    // Each baud rate tried opens and closes the line, its reader waiting for bytes.
                    using (var serial = new ServlinkSerialNetwork(new PropertiesStore(), client, pair.ProductEnd))
                    {
                        ((ServlinkSerialNetwork.NetworkProperties)serial.Properties).BaudRateMode = BaudRateMode.AutoDetection;
                        string failed = null;
                        // With auto-detection, every rate is tried against a pair end that nothing
                        // answers on. Failure is reported by calling back with an identifier.
                        serial.Connect(true, id => failed = id);
                        sync.WaitFor(() => failed != null, "the serial failure");
                    }
                    using (TcpNetwork network = TcpNetwork(sync, server.Port))
                    {
                        IBasicParameter speed = Connect(network, sync).ParameterDocument.Parameter(Name("Pump.Speed"));
                        // Forty rounds of write and read, each after a forced collection, give any
                        // leftover serial reader many chances to take a reply meant for the TCP
                        // session.
                        for (int value = 0; value < 40; value++)
                        {
                            // A collection stops the threads, and restarts the reads they were blocked in.
                            GC.Collect();
                            Assert.IsTrue(Write(speed, value.ToString(CultureInfo.InvariantCulture), sync));
                            Assert.AreEqual(value.ToString(CultureInfo.InvariantCulture), Read(speed, sync));
                        }
                        // The statistics end with the count of unanswered requests, and zero means
                        // no reply was lost to another reader.
                        StringAssert.EndsWith("unanswered: 0", network.CommunicationStatistics);
                    }
                }
                finally
                {
                    server.Stop();
                    client.Close();
                }
            }
        }

        [Test]
        public void ADeviceThatDoesNotAnswerFailsTheConnection()
        {
            // This listener accepts the connection but never sends anything back.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var sync = new Synchronizer();
            using (TcpNetwork network = TcpNetwork(sync, ((IPEndPoint)silent.LocalEndpoint).Port))
            {
                string failed = null;
                network.Connect(true, id => failed = id);
                sync.WaitFor(() => failed != null, "the failure");
                Assert.AreEqual("127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port, failed);
                Assert.AreEqual(0, network.Sessions.Length);
            }
            silent.Stop();
        }

        [Test]
        public void AFrameFoundAfterNoiseAndADamagedFrameIsTheOnlyOneTaken()
        {
            // Changing byte 4 damages the encoded frame, so it must be rejected.
            byte[] damaged = Frame.Encode(new byte[] { 1, 2, 3 });
            damaged[4]++;
            // The good payload contains 0xA5, the same value as a noise byte above, and it must
            // still be taken whole.
            byte[] good = Frame.Encode(new byte[] { 7, 0xA5, 9 });
            // Add returns the payloads completed so far. Bytes are kept between calls, so a frame
            // can be split across two Adds.
            var frame = new Frame();
            Assert.AreEqual(0, frame.Add(new byte[] { 0x00, 0xA5, 0xFF, 0xFF }, 4).Count, "a length past the largest frame is noise");
            Assert.AreEqual(0, frame.Add(damaged, damaged.Length).Count);
            Assert.AreEqual(0, frame.Add(good, 3).Count, "half a frame waits for the rest");
            // The remaining bytes complete the good frame, and only this call yields a payload.
            var payloads = frame.Add(good.Skip(3).ToArray(), good.Length - 3);
            Assert.AreEqual(1, payloads.Count);
            Assert.AreEqual(new byte[] { 7, 0xA5, 9 }, payloads[0]);
        }
    }
}
