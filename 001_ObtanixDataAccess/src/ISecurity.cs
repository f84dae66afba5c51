using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Login, logout and authorisation state for a session.
    /// </summary>
    public interface ISecurity : IStateInitialized
    {
        event Action<ISecurity> SecurityLevelChanged;

        event Action<ISecurity> AutoAuthenticated;

        event Action StateChanged;

        event Action AutomaticLoginFailed;

        event Action<ISecurity> CredentialsRequested;

        /// <summary>
        /// Tells whether the current access allows operations that need the given level.
        /// </summary>
        bool AuthorizedAt(int level);
        bool CommunicationLost { get; }

        SecurityDescriptor.AuthenticationTypes AuthenticationType { get; }
        bool IsLoggedInWithCredentials { get; set; }

        bool RequiresCredentials { get; }

        bool IsValidCredentials(object securityCredentials);

        /// <summary>
        /// Write-only; read authorisation through AuthorizedAt.
        /// </summary>
        int SecurityLevel { set; }

        object LastLoginCredentials { get; }

        bool CanLogin { get; set; }

        void LogIn(ISecurityLoginOperation loginOperation, Action loginSucceeded, Action<string> loginFailed);

        /// <summary>
        /// Logs in with a credentials object for each device id and specification.
        /// </summary>
        void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary,
            Action loginSucceeded,
            Action<string> loginFailed,
            bool loadingApplication = false);

        void LogOut(Action logoutSucceeded, Action<string> logoutOutFailed);

        void AcceptDefaultAuthorization();

        /// <summary>
        /// Tells listeners whether SecurityLevelChanged may fire more than once for a single
        /// change.
        /// </summary>
        bool ExpectMultipleLevelChangedCalls { get; }
    }
}
