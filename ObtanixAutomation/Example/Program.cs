// A short script of the Automation library: it opens an IP network and an XCP session from a SID,
// reads and writes a value, and saves the device's settings to a file, printing what each call
// returned. The device is the XCP device stand-in (stubs/XcpDevice), started beforehand on a
// loopback port and given with --port (see the README).
using System;
using System.IO;

namespace Obtanix.Automation.Example
{
    public static class Program
    {
        private const string Usage = "usage: mono AutomationExample.exe --port <XCP stand-in's port> [--sid <file>] [--out <settings file>]";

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

            if (port <= 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            try
            {
                using (IpNetwork network = Tasks.CreateIpNetwork())
                {
                    Console.WriteLine("CreateIpNetwork: " + network.GetType().FullName);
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
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.Message);
                return 1;
            }
        }
    }
}
