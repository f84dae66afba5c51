/*
 * Pairs a session with the security login operation to use for it.
 */
namespace Obtanix.DataAccess.Security
{
    public interface IProgrammingSecurityLoginOperationFactory
    {
        ISession Session { get; }
        ISecurityLoginOperation SecurityLoginOperation { get; }
    }
}
