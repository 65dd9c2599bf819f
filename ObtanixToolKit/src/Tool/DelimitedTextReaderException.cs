using System;
namespace Obtanix.ToolKit.Tool
{
   /// <summary>
   /// Can be thrown by the <see cref="DelimitedTextReader"/> during line reading.
   /// </summary>
	[Serializable]
	public class DelimitedTextReaderException : Exception 
	{
      /// <summary>
      /// Default Constructor
      /// </summary>
		public DelimitedTextReaderException()
			: this( "The DelimitedTextReader encountered an error." )
		{
		}
      /// <summary>
      /// Constructor which takes a message
      /// </summary>
      /// <param name="message">Exception message</param>
		public DelimitedTextReaderException( string message )
			: base( message )
		{
		}
      /// <summary>
      /// Constructor which takes a message and an inner excpetion
      /// </summary>
      /// <param name="message">The Exception message</param>
      /// <param name="inner">An inner exception</param>
		public DelimitedTextReaderException( string message, Exception inner )
			: base( message, inner )
		{
		}
		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">The serialization store</param>
		/// <param name="context">The serialization context</param>
		protected DelimitedTextReaderException(
				System.Runtime.Serialization.SerializationInfo info,
			   System.Runtime.Serialization.StreamingContext context )
			: base( info, context ) 
		{

		}
	}
}
