/*
 * Lets components register with a ParameterDocumentUserRegistry and then be told when a parameter
 * document becomes available or unavailable, or when the security level changes. Each notification
 * carries the polling group provider to use.
 */
namespace Obtanix.DataAccess
{
    public interface IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// Registration passes a delegate from which polling group providers are obtained.
        /// </summary>
        void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider);
        void Unregister(ParameterDocumentUserRegistry registry);
    }

    public interface IParameterDocumentUser: IParameterDocumentUserRegistryUser
    {
        void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider);
        void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider);
        void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider);
    }
}
