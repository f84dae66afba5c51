using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>How users log in to the device.</summary>
    [Serializable]
    public class SecurityDescriptor
    {
        public enum AuthenticationTypes
        {
            /// <summary>No log in; every level is open.</summary>
            None = 0,
            /// <summary>A password written to the device sets the level.</summary>
            DirectSecurity = 1
        }

        public AuthenticationTypes ServlinkAuthenticationType { get; set; }
        public ServlinkDASecurityDescriptor ServlinkDASecurityDescriptor { get; set; }
    }
}

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The parameters of a password log in: the password is written, and the device answers with
    /// the level it grants; the random number salts the exchange.
    /// </summary>
    [Serializable]
    public class ServlinkDASecurityDescriptor
    {
        public ParameterDescriptor LevelDescriptor { get; set; }
        public ParameterDescriptor PasswordDescriptor { get; set; }
        public ParameterDescriptor RandomNumberDescriptor { get; set; }
    }

    /// <summary>A level of access, with its name for users.</summary>
    [Serializable]
    public class SecurityLevelDescriptor
    {
        public int Level { get; set; }
        public string Name { get; set; }
    }
}
