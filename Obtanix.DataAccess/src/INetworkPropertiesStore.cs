/*
 * Loads and saves network properties keyed by network name, gives the last used network and last
 * used CAN network names, and signals changes through NetworkPropertiesChanged.
 */
using System;

namespace Obtanix.DataAccess
{
    public interface INetworkPropertiesStore
    {
        INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties);
        void SaveNetworkProperties(string networkName, INetworkProperties properties);
        string GetLastUsedNetworkName();
        string GetLastUsedCanNetworkName();

        event System.Action NetworkPropertiesChanged;
    }
}
