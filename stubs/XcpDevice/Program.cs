// Stand-in for an XCP control device: the command line that starts it. See XcpDevice.cs for what it
// answers and Usage below for its options.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Obtanix.Stubs
{
	public static class Program
	{
		private const string Usage =
			"Stand-in for an XCP control device over TCP (listens on 127.0.0.1 only).\n" +
			"usage: mono XcpDevice.exe --port <n> [--image <file>] [--size <bytes>] [--id <identifier>]\n" +
			"         [--id-address <addr>] [--platform <text>] [--locked] [--little-endian] [--max-cto <n>]\n" +
			"  --port        TCP port (0: any free port; the one taken is printed)\n" +
			"  --image       memory image loaded at address 0 (else zeroed memory)\n" +
			"  --size        memory size in bytes, at least the image's (default 65536)\n" +
			"  --id          application (SID) identifier, written as ASCII + 0x00 at the identifier address\n" +
			"  --id-address  identifier address (default 0); GET_ID types 0 and 1 give the text there\n" +
			"  --platform    platform identifier, GET_ID type 0x80 (read-only, at 0xFFFFFF00)\n" +
			"  --locked      CAL/PAG and PGM need GET_SEED/UNLOCK after each CONNECT;\n" +
			"                the key is the 8-byte seed with each byte XOR 0x5A\n" +
			"  --little-endian  Intel byte order (default Motorola, big-endian)\n" +
			"  --max-cto     MAX_CTO and MAX_DTO, 8 to 255 (default 8)\n" +
			"Prints \"XcpDevice listening on 127.0.0.1:<port>\" when ready.";

		public static int Main(string[] args)
		{
			int port = -1, size = 65536, maxCto = 8;
			uint identifierAddress = 0;
			string image = null, identifier = null, platform = "";
			bool locked = false, isLittleEndian = false;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--port": port = (int)ParseNumber(args[++i]); break;
						case "--image": image = args[++i]; break;
						case "--size": size = (int)ParseNumber(args[++i]); break;
						case "--id": identifier = args[++i]; break;
						case "--id-address": identifierAddress = ParseNumber(args[++i]); break;
						case "--platform": platform = args[++i]; break;
						case "--locked": locked = true; break;
						case "--little-endian": isLittleEndian = true; break;
						case "--max-cto": maxCto = (int)ParseNumber(args[++i]); break;
						default: throw new ArgumentException("Unknown option " + args[i]);
					}
				}
				if (port < 0 || port > 65535)
					throw new ArgumentException("--port is required.");

				byte[] content = image == null ? new byte[0] : File.ReadAllBytes(image);
				var memory = new byte[Math.Max(size, content.Length)];
				Array.Copy(content, memory, content.Length);
				var server = new XcpTcpServer(new XcpDevice(memory, identifierAddress, identifier, platform, isLittleEndian, maxCto, locked));
				server.Start(port);
				Console.WriteLine("XcpDevice listening on 127.0.0.1:" + server.Port);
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

		private static uint ParseNumber(string text)
		{
			return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
				? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
				: uint.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
