/*
 * Contract for a message carrying a category, timestamp and text, all settable.
 */
using System;

namespace Obtanix.MotoDatabase
{
	public interface IMessage
	{
		MessageCategory Category
		{
			get;
			set;
		}

		DateTime TimeStamp
		{
			get;
			set;
		}

		string Text
		{
			get;
			set;
		}
	}
}
