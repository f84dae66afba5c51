/*
 * Tracks and changes a device's access level through three device parameters: a password that is
 * written, a level that is read, and a random number that the device changes once it has processed
 * a written password. When the Device supplies a parameter document, the parameters are wired up
 * and polling of the level starts. A login request is held until the level and then the random
 * number have a first value, and only then is the password written. The private State field orders
 * this exchange and gates every callback, while session events tear it down, announce reconnects
 * and replay the last password.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.Diagnostics;

namespace Obtanix.DataAccess.Security
{
	public class DASecurity : ISecurity
	{
        /// <summary>
        /// Compared as text against the level parameter's string value: a login that leaves the
        /// level reading "0" counts as rejected, and a logout that does not counts as a protocol
        /// failure.
        /// </summary>
        private const string MinimumAuthorityLevel = "0";
        
        private readonly ISession _session;
		private readonly ServlinkDASecurityDescriptor _securityDescriptor;

		private Device _device;
        private IBasicParameter _passwordParameter;
        private IBasicParameter _levelParameter;
        private IBasicParameter _randomNumberParameter;
		private ParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Created once in the constructor and disposed only in SessionDisposed, whereas
        /// _pollingGroup is replaced each time a parameter document arrives; the level and random
        /// number parameters sit here while a login is pending or a random-number subscriber
        /// exists.
        /// </summary>
        private ParameterPollingGroup _highPriorityPollingGroup;
        /// <summary>
        /// Set by any login attempt or by AcceptDefaultAuthorization before the outcome is known,
        /// and never reset in this class; it decides whether initialization raises
        /// AutoAuthenticated or CredentialsRequested.
        /// </summary>
        private bool _hasLoggedIn;
        /// <summary>
        /// Holds the last password whose write completed or failed, and the last level seen; that
        /// Level is what LevelParameterValueUpdated compares against to decide whether
        /// SecurityLevelChanged fires.
        /// </summary>
        private readonly DASecurityCredentials _lastLoginCredentials = new DASecurityCredentials(null);

        private Action<ISecurity> _securityInitialized;
        private Action<ISecurity> _credentialsRequested;
        /// <summary>
        /// At most one pending login or logout is kept: a later SetSecurityLevel call made while
        /// waiting replaces it, and it runs only once the state reaches RandomNumberInitialized.
        /// </summary>
        private Action _deferredSetSecurityLevel;
        private State _state;
		private Action _loginOutSucceeded;
		private Action<string> _loginOutFailed;
        private Action<string> _randomNumberChanged;
        /// <summary>
        /// Reset to null when high-priority monitoring starts, so the next value read counts as
        /// new.
        /// </summary>
        private string _randomNumber;

        public DASecurity(ISession session)
        {
            // The handlers subscribed here are removed only in SessionDisposed.
            _session = session;
            _session.Disposed += SessionDisposed;
            _session.Reconnecting += SessionReconnecting;
            _session.Connected += SessionConnected;
            _securityDescriptor = _session.SidDocument.SecurityDescriptor.ServlinkDASecurityDescriptor;
            _highPriorityPollingGroup = new ParameterPollingGroup(1);
        }

        /// <summary>
        /// Enable high priority monitoring of the security level. This is necessary to obtain the Random Number.
        /// </summary>
        public void EnableHiPriorityMonitoring(Action<string> randomNumberChanged)
        {
            // Nothing moves until a parameter document has supplied the parameters, and the
            // subscriber is kept only if the random number parameter exists, so a call made before
            // the document arrives registers nothing.
            if (_levelParameter != null)
                EnableHiPriorityMonitoring();
            if (_randomNumberParameter != null)
                _randomNumberChanged += randomNumberChanged;
        }

        /// <summary>
        /// Moves the level from the normal group to the high-priority group and adds the random
        /// number to it. The state then waits for a random number: LevelInitialized becomes
        /// InitializingRandomNumber, InitializingLevel becomes InitializingLevelAndRandomNumber,
        /// and other states are left as they are. It relies on the random number parameter having
        /// been set together with the level parameter.
        /// </summary>
        private void EnableHiPriorityMonitoring()
        {
            _levelParameter.RemoveFromPollingGroup(_pollingGroup, this);
            _levelParameter.AddToPollingGroup(_highPriorityPollingGroup,this);
            _randomNumber = null;
            if (_state == State.LevelInitialized)
                _state = State.InitializingRandomNumber;
            else if (_state == State.InitializingLevel) 
                _state = State.InitializingLevelAndRandomNumber;
            _randomNumberParameter.AddToPollingGroup(_highPriorityPollingGroup,this);
        }

        /// <summary>
        /// Disable high priority monitoring.
        /// </summary>
        public void DisableHiPriorityMonitoring()
        {
            // Because subscribers are cleared, later calls to SignalLogInSucceeded and
            // SignalLogInOutFailed drop back to normal monitoring on their own.
            _randomNumberChanged = null;
            if (_levelParameter != null)
            {
                _levelParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _levelParameter.AddToPollingGroup(_pollingGroup, this);
            }
            if (_randomNumberParameter != null)
            {
                _randomNumberParameter.RemoveFromPollingGroup(_highPriorityPollingGroup,this);
                // Returning to LevelInitialized means the next login goes through
                // EnableHiPriorityMonitoring and waits for a fresh random number again.
                _state = State.LevelInitialized;
            }
        }

        /// <summary>
		/// Event raised when the security level has changed.
		/// </summary>
		public event Action<ISecurity> SecurityLevelChanged;

        /// <summary>
        /// Event raised when the DA security state is changed.
        /// </summary>
        public event Action StateChanged;

        /// <summary>
        /// Event raised when the DA security was unable to re-login automatically.
        /// </summary>
        public event Action AutomaticLoginFailed;

        /// <summary>
        /// Event raised when there are no credentials on file.
        /// </summary>
        public event Action<ISecurity> CredentialsRequested
        {
            add 
            {
                _credentialsRequested += value;
                // As SecurityInitialized: only once initialized, and only while not logged in.
                if (IsInitialized && !_hasLoggedIn)
                    value(this);
            }
            remove 
            {
                _credentialsRequested -= value;
            }
        }

        /// <summary>
        /// Event raised when the security level is above minimum for the first time.
        /// </summary>
        public event Action<ISecurity> AutoAuthenticated
        {
            add 
            {
                _securityInitialized += value;
                // A handler added after initialization is invoked at once if a login has already
                // been attempted or accepted, so late subscribers are not missed.
                if (IsInitialized && _hasLoggedIn)
                    value(this);
            }
            remove 
            {
                _securityInitialized -= value;
            }
        }

        /// <summary>
        /// Get the type of authentication used by the security mechanism
        /// </summary>
        public Obtanix.Sid.SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get { return _session.SidDocument.SecurityDescriptor.ServlinkAuthenticationType; }
        }

        /// <summary>
        /// Check if the login level of the security is above <paramref name="level"/>
        /// </summary>
        public bool AuthorizedAt(int level)
        {
            // Level 0 is granted even before any level has been read. For higher levels the
            // parameter must exist and be valued, and its text read as an integer must reach the
            // request: a device level of "2" passes AuthorizedAt(2) and fails AuthorizedAt(3).
            if (level == 0)
                return true;
            return !( _levelParameter == null || !_levelParameter.IsValued || _levelParameter.TextValue.AsInt() < level);
        }
        
        /// <summary>
        /// Indicates whether the login level of the security is not above 0
        /// </summary>
        public bool RequiresCredentials
        {
          // False as soon as a login has been attempted or accepted, even a failed one, and also
          // whenever the device reports a level of 1 or more.
          get { return !(IsLoggedInWithCredentials || _hasLoggedIn) ; }
        }
        
        /// <summary>
        /// Indicates whether the login level of the security is above 0
        /// </summary>
        public bool IsLoggedInWithCredentials
        {
            get { return AuthorizedAt(1); }
        }

        /// <summary>
        /// Indicates whether the security is initialized.
        /// </summary>
        public bool IsInitialized
        {
            // While a level read completes in InitializingLevelAndRandomNumber, the callbacks
            // raised from SecurityInitialized still see this as false, because the state is
            // advanced only after them.
            get { return _state != State.InitializingLevel && _state != State.InitializingLevelAndRandomNumber && _state != State.Disposed; }
        }
        
        /// <summary>
        /// Checks whether the security model can validate the security credentials provided.
        /// </summary>
        public bool IsValidCredentials(object securityCredentials)
        {
            // Only the two credential types are recognised; any other object, including null, is
            // rejected, and a null or empty password fails either type.
            if (securityCredentials is DASecurityCredentials)
                return !string.IsNullOrEmpty(((DASecurityCredentials)securityCredentials).Password);
            if (securityCredentials is SecurityCredentials)
                return !string.IsNullOrEmpty(((SecurityCredentials)securityCredentials).Password);
            return false;
        }

        /// <summary>
        /// Credentials last supplied, used for re-login
        /// </summary>
        public object LastLoginCredentials
        {
            get { return _lastLoginCredentials; }
        }

        /// <summary>
        /// Indicates whether the security can login with the change the current login level
        /// </summary>
        public bool CanLogin
        {
            // Excluding PasswordWritten stops a second write from starting before the device has
            // answered the first.
            get { return !_session.IsDisposed && _session.IsConnected && (_session.SidDocument != null) && 
                (_session.SidDocument.SupportsServlinkSecurity || _session.SidDocument.SupportsXcpSecurity) 
                && _state != State.PasswordWritten && _state != State.Disposed; }
        }

        /// <summary>
        /// Indicates whether communication with the device has been snapped
        /// </summary>
        public bool CommunicationLost
        {
            get {return _session.IsDisposed || !_session.IsConnected; }
        }

        /// <summary>
        /// Log in using Security Service
        /// </summary>
        public void LogIn(ISecurityLoginOperation loginOperation, Action loginSucceeded, Action<string> loginFailed)
        {
            if (!CanLogin)
                return;

            // Set before the attempt, so later initializations raise AutoAuthenticated whatever
            // the outcome.
            _hasLoggedIn = true;
            // Any operation that is not a DASecurityLoginOperation makes the cast throw.
            SetSecurityLevel(((DASecurityLoginOperation)loginOperation).Password, loginSucceeded,loginFailed);
        }
		
        /// <summary>
        /// Log in using the credentials passed in if one matches the device id and sid specification
        /// </summary>
        public void LogIn(IDictionary<DeviceIdAndSidSpecification,object> credentialsDictionary, Action loginSucceeded, Action<string> loginFailed, bool loadingApplication = false)
        {
            // Returns without calling either callback when the dictionary is null, a login is
            // already waiting, or CanLogin is false.
            if (credentialsDictionary == null || _deferredSetSecurityLevel != null || !CanLogin)
                return;

            _hasLoggedIn = true;
            // Credentials are matched on the pair of the session's device id and its SID
            // specification.
            var deviceSidIdentification = new DeviceIdAndSidSpecification(_session.DeviceId, _session.SidDocument.Specification);
            if (!credentialsDictionary.ContainsKey(deviceSidIdentification))
            {
                // Failures go through SignalLogInOutFailed, which also forces the state to
                // RandomNumberInitialized, and to LevelInitialized when there is no random number
                // subscriber.
                _loginOutFailed = loginFailed;
                SignalLogInOutFailed("No credentials for session's SID Specification");
                return;
            }
            if (!IsValidCredentials(credentialsDictionary[deviceSidIdentification]))
            {
                _loginOutFailed = loginFailed;
                SignalLogInOutFailed("Credentials specified are invalid.");
                return;
            }

            SetSecurityLevel(GetPassword(credentialsDictionary[deviceSidIdentification]), loginSucceeded,loginFailed);
        }

        /// <summary>
        /// Accepts the current level without writing a password, so RequiresCredentials turns false
        /// and later initialization raises AutoAuthenticated.
        /// </summary>
        public void AcceptDefaultAuthorization()
        {
            _hasLoggedIn = true;
        }

        /// <summary>
        /// Log out of the current access level
        /// </summary>
        public void LogOut(Action logOutSucceeded, Action<string> logOutFailed)
        {
            if (!CanLogin)
                return;

            // Skipped when the device level is already below 1.
            if (!IsLoggedInWithCredentials)
                return;

            // Logout is a write of the reserved logout password, and LevelParameterValueUpdated
            // then expects the level to read "0".
            SetSecurityLevel(DASecurityCredentials.LogoutPassword, logOutSucceeded, logOutFailed);
        }

        private void ReLogin(Action loginSucceeded, Action<string> loginFailed)
        {
            // Replays the password recorded by PasswordWritten, which is the value read back from
            // the password parameter.
            SetSecurityLevel(_lastLoginCredentials.Password, loginSucceeded, loginFailed);
        }

        private string GetPassword(object credentials)
        {
            // Callers pass only objects that IsValidCredentials accepted, so anything other than
            // SecurityCredentials is a DASecurityCredentials.
            return (credentials is SecurityCredentials) ? 
                ((SecurityCredentials)credentials).Password : 
                ((DASecurityCredentials)credentials).Password;
        }

        private void SetSecurityLevel(string password, Action loginSucceeded, Action<string> loginFailed)
        {
            // Rejects a request while a write is in flight or while its level result is still
            // awaited.
            if (_state == State.Disposed || _state == State.PasswordProcessed || _state == State.PasswordWritten) 
                throw new InvalidOperationException("Invalid call to SetSecurityLevel()");
            // Until a random number has been seen, the request is captured in a closure and rerun
            // from ExecuteDeferredSetSecurityLevel. If the level parameter is not there yet,
            // ParameterDocumentAvailable starts high-priority monitoring because a deferred call
            // exists.
            if (_state == State.InitializingLevel || _state == State.LevelInitialized)
            {
                _deferredSetSecurityLevel = delegate
                {
                    SetSecurityLevel(password, loginSucceeded, loginFailed);
                };
                if (_levelParameter != null)
                    EnableHiPriorityMonitoring();
                return;
            }
            // Monitoring is already enabled here, so only the pending request is replaced.
            if (_state == State.InitializingRandomNumber)
            {
                _deferredSetSecurityLevel = delegate
                {
                    SetSecurityLevel(password, loginSucceeded, loginFailed);
                };
                return;
            }
            // Callbacks are stored before validation, so an invalid password is reported through
            // the same loginFailed.
            _loginOutFailed = loginFailed;
            _loginOutSucceeded = loginSucceeded;

            if (string.IsNullOrEmpty(password) || !_passwordParameter.IsValidValue(new TextValue(password, CultureInfo.CurrentCulture)))
            {
                SignalLogInOutFailed("Invalid password value");
                return;
            }

            // Setting the state before the write makes CanLogin false and makes
            // RandomNumberParameterValueUpdated treat the next changed random number as the
            // device's answer.
            _state = State.PasswordWritten;
            _passwordParameter.WriteValue(new TextValue(password, CultureInfo.CurrentCulture), PasswordWritten);
        }

        public bool IsPartialPasswordValid(string newPassword)
        {
            // Needs a parameter document to have supplied the password parameter.
            return _passwordParameter.Descriptor.IsPartialInputValid(new TextValue(newPassword, CultureInfo.CurrentCulture));
        }

        private void PasswordWritten(bool succeeded)
        {
            // A failure does not return early: the failure callbacks run, and the password below
            // is still recorded.
            if (!succeeded)
            {
                var msg = "Write to password parameter failed.";
                Trace.WriteLine(msg, "Servlink");
                SignalLogInOutFailed(msg);
            }
            // LOGOUT_PW is not valid as the setSecurityLevel Password, so keep track of the last successful
            // login password used (or attempted if failed).

            _lastLoginCredentials.Password = _passwordParameter.TextValue.AsString();

        }

        /// <summary>
        /// Random number changes drive the exchange. In PasswordWritten, a value different from the
        /// last one means the device has processed the password, so the state becomes
        /// PasswordProcessed and the next level update is checked. In InitializingRandomNumber any
        /// first value completes initialization and releases a deferred login. In
        /// RandomNumberInitialized only changed values are passed on, and updates during
        /// InitializingLevel are ignored.
        /// </summary>
        private void RandomNumberParameterValueUpdated(IUpdateValue obj)
        {
            // ensure we still have a valid parameter before doing anything.
            if(!_randomNumberParameter.IsValued || _state == State.Disposed || _state == State.InitializingLevel) 
                return;

            var randNum = _randomNumberParameter.ValueAsString(null, CultureInfo.CurrentCulture);

            if (_state == State.PasswordWritten && !randNum.Equals(_randomNumber))
            {
                _state = State.PasswordProcessed;
                SetRandomNumber(randNum);
            }
            else if (_state == State.InitializingRandomNumber)
            {
                _state = State.RandomNumberInitialized;
                SetRandomNumber(randNum);
            }
            else if (_state==State.RandomNumberInitialized && !randNum.Equals(_randomNumber))
            {
                SetRandomNumber(randNum);
            }
        }

        private void LevelParameterValueUpdated(IUpdateValue obj)
        {
            // ensure we still have a valid parameter
            if (!_levelParameter.IsValued || _state == State.Disposed)
                return;
            
            var level = _levelParameter.ValueAsString(null,CultureInfo.CurrentCulture);
            
            // The first level read after a document arrives is stored without raising
            // SecurityLevelChanged, and SecurityInitialized then announces readiness.
            if (_state == State.InitializingLevel)
            {
                _lastLoginCredentials.Level = level;
                SecurityInitialized();
            }
            else if (_state == State.InitializingLevelAndRandomNumber)
            {
                _lastLoginCredentials.Level = level;
                SecurityInitialized();
                // SecurityInitialized leaves this state unchanged, so it is advanced here to wait
                // for the random number.
                _state = State.InitializingRandomNumber;
            }
            // Got back Security service results after PasswordWritten
            else if (_state == State.PasswordProcessed)
            {
                // The level should only be zero (not authorized) after a logout message, or non-zero
                // after a new login message.
                if (!_lastLoginCredentials.Password.Equals(DASecurityCredentials.LogoutPassword) && level.Equals(MinimumAuthorityLevel))
                {
                    SignalLogInOutFailed("Invalid Password");
                    return;
                }

                if (_lastLoginCredentials.Password.Equals(DASecurityCredentials.LogoutPassword) && !level.Equals(MinimumAuthorityLevel))
                {
                    SignalLogInOutFailed("Protocol Failure");
                    return;
                }

                // Only an accepted result updates the stored level, and success is signalled
                // before SecurityLevelChanged.
                _lastLoginCredentials.Level = level;
                SignalLogInSucceeded();
                SignalSecurityLevelChanged();

            }
            else if (!_lastLoginCredentials.Level.Equals(level))
			{
				// Outside a login, only a level that differs from the stored one raises
				// SecurityLevelChanged; a "1" followed by another "1" raises nothing.
				_lastLoginCredentials.Level = level;
                SignalSecurityLevelChanged();
			}
		}

        private void PasswordParameterValueUpdated(IUpdateValue obj)
        {
        }

        // allow an isolated device for testing purposes.
        public Device Device
        {
            set
            {
                // Handlers are moved off the previous device, so only one device drives this
                // instance.
                if (_device != null)
                {
                    _device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
                    _device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
                }
                _device = value;
                _device.ParameterDocumentAvailable += ParameterDocumentAvailable;
                _device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
            }
        }

		private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
		{
		    // Ignores documents from another session and anything that arrives after disposal.
		    if (_state == State.Disposed || _session != parameterDocument.Session) 
                return;

		    _passwordParameter = parameterDocument.Parameter(_securityDescriptor.PasswordDescriptor);
            _passwordParameter.ValueUpdated += PasswordParameterValueUpdated;
            _levelParameter = parameterDocument.Parameter(_securityDescriptor.LevelDescriptor);
            _randomNumberParameter = parameterDocument.Parameter(_securityDescriptor.RandomNumberDescriptor);

		    _levelParameter.ValueUpdated += LevelParameterValueUpdated;
		    // Reset before the value is requested, so the first level update takes the
		    // initialization path.
		    _state = State.InitializingLevel;

            _levelParameter.UpdateValue();

		    // The previous document's polling group is replaced, while the high-priority group is
		    // kept.
		    _pollingGroup?.Dispose();
		    _pollingGroup = new ParameterPollingGroup();
		    _levelParameter.AddToPollingGroup(_pollingGroup, this);
            _randomNumberParameter.ValueUpdated += RandomNumberParameterValueUpdated;
            // A login requested before the document arrived could not start monitoring, so it is
            // started here.
            if (_deferredSetSecurityLevel != null)
                EnableHiPriorityMonitoring();
		}
		
        private void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
		{
		    // A null document, as passed from SessionDisposed, tears everything down regardless of
		    // session.
		    if (parameterDocument != null && _session != parameterDocument.Session) 
                return;

            if (_levelParameter != null)
            {
                // Removed from both groups, since either may hold them depending on whether
                // high-priority monitoring is on.
                _levelParameter.RemoveFromPollingGroup(_pollingGroup, this);
                _levelParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _levelParameter.ValueUpdated -= LevelParameterValueUpdated;
                _levelParameter = null;
            }
            if (_randomNumberParameter != null)
            {
                _randomNumberParameter.RemoveFromPollingGroup(_pollingGroup, this);
                _randomNumberParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _randomNumberParameter.ValueUpdated -= RandomNumberParameterValueUpdated;
                _randomNumberParameter = null;
            }
            if (_passwordParameter != null)
            {
                _passwordParameter.ValueUpdated -= PasswordParameterValueUpdated;
                _passwordParameter = null;
            }
            // The next document restarts from InitializingLevel; SessionDisposed overrides this
            // with Disposed.
            _state = State.InitializingLevel;
		}

        private void SignalSecurityLevelChanged()
        {
            if (_state == State.Disposed)
                return;

            if (SecurityLevelChanged != null)
                SecurityLevelChanged(this);
        }

        private void SetRandomNumber(string randomNumber)
        {
            if (_state == State.Disposed)
                return;

            _randomNumber = randomNumber;
            if (_randomNumberChanged != null)
                _randomNumberChanged(randomNumber);
            // A new random number is what releases a deferred login, subject to the state check in
            // ExecuteDeferredSetSecurityLevel.
            ExecuteDeferredSetSecurityLevel();
        }

        private void SecurityInitialized()
	    {
            // In InitializingLevelAndRandomNumber the state is left for the caller to advance.
            if (_state == State.InitializingLevel)
            {
                _state = State.LevelInitialized;
            }
	        // Exactly one of the two subscriber lists is raised, chosen by whether a login was
	        // attempted or accepted.
	        if (_hasLoggedIn)
	        {
				if (_securityInitialized != null)
					_securityInitialized(this);
	        }
	        else
	        {
				if (_credentialsRequested != null)
					_credentialsRequested(this);
	        }
            // Runs a deferred login only if a callback above has moved the state to
            // RandomNumberInitialized.
            ExecuteDeferredSetSecurityLevel();
	    }

        private void ExecuteDeferredSetSecurityLevel()
        {
            // Runs the pending request at most once and clears it after the call.
            if (_deferredSetSecurityLevel != null && _state == State.RandomNumberInitialized)
            {
                _deferredSetSecurityLevel();
                _deferredSetSecurityLevel = null;
            }
        }

		private void SignalLogInSucceeded()
		{
            // Both outcomes return to RandomNumberInitialized so a further login can write at
            // once; without a random number subscriber, monitoring is dropped, which sets
            // LevelInitialized instead.
            _state = State.RandomNumberInitialized;
            if (_randomNumberChanged == null)
                DisableHiPriorityMonitoring();
            if (_loginOutSucceeded != null)
				_loginOutSucceeded();
		}
		
        private void SignalLogInOutFailed(string failure)
		{
            _state = State.RandomNumberInitialized;
            if (_randomNumberChanged == null)
                DisableHiPriorityMonitoring();
		    if (_loginOutFailed != null)
				_loginOutFailed(failure);
		}
        
        /// <summary>
        /// Usual order: InitializingLevel, then LevelInitialized; for a login,
        /// InitializingRandomNumber (or InitializingLevelAndRandomNumber if requested before the
        /// level was read), RandomNumberInitialized, PasswordWritten, PasswordProcessed, and back
        /// to RandomNumberInitialized or LevelInitialized. Disposed is set by SessionDisposed.
        /// </summary>
        private enum State
        {
            InitializingLevel,
            LevelInitialized,
            InitializingLevelAndRandomNumber,
            InitializingRandomNumber,
            RandomNumberInitialized,
            PasswordWritten,
            PasswordProcessed,
            Disposed
        }

        private void SessionDisposed(ISession session)
        {
            // Detaches from the session and the device first, then clears the parameters through
            // ParameterDocumentUnavailable before the polling groups holding them are disposed.
            _session.Disposed -= SessionDisposed;
            _session.Reconnecting -= SessionReconnecting;
            _session.Connected -= SessionConnected;
            if (_device != null)
            {
                _device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
                _device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
                _device = null;
                ParameterDocumentUnavailable(null);
            }

            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
                _pollingGroup = null;
            }
            _highPriorityPollingGroup.Dispose();
            // Stored callbacks and level subscribers are dropped, and Disposed is set last so
            // StateChanged handlers see it.
            _loginOutFailed = null;
			_loginOutSucceeded = null;
			_securityInitialized = null;
            SecurityLevelChanged = null;
            _state = State.Disposed;
            if (StateChanged != null)
                StateChanged();
        }

        private void SessionReconnecting(ISession session)
        {
            // Only notifies; the re-login itself happens in SessionConnected.
            if (StateChanged != null)
                StateChanged();
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            // On reconnect the recorded password is replayed; success reuses the last success
            // callback, and failure raises AutomaticLoginFailed without its message.
            if (isReconnecting && _lastLoginCredentials.Password != null)
                ReLogin(_loginOutSucceeded,SignalAutomaticLoginFailed);
        }

        private void SignalAutomaticLoginFailed(string failure)
        {
            if (AutomaticLoginFailed != null)
                AutomaticLoginFailed();
        }
    }
}
