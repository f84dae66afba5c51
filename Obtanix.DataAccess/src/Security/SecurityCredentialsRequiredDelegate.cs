/*
 * Delegate that returns account-based credentials for a given device id.
 */
namespace Obtanix.DataAccess.Security
{
    public delegate AccountBasedSecurityCredentials CredentialsRequiredDelegate(string deviceId);
}
