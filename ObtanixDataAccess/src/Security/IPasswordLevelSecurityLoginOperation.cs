/*
 * A login operation that carries a password and the security level descriptor to log in at.
 */
using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Security
{
    public interface IPasswordLevelSecurityLoginOperation : ISecurityLoginOperation
    {
        String Password { get; set; }
        SecurityLevelDescriptor Level { get; set; }
    }
}
