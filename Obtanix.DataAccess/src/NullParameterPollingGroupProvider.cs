/*
 * Hands out the shared do-nothing polling group for both the Default and Low priorities.
 */
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
	public class NullParameterPollingGroupProvider : IParameterPollingGroupProvider
	{
		public static NullParameterPollingGroupProvider Singleton = new NullParameterPollingGroupProvider();

		private Dictionary<Priority, IParameterPollingGroup> _pollingGroups;

		public NullParameterPollingGroupProvider()
		{
			this._pollingGroups = new Dictionary<Priority, IParameterPollingGroup>
			{
				{ Priority.Default, NullParameterPollingGroup.Singleton },
				{ Priority.Low, NullParameterPollingGroup.Singleton }
			};
		}

		public void Dispose()
		{
			// Both entries hold the same shared instance, and its Dispose and Clear do nothing.
			foreach (var k in this._pollingGroups)
			{
				k.Value.Dispose();
			}
		}

		public void Clear()
		{
			foreach (var k in this._pollingGroups)
			{
				k.Value.Clear();
			}
		}

		public IParameterPollingGroup GetParameterPollingGroup(Priority updatePriority)
		{
			// The Dictionary indexer throws KeyNotFoundException for any priority other than
			// Default or Low.
			return this._pollingGroups[updatePriority];
		}
	}
}
