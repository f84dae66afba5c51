/*
 * Exposes the current network and raises NetworkChanged with the new instance when it changes.
 */
namespace Obtanix.DataAccess
{
    public interface INetworkProvider
    {
        event System.Action<INetwork> NetworkChanged;
        INetwork Network { get; }
    }
}
