// Stand-in for an XCP control device (a host the product talks to, not part of the product). It
// answers the XCP master of ObtanixXcp from a memory image, one request packet at a time; the
// transport (TCP here, CAN later) only frames the packets.
//
// Memory model: RAM/flash of the given size at addresses 0..size-1 (zeroed, or loaded from an image
// file at address 0), plus a read-only identification ROM at 0xFFFFFF00 that holds the platform
// identifier. Values keep the byte order the device reports in CONNECT (big-endian unless told
// otherwise), which is the order the master encodes them in. Any other address gives
// ERR_OUT_OF_RANGE; a write into the ROM gives ERR_WRITE_PROTECTED.
//
// GET_ID: types 0 (ASCII) and 1 (file name) give the application's (SID) identifier: the ASCII text
// at the identifier address up to the first 0x00 or 0xFF byte (at most 255 bytes). Programming a new
// application over that address gives the device the new identifier. Type 0x80 (user-defined) gives
// the platform identifier from the ROM. The reply sets the MTA to the text and the master uploads it.
//
// Seed and key: with "locked", CAL/PAG (downloads) and PGM (programming) are protected again at each
// CONNECT. GET_SEED gives 8 random bytes; UNLOCK accepts the key key[i] = seed[i] XOR 0x5A (same
// length as the seed); a wrong key gives ERR_ACCESS_LOCKED and disconnects. Reads are never locked.
//
// Block modes: DOWNLOAD/PROGRAM carry the block's whole length and are answered only after the
// DOWNLOAD_NEXT/PROGRAM_NEXT that completes it; UPLOAD longer than MAX_CTO-1 answers in several
// packets. PROGRAM_CLEAR erases to 0xFF; PROGRAM_VERIFY fails with ERR_VERIFY while a cleared byte
// has not been programmed again. PROGRAM_RESET leaves programming and disconnects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Obtanix.Stubs
{
	public class XcpDevice
	{
		public const uint IdentificationRomAddress = 0xFFFFFF00;
		public const byte PlatformIdType = 0x80;
		public const byte KeyMask = 0x5A;
		public const int SeedLength = 8;
		private const byte CalPag = 0x01, Daq = 0x04, Stim = 0x08, Pgm = 0x10;
		private const byte MaxBlockSize = 16, MinSeparationTime = 0;

		private const byte Connect = 0xFF, Disconnect = 0xFE, GetStatus = 0xFD, Synch = 0xFC, GetCommModeInfo = 0xFB,
			GetId = 0xFA, GetSeed = 0xF8, Unlock = 0xF7, SetMta = 0xF6, Upload = 0xF5, ShortUpload = 0xF4,
			Download = 0xF0, DownloadNext = 0xEF, ShortDownload = 0xED, ProgramStart = 0xD2, ProgramClear = 0xD1,
			Program = 0xD0, ProgramReset = 0xCF, ProgramPrepare = 0xCC, ProgramNext = 0xCA, ProgramVerify = 0xC8;

		private const byte ErrCmdSynch = 0x00, ErrCmdUnknown = 0x20, ErrCmdSyntax = 0x21, ErrOutOfRange = 0x22,
			ErrWriteProtected = 0x23, ErrAccessLocked = 0x25, ErrSequence = 0x29, ErrVerify = 0x32;

		private readonly byte[] _memory;
		private readonly byte[] _rom;
		private readonly BitArray _unprogrammed;
		private readonly uint _identifierAddress;
		private readonly bool _isLittleEndian;
		private readonly int _maxCto;
		private readonly byte _protectedResources;
		private readonly Random _random = new Random();
		private readonly object _lock = new object();

		private bool _connected;
		private bool _programming;
		private byte _lockedResources;
		private uint _mta;
		private byte _blockNextCommand;
		private int _blockRemaining;
		private byte[] _seed;
		private byte _seedResource;
		private int _seedSent;
		private readonly List<byte> _key = new List<byte>();
		private int _keyLength;

		public XcpDevice(byte[] memory, uint identifierAddress, string identifier, string platformId, bool isLittleEndian, int maxCto, bool locked)
		{
			if (maxCto < 8 || maxCto > 255)
				throw new ArgumentOutOfRangeException("maxCto", "MAX_CTO must be 8 to 255.");
			_memory = memory;
			_unprogrammed = new BitArray(memory.Length);
			_identifierAddress = identifierAddress;
			_rom = Encoding.ASCII.GetBytes((platformId ?? "") + "\0");
			_isLittleEndian = isLittleEndian;
			_maxCto = maxCto;
			_protectedResources = locked ? (byte)(CalPag | Pgm) : (byte)0;
			if (identifier != null)
			{
				byte[] text = Encoding.ASCII.GetBytes(identifier + "\0");
				if ((long)identifierAddress + text.Length > memory.Length)
					throw new ArgumentException("The identifier does not fit in memory at its address.");
				Array.Copy(text, 0, memory, identifierAddress, text.Length);
			}
		}

		/// <summary>
		/// The device memory, for a host that checks or presets it in-process.
		/// </summary>
		public byte[] Memory
		{
			get { return _memory; }
		}

		/// <summary>
		/// Answers one XCP request packet with zero or more reply packets (none for a frame inside a
		/// master block, or while disconnected for anything but CONNECT).
		/// </summary>
		public IList<byte[]> HandlePacket(byte[] request)
		{
			lock (_lock)
			{
				var replies = new List<byte[]>();
				if (request.Length == 0 || (!_connected && request[0] != Connect))
					return replies;
				byte expectedNext = _blockNextCommand;
				_blockNextCommand = 0;
				try
				{
					Answer(request, expectedNext, replies);
				}
				catch (XcpError error)
				{
					var packet = new List<byte> { 0xFE, error.Code };
					packet.AddRange(error.Parameters);
					replies.Add(packet.ToArray());
					if (error.Disconnects)
						_connected = false;
				}
				return replies;
			}
		}

		private void Answer(byte[] r, byte expectedNext, List<byte[]> replies)
		{
			switch (r[0])
			{
				case Connect:
					_connected = true;
					_programming = false;
					_lockedResources = _protectedResources;
					_seed = null;
					replies.Add(Reply(new byte[] { CalPag | Pgm, (byte)((_isLittleEndian ? 0 : 0x01) | 0x40 | 0x80), (byte)_maxCto }, Number((uint)_maxCto, 2), new byte[] { 1, 1 }));
					break;
				case Disconnect:
					_connected = false;
					replies.Add(Reply());
					break;
				case GetStatus:
					replies.Add(Reply(new byte[] { 0, _lockedResources, 0 }, Number(0, 2)));
					break;
				case Synch:
					throw new XcpError(ErrCmdSynch);
				case GetCommModeInfo:
					replies.Add(Reply(new byte[] { 0, 0x01, 0, MaxBlockSize, MinSeparationTime, 0, 0x10 }));
					break;
				case GetId:
					replies.Add(AnswerGetId(Arg(r, 1)));
					break;
				case GetSeed:
					replies.Add(AnswerGetSeed(Arg(r, 1), Arg(r, 2)));
					break;
				case Unlock:
					replies.Add(AnswerUnlock(r));
					break;
				case SetMta:
					_mta = Number(r, 4, 4);
					replies.Add(Reply());
					break;
				case Upload:
					AnswerUpload(Arg(r, 1), replies);
					break;
				case ShortUpload:
				{
					int count = Arg(r, 1);
					if (count > _maxCto - 1)
						throw new XcpError(ErrOutOfRange);
					uint address = Number(r, 4, 4);
					replies.Add(Reply(Read(address, count)));
					_mta = address + (uint)count;
					break;
				}
				case ShortDownload:
				{
					int count = Arg(r, 1);
					if (count > _maxCto - 8)
						throw new XcpError(ErrOutOfRange);
					RequireUnlocked(CalPag);
					uint address = Number(r, 4, 4);
					Arg(r, 8 + count - 1);
					Write(address, r, 8, count);
					_mta = address + (uint)count;
					replies.Add(Reply());
					break;
				}
				case Download:
				case Program:
					if (r[0] == Download)
						RequireUnlocked(CalPag);
					else
						RequireProgramming();
					StartBlock(r, replies);
					break;
				case DownloadNext:
				case ProgramNext:
					if (r[0] != expectedNext)
						throw new XcpError(ErrSequence);
					if (Arg(r, 1) != _blockRemaining)
						throw new XcpError(ErrSequence, (byte)_blockRemaining);
					ContinueBlock(r, replies);
					break;
				case ProgramStart:
					RequireUnlocked(Pgm);
					_programming = true;
					replies.Add(Reply(new byte[] { 0, 0x01, (byte)_maxCto, MaxBlockSize, MinSeparationTime, 0 }));
					break;
				case ProgramClear:
				{
					RequireProgramming();
					if (Arg(r, 1) != 0)
						throw new XcpError(ErrOutOfRange);
					uint range = Number(r, 4, 4);
					CheckRange(_mta, range, true);
					for (long address = _mta; address < _mta + (long)range; address++)
					{
						_memory[address] = 0xFF;
						_unprogrammed[(int)address] = true;
					}
					replies.Add(Reply());
					break;
				}
				case ProgramPrepare:
					RequireUnlocked(Pgm);
					// The softboot of CODESIZE bytes that follows must fit in memory.
					if (Number(r, 2, 2) > _memory.Length)
						throw new XcpError(ErrOutOfRange);
					replies.Add(Reply());
					break;
				case ProgramVerify:
				{
					RequireProgramming();
					uint type = Number(r, 2, 2);
					if (Arg(r, 1) == 0 && type != 1 && type != 2 && type != 4)
						throw new XcpError(ErrOutOfRange);
					for (int address = 0; address < _unprogrammed.Length; address++)
						if (_unprogrammed[address])
							throw new XcpError(ErrVerify);
					replies.Add(Reply());
					break;
				}
				case ProgramReset:
					RequireUnlocked(Pgm);
					_programming = false;
					_connected = false;
					replies.Add(Reply());
					break;
				default:
					throw new XcpError(ErrCmdUnknown);
			}
		}

		private byte[] AnswerGetId(byte type)
		{
			int length = 0;
			if (type == 0 || type == 1)
			{
				length = IdentifierLength();
				_mta = _identifierAddress;
			}
			else if (type == PlatformIdType)
			{
				length = _rom.Length - 1;
				_mta = IdentificationRomAddress;
			}
			return Reply(new byte[] { 0, 0, 0 }, Number((uint)length, 4));
		}

		private int IdentifierLength()
		{
			int length = 0;
			while (length < 255 && _identifierAddress + (long)length < _memory.Length)
			{
				byte value = _memory[_identifierAddress + length];
				if (value == 0 || value == 0xFF)
					break;
				length++;
			}
			return length;
		}

		private byte[] AnswerGetSeed(byte mode, byte resource)
		{
			if (mode == 0)
			{
				if (resource != CalPag && resource != Pgm && resource != Daq && resource != Stim)
					throw new XcpError(ErrOutOfRange);
				_seed = null;
				// An unprotected resource needs no key: its seed is empty.
				if ((_lockedResources & resource) == 0)
					return Reply(new byte[] { 0 });
				_seed = new byte[SeedLength];
				_random.NextBytes(_seed);
				_seedResource = resource;
				_seedSent = 0;
				_key.Clear();
			}
			else if (mode != 1)
				throw new XcpError(ErrOutOfRange);
			else if (_seed == null)
				throw new XcpError(ErrSequence);

			int part = Math.Min(_seed.Length - _seedSent, _maxCto - 2);
			byte[] reply = Reply(new byte[] { (byte)(_seed.Length - _seedSent) }, Slice(_seed, _seedSent, part));
			_seedSent += part;
			return reply;
		}

		private byte[] AnswerUnlock(byte[] r)
		{
			if (_seed == null || _seedSent < _seed.Length)
				throw new XcpError(ErrSequence);
			int remaining = Arg(r, 1);
			if (_key.Count == 0)
				_keyLength = remaining;
			else if (remaining != _keyLength - _key.Count)
				throw new XcpError(ErrSequence);
			int count = Math.Min(remaining, _maxCto - 2);
			Arg(r, 1 + count);
			_key.AddRange(Slice(r, 2, count));
			if (_key.Count < _keyLength)
				return Reply(new byte[] { _lockedResources });

			bool valid = _key.Count == _seed.Length;
			for (int i = 0; valid && i < _seed.Length; i++)
				valid = _key[i] == (byte)(_seed[i] ^ KeyMask);
			_seed = null;
			_key.Clear();
			if (!valid)
				throw new XcpError(ErrAccessLocked) { Disconnects = true };
			_lockedResources &= (byte)~_seedResource;
			return Reply(new byte[] { _lockedResources });
		}

		private void AnswerUpload(int count, List<byte[]> replies)
		{
			byte[] data = Read(_mta, count);
			_mta += (uint)count;
			// Slave block mode: an upload longer than one packet arrives in several packets.
			int offset = 0;
			do
			{
				int part = Math.Min(count - offset, _maxCto - 1);
				replies.Add(Reply(Slice(data, offset, part)));
				offset += part;
			} while (offset < count);
		}

		private void StartBlock(byte[] r, List<byte[]> replies)
		{
			int count = Arg(r, 1);
			if (count > MaxBlockSize * (_maxCto - 2))
				throw new XcpError(ErrOutOfRange);
			CheckRange(_mta, (uint)count, true);
			_blockRemaining = count;
			ContinueBlock(r, replies);
		}

		private void ContinueBlock(byte[] r, List<byte[]> replies)
		{
			int count = Math.Min(_blockRemaining, _maxCto - 2);
			Arg(r, 2 + count - 1);
			Write(_mta, r, 2, count);
			_mta += (uint)count;
			_blockRemaining -= count;
			if (_blockRemaining > 0)
				_blockNextCommand = r[0] == Download || r[0] == DownloadNext ? DownloadNext : ProgramNext;
			else
				replies.Add(Reply());
		}

		private void RequireUnlocked(byte resource)
		{
			if ((_lockedResources & resource) != 0)
				throw new XcpError(ErrAccessLocked);
		}

		private void RequireProgramming()
		{
			RequireUnlocked(Pgm);
			if (!_programming)
				throw new XcpError(ErrSequence);
		}

		private void CheckRange(uint address, uint count, bool write)
		{
			if (address + (long)count <= _memory.Length)
				return;
			if (address >= IdentificationRomAddress && address + (long)count <= IdentificationRomAddress + (long)_rom.Length)
			{
				if (write)
					throw new XcpError(ErrWriteProtected);
				return;
			}
			throw new XcpError(ErrOutOfRange);
		}

		private byte[] Read(uint address, int count)
		{
			CheckRange(address, (uint)count, false);
			return address >= IdentificationRomAddress ? Slice(_rom, (int)(address - IdentificationRomAddress), count) : Slice(_memory, (int)address, count);
		}

		private void Write(uint address, byte[] source, int offset, int count)
		{
			CheckRange(address, (uint)count, true);
			Array.Copy(source, offset, _memory, address, count);
			for (int i = 0; i < count; i++)
				_unprogrammed[(int)address + i] = false;
		}

		private static byte Arg(byte[] r, int index)
		{
			if (index >= r.Length)
				throw new XcpError(ErrCmdSyntax);
			return r[index];
		}

		private uint Number(byte[] r, int offset, int size)
		{
			Arg(r, offset + size - 1);
			uint value = 0;
			for (int i = 0; i < size; i++)
				value |= (uint)r[offset + (_isLittleEndian ? i : size - 1 - i)] << (8 * i);
			return value;
		}

		private byte[] Number(uint value, int size)
		{
			var bytes = new byte[size];
			for (int i = 0; i < size; i++)
				bytes[_isLittleEndian ? i : size - 1 - i] = (byte)(value >> (8 * i));
			return bytes;
		}

		private static byte[] Slice(byte[] source, int offset, int count)
		{
			var part = new byte[count];
			Array.Copy(source, offset, part, 0, count);
			return part;
		}

		private static byte[] Reply(params byte[][] parts)
		{
			var packet = new List<byte> { 0xFF };
			foreach (byte[] part in parts)
				packet.AddRange(part);
			return packet.ToArray();
		}

		private sealed class XcpError : Exception
		{
			public XcpError(byte code, params byte[] parameters)
			{
				Code = code;
				Parameters = parameters;
			}

			public byte Code { get; private set; }
			public byte[] Parameters { get; private set; }
			public bool Disconnects { get; set; }
		}
	}
}
