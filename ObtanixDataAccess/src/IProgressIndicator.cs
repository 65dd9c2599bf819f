/*
 * Exposes progress as a read-only number and as a string.
 */
namespace Obtanix.DataAccess
{
	public interface IProgressIndicator
	{
		int ProgressValue
		{
			get;
		}
		string ProgressString
		{
			get;
		}
	}
}
