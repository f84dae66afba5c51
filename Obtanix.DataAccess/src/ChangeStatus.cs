/*
 * Tracks whether anything changed since the last Reset and notifies listeners. Parameters are
 * recorded once each through their Changed events, while other items only set a flag. Either kind
 * of change raises StatusChanged.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
	public class ChangeStatus : IChangeStatus
	{
		List<IParameter> _changedParameters = new List<IParameter>();
		private bool _otherChanges;

		public ChangeStatus()
		{
		}

		public event ChangeStatusEventHandler StatusChanged;

		/// <summary>
		/// Returns the distinct non-volatile group ids in first-seen order and skips parameters
		/// that are neither basic nor array parameters.
		/// </summary>
		public UInt32[] GetChangedNVGroupIds()
		{
			List<UInt32> nvGroupIds = new List<UInt32>();
			foreach ( IParameter parameter in _changedParameters )
			{
				UInt32 nvGroupId;
				if ( parameter is IBasicParameter )
					nvGroupId = ((IBasicParameter)parameter).Descriptor.NonVolatileGroupId;
				else if ( parameter is IArrayParameter )
					nvGroupId = ((IArrayParameter)parameter).Descriptor.NonVolatileGroupId;
				else
					continue;

				if ( !nvGroupIds.Contains( nvGroupId ) )
					nvGroupIds.Add( nvGroupId );
			}
			return nvGroupIds.ToArray();
		}

		public bool HasChanges
		{
			get { return _changedParameters.Count > 0 || _otherChanges; }
		}

		public void ItemChanged( object item )
		{
			_otherChanges = true;
			SignalChanged();
		}

		public void ListenForChanges( IParameter parameter )
		{
			parameter.Changed += ParameterChanged;
		}

		public void StopListeningForChanges( IParameter parameter )
		{
			parameter.Changed -= ParameterChanged;
		}

		void ParameterChanged( IParameter parameter )
		{
			if ( !_changedParameters.Contains(parameter) )
				_changedParameters.Add( parameter );
			SignalChanged();
		}

		/// <summary>
		/// Clears the state without raising StatusChanged and without unsubscribing from
		/// parameters.
		/// </summary>
		public void Reset()
		{
			_changedParameters.Clear();
			_otherChanges = false;
		}

		private void SignalChanged()
		{
			if ( StatusChanged != null )
				StatusChanged( this );
		}
	}
}
