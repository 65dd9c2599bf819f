// Stand-in for a Servlink control device: the command line that starts it. See ServlinkDevice.cs for
// what it answers and Usage below for its options.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Obtanix.Stubs
{
	public static class Program
	{
		private const string Usage =
			"Stand-in for a Servlink control device over TCP (127.0.0.1 only) and/or a serial line.\n" +
			"usage: mono ServlinkDevice.exe [--port <n>] [--serial <device> [--baud <n>]] [--image <file>] [--size <bytes>]\n" +
			"         [--id <identifier>] [--id-address <addr>] [--platform <text>] [--little-endian] [--handle-format 1|2]\n" +
			"         [--symbols <file>] [--password <level>=<password>]... [--program-password <password>] [--sid <file>]\n" +
			"  --port        TCP port (0: any free port; the one taken is printed)\n" +
			"  --serial      serial port or pseudo-terminal (e.g. one end of socat -d -d pty,raw,echo=0 pty,raw,echo=0)\n" +
			"  --baud        serial baud rate (default 115200; a pseudo-terminal has none)\n" +
			"  --image       memory image loaded at address 0 (else zeroed memory); SaveValues writes it back\n" +
			"  --size        memory size in bytes, at least the image's (default 65536)\n" +
			"  --id          application (SID) identifier, written as ASCII + 0x00 at the identifier address\n" +
			"  --id-address  identifier address (default 0)\n" +
			"  --platform    platform identifier, as firmware files name it\n" +
			"  --little-endian  values least significant byte first (default most significant first)\n" +
			"  --handle-format  how handles give addresses, as the SID builder makes them (default 2)\n" +
			"  --symbols     symbol table: one line per variable, \"<name> <type> <address> ro|rw [<bytes>]\";\n" +
			"                types boolean int8 uint8 int16 uint16 int32 uint32 float fixed8x8 fixed16x16 timer,\n" +
			"                and string with its byte count; '#' starts a comment\n" +
			"  --password    the password of a security level (1 to 255)\n" +
			"  --program-password  the password programming asks for (default: none asked)\n" +
			"  --sid         the SID file the device holds\n" +
			"Prints \"ServlinkDevice listening on 127.0.0.1:<port>\" and/or \"ServlinkDevice on <device>\" when ready.";

		public static int Main(string[] args)
		{
			int port = -1, size = 65536, baudRate = 115200, handleFormat = 2;
			uint identifierAddress = 0;
			string image = null, identifier = null, serial = null, symbols = null, sid = null, platform = "", programmingPassword = null;
			bool isLittleEndian = false;
			var passwords = new System.Collections.Generic.Dictionary<int, string>();
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--port": port = (int)ParseNumber(args[++i]); break;
						case "--serial": serial = args[++i]; break;
						case "--baud": baudRate = (int)ParseNumber(args[++i]); break;
						case "--image": image = args[++i]; break;
						case "--size": size = (int)ParseNumber(args[++i]); break;
						case "--id": identifier = args[++i]; break;
						case "--id-address": identifierAddress = ParseNumber(args[++i]); break;
						case "--platform": platform = args[++i]; break;
						case "--little-endian": isLittleEndian = true; break;
						case "--handle-format": handleFormat = (int)ParseNumber(args[++i]); break;
						case "--symbols": symbols = args[++i]; break;
						case "--password":
						{
							string[] levelAndPassword = args[++i].Split(new[] { '=' }, 2);
							passwords[(int)ParseNumber(levelAndPassword[0])] = levelAndPassword[1];
							break;
						}
						case "--program-password": programmingPassword = args[++i]; break;
						case "--sid": sid = args[++i]; break;
						default: throw new ArgumentException("Unknown option " + args[i]);
					}
				}
				if ((port < 0 || port > 65535) && serial == null)
					throw new ArgumentException("--port or --serial is required.");
				if (handleFormat != 1 && handleFormat != 2)
					throw new ArgumentException("--handle-format is 1 or 2.");

				byte[] content = image == null ? new byte[0] : File.ReadAllBytes(image);
				var memory = new byte[Math.Max(size, content.Length)];
				Array.Copy(content, memory, content.Length);
				var device = new ServlinkDevice(memory)
				{
					IdentifierAddress = identifierAddress,
					PlatformId = platform,
					IsLittleEndian = isLittleEndian,
					HandleFormat = handleFormat,
					ProgrammingPassword = programmingPassword,
					Sid = sid == null ? null : File.ReadAllBytes(sid),
					ImageFile = image,
				};
				foreach (var password in passwords)
					device.Passwords[password.Key] = password.Value;
				if (symbols != null)
					device.LoadSymbols(symbols);
				if (identifier != null)
					device.SetIdentifier(identifier);
				if (port >= 0)
				{
					var server = new ServlinkTcpServer(device);
					server.Start(port);
					Console.WriteLine("ServlinkDevice listening on 127.0.0.1:" + server.Port);
				}
				if (serial != null)
				{
					new ServlinkSerialLine(serial, baudRate).Start(device);
					Console.WriteLine("ServlinkDevice on " + serial);
				}
				Console.Out.Flush();
			}
			catch (Exception e)
			{
				if (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException)
				{
					Console.Error.WriteLine(e is IndexOutOfRangeException ? "An option lacks its value." : e.Message);
					Console.Error.WriteLine(Usage);
					return 2;
				}
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		internal static uint ParseNumber(string text)
		{
			return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
				? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
				: uint.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
