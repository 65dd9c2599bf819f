/*
 * Declares a void callback signature taking an ISession and a SessionRequestResult.
 */
namespace Obtanix.DataAccess
{
	#region SessionRequestFinishedDelegate

	public delegate void SessionRequestFinishedDelegate(ISession session, SessionRequestResult result);

	#endregion
}
