/*
 * Password-based credentials whose equality and hash code use only the password.
 */
using System;

namespace Obtanix.DataAccess.Security
{
    public class DASecurityCredentials
    {
        /// <summary>
        /// Static and writable, so changing it alters the default Password of every instance
        /// created afterwards.
        /// </summary>
        public static String LogoutPassword = "0";

        public String Password = LogoutPassword;
        public String Level = String.Empty;

        public DASecurityCredentials() { }

        public DASecurityCredentials(String password)
        {
            Password = password;
        }

        /// <summary>
        /// Level plays no part, so credentials with equal passwords compare equal whatever their
        /// level; the comparison is ordinal, and two null passwords match.
        /// </summary>
        public override bool Equals(object obj)
        {
            DASecurityCredentials da = obj as DASecurityCredentials;
            if (da == null)
            {
                return false;
            }
            return String.Equals(this.Password, da.Password);
        }

        public override int GetHashCode()
        {
            return Password.GetHashCode();
        }

        public override String ToString()
        {
            // Masks the password: a single asterisk when one is set, and nothing otherwise.
            return String.Format("password={0}", String.IsNullOrEmpty(Password) ? String.Empty : "*");
        }
    }
}
