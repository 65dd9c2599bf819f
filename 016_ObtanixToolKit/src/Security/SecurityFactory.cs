using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;


namespace Obtanix.ToolKit.Security
{
	public class SecurityFactory
	{
		/// <summary>
		/// Any descriptor that is neither of the two checked types, including a null one, falls
		/// back to the DA login panel. If one descriptor type derives from the other, the order of
		/// the checks decides which panel is used.
		/// </summary>
		public static ISecurityLoginPanelController Build(Device device)
		{
			if (device.Session.SidDocument.SecurityDescriptor is ServlinkMsgSecurityDescriptor)
			{
				return new MsgSecurityLoginPanelController(device);
			}
			else if (device.Session.SidDocument.SecurityDescriptor is AccountBasedSecurityDescriptor)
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
