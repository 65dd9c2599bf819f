/*
 * Creates password-and-level login operations for callers to fill in and run.
 */
namespace Obtanix.DataAccess.Security
{
    public interface IPasswordLevelSecurityLoginOperationFactory
    {
        IPasswordLevelSecurityLoginOperation CreateLoginOperation();
    }
}
