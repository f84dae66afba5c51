/*
 * Stands in for a provider that has no network, so Network is always null.
 */
using System;

namespace Obtanix.DataAccess
{
	public class NullNetworkProvider : INetworkProvider
	{
		public INetwork Network
		{
			get { return null; }
		}

		public event Action<INetwork> NetworkChanged;
	}
}
