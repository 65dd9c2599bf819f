/*
 * Supplies a session together with a login operation for it.
 */
namespace Obtanix.DataAccess.Security
{
    public interface IProgrammingSecurityLoginOperationFactory
    {
        ISession Session { get; }
        ISecurityLoginOperation SecurityLoginOperation { get; }
    }
}
