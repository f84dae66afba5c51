/*
 * Polls parameters in rounds, keeping one IUpdateGroup per session, made by a factory. A round
 * starts only when the polling group is enabled, no update group from the last round is pending
 * and the timer is not running. It then starts the timer and asks each connected session's group
 * to update, recording it as pending. The timer elapsing, a group reporting back, a session
 * connecting and Remove all retrigger, so rounds follow the slower of the interval and the slowest
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obtanix.Utility;
using Timer = Obtanix.Utility.Timer;

namespace Obtanix.DataAccess
{
	/// <summary>
	///     Updates a list of parameters
	/// </summary>
	public class ParameterPollingGroup : IParameterPollingGroup, IDisposable
	{
		public delegate IUpdateGroup UpdateGroupFactoryMethod(ISession session, int rate, Action<IUpdateGroup> updatedAction);

		public ParameterPollingGroup() :
			this(250)
		{
		}

		public ParameterPollingGroup(int updateRate) :
			this(updateRate, CreateUpdateGroup)
		{
		}

		public ParameterPollingGroup(UpdateGroupFactoryMethod createUpdateGroup) :
			this(250, createUpdateGroup)
		{
		}
		public ParameterPollingGroup(int updateRate, UpdateGroupFactoryMethod createUpdateGroup)
		{
			_createUpdateGroup = createUpdateGroup;
			_updateTimer = new Timer(UpdateTimerElapsed, null, SynchronizationContext.Current);
			_updateTimer.Interval = updateRate;
			_updateTimer.AutoReset = false; // we need to wait to make sure all possible parameters have been received
			// _enabled starts false, so this setter sees a false-to-true change and runs
			// TryUpdateParameters, which starts the timer.
			Enabled = true;
		}

		public void Dispose()
		{
			// Set first so any later trigger returns before touching the groups or the timer.
			_isDisposed = true;
			Clear();
			_updateTimer.Dispose();
		}

		public void Clear()
		{
			// The dictionary is emptied before walking a snapshot, and each group leaves the
			// pending list so a cleared group cannot hold back the next round.
			KeyValuePair<ISession, IUpdateGroup>[] updateGroups = _updateGroups.ToArray();
			_updateGroups.Clear();
			foreach(KeyValuePair<ISession, IUpdateGroup> updateGroup in updateGroups)
			{
				updateGroup.Key.Connected -= ParameterSessionConnected;
				updateGroup.Value.Clear();
				_pendingUpdates.Remove(updateGroup.Value);
			}
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				// Only a false-to-true change updates at once; disabling stops the timer, and
				// groups already pending still report back.
				bool immediateUpdateNeeded = !_enabled && value;
				_enabled = value;
				if(immediateUpdateNeeded)
				{
					TryUpdateParameters();
				}
				if(!_enabled)
				{
					_updateTimer.Stop();
				}
			}
		}

		public int UpdateRate
		{
			get { return (int)_updateTimer.Interval; }
			set { _updateTimer.Interval = value; }
		}

		public void Add(IUpdateValue parameter, object user)
		{
			IUpdateGroup updateGroup = GetUpdateGroup(parameter.Session);
			updateGroup.Add(parameter, user);
			// One Connected subscription is kept per session; it comes off with the session's
			// group.
			parameter.Session.Connected -= ParameterSessionConnected;
			parameter.Session.Connected += ParameterSessionConnected;
		}

		public void Remove(IUpdateValue parameter, object user)
		{
			ISession session = parameter.Session;
			if(_updateGroups.ContainsKey(session))
			{
				_updateGroups[session].Remove(parameter, user);
				if(_updateGroups[session].IsEmpty)
				{
					session.Connected -= ParameterSessionConnected;
					// An emptied group also leaves the pending list; the TryUpdateParameters below
					// may then start the next round.
					_pendingUpdates.Remove(_updateGroups[session]);
					_updateGroups.Remove(session);
				}
				TryUpdateParameters();
			}
		}

		private void UpdateTimerElapsed()
		{
			TryUpdateParameters();
		}

		private void TryUpdateParameters()
		{
			if(_isDisposed || !_enabled || _pendingUpdates.Count > 0 || _updateTimer.Enabled)
			{
				return;
			}

			if(_enabled)
			{
				_updateTimer.Start();
			}
			foreach(KeyValuePair<ISession, IUpdateGroup> updatedGroup in _updateGroups.ToArray())
			{
				if(updatedGroup.Key.IsConnected)
				{
					_pendingUpdates.Add(updatedGroup.Value);
					updatedGroup.Value.UpdateParameters();
				}
			}
		}

		private IUpdateGroup GetUpdateGroup(ISession session)
		{
			if(!_updateGroups.ContainsKey(session))
			{
				// The group gets the update rate current at creation time and reports back through
				// UpdateGroupUpdated.
				_updateGroups.Add(session, _createUpdateGroup(session, UpdateRate, UpdateGroupUpdated));
			}
			return _updateGroups[session];
		}

		private void ParameterSessionConnected(ISession session, bool isReconnecting)
		{
			TryUpdateParameters();
		}

		private void UpdateGroupUpdated(IUpdateGroup updateGroup)
		{
			_pendingUpdates.Remove(updateGroup);
			TryUpdateParameters();
		}

		private static IUpdateGroup CreateUpdateGroup(ISession session, int updateRate, Action<IUpdateGroup> updated)
		{
			return new UpdateGroup(updateRate, updated);
		}

		private readonly Timer _updateTimer;
		private readonly UpdateGroupFactoryMethod _createUpdateGroup;
		private Dictionary<ISession, IUpdateGroup> _updateGroups = new Dictionary<ISession, IUpdateGroup>();
		private IList<IUpdateGroup> _pendingUpdates = new List<IUpdateGroup>();
		private bool _isDisposed;
		private bool _enabled;
	}
}
