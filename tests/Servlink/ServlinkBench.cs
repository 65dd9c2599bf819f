// Helpers of the Servlink tests (a synchronizing object, a pseudo-terminal pair, the pump device and
// its SID): not product code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
using Obtanix.Tests.DataAccess;
using Obtanix.Tcp;

namespace Obtanix.Tests.Servlink
{
    /// <summary>
    /// The synchronizing object of the DataAccess tests, run while a test waits for the device.
    /// </summary>
    internal class Synchronizer : SyncQueue
    {
        public void WaitFor(Func<bool> done, string what)
        {
            try
            {
                Pump(null, done, 10);
            }
            catch (AssertionException)
            {
                Assert.Fail("Timed out waiting for " + what);
            }
        }
    }

    internal class PropertiesStore : INetworkPropertiesStore
    {
        private readonly Dictionary<string, INetworkProperties> _properties = new Dictionary<string, INetworkProperties>();

        public event Action NetworkPropertiesChanged;

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            INetworkProperties properties;
            return _properties.TryGetValue(networkName, out properties) ? properties : defaultProperties;
        }

        public void SaveNetworkProperties(string networkName, INetworkProperties properties) => _properties[networkName] = properties;

        public string GetLastUsedNetworkName() => null;
    }

    /// <summary>
    /// Two connected pseudo-terminals, made by socat (which the README's build needs).
    /// </summary>
    internal class PseudoTerminalPair : IDisposable
    {
        private readonly Process _socat;

        public PseudoTerminalPair()
        {
            _socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0") { UseShellExecute = false, RedirectStandardError = true });
            var ends = new List<string>();
            while (ends.Count < 2)
            {
                string line = _socat.StandardError.ReadLine();
                Assert.IsNotNull(line, "socat made no pseudo-terminals");
                Match match = Regex.Match(line, @"PTY is (\S+)");
                if (match.Success)
                {
                    ends.Add(match.Groups[1].Value);
                }
            }
            DeviceEnd = ends[0];
            ProductEnd = ends[1];
        }

        public string DeviceEnd { get; private set; }

        public string ProductEnd { get; private set; }

        public void Dispose()
        {
            if (!_socat.HasExited)
            {
                _socat.Kill();
            }
            _socat.Dispose();
        }
    }

    /// <summary>
    /// The pump: a device stand-in with its memory, passwords and symbol table, and its SID.
    /// </summary>
    internal static class Pump
    {
        public const ushort Speed = 1500;

        public static string Data(string name) => Path.Combine(TestContext.CurrentContext.TestDirectory, "Servlink", "Data", name);

        public static SidDocument Sid() => new SidDocument(Data("Pump.sid"));

        public static ParameterName Name(string name) => new ParameterName(name);

        public static ServlinkDevice Device()
        {
            var device = new ServlinkDevice(new byte[0x2000]) { PlatformId = "PUMP-CTRL" };
            device.SetIdentifier("PUMP-1.0");
            device.Passwords[1] = "oper";
            device.Passwords[2] = "service";
            device.LoadSymbols(Data("Pump.symbols"));
            SetNumber(device, 0x100, Speed);
            SetNumber(device, 0x120, 0, 50, 100);
            return device;
        }

        /// <summary>
        /// 16-bit numbers from the address on, most significant byte first.
        /// </summary>
        public static void SetNumber(ServlinkDevice device, int address, params int[] values)
        {
            foreach (int value in values)
            {
                device.Memory[address++] = (byte)(value >> 8);
                device.Memory[address++] = (byte)value;
            }
        }

        public static int Number(ServlinkDevice device, int address) => (device.Memory[address] << 8) | device.Memory[address + 1];

        /// <summary>
        /// The TCP network with the Servlink protocol, to the device at the port of this machine,
        /// as a script's IP network configures it.
        /// </summary>
        public static TcpNetwork TcpNetwork(Synchronizer sync, int port)
        {
            var servlink = new Obtanix.Servlink.Tcp.ApplicationProtocolFactory(sync);
            var network = new TcpNetwork(new PropertiesStore(), sync, new ITcpApplicationProtocolFactory[] { servlink });
            var properties = (NetworkProperties)network.Properties;
            properties.LastConnectedDeviceIdentifiers = new[] { servlink.CreateDeviceIdentifier("127.0.0.1", port) };
            properties.SelectedProtocol = servlink;
            return network;
        }

        /// <summary>
        /// Connects the network; its session gets the SID when it asks (the pump's unless
        /// given). The device of the session comes with its parameter document.
        /// </summary>
        public static Device Connect(INetwork network, Synchronizer sync, Action<ISession> sidRequested = null)
        {
            network.SessionCreated += session => session.SidRequested += sidRequested ?? (s => s.SidDocument = Sid());
            string failed = null;
            network.Connect(true, id => failed = id);
            sync.WaitFor(() => failed != null || (network.Sessions.Length == 1 && network.Sessions[0].IsConnected), "the connection");
            Assert.IsNull(failed, "the connection failed");
            Device device = network.CreateDevice(new DeviceBinding(network.Sessions[0], null));
            device.OpenParameterDocument();
            return device;
        }

        /// <summary>
        /// The value read from the device; null when the read failed. The parameter keeps a
        /// listener, as its value is dropped with the last.
        /// </summary>
        public static string Read(IUpdateValue parameter, Synchronizer sync)
        {
            bool updated = false;
            parameter.SubscribeValueUpdatedNoImmediateCallback(p => updated = true);
            parameter.UpdateValue();
            sync.WaitFor(() => updated, "a value");
            var basic = parameter as IBasicParameter;
            if (basic != null)
            {
                return basic.IsValued ? basic.ValueAsString(null, CultureInfo.InvariantCulture) : null;
            }
            var array = (IArrayParameter)parameter;
            return array.IsValued ? array.TextValue.AsString() : null;
        }

        public static bool Write(IBasicParameter parameter, string value, Synchronizer sync)
        {
            bool? written = null;
            parameter.WriteValue(new TextValue(value, CultureInfo.InvariantCulture), succeeded => written = succeeded);
            sync.WaitFor(() => written.HasValue, "a write");
            return written.Value;
        }
    }
}
