/*
 * Tracks a session's security state: whether it is initialized, needs credentials, is logged in,
 * and whether a given int level is authorized. Logging in uses either one login operation or a
 * dictionary of credentials keyed by device id and SID specification. Both forms report through
 * success and failure callbacks. Changes arrive through events.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.DataAccess.Security
{
    public interface ISecurity
    {
        bool AuthorizedAt(int level);
        SecurityDescriptor.AuthenticationTypes AuthenticationType { get; }
        bool IsInitialized { get; }
        bool RequiresCredentials { get; }
        bool IsLoggedInWithCredentials { get; }
        /// <summary>
        /// The last login credentials are typed as object, so callers cast to the type they expect.
        /// IsValidCredentials takes object too.
        /// </summary>
        object LastLoginCredentials { get; }
        bool IsValidCredentials(object securityCredentials);
        bool CanLogin { get; }
        bool CommunicationLost { get; }
        event Action<ISecurity> SecurityLevelChanged;
        event Action<ISecurity> AutoAuthenticated;
        event Action<ISecurity> CredentialsRequested;
        event Action AutomaticLoginFailed;
        event Action StateChanged;
        void AcceptDefaultAuthorization();
        void LogIn(ISecurityLoginOperation loginOperation, Action loginSucceeded, Action<string> loginFailed);
        /// <summary>
        /// loadingApplication defaults to false, so callers that omit it log in for normal use.
        /// </summary>
        void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, Action loginSucceeded, Action<string> loginFailed, bool loadingApplication = false);
        void LogOut(Action logoutSucceeded, Action<string> logoutFailed);
    }
}
