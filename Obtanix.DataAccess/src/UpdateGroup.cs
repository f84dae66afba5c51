using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// A base class for a group of parameters which you update on demand.
	/// </summary>
    public class UpdateGroup : IUpdateGroup
    {
        private readonly Action<IUpdateGroup> _updated;

		/// <summary>
		/// Creates a scanlist group. 
		/// </summary>
		/// <param name="priority"></param>
        public UpdateGroup(int priority)
			: this(priority, null)
        {
        }

	    // Holds the individual loops which manage updating the value and notifying on change for individually updated parameters
	    private readonly List<UpdateNotificationRegistry> _updateNotificationRegistries = new List<UpdateNotificationRegistry>();
	    // Waits for the individual update loops to cease and then signals update complete
		private readonly ICollection<UpdateNotificationRegistry> _pendingUpdates = new List<UpdateNotificationRegistry>();

		/// <summary>
		/// Creates a scanlist group. <paramref name="updated"/> being null 
		/// indicates you are not interested in the callback.
		/// </summary>
		/// <param name="priority"></param>
		/// <param name="updated">Callback that gets called when an update is finished</param>
	    public UpdateGroup(int priority, Action<IUpdateGroup> updated)
	    {
		    Priority = priority;
		    _updated = updated;
	    }

		/// <summary>
		/// This priority that will be used when updating this item
		/// </summary>
	    public int Priority { get; set; }

	    /// <summary>
	    /// Gets a list of all the <see cref="IUpdateValue"/>s in this group.
	    /// </summary>
	    public virtual List<IUpdateValue> Parameters => _updateNotificationRegistries.Select(registry => registry.Parameter).ToList();

		/// <summary>
		/// Add a new parameter to the group
		/// </summary>
		/// <param name="parameter">The parameter to add</param>
		/// <param name="user">A key that can be used to distinguish between users of parameters.
		/// This is primarily used to prevent the same user from adding a parameter.</param>
		public virtual void Add(IUpdateValue parameter, object user)
		{
			// A parameter already in the group, compared by reference, only gains the user. It
			// does not get a second registry.
			AddIndividual(parameter, user);
		}

		/// <summary>
		/// Remove the specified IUpdateValue from the group.
		/// </summary>
		/// <param name="parameter">The IUpdateValue to remove.</param>
		/// <param name="user">The key that was used when the parameter was added. If this is different from the
		/// parameter used to add or if a parameter was added multiple times with different keys, it will only be 
		/// removed for that parameter. If the propper value is supplied then it will really be removed from the 
		/// group.</param>
		public virtual void Remove(IUpdateValue parameter, object user)
		{
			RemoveFromUpdateNotificationRegistries(parameter, user);
		}

		/// <summary>
		/// Removes all the parameters from the group.
		/// </summary>
		public virtual void Clear()
		{
		    // Disposing each registry unsubscribes it from its parameter, so late value updates
		    // cannot reach UpdateFinished. Clear never invokes the completion callback.
		    foreach (UpdateNotificationRegistry registry in _updateNotificationRegistries.ToArray())
		    {
		        registry.Dispose();
		    }
			_updateNotificationRegistries.Clear();
			// Pending entries are dropped with their registries, so the next update round starts
			// from an empty set.
			_pendingUpdates.Clear();
		}

		/// <summary>
		/// Returns true of there are no parameters in the group
		/// </summary>
		public virtual bool IsEmpty => _updateNotificationRegistries.Count == 0;

		/// <summary>
		/// Update all the parameters now in the group.
		/// </summary>
		public virtual void UpdateParameters()
        {
			// A snapshot is passed so that callbacks which add or remove parameters during the
			// update do not alter the sequence being walked.
			UpdateIndividually(_updateNotificationRegistries.ToArray());
        }


		#region Protected
		/// <summary>
		/// Adds individually updated parameters
		/// </summary>
		/// <param name="individual">The individually updated parameters</param>
		public void AddAndUpdateIndividually(IEnumerable<UpdateNotificationRegistry> individual)
		{
		    // Registries added here skip the per-parameter user merge done by AddIndividual. The
		    // sequence is also enumerated again below, so a lazy sequence would be re-evaluated.
		    _updateNotificationRegistries.AddRange(individual);

		    UpdateIndividually(individual);
		}

		/// <summary>
		/// Returns true of any parameters in the group have not finished updating
		/// </summary>
		protected virtual bool UpdatesPending => _pendingUpdates.Count > 0;

		/// <summary>
		/// Performs the actual parameter updates
		/// </summary>
		/// <param name="updateRegistries">The registries containing the parameters to update and what uses they are serving</param>
		private void UpdateIndividually(IEnumerable<UpdateNotificationRegistry> updateRegistries)
		{
			// Everything is marked pending before any update starts. A parameter that reports back
			// synchronously from UpdateValue therefore cannot leave the pending set empty early
			// and trigger the callback too soon.
			foreach (UpdateNotificationRegistry updateRegistry in updateRegistries)
			{
				_pendingUpdates.Add(updateRegistry);
			}
			foreach (UpdateNotificationRegistry updateRegistry in updateRegistries)
			{
				updateRegistry.UpdateValue(Priority);
			}
		}

        /// <summary>
        /// Updates the pending updates tracking and signals if a parameter finished updating
        /// </summary>
        /// <param name="sender">The parameter which finished updating</param>
		protected void UpdateFinished(UpdateNotificationRegistry sender)
		{
			// Only registries still pending count. Repeat notifications, and value updates outside
			// a requested round, are ignored.
			if(_pendingUpdates.Remove(sender))
			{
				TrySignalUpdateComplete();
			}
		}

		/// <summary>
		/// If all the parameters are finished updating signals to the callback.
		/// </summary>
		protected void TrySignalUpdateComplete()
		{
			// The callback fires only when nothing is pending and the group is not empty. For
			// example, with three pending parameters it fires once, on the third completion.
			if (!UpdatesPending && _updated != null && !IsEmpty)
			{
				_updated(this);
			}
		}

	    /// <summary>
	    /// Adds a new updater to the group.
	    /// </summary>
	    /// <param name="registry"></param>
	    protected void AddUpdateNotificationRegistry(UpdateNotificationRegistry registry)
	    {
	        _updateNotificationRegistries.Add(registry);
	    }

		/// <summary>
		/// Adds an individually update parameter to the group. If the 
		/// parameter is already part of the group then the user is added to the existing 
		/// parameter user list.
		/// </summary>
		/// <param name="parameter">The IUpdateValue to add</param>
		/// <param name="user">The user key</param>
		protected void AddIndividual(IUpdateValue parameter, object user)
		{
		    // Registries are matched by parameter reference. The first registry that accepts the
		    // parameter takes the user.
		    foreach (UpdateNotificationRegistry registry in _updateNotificationRegistries.ToArray())
		    {
		        if (registry.AddUser(parameter, user))
		        {
		            return;
		        }
		    }

		    // The new registry subscribes to the parameter at once, but it is not asked to update
		    // until the next UpdateParameters.
		    AddUpdateNotificationRegistry(new UpdateNotificationRegistry(parameter, user, UpdateFinished));
		}

		/// <summary>
		/// Removes an individually updateed parameter or user of a parameter. If the individual update loop for this parameter
		/// has no users it is canceled.
		/// </summary>
		/// <param name="parameter">The individually updated parameter to remove</param>
		/// <param name="user">The user of the parameter to remove the parameter for</param>
		protected void RemoveFromUpdateNotificationRegistries(IUpdateValue parameter, object user)
		{
		    foreach (UpdateNotificationRegistry registry in _updateNotificationRegistries.ToArray())
		    {
		        if (registry.RemoveUser(parameter, user))
		        {
		            // A registry is dropped only when its last user is gone. Other users keep it
		            // updating.
		            if (!registry.IsBeingUsed)
		            {
		                _updateNotificationRegistries.Remove(registry);
                        // Removing a pending registry can leave nothing pending, which is why
                        // completion is checked right after; outside a round nothing is checked.
                        bool wasPending = _pendingUpdates.Remove(registry);
		                registry.Dispose();
		                if (wasPending)
			                TrySignalUpdateComplete();
		                return;
		            }
		        }
		    }
		}
		#endregion
	}
}
