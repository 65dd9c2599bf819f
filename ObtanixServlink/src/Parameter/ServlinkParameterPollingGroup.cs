using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Polls parameters of Servlink sessions, each session's through one update group whose
    /// reads queue on the session's connection at the polling rate as priority.
    /// </summary>
    public class ServlinkParameterPollingGroup : ParameterPollingGroup
    {
        public ServlinkParameterPollingGroup(ISynchronizeInvoke synchronizingObject)
            : base(synchronizingObject, new ApplicationProtocolFactory().CreateUpdateGroup)
        {
        }
    }
}
