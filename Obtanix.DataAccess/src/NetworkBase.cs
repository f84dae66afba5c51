using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
	public abstract class NetworkBase : INetwork, INotifyPropertyChanged
	{
		public NetworkBase(IParameterDocumentBuilder parameterDocumentBuilder, INetworkPropertiesStore propertiesStore)
		{
			this.NetworkPropertiesStore = propertiesStore;
			_parameterDocumentCache = new ParameterDocumentCache(parameterDocumentBuilder);
		}

		/// <summary>
		/// The same delegate is added only once. A new handler is immediately called for every
		/// session that already exists, so it starts out current.
		/// </summary>
		public event Action<ISession> SessionCreated
		{
			add
			{
				if (this._sessionCreated != null && Array.IndexOf(this._sessionCreated.GetInvocationList(), value) >= 0)
				{
					return;
				}
				this._sessionCreated += value;
				foreach (ISession session in _sessions.Values)
				{
					value?.Invoke(session);
				}
			}
			remove
			{
				this._sessionCreated -= value;
			}
		}

		public event Action<INetwork> StatusChanged;
		public event Action<INetwork> Disposed;
		public event Action<INetwork> Disconnected;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Register this callback to be called when a device is created.  Any devices that already exist in the network
		/// when this is registered will cause this callback to be called.
		/// </summary>
		public event Action<Device> DeviceCreated
		{
			add
			{
				if (this._deviceCreated != null && Array.IndexOf(this._deviceCreated.GetInvocationList(), value) >= 0) { return; }
				this._deviceCreated += value;
				//send out current device creation list to it so it is current
				foreach (Device device in this._devices.Values)
				{
					value?.Invoke(device);
				}
			}
			remove
			{
				this._deviceCreated -= value;
			}
		}

		/// <summary>
		/// Indicates whether or not the Network is capable of connecting.
		/// </summary>
		/// <value>True - The network can connect</value>
		/// <value>False - The network cannot connect</value>
		[Browsable(false)]
		public virtual bool CanConnect
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the number of devices that are connected. A device is connected when 
		/// its status is connected.
		/// </summary>
		[Browsable(false)]
		public int ConnectedDeviceCount
		{
			get
			{
				int connectedDeviceCount = 0;
				foreach (ISession session in _sessions.Values)
				{
					if (session.IsConnected)
					{
						connectedDeviceCount += 1;
					}
				}
				return connectedDeviceCount;
			}
		}

		/// <summary>
		/// Gets the number of devices that are reconnecting.
		/// </summary>
		[Browsable(false)]
		public int ReconnectingDeviceCount
		{
			get
			{
				int reconnectingDeviceCount = 0;
				foreach (ISession session in _sessions.Values)
				{
					if (!session.IsConnected)
					{
						reconnectingDeviceCount += 1;
					}
				}
				return reconnectingDeviceCount;
			}
		}

		public virtual void Disconnect()
		{
			Disconnect(this.Sessions);
		}

		private bool IsConnected
		{
			get
			{
				return _sessions.Count != 0;
			}
		}

		/// <summary>
		/// Unhooks SessionDisposed first. Otherwise session.Dispose() would call back into
		/// Disconnect for the same session.
		/// </summary>
		private void Disconnect(ISession session)
		{
			session.Disposed -= this.SessionDisposed;
			DestroyDevice(session);
			if (!session.IsDisposed)
			{
				session.Dispose();
			}
		}

		/// <summary>
		/// Each session is removed from _sessions before it is torn down. Once none remain, all
		/// devices are dropped, and StatusChanged and then Disconnected are raised.
		/// </summary>
		public virtual void Disconnect(ISession[] sessions)
		{

			foreach (ISession session in sessions)
			{
				//remove the session.
				foreach (String key in _sessions.Keys.ToArray())
				{
					if (this._sessions[key] == session)
					{
						_sessions.Remove(key);
						break;
					}
				}
				Disconnect(session);
			}
			if (!IsConnected)
			{
				_devices.Clear();
				this.SignalStatusChanged();
				this.SignalDisconnected();
			}
		}

		/// <summary>
		/// Create a device for the session of the given binding.  A device that already exists for that session
		/// and does not match the binding is disposed and replaced.
		/// </summary>
		/// <param name="binding"></param>
		/// <returns>The created device.</returns>
		public Device CreateDevice(DeviceBinding binding)
		{
			Device device = null;
			if (this._devices.ContainsKey(binding.Session))
			{
				device = this._devices[binding.Session];
				if (device.MatchesBinding(binding)) { throw new InvalidOperationException("There is already a device for this binding"); }

				this._devices.Remove(binding.Session);
				device.Dispose();
			}

			if (binding.Session.Security == null)
			{
				binding.Session.CreateSecurity();
			}

			device = new Device(binding, _parameterDocumentCache);
			this._devices.Add(binding.Session, device);
			if (_deviceCreated != null)
			{
				_deviceCreated(device);
			}

			return device;
		}

		public void DestroyDevice(ISession session)
		{
			Device device = GetDevice(session);
			if (device == null) { return; }
			this._devices.Remove(session);
			device.Dispose();
		}

		/// <summary>
		/// Returns a device for a given session.  The device must first be created using the CreateDevice method.
		/// </summary>
		public Device GetDevice(ISession session)
		{
			if (!this._devices.ContainsKey(session)) { return null; }
			return this._devices[session];
		}

		public Device GetDevice(DeviceBinding binding)
		{
			Device device = this.GetDevice(binding.Session);
			if (device == null || !device.MatchesBinding(binding))
			{
				return null;
			}

			return device;
		}

		public Device[] Devices
		{
			get
			{
				Device[] devices = new Device[this._devices.Count];
				_devices.Values.CopyTo(devices, 0);
				return devices;
			}
		}

		/// <summary>
		/// Serialize a network connection into a string so it can be reconstructed to a 
		/// network at a later time.
		/// </summary>
		public abstract override string ToString();

		public abstract void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed);

		[Browsable(false)]
		public abstract INetworkProperties Properties { get; }

		public virtual string TelemetryName
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Detaches all network handlers and device observers and saves them on a stack. Each call
		/// must be paired with one RestoreCommunications. Nested pairs restore in reverse order.
		/// </summary>
		public void SuspendCommunications()
		{
			NetworkCollaborators collaborators = new NetworkCollaborators();
			collaborators.SessionCreated = this._sessionCreated;
			collaborators.Disposed = this.Disposed;
			collaborators.Disconnected = this.Disconnected;
			collaborators.StatusChanged = this.StatusChanged;
			collaborators.DeviceCreated = this._deviceCreated;

			this.ClearAllDelegates();

			foreach (Device device in this._devices.Values)
			{
				device.SuspendObservers();
			}

			this._parameterDocumentCache.RemoveCollaborators(collaborators);
			this._collaborators.Push(collaborators);
		}

		private void ClearAllDelegates()
		{
			this._sessionCreated = null;
			this.Disposed = null;
			this.Disconnected = null;
			this.StatusChanged = null;
			this._deviceCreated = null;
		}

		/// <summary>
		/// Pop throws an InvalidOperationException when no suspend is pending. Disposed is restored
		/// first, so a network disposed while suspended only notifies its owners and restores
		/// nothing else.
		/// </summary>
		public void RestoreCommunications()
		{
			NetworkCollaborators collaborators = this._collaborators.Pop();

			this.ClearAllDelegates();

			this.Disposed += collaborators.Disposed;
			if (IsDisposed)
			{
				this.SignalDisposed();
				return;
			}

			foreach (Device device in this._devices.Values)
			{
				device.RestoreObservers();
			}

			this._parameterDocumentCache.RestoreCollaborators(collaborators);

			// Restoring through the add accessors replays the current sessions and devices to the
			// restored handlers.
			this.SessionCreated += collaborators.SessionCreated;
			this.Disconnected += collaborators.Disconnected;
			this.StatusChanged += collaborators.StatusChanged;
			this.DeviceCreated += collaborators.DeviceCreated;
		}

		/// <summary>
		/// Null when there are no sessions. Otherwise each session's statistics are followed by a
		/// blank line. For example, sessions "A" and "B" give "A\n\nB\n\n".
		/// </summary>
		[Browsable(false)]
		public string CommunicationStatistics
		{
			get
			{
				if (!this.IsConnected) { return null; }
				string result = null;
				foreach (ISession session in _sessions.Values)
				{
					result = result + session.CommunicationStatistics + "\n\n";
				}
				return result;
			}
		}

		/// <summary>
		/// Check to see if the given session is owned by this network instance.
		/// </summary>
		/// <returns>True if this network has responsibility for the session, false otherwise.</returns>
		public bool OwnsSession(ISession session)
		{
			return this._sessions.ContainsValue(session);
		}

		public virtual bool IsSingleDeviceNetwork { get { return false; } }

		public ISession[] Sessions
		{
			get { return this._sessions.Values.ToArray(); }
		}

		protected bool ContainsSession(string sessionId)
		{

			return this._sessions.Keys.Contains(sessionId);
		}

		/// <summary>
		/// Disposes connected parameter documents.
		/// </summary>
		public virtual void Dispose()
		{
			if (IsDisposed) { return; }
			IsDisposed = true;

			this.Disconnect();

			_parameterDocumentCache.Dispose();

			SignalDisposed();

			ClearAllDelegates();
		}

		/// <summary>
		/// Gets an array of paramter documents for all sessions that have unsaved changes.
		/// </summary>
		public IParameterDocument[] GetParameterDocumentsWithUnsavedChanges()
		{
			List<IParameterDocument> returnList = new List<IParameterDocument>();
			foreach (ISession session in _sessions.Values)
			{
				IParameterDocument paramDoc = this._parameterDocumentCache.GetParameterDocument(session);
				if ((paramDoc != null) && (paramDoc.HasChanged)) { returnList.Add(paramDoc); }
			}
			return returnList.ToArray();
		}

		public virtual IParameterPollingGroup CreatePollingGroup()
		{
			return new ParameterPollingGroup();
		}

		public virtual IParameterPollingGroupProvider CreatePollingGroupProvider()
		{
			return new ParameterPollingGroupProvider();
		}

		public abstract IApplicationProtocolFactory ApplicationProtocolFactory { get; }

		protected virtual void SessionDisposed(ISession session)
		{
			Disconnect(new ISession[] { session });
		}

		/// <summary>
		/// Returns the session with the given identifier, or null if this network has none.
		/// </summary>
		public ISession GetSession(string sessionId)
		{
			if (!_sessions.ContainsKey(sessionId)) { return null; }
			return this._sessions[sessionId];
		}

		/// <summary>
		/// Dictionary.Add throws an ArgumentException for a duplicate identifier, before the
		/// Disposed handler is hooked or SessionCreated fires.
		/// </summary>
		protected void AddSession(ISession session)
		{
			_sessions.Add(session.Identifier, session);
			session.Disposed += this.SessionDisposed;
			if (this._sessionCreated != null) { _sessionCreated(session); }
		}

		protected void SignalStatusChanged()
		{
			if (this.StatusChanged != null) { this.StatusChanged(this); }
		}

		protected void SignalDisconnected()
		{
			if (this.Disconnected != null) { this.Disconnected(this); }
		}

		protected void Properties_PropertyChanged()
		{
			NetworkPropertiesStore.SaveNetworkProperties(ToString(), Properties);
		}

		protected void SignalPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void SignalDisposed()
		{
			if (this.Disposed != null) { this.Disposed(this); }
		}

		protected bool IsDisposed { get; private set; }

		protected ParameterDocumentCache ParameterDocumentCache { get { return this._parameterDocumentCache; } }

		protected INetworkPropertiesStore NetworkPropertiesStore { get; private set; }

		private readonly System.Collections.Generic.Dictionary<string, ISession> _sessions = new System.Collections.Generic.Dictionary<string, ISession>();
		private readonly System.Collections.Generic.Dictionary<ISession, Device> _devices = new System.Collections.Generic.Dictionary<ISession, Device>();
		private System.Collections.Generic.Stack<NetworkCollaborators> _collaborators = new Stack<NetworkCollaborators>();
		private readonly ParameterDocumentCache _parameterDocumentCache;
		private Action<Device> _deviceCreated;
		private Action<ISession> _sessionCreated;
	}

	public class NetworkCollaborators
	{
		public Action<ISession> SessionCreated;
		public Action<IParameterDocument> ParameterDocumentAvailable;
		public Action<IParameterDocument> ParameterDocumentUnavailable;
		public Action<INetwork> Disposed;
		public Action<INetwork> Disconnected;
		public Action<INetwork> StatusChanged;
		public Action<Device> DeviceCreated;
	}
}
