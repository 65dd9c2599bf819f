using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Holds the subscribers of a network's parameter documents while they are taken off it
    /// (ParameterDocumentCache.RemoveCollaborators), so they can be put back later. Public fields,
    /// like DeviceCollaborators; unset ones are null.
    /// </summary>
    public class NetworkCollaborators
    {
        public Action<IParameterDocument> ParameterDocumentAvailable;
        public Action<IParameterDocument> ParameterDocumentUnavailable;
    }
}
