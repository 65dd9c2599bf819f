/*
 * Writes an array value by encoding the given elements in order into one stream, which the
 * WriteValue base uses for the transfer. The base also receives the elements combined into a
 * single TextValue.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
	class WriteArray : WriteValue
	{
		private readonly IDataTypeDescriptor _dataTypeDescriptor;
		private int _valueStreamLength;

		public WriteArray
		(
			uint address,
			bool isLittleEndian,
			int maximumBlockSize,
			System.TimeSpan minimumBlockSeperationTime,
			uint beginIndex,
			TextValue[] values,
			IDataTypeDescriptor dataTypeDescriptor,
			System.Action<XcpOperation> finished
		)
			: base(address, isLittleEndian, maximumBlockSize, minimumBlockSeperationTime, new TextValue(values), dataTypeDescriptor, finished)
		{
			Values = values;
			BeginIndex = beginIndex;
			_dataTypeDescriptor = dataTypeDescriptor;
		}

		/// <summary>
		/// Overrides the base encoding so that each element is written with the element descriptor,
		/// one after another in array order.
		/// </summary>
		protected override MemoryDataStream GetValueStream(bool isLittleEndian)
		{
			MemoryDataStream result = new MemoryDataStream(isLittleEndian, true);
			foreach (TextValue textValue in Values)
			{ 
				_dataTypeDescriptor.WriteValueToStream(textValue, result);
			}
			// Rewinds the stream so the base reads the encoded elements from the start.
			result.Position = 0;
			// Records the total encoded byte count of all elements.
			_valueStreamLength = result.EncodedData.Length;
			return result;
		}

		public uint BeginIndex { get; private set; }
		public TextValue[] Values { get; private set; }
	}
}
