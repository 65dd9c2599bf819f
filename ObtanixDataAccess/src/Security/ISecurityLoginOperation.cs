/*
 * A login step bound to a session that reports success or a failure message.
 */
using System;

namespace Obtanix.DataAccess.Security
{
    public interface ISecurityLoginOperation
    {
        void Login( Action succeeded, Action<String> failed );
        ISession Session { get; }
    }
}
