/*
 * Creates new password-and-level login operations.
 */
namespace Obtanix.DataAccess.Security
{
    public interface IPasswordLevelSecurityLoginOperationFactory
    {
        IPasswordLevelSecurityLoginOperation CreateLoginOperation();
    }
}
