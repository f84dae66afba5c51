/*
 * A Device pairs one DeviceBinding (a session plus an optional designed-device map) with a shared
 * parameter document cache and republishes what happens on that session. Document availability
 * events go straight to the cache. Login, logout and the security events come from the session's
 * ISecurity object: the constructor subscribes to them and Dispose removes the same handlers.
 * SecurityLevelChanged and RequestForCredentials keep their own delegate fields, so a late
 * subscriber can be called at once with the current state. SuspendObservers and RestoreObservers
 * save and bring back every subscriber on a stack, so a temporary user can take over the events in
 * between.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess.Security;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    public class Device : IDisposable
    {
        private readonly ParameterDocumentCache _parameterDocumentCache;
        private readonly DeviceBinding _binding;

        private Action<Device> _requestForCredentials;
        private Action<Device> _securityLevelChanged;
        /// <summary>
        /// Each SuspendObservers pushes one snapshot and each RestoreObservers pops the latest, so
        /// nested suspensions unwind in reverse order; Dispose sets this to null, so neither method
        /// may be called after disposal.
        /// </summary>
        private Stack<DeviceObservers> _observers = new Stack<DeviceObservers>();

        public Device(DeviceBinding binding, ParameterDocumentCache parameterDocumentCache)
        {
            _binding = binding;
            _parameterDocumentCache = parameterDocumentCache;

            InitializeSecurity();
        }

        public void Dispose()
        {
            // Security reads through the session, so with no session the rest of Dispose would
            // throw; such a device is left as it is.
            if (_binding.Session == null) return;
            _parameterDocumentCache.Disconnect(_binding.Session);

            if (Security != null)
            {
                Security.SecurityLevelChanged -= InternalSecurityLevelChanged;
                Security.CredentialsRequested -= InternalCredentialsRequested;
                Security.AutomaticLoginFailed -= InternalAutomaticLoginFailed;
            }

            // Disposed is raised before the delegates are cleared, so its handlers still run, but
            // no later event reaches any subscriber.
            Disposed?.Invoke(this);
            Disposed = null;

            ClearAllDelegates();
            _observers = null;
        }

        /// <summary>
        /// Runs only when the session exposes an ISecurity; the three subscriptions made here match
        /// the three removals in Dispose.
        /// </summary>
        private void InitializeSecurity()
        {
            if (!SupportsSecurity) return;

            Security.SecurityLevelChanged += InternalSecurityLevelChanged;
            Security.CredentialsRequested += InternalCredentialsRequested;
            Security.AutomaticLoginFailed += InternalAutomaticLoginFailed;

            // Only the DASecurity implementation gets a back reference to this device.
            var daSecurity = Security as DASecurity;
            if (daSecurity != null)
                daSecurity.Device = this;
        }

        public event Action<IParameterDocument> ParameterDocumentAvailable
        {
            add => _parameterDocumentCache.ParameterDocumentAvailable += value;
            remove => _parameterDocumentCache.ParameterDocumentAvailable -= value;
        }

        public event Action<IParameterDocument> ParameterDocumentUnavailable
        {
            add => _parameterDocumentCache.ParameterDocumentUnavailable += value;
            remove => _parameterDocumentCache.ParameterDocumentUnavailable -= value;
        }

        public event Action<Device> SecurityLevelChanged
        {
            add
            {
                // A handler already in the invocation list is ignored. A new handler is called at
                // once if the parameter document is available and the user is logged in with
                // credentials, so a late subscriber still learns the current level.
                if (_securityLevelChanged != null && Array.IndexOf(_securityLevelChanged.GetInvocationList(), value) >= 0) return;
                _securityLevelChanged += value;
                if (ParameterDocument != null && IsLoggedInWithCredentials)
                    value?.Invoke(this);
            }
            remove => _securityLevelChanged -= value;
        }

        public event Action<Device> RequestForCredentials
        {
            add
            {
                // There is no duplicate check here, so a handler added twice runs twice; it is
                // called at once when security is initialized and already waiting for credentials.
                _requestForCredentials += value;
                if (SupportsSecurity && SecurityIsInitialized && Security.RequiresCredentials)
                    value?.Invoke(this);
            }
            remove => _requestForCredentials -= value;
        }

        public event Action<Device> SecurityReLogInFailed;

        public event Action<Device> Disposed;

        public void OpenParameterDocument()
        {
            // The result of this call is not kept; ParameterDocument asks the cache again using
            // the session alone.
            _parameterDocumentCache.GetParameterDocument(_binding.Session, _binding.ToolDeviceToSpecificationsMap);
        }

        public bool MatchesDeviceNetworkId(string deviceNetworkId)
        {
            // Ordinal string comparison; a binding without a session throws here.
            return _binding.Session.DeviceNetworkId.Equals(deviceNetworkId);
        }

        public bool MatchesBinding(DeviceBinding binding)
        {
            return _binding.Equals(binding);
        }

        public bool BoundTo(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            return _binding.ToolDeviceToSpecificationsMap == toolDeviceToSpecificationsMap;
        }

        /// <summary>
        /// When this is false, DeviceName throws because the map is null.
        /// </summary>
        public bool IsBound => _binding.ToolDeviceToSpecificationsMap != null;

        // Queries
        public bool SupportsSecurity => Security != null;
        private bool SecurityIsInitialized => SupportsSecurity && Security.IsInitialized;
        public bool IsLoggedInWithCredentials => SupportsSecurity && Security.IsLoggedInWithCredentials;

        public IParameterDocument ParameterDocument
        {
            get
            {
                // Returns null when there is no cache or the cache holds no document for this
                // session.
                return _parameterDocumentCache?.GetParameterDocument(_binding.Session);
            }
        }

        public ISession Session => _binding.Session;

        public string Identifier => _binding.Session.DeviceId;

        public DeviceName DeviceName => _binding.ToolDeviceToSpecificationsMap.Name;

        public ISecurity Security => _binding.Session.Security;

        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, 
                          Action<Device> loginSucceeded, Action<Device> loginFailed, bool loadingApplication = false)
        {
            // The callbacks are wrapped so that callers receive this device, and the failure value
            // is dropped.
            Security.LogIn(credentialsDictionary,
                            () => loginSucceeded?.Invoke(this),
                            failure => loginFailed?.Invoke(this), 
                            loadingApplication);
        }

        public void LogOut(Action logoutSucceeded, Action<string> logoutFailed)
        {
            Security.LogOut(logoutSucceeded, logoutFailed);
        }

        private void InternalSecurityLevelChanged(ISecurity security)
        {
            SignalSecurityLevelChanged();
        }

        private void InternalCredentialsRequested(ISecurity security)
        {
            SignalRequestForCredentials();
        }

        private void InternalAutomaticLoginFailed()
        {
            SignalSecurityReLogInFailed();
        }

        private void SignalSecurityLevelChanged()
        {
            _securityLevelChanged?.Invoke(this);
        }

        private void SignalRequestForCredentials()
        {
            // With no credential listeners nothing is signalled, not even a level change.
            if (_requestForCredentials == null) return;

            _requestForCredentials(this);
            // If a handler logged in while it ran (for example by calling LogIn synchronously),
            // the level change is raised straight away.
            if (Security.IsLoggedInWithCredentials) SignalSecurityLevelChanged();
        }

        private void SignalSecurityReLogInFailed()
        {
            SecurityReLogInFailed?.Invoke(this);
        }

        private void ClearAllDelegates()
        {
            _securityLevelChanged = null;
            SecurityReLogInFailed = null;
            _requestForCredentials = null;
            Disposed = null;
        }

        /// <summary>
        /// Copies the four current delegate chains into one snapshot and then clears them, so no
        /// handler fires until RestoreObservers runs.
        /// </summary>
        public void SuspendObservers()
        {
            var observers = new DeviceObservers
            {
                SecurityLevelChanged = _securityLevelChanged,
                RequestForCredentials = _requestForCredentials,
                SecurityReLogInFailed = SecurityReLogInFailed,
                Disposed = Disposed
            };

            ClearAllDelegates();

            _observers.Push(observers);
        }

        public void RestoreObservers()
        {
            // An empty stack, such as after a Restore with no matching Suspend, leaves the
            // subscribers as they are.
            if (_observers.Count == 0) return;

            var observers = _observers.Pop();

            ClearAllDelegates();
            // These two go through the public add accessors, so a restored handler can be called
            // at once, just like a new subscriber, when the current security state calls for it.
            SecurityLevelChanged += observers.SecurityLevelChanged;
            RequestForCredentials += observers.RequestForCredentials;
            // These two are assigned directly, so nothing replays for them.
            SecurityReLogInFailed = observers.SecurityReLogInFailed;
            Disposed = observers.Disposed;
        }
    }
}
