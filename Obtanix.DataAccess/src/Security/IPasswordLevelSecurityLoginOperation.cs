/*
 * A login operation holding a password and the security level it is for, both set by the caller.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Security
{
    public interface IPasswordLevelSecurityLoginOperation : ISecurityLoginOperation
    {
        string Password { get; set; }
        SecurityLevelDescriptor Level { get; set; }
    }
}
