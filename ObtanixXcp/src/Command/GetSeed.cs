/*
 * Builds a request for a seed of the given resource and parses the reply into a remaining-length
 * count plus a seed byte stream. The request carries the mode, then the resource, as one byte
 * each. On reply, the first byte becomes RemainingSeedLength and every following byte is copied
 * into Seed.
 */
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
	class GetSeed : Command
	{
		public const int MessageStartSize = 2;

		public enum GetSeedMode
		{ 
			FirstPart = 0,
			RemainingPart = 1,
		}


		private readonly GetSeedMode _mode;
		private readonly Resource _resource;
		private DataStream _seed;

		public GetSeed(Resource resource, GetSeedMode mode, Sid.XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.GetSeed, xcpApplicationProtocolConfiguration)
		{
			_resource = resource;
			_mode = mode;
		}

		public DataStream Seed
		{
			get { return _seed; }
		}

		public int RemainingSeedLength
		{
			get;
			private set;
		}

		protected override void WriteRequestArguments(DataStream outStream)
		{
			outStream.WriteUInt8((byte)_mode);
			outStream.WriteUInt8((byte)_resource);
		}

		public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
		{
			// The first reply byte is the remaining seed length; all bytes after it in the
			// argument stream are seed data.
			RemainingSeedLength = argStream.ReadUInt8();
			_seed = new MemoryDataStream(argStream.IsLittleEndian, true);
			while (argStream.Position < argStream.Length)
			{
				_seed.WriteUInt8(argStream.ReadUInt8());
			}
			// Rewinds the copied seed so readers of Seed start at its first byte instead of at its
			// end.
			_seed.Position = 0;
			base.ReadReplyArguments(transportChannel, argStream);
		}
	}
}
