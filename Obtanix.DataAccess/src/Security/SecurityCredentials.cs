/*
 * Security credentials made of a non-negative level and an integer authorization code, which can
 * be derived from a password. Equality and hashing use only the level and the code, so the
 * password text itself never decides a comparison.
 */
using System;

namespace Obtanix.DataAccess.Security
{
    public class SecurityCredentials
    {
        /// <summary>
        /// Leaves level and code at 0 and Password null.
        /// </summary>
        public SecurityCredentials() { }

        public SecurityCredentials(int level, int authorizationCode)
        {
            // Negative levels are rejected; the parameterless constructor is the only one that
            // skips this check.
            if (level < 0)
            {
                throw new ArgumentException("Security level must be greater than or equal to zero.");
            }

            Level = level;
            AuthorizationCode = authorizationCode;
        }

        public SecurityCredentials(int level, string password)
            : this(level, ToAuthorizationCode(password))
        {
            Password = password;
        }

        public int Level { get; private set; }

        public int AuthorizationCode { get; private set; }

        public string Password { get; private set; }

        private static int ToAuthorizationCode(string password)
        {
            var authorizationCode = 0;

            // A null password is treated as having no characters and yields code 0.
            var length = password == null ? 0 : password.Length;

            for (var index = 0; index < length; index++)
            {
                // Multiply-by-31 string hash: "ab" gives 31*97+98 = 3105. Long passwords overflow
                // and wrap in the default unchecked context, and different passwords can give the
                // same code.
                authorizationCode = 31 * authorizationCode + password[index];
            }

            return authorizationCode;
        }

        public override bool Equals(object obj)
        {
            var otherCredentials = obj as SecurityCredentials;

            if (otherCredentials == null)
            {
                return false;
            }

            if (Level == otherCredentials.Level)
            {
                return AuthorizationCode.Equals(otherCredentials.AuthorizationCode);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Level.GetHashCode() ^ AuthorizationCode.GetHashCode();
        }

        public override string ToString()
        {
            // Never includes the password; the asterisk is fixed.
            return String.Format("password={0}; level={1}", "*", Level);
        }
    }
}
