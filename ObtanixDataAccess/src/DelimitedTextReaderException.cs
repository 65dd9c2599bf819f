/*
 * Serializable exception for DelimitedTextReader errors; the parameterless constructor supplies a
 * default message, and the protected one supports binary deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.DataAccess
{
    [Serializable]
	public class DelimitedTextReaderException : Exception
	{
		public DelimitedTextReaderException()
			: this("The DelimitedTextReader encountered an error.")
		{
		}

		public DelimitedTextReaderException(string message)
			: base(message)
		{
		}

		public DelimitedTextReaderException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected DelimitedTextReaderException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
