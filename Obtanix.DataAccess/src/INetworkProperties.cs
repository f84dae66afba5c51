/*
 * Reports whether a network's settings are valid and whether devices can be scanned for, and
 * raises NetworkPropertyChanged on change.
 */
using System;

namespace Obtanix.DataAccess
{
    public interface INetworkProperties
    {
        event System.Action NetworkPropertyChanged;
        bool AreValid { get; }
        bool CanScanForDevices { get; }
    }

}
