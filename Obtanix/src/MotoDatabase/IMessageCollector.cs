/*
 * Contract for collectors that accept messages one at a time or as a collection.
 */
using System.Collections.Generic;

namespace Obtanix.MotoDatabase
{
	public interface IMessageCollector
	{
		void Add(IMessage msg);
		void AddRange(ICollection<IMessage> messages);
	}
}
