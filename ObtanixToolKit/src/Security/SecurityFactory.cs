using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;


namespace Obtanix.ToolKit.Security
{
	public class SecurityFactory
	{
		/// <summary>
		/// Any other authentication type, or no security descriptor, falls back to the DA login
		/// panel.
		/// </summary>
		public static ISecurityLoginPanelController Build(Device device)
		{
			if (device.Session.SidDocument.SecurityDescriptor?.ServlinkAuthenticationType == Obtanix.Sid.SecurityDescriptor.ServlinkAuthenticationTypes.Password)
			{
				return new MsgSecurityLoginPanelController(device);
			}
			else if (device.Session.SidDocument.SecurityDescriptor?.ServlinkAuthenticationType == Obtanix.Sid.SecurityDescriptor.ServlinkAuthenticationTypes.Accounts)
			{
				return new AccountSecurityLoginPanelController(device);
			}
			else
			{
				return new DASecurityLoginPanelController(device);
			}
		}
	}
}
