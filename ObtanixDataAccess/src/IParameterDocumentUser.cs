/*
 * Registry user told when parameters become available or unavailable for a polling group, and when
 * the security level changes.
 */
namespace Obtanix.DataAccess
{
    public interface IParameterDocumentUser : IParameterDocumentUserRegistryUser
    {
        void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup);
        void ParametersUnavailable(IParameterPollingGroup pollingGroup);
        void SecurityLevelChanged(IParameterPollingGroup pollingGroup);
    }
}
