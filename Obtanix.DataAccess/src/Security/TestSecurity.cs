using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// Minimal ISecurity for tests. Authorization is a plain comparison against a level set through
    /// a write-only property, and a login through an operation succeeds at once. Every credentials
    /// object is accepted as valid, and authentication is reported as direct security. The object
    /// reports itself initialized, with communication never lost.
    /// </summary>
    public class TestSecurity : ISecurity
    {
        public event Action<ISecurity> SecurityLevelChanged;
        public event Action<ISecurity> AutoAuthenticated;
        public event Action StateChanged;
        public event Action AutomaticLoginFailed;
        public event Action<ISecurity> CredentialsRequested;

        private bool _isLoggedIn;
        /// <summary>
        /// Starts at 0, so until SecurityLevel is set only levels of 0 or below are authorized.
        /// </summary>
        private int _securityLevel;

        public bool AuthorizedAt(int level)
        {
            // Example: with level 2 set, AuthorizedAt(1) and AuthorizedAt(2) return true and
            // AuthorizedAt(3) returns false.
            return _securityLevel >= level;
        }

        public SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get
            {
                return SecurityDescriptor.AuthenticationTypes.DirectSecurity;
            }
        }

        public bool IsLoggedInWithCredentials
        {
            get { return _isLoggedIn; }
            // Set freely by a test; nothing else in the class changes it.
            set { _isLoggedIn = value; }
        }

        public bool RequiresCredentials
        {
            get { return true; }
        }

        public bool IsValidCredentials(object securityCredentials)
        {
            // Accepts any object, including null.
            return true;
        }

        /// <summary>
        /// Write-only; AuthorizedAt is the way to observe the level.
        /// </summary>
        public int SecurityLevel
        {
            set { _securityLevel = value; }
        }

        public object LastLoginCredentials
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Auto-property that no other member here reads.
        /// </summary>
        public bool CanLogin { get; set; }

        public bool CommunicationLost
        {
            get { return false; }
        }

        public void LogIn(ISecurityLoginOperation loginOperation, Action loginSucceeded, Action<string> loginFailed)
        {
            // Calls loginSucceeded synchronously, ignores the operation and never calls
            // loginFailed; IsLoggedInWithCredentials is left unchanged.
            loginSucceeded();
        }

        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, Action loginSucceeded, Action<string> loginFailed, bool loadingApplication = false)
        {
            throw new NotImplementedException();
        }

        public void LogOut(Action logoutSucceeded, Action<string> logoutOutFailed)
        {
            throw new NotImplementedException();
        }

        public void AcceptDefaultAuthorization()
        {
            throw new NotImplementedException();
        }

        public bool ExpectMultipleLevelChangedCalls
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsInitialized
        {
            get { return true; }
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
