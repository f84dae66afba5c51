using System;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// NullChangeStatus: This class serves as a singleton for other classes. The
	/// null pattern eliminates checks to see if an object is set to null.
	/// </summary>
	[Serializable]
	public class NullChangeStatus : IChangeStatus
	{
		public static NullChangeStatus SINGLETON = new NullChangeStatus();

		public NullChangeStatus()
		{
		}

		public void ListenForChanges(IParameter parameter)
		{
		}

		public void StopListeningForChanges(IParameter parameter)
		{
		}

		public event ChangeStatusEventHandler StatusChanged;

		public bool HasChanges
		{
			get { return false; }
		}

		public void ItemChanged(object item)
		{
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Returns a new empty array on each call, never null.
		/// </summary>
		public uint[] GetChangedNVGroupIds()
		{
			return new uint[0];
		}
	}
}
