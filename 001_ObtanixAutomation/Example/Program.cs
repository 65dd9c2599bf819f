// A short script of the Automation library: it opens an IP network and an XCP session from a SID,
// reads and writes a value, and saves the device's settings to a file, printing what each call
// returned. The XCP device is the stand-in (stubs/XcpDevice): started here on a free loopback
// port, or one already listening on the port given.
using System;
using System.IO;
using Obtanix.Stubs;

namespace Obtanix.Automation.Example
{
    public static class Program
    {
        private const string Usage = "usage: mono AutomationExample.exe [--port <XCP stand-in's port>] [--sid <file>] [--out <settings file>]";

        [STAThread]
        public static int Main(string[] args)
        {
            int port = 0;
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string sidPath = Path.Combine(directory, "Pump.sid");
            string settingsPath = Path.Combine(Path.GetTempPath(), "Pump.wset");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--sid": sidPath = args[i + 1]; break;
                    case "--out": settingsPath = args[i + 1]; break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }

            XcpTcpServer server = null;
            if (port == 0)
            {
                // The device's memory: Pump.Speed 1500 at 256, Pump.Gain 2.5 at 260, its identifier at 0.
                var memory = new byte[4096];
                memory[256] = 0x05; memory[257] = 0xDC;
                memory[260] = 0x40; memory[261] = 0x20;
                server = new XcpTcpServer(new XcpDevice(memory, 0, "PUMP-1.0", "PUMP-CTRL-A", false, 8, false));
                server.Start(0);
                port = server.Port;
                Console.WriteLine("XCP device stand-in on 127.0.0.1:" + port);
            }

            try
            {
                using (IpNetwork network = Tasks.CreateIpNetwork())
                using (Session session = network.CreateXcpTcpSession("127.0.0.1", port, sidPath))
                {
                    Console.WriteLine("CreateXcpTcpSession: application " + session.ApplicationIdentifier);

                    Value[] values = session.ReadValues(new[] { "Pump.Speed", "Pump.Gain" });
                    Console.WriteLine("ReadValues: Pump.Speed = " + values[0] + ", Pump.Gain = " + values[1]);

                    string[] errors = session.WriteValues(new[] { "Pump.Speed" }, new[] { "1750" });
                    Console.WriteLine("WriteValues: Pump.Speed = 1750 -> " + (errors[0] == string.Empty ? "written" : errors[0]));

                    Console.WriteLine("ReadValues: Pump.Speed = " + session.ReadValues(new[] { "Pump.Speed" })[0]);

                    session.SaveSettings(settingsPath, new string[0], "Saved by the Automation example");
                    Console.WriteLine("SaveSettings: " + settingsPath + " (" + new FileInfo(settingsPath).Length + " bytes)");
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.Message);
                return 1;
            }
            finally
            {
                if (server != null)
                {
                    server.Stop();
                }
            }
        }
    }
}
