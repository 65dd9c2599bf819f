/*
 * Implements ILicense as a license that grants everything: the authorization check, the authorize
 * prompt and every option query return true, while disposal and the license transfer calls do
 * nothing.
 */
using System.Windows.Forms;

namespace Obtanix.Licensing
{
	/// <summary>
	/// Always authorizes
	/// </summary>
	public class NullLicense : ILicense
	{
		#region Constructors...
		public NullLicense()
		{
		}
		#endregion

		#region ILicense Members...
		public void Dispose()
		{
		}

		public bool IsAuthorized()
		{
			return true;
		}

		public bool Authorize(IWin32Window owner)
		{
			return true;		
		}

		public bool IsOptionAvailable(int optionNumber)
		{
			return true;
		}

		public void TransferLicOut(string directoryName)
		{
		}

		public void TransferLicIn(string directoryName)
		{
		}

        public void RegisterLicTransfer(string directoryName)
		{
		}
		#endregion
	}
}
