using System;
using Obtanix.Utility;

namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// Security Credentials for account based security
    /// </summary>
    public class AccountBasedSecurityCredentials
    {
        public AccountBasedSecurityCredentials()
        {
            Name = string.Empty;
            Password = string.Empty;
        }
        
        public AccountBasedSecurityCredentials(string name, string password)
        {
            Name = name;
            Password = password;
        }

        /// <summary>
        /// user account name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// user account password
        /// </summary>
        public string Password { get; set; }
        
        public override bool Equals(object obj)
        {
            var other = obj as AccountBasedSecurityCredentials;

            if (other == null)
                return false;

            // string.Equals is ordinal and case-sensitive, and it treats two nulls as equal.
            return (string.Equals(Name, other.Name) && string.Equals(Password, other.Password));
        }

        public override int GetHashCode()
        {
            // Equal objects always get equal hash codes, because Equals compares the same two
            // fields joined here. Different splits such as "ab"+"c" and "a"+"bc" share a hash but
            // are not equal.
            return (Name + Password).GetHashCode();
        }

        /// <summary>
        /// Convert object to readable string. Masks password for security.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows only whether a password is set. A non-empty password of any length prints as a
            // single "*".
            return string.Format("username={0}; password={1}", Name, (string.IsNullOrEmpty(Password) ? string.Empty : "*"));
        }
        
    }
}
