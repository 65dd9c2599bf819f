/*
 * Registers with a ParameterDocumentUserRegistry, receiving a polling-group provider delegate, and
 * unregisters from it.
 */
namespace Obtanix.DataAccess
{
    public interface IParameterDocumentUserRegistryUser
    {
        void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider);
        void Unregister(ParameterDocumentUserRegistry registry);
    }
}
