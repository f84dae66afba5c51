/*
 * Creates networks from a properties store and tells whether a given network is one it provides.
 */
using System.Collections.Generic;
namespace Obtanix.DataAccess
{
    public interface INetworksProvider
    {
        IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore);
        bool IsProvidedNetwork(INetwork network);
    }

}
