// To simplify reading a bit mask enums can be checked that the bit mask contains a specific bit.
namespace Obtanix.Xcp.Command {
	/// <summary>
	/// Each overload casts both values to byte, ANDs them and compares the result with the query.
	/// It returns true only when every bit set in query is also set in item. Only the low eight
	/// bits of each value take part.
	/// </summary>
	public static class BitMaskParametersHelper {
		/// <summary>
		/// Example: item 0x05 with query 0x04 gives 0x05 &amp; 0x04 = 0x04, which equals the query,
		/// so true. With query 0x06 it gives 0x04, which differs, so false. A query of zero is
		/// always true.
		/// </summary>
		public static bool HasFlag(this Resource item, Resource query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this CommModeBasic item, CommModeBasic query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this CommModeOptional item, CommModeOptional query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this CommModePgm item, CommModePgm query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this CurrentResourceProtection item, CurrentResourceProtection query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		/// <summary>
		/// Both parameters have the same enum type, so passing two different flag types fails at
		/// compile time; Enum.HasFlag would throw at run time instead.
		/// </summary>
		public static bool HasFlag(this SetRequestMode item, SetRequestMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this CurrentSessionStatus item, CurrentSessionStatus query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this DaqKeyByte item, DaqKeyByte query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this DaqProperties item, DaqProperties query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this SetDaqListModeMode item, SetDaqListModeMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this GetDaqListCurrentMode item, GetDaqListCurrentMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this DaqListProperties item, DaqListProperties query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this DaqEventProperties item, DaqEventProperties query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this TimestampMode item, TimestampMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this PagProperties item, PagProperties query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this SetSegmentModeMode item, SetSegmentModeMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this GetSegmentCurrentMode item, GetSegmentCurrentMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this PageProperties item, PageProperties query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this SetCalPageMode item, SetCalPageMode query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}

		public static bool HasFlag(this PgmProperties item, PgmProperties query) {
			return (((byte) item) & (byte) query) == (byte) query;
		}
	}
}
