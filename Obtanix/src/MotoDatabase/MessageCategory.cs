/*
 * Categories a message can carry, each pinned to an explicit integer value.
 */
namespace Obtanix.MotoDatabase
{
	public enum MessageCategory
	{
		Error		= 0,
		Warning		= 1,
		Detail		= 2,
	}
}
