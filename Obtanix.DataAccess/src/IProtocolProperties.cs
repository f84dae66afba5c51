/*
 * Describes protocol settings: whether they are valid, whether they support multiple connections
 * and loading an application, and raises PropertyChanged on change. DeepCopy returns another
 * instance of this interface.
 */
using System;

namespace Obtanix.DataAccess
{
    public interface IProtocolProperties
    {
        bool AreValid { get; }
        bool SupportsMultipleConnections { get; }
        bool SupportsLoadingApplication { get; }
        IProtocolProperties DeepCopy();

        event System.Action PropertyChanged;
    }

}
