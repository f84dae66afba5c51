/*
 * Holds parameter polling groups keyed by Priority and forwards Clear and Dispose to each of them.
 * The first two constructors build a Default group at update rate 250 and a Low group at 1000; the
 * others key the supplied groups by their UpdateRate cast to Priority.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
	public class ParameterPollingGroupProvider : IParameterPollingGroupProvider, IDisposable
	{
		public ParameterPollingGroupProvider()
		{
			_pollingGroups = new Dictionary<Priority, IParameterPollingGroup>()
				{
					{ Priority.Default, new ParameterPollingGroup() },
					{ Priority.Low, new ParameterPollingGroup(DefaultUpdateRateLow) }
				};
		}

		public ParameterPollingGroupProvider(ParameterPollingGroup.UpdateGroupFactoryMethod createUpdateGroup)
		{
			_pollingGroups = new Dictionary<Priority, IParameterPollingGroup>()
				{
					{ Priority.Default, new ParameterPollingGroup(createUpdateGroup) },
					{ Priority.Low, new ParameterPollingGroup(DefaultUpdateRateLow, createUpdateGroup) }
				};
		}
		public ParameterPollingGroupProvider(IEnumerable<IParameterPollingGroup> pollingGroups)
		{
			_pollingGroups = new Dictionary<Priority, IParameterPollingGroup>();
			foreach(IParameterPollingGroup pollingGroup in pollingGroups)
			{
				// Two groups with the same update rate make Dictionary.Add throw
				// ArgumentException.
				_pollingGroups.Add((Priority)pollingGroup.UpdateRate, pollingGroup);
			}
		}

		public ParameterPollingGroupProvider(IParameterPollingGroup pollingGroup)
		{
			_pollingGroups = new Dictionary<Priority, IParameterPollingGroup>()
				{
					{ (Priority)pollingGroup.UpdateRate, pollingGroup }
				};
		}

		public IParameterPollingGroup GetParameterPollingGroup(Priority updatePriority)
		{
			// A priority with no group throws KeyNotFoundException.
			return _pollingGroups[updatePriority];
		}

		public void Dispose()
		{
			foreach(KeyValuePair<Priority, IParameterPollingGroup> keyAndValue in _pollingGroups)
			{
				keyAndValue.Value.Dispose();
			}
		}

		public void Clear()
		{
			foreach(KeyValuePair<Priority, IParameterPollingGroup> keyAndValue in _pollingGroups)
			{
				keyAndValue.Value.Clear();
			}
		}

		/// <summary>
		/// Update rate of the Low group, in the units of the group's timer Interval.
		/// </summary>
		private const int DefaultUpdateRateLow = 1000;

		private Dictionary<Priority, IParameterPollingGroup> _pollingGroups;
	}
}
