/*
 * Tracks parameter document users and tells them when documents become available or unavailable,
 * driven by device events from the network an INetworkProvider supplies. Device-bound users in
 * _parameterDocumentUsers hear only about documents associated with their IDeviceAssociate device
 * name; independent listeners hear about every document. Both kinds share _pollingGroupProviders,
 * whose delegate is called anew for each notification. Documents are collected as devices raise
 * ParameterDocumentAvailable, so registration can answer at once from the current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.DataAccess
{
	public class ParameterDocumentUserRegistry : IDisposable
	{
		public delegate IParameterPollingGroupProvider PollingGroupProviderDelegate();
		public ParameterDocumentUserRegistry(INetworkProvider networkProvider)
		{
			_networkProvider = networkProvider;
			_networkProvider.NetworkChanged += NetworkChanged;
		}

		/// <summary>
		/// Without a provider no network is tracked; documents arrive only through direct calls to
		/// ParametersAvailable.
		/// </summary>
		public ParameterDocumentUserRegistry()
		{
		}

		public void Dispose()
		{
			// Detaches from the provider first, then from the network and its devices, then tells
			// every user its parameters are unavailable before forgetting the documents.
			if(_networkProvider != null)
			{
				_networkProvider.NetworkChanged -= NetworkChanged;
			}
			if(_network != null)
			{
				NetworkChanged(null);
			}
			ClearListeners();
			_parameterDocuments.Clear();
		}

		public INetworkProvider NetworkProvider
		{
			get { return _networkProvider; }
		}

		public bool IsRegistered(IParameterDocumentUser parameterDocumentUser)
		{
			return _parameterDocumentUsers.Contains(parameterDocumentUser) || _parameterDocumentIndependentListeners.Contains(parameterDocumentUser);
		}

		public void RegisterParameterDocumentUser(IParameterDocumentUser parameterDocumentUser, PollingGroupProviderDelegate getPollingGroup)
		{
			// A user already in _pollingGroupProviders, including one registered as independent,
			// is not added again and keeps its first provider; the callback below still uses the
			// getPollingGroup passed here.
			if(!_pollingGroupProviders.ContainsKey(parameterDocumentUser))
			{
				_parameterDocumentUsers.Add(parameterDocumentUser);
				_pollingGroupProviders.Add(parameterDocumentUser, getPollingGroup);
			}

			// Users that are not IDeviceAssociate never match, so they are always told parameters
			// are unavailable.
			IParameterDocument parameterDocument = _parameterDocuments.FirstOrDefault(document => 
			                                                                          parameterDocumentUser is IDeviceAssociate deviceUser && document.IsAssociatedWithDevice(deviceUser.DeviceName));
			if(parameterDocument != null)
			{
				parameterDocumentUser.ParametersAvailable(parameterDocument, getPollingGroup());
			}
			else
			{
				parameterDocumentUser.ParametersUnavailable(getPollingGroup());
			}
		}

		public void UnregisterParameterDocumentUser(IParameterDocumentUser parameterDocumentUser)
		{
			_parameterDocumentUsers.Remove(parameterDocumentUser);
			// A user that was never registered gets no callback; a registered one is told
			// unavailable with its stored provider before the entry is dropped.
			if(_pollingGroupProviders.TryGetValue(parameterDocumentUser, out PollingGroupProviderDelegate getPollingGroupProvider))
			{
				parameterDocumentUser.ParametersUnavailable(getPollingGroupProvider());
			}
			_pollingGroupProviders.Remove(parameterDocumentUser);
		}

		public void RegisterIndependentParameterDocumentUser(IParameterDocumentUser parameterDocumentUser, PollingGroupProviderDelegate pollingGroup)
		{
			// A repeated registration is not listed twice and keeps the first stored provider, but
			// the user is notified again.
			if(!_parameterDocumentIndependentListeners.Contains(parameterDocumentUser))
			{
				_parameterDocumentIndependentListeners.Add(parameterDocumentUser);
			}
			if(!_pollingGroupProviders.ContainsKey(parameterDocumentUser))
			{
				_pollingGroupProviders.Add(parameterDocumentUser, pollingGroup);
			}

			if(ContainsParameterDocuments)
			{
				// Only the first collected document is reported, even when several are held.
				parameterDocumentUser.ParametersAvailable(_parameterDocuments[0], pollingGroup());
			}
			else
			{
				parameterDocumentUser.ParametersUnavailable(pollingGroup());
			}
		}

		public void UnregisterIndependentParameterDocumentUser(IParameterDocumentUser parameterDocumentUser)
		{
			_parameterDocumentIndependentListeners.Remove(parameterDocumentUser);
			if(_pollingGroupProviders.TryGetValue(parameterDocumentUser, out PollingGroupProviderDelegate getPollingGroup))
			{
				parameterDocumentUser.ParametersUnavailable(getPollingGroup());
			}
			_pollingGroupProviders.Remove(parameterDocumentUser);
		}

		public void ClearListeners()
		{
			// A device user associated with several documents is told unavailable once per
			// document; independent listeners are told once each.
			foreach(IParameterDocument parameterDocument in _parameterDocuments)
			{
				foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentUsers)
				{
					if(parameterDocumentUser is IDeviceAssociate deviceUser && parameterDocument.IsAssociatedWithDevice(deviceUser.DeviceName))
					{
						parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
					}
				}
			}
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentIndependentListeners)
			{
				parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
			}
			_parameterDocumentUsers.Clear();
			_pollingGroupProviders.Clear();
			_parameterDocumentIndependentListeners.Clear();
		}

		public bool ContainsParameterDocuments
		{
			get { return _parameterDocuments.Count > 0; }
		}

		public void ParametersAvailable(IParameterDocument parameterDocument)
		{
			if(!_parameterDocuments.Contains(parameterDocument))
			{
				_parameterDocuments.Add(parameterDocument);
			}
			// Callbacks may unregister users, so the loop walks a snapshot and rechecks membership
			// before each call, skipping anyone removed by an earlier callback.
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentUsers.ToArray())
			{
				if(_parameterDocumentUsers.Contains(parameterDocumentUser)
				   && parameterDocumentUser is IDeviceAssociate deviceUser
				   && parameterDocument.IsAssociatedWithDevice(deviceUser.DeviceName))
				{
					parameterDocumentUser.ParametersAvailable(parameterDocument, _pollingGroupProviders[parameterDocumentUser]());
				}
			}
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
			{
				parameterDocumentUser.ParametersAvailable(parameterDocument, _pollingGroupProviders[parameterDocumentUser]());
			}
		}

		public void ParametersUnavailable(IParameterDocument parameterDocument)
		{
			// A document that was never collected leaves the list unchanged, but matching users
			// are still notified.
			_parameterDocuments.Remove(parameterDocument);
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentUsers.ToArray())
			{
				if(_parameterDocumentUsers.Contains(parameterDocumentUser)
				   && parameterDocumentUser is IDeviceAssociate deviceUser
				   && parameterDocument.IsAssociatedWithDevice(deviceUser.DeviceName))
				{
					parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
				}
			}
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
			{
				parameterDocumentUser.ParametersUnavailable(_pollingGroupProviders[parameterDocumentUser]());
			}
		}

		public void DeviceSecurityLevelChanged(Device device)
		{
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentUsers.ToArray())
			{
				// Association is tested against the document held by the device whose security
				// level changed.
				if(_parameterDocumentUsers.Contains(parameterDocumentUser)
				   && parameterDocumentUser is IDeviceAssociate deviceUser
				   && device.ParameterDocument.IsAssociatedWithDevice(deviceUser.DeviceName))
				{
					parameterDocumentUser.SecurityLevelChanged(_pollingGroupProviders[parameterDocumentUser]());
				}
			}
			foreach(IParameterDocumentUser parameterDocumentUser in _parameterDocumentIndependentListeners.ToArray())
			{
				parameterDocumentUser.SecurityLevelChanged(_pollingGroupProviders[parameterDocumentUser]());
			}
		}

		private void NetworkChanged(INetwork network)
		{
			// Before switching, the old network's DeviceCreated handler and every device's
			// listeners are removed so it sends no more events; passing null only detaches.
			if(_network != null)
			{
				_network.DeviceCreated -= DeviceCreated;
				foreach(Device device in _network.Devices)
				{
					RemoveDeviceListeners(device);
				}
			}
			_network = network;
			if(_network != null)
			{
				_network.DeviceCreated += DeviceCreated;
			}
		}

		private void DeviceCreated(Device device)
		{
			// Listeners are attached as the network creates each device, and its Disposed event
			// removes them again; SecurityLevelChanged is hooked only when the device supports
			// security.
			device.Disposed += RemoveDeviceListeners;
			if(device.SupportsSecurity)
			{
				device.SecurityLevelChanged += DeviceSecurityLevelChanged;
			}
			device.ParameterDocumentUnavailable += ParametersUnavailable;
			device.ParameterDocumentAvailable += ParametersAvailable;
		}

		private void RemoveDeviceListeners(Device device)
		{
			device.Disposed -= RemoveDeviceListeners;
			// Removal is unconditional, including SecurityLevelChanged on devices that never had
			// it hooked.
			device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
			device.ParameterDocumentUnavailable -= ParametersUnavailable;
			device.ParameterDocumentAvailable -= ParametersAvailable;
		}

		readonly INetworkProvider _networkProvider;
		INetwork _network;
		List<IParameterDocumentUser> _parameterDocumentUsers = new List<IParameterDocumentUser>();
		Dictionary<IParameterDocumentUser, PollingGroupProviderDelegate> _pollingGroupProviders = new Dictionary<IParameterDocumentUser, PollingGroupProviderDelegate>();
		List<IParameterDocumentUser> _parameterDocumentIndependentListeners = new List<IParameterDocumentUser>();
		List<IParameterDocument> _parameterDocuments = new List<IParameterDocument>();
	}
}
