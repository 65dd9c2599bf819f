// Stand-in for a Servlink control device (a host the product talks to, not part of the product). It
// answers the Servlink requests of ObtanixServlink from a memory image, one request at a time;
// the links (ServlinkLinks.cs: TCP and a serial line) only frame them.
//
// Requests and replies: sequence, command, arguments / sequence, command, status, results; numbers
// big-endian, a text as its length byte and UTF-8 bytes. Commands: 01 Identify, 02 Read, 03 Write,
// 04 LogIn, 05 SaveValues, 06 ReadSymbols, 07 ReadSid, 10 ProgramRequest, 11 ProgramLogIn,
// 12 Erase, 13 Program, 14 ProgramEnd. Statuses: 0 ok, 1 unknown command, 2 bad request,
// 3 out of range, 4 read only, 5 denied, 6 not supported.
//
// Memory: the given size at addresses 0..size-1 (zeroed, or loaded from an image file at address 0).
// Values are kept in the device's byte order (big-endian unless told otherwise), which Identify
// reports. The application identifier is the text at the identifier address up to the first 0x00 or
// 0xFF byte, so programming a new application there gives the device a new identifier.
//
// Handles: the parameter's address and its access, as the SID builder makes them. Format 2 (the
// default): the address in bits 0-23, write access in bit 31. Format 1: the address in bits 0-15,
// access in bits 24-31 (2 tuneable, writable; 1 monitor, read only). A write at a handle without write
// access is refused (read only); an address outside memory is out of range.
//
// Security: each level has a password; LogIn carries the level and the password's authorization
// code (the Java string hash code) and is granted or denied. Level 0 logs out. Identify logs out.
// Programming: ProgramRequest answers a seed naming the password asked for ("Programming"), or an
// empty one when no programming password is set; Erase and Program are refused until ProgramLogIn
// gave that password's code. Erase fills with 0xFF. ProgramEnd starts the new application (the
// identifier is read again) and logs out.
//
// SaveValues writes the memory back to the image file, when there is one. ReadSymbols lists the
// symbol table (see Program.cs for its file); ReadSid gives the SID file, when there is one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.Stubs
{
	public class ServlinkDevice
	{
		public const string ProgrammingSeed = "Programming";
		private const int MaximumResults = 900;

		private const byte Identify = 0x01, Read = 0x02, Write = 0x03, LogIn = 0x04, SaveValues = 0x05, ReadSymbols = 0x06,
			ReadSid = 0x07, ProgramRequest = 0x10, ProgramLogIn = 0x11, Erase = 0x12, Program = 0x13, ProgramEnd = 0x14;

		private const byte Ok = 0, UnknownCommand = 1, BadRequest = 2, OutOfRange = 3, ReadOnly = 4, Denied = 5, NotSupported = 6;

		/// <summary>
		/// Servlink type codes by the names the symbol file gives, with their byte counts (0: given
		/// in the file).
		/// </summary>
		public static readonly Dictionary<string, KeyValuePair<byte, int>> Types = new Dictionary<string, KeyValuePair<byte, int>>
		{
			{ "boolean", Type(1, 1) }, { "int8", Type(2, 1) }, { "uint8", Type(130, 1) }, { "int16", Type(3, 2) }, { "uint16", Type(131, 2) },
			{ "int32", Type(4, 4) }, { "uint32", Type(132, 4) }, { "float", Type(32, 4) }, { "fixed16x16", Type(48, 4) }, { "fixed8x8", Type(50, 2) },
			{ "timer", Type(66, 4) }, { "string", Type(80, 0) },
		};

		private readonly byte[] _memory;
		private readonly object _lock = new object();
		private int _level;
		private bool _programming;
		private bool _programmingUnlocked;

		public ServlinkDevice(byte[] memory)
		{
			_memory = memory;
			HandleFormat = 2;
			PlatformId = string.Empty;
			Symbols = new List<Symbol>();
			Passwords = new Dictionary<int, string>();
		}

		public class Symbol
		{
			public string Name;
			public uint Address;
			public byte TypeCode;
			public int ByteCount;
			public bool IsWritable;
		}

		public byte[] Memory { get { return _memory; } }
		public uint IdentifierAddress { get; set; }
		public string PlatformId { get; set; }
		public bool IsLittleEndian { get; set; }
		public int HandleFormat { get; set; }
		public List<Symbol> Symbols { get; private set; }
		public Dictionary<int, string> Passwords { get; private set; }
		public string ProgrammingPassword { get; set; }
		public byte[] Sid { get; set; }
		public string ImageFile { get; set; }
		public int SaveCount { get; private set; }

		/// <summary>
		/// Writes the identifier as ASCII + 0x00 at the identifier address.
		/// </summary>
		public void SetIdentifier(string identifier)
		{
			byte[] text = Encoding.ASCII.GetBytes(identifier + "\0");
			if ((long)IdentifierAddress + text.Length > _memory.Length)
				throw new ArgumentException("The identifier does not fit in memory at its address.");
			Array.Copy(text, 0, _memory, IdentifierAddress, text.Length);
		}

		public string Identifier
		{
			get
			{
				int end = (int)IdentifierAddress;
				while (end < _memory.Length && end - IdentifierAddress < 255 && _memory[end] != 0 && _memory[end] != 0xFF)
					end++;
				return Encoding.ASCII.GetString(_memory, (int)IdentifierAddress, end - (int)IdentifierAddress);
			}
		}

		/// <summary>
		/// Reads a symbol file: one line per variable, "name type address ro|rw [bytes]" (the byte
		/// count for strings); '#' starts a comment.
		/// </summary>
		public void LoadSymbols(string path)
		{
			foreach (string line in File.ReadAllLines(path))
			{
				string[] fields = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 0)
					continue;
				KeyValuePair<byte, int> type;
				if (fields.Length < 4 || !Types.TryGetValue(fields[1], out type) || (fields[3] != "ro" && fields[3] != "rw"))
					throw new FormatException("Invalid symbol: " + line);
				Symbols.Add(new Symbol
				{
					Name = fields[0],
					TypeCode = type.Key,
					Address = Obtanix.Stubs.Program.ParseNumber(fields[2]),
					IsWritable = fields[3] == "rw",
					ByteCount = type.Value != 0 ? type.Value : (int)Obtanix.Stubs.Program.ParseNumber(fields[4]),
				});
			}
		}

		/// <summary>
		/// The Java string hash code of the password, as the product sends it.
		/// </summary>
		public static int AuthorizationCode(string password)
		{
			int code = 0;
			foreach (char c in password)
				code = unchecked(31 * code + c);
			return code;
		}

		/// <summary>
		/// Answers one request payload; null for one too short to answer.
		/// </summary>
		public byte[] Handle(byte[] request)
		{
			if (request.Length < 2)
				return null;
			var reply = new List<byte> { request[0], request[1], Ok };
			lock (_lock)
			{
				try
				{
					reply.AddRange(Answer(request[1], new Arguments(request)));
				}
				catch (RefusedException refused)
				{
					reply[2] = refused.Status;
				}
				catch (IndexOutOfRangeException)
				{
					reply[2] = BadRequest;
				}
			}
			return reply.ToArray();
		}

		private IEnumerable<byte> Answer(byte command, Arguments arguments)
		{
			var results = new List<byte>();
			switch (command)
			{
				case Identify:
					_level = 0;
					_programming = false;
					AddText(results, Identifier);
					AddText(results, PlatformId);
					results.Add((byte)((IsLittleEndian ? 1 : 0) | (Symbols.Count > 0 ? 2 : 0) | (Sid != null ? 4 : 0)));
					break;
				case Read:
				{
					uint address = Address(arguments.Number(4)) + arguments.Number(2);
					int count = (int)arguments.Number(2);
					CheckRange(address, count);
					for (int i = 0; i < count; i++)
						results.Add(_memory[address + i]);
					break;
				}
				case Write:
				{
					uint handle = arguments.Number(4);
					uint address = Address(handle) + arguments.Number(2);
					byte[] bytes = arguments.Rest();
					if (!IsWritable(handle))
						throw new RefusedException(ReadOnly);
					CheckRange(address, bytes.Length);
					Array.Copy(bytes, 0, _memory, address, bytes.Length);
					break;
				}
				case LogIn:
				{
					int level = (int)arguments.Number(1);
					int code = (int)arguments.Number(4);
					string password;
					if (level != 0 && !(Passwords.TryGetValue(level, out password) && AuthorizationCode(password) == code))
						throw new RefusedException(Denied);
					_level = level;
					results.Add((byte)_level);
					break;
				}
				case SaveValues:
					SaveCount++;
					if (ImageFile != null)
						File.WriteAllBytes(ImageFile, _memory);
					break;
				case ReadSymbols:
					AnswerReadSymbols((int)arguments.Number(2), results);
					break;
				case ReadSid:
				{
					if (Sid == null)
						throw new RefusedException(NotSupported);
					int offset = (int)Math.Min(arguments.Number(4), (uint)Sid.Length);
					AddNumber(results, (uint)Sid.Length, 4);
					for (int i = offset; i < Sid.Length && i < offset + MaximumResults; i++)
						results.Add(Sid[i]);
					break;
				}
				case ProgramRequest:
					_programming = true;
					_programmingUnlocked = ProgrammingPassword == null;
					if (!_programmingUnlocked)
						results.AddRange(Encoding.ASCII.GetBytes(ProgrammingSeed));
					break;
				case ProgramLogIn:
					if (!_programming || ProgrammingPassword == null || AuthorizationCode(ProgrammingPassword) != (int)arguments.Number(4))
						throw new RefusedException(Denied);
					_programmingUnlocked = true;
					break;
				case Erase:
				{
					RequireProgramming();
					uint first = arguments.Number(4), last = arguments.Number(4);
					if (last < first)
						throw new RefusedException(BadRequest);
					CheckRange(first, (int)(last - first + 1));
					for (uint address = first; address <= last; address++)
						_memory[address] = 0xFF;
					break;
				}
				case Program:
				{
					RequireProgramming();
					uint address = arguments.Number(4);
					byte[] bytes = arguments.Rest();
					CheckRange(address, bytes.Length);
					Array.Copy(bytes, 0, _memory, address, bytes.Length);
					break;
				}
				case ProgramEnd:
					RequireProgramming();
					_programming = false;
					_level = 0;
					break;
				default:
					throw new RefusedException(UnknownCommand);
			}
			return results;
		}

		private void AnswerReadSymbols(int index, List<byte> results)
		{
			if (Symbols.Count == 0)
				throw new RefusedException(NotSupported);
			AddNumber(results, (uint)Symbols.Count, 2);
			int countAt = results.Count;
			results.Add(0);
			for (int i = index; i < Symbols.Count && results.Count < MaximumResults && results[countAt] < 255; i++)
			{
				Symbol symbol = Symbols[i];
				AddText(results, symbol.Name);
				AddNumber(results, symbol.Address, 4);
				results.Add(symbol.TypeCode);
				AddNumber(results, (uint)symbol.ByteCount, 2);
				results.Add((byte)(symbol.IsWritable ? 2 : 1));
				results[countAt]++;
			}
		}

		private uint Address(uint handle)
		{
			return HandleFormat == 1 ? handle & 0xFFFF : handle & 0xFFFFFF;
		}

		private bool IsWritable(uint handle)
		{
			return HandleFormat == 1 ? handle >> 24 == 2 : (handle & 0x80000000) != 0;
		}

		private void CheckRange(uint address, int count)
		{
			if (count < 0 || (long)address + count > _memory.Length)
				throw new RefusedException(OutOfRange);
		}

		private void RequireProgramming()
		{
			if (!_programming || !_programmingUnlocked)
				throw new RefusedException(Denied);
		}

		private static KeyValuePair<byte, int> Type(byte code, int byteCount)
		{
			return new KeyValuePair<byte, int>(code, byteCount);
		}

		private static void AddText(List<byte> results, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			results.Add((byte)bytes.Length);
			results.AddRange(bytes);
		}

		private static void AddNumber(List<byte> results, uint value, int size)
		{
			for (int shift = 8 * (size - 1); shift >= 0; shift -= 8)
				results.Add((byte)(value >> shift));
		}

		/// <summary>
		/// Reads the arguments after sequence and command; reading past them throws
		/// IndexOutOfRangeException, answered as a bad request.
		/// </summary>
		private class Arguments
		{
			private readonly byte[] _request;
			private int _position = 2;

			public Arguments(byte[] request)
			{
				_request = request;
			}

			public uint Number(int size)
			{
				uint value = 0;
				for (int i = 0; i < size; i++)
					value = (value << 8) | _request[_position++];
				return value;
			}

			public byte[] Rest()
			{
				var rest = new byte[_request.Length - _position];
				Array.Copy(_request, _position, rest, 0, rest.Length);
				_position = _request.Length;
				return rest;
			}
		}

		private class RefusedException : Exception
		{
			public RefusedException(byte status)
			{
				Status = status;
			}

			public byte Status { get; private set; }
		}
	}
}
