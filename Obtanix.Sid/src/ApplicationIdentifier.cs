using System;

namespace Obtanix.Sid
{
    /// <summary>Identifies the application that a device runs and that its SID describes.</summary>
    [Serializable]
    public class ApplicationIdentifier
    {
    }
}
