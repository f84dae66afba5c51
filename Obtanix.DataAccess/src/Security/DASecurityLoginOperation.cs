/*
 * Login operation that wraps a DASecurityCredentials object, built either with the logout password
 * by default or with a given password.
 */
using System;

namespace Obtanix.DataAccess.Security
{
    public class DASecurityLoginOperation : ISecurityLoginOperation
    {
        public DASecurityLoginOperation()
        {
            Credentials = new DASecurityCredentials();
        }

        public DASecurityLoginOperation(String password)
        {
            Credentials = new DASecurityCredentials(password);
        }

        /// <summary>
        /// Reads and writes go straight to Credentials.Password, so the two never differ.
        /// </summary>
        public String Password
        {
            get { return Credentials.Password; }
            set { Credentials.Password = value; }
        }

        public DASecurityCredentials Credentials { get; private set; }

        public void Login(Action succeeded, Action<String> failed)
        {
            throw new NotImplementedException();
        }

        public ISession Session
        {
            get { throw new NotImplementedException(); }
        }
    }
}
