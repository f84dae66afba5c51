/*
 * A single login step tied to a session. Login reports success, or failure with a message.
 */
using System;

namespace Obtanix.DataAccess.Security
{
    public interface ISecurityLoginOperation
    {
        void Login(Action succeeded, Action<string> failed);
        ISession Session { get; }
    }
}
