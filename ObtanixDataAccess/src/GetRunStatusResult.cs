/*
 * Callback type that delivers a SessionRequestResult together with an isControlling flag.
 */
namespace Obtanix.DataAccess
{
    public delegate void GetRunStatusResult(SessionRequestResult result, bool isControlling);
}
