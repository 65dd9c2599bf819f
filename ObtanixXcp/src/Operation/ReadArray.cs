/*
 * Reads an array value by decoding elements one after another from the received stream until the
 * stream is used up, then wraps them in one combined TextValue.
 */
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
	class ReadArray : ReadValue
	{
		private readonly IDataTypeDescriptor _dataTypeDescriptor;

		public ReadArray
		(
			uint address,
			IDataTypeDescriptor dataTypeDescriptor,
			System.Action<XcpOperation> finished
		)
			: base(address, dataTypeDescriptor, finished)
		{
			_dataTypeDescriptor = dataTypeDescriptor;
		}

		protected override void SetValue(DataStream stream)
		{ 
			List<TextValue> textValues = new List<TextValue>(); 
			while (stream.Position < stream.Length)
			{ 
				// Each call to the descriptor consumes one element's bytes, so the loop count
				// equals the element count that fits in the stream.
				textValues.Add(_dataTypeDescriptor.ReadValueFromStream(stream));
			}

			Value = new TextValue(textValues.ToArray());
		}
	}
}
