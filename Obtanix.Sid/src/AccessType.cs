namespace Obtanix.Sid
{
    /// <summary>Whether a parameter's value may be read, written or both.</summary>
    public enum AccessType
    {
        ReadWrite = 0,
        ReadOnly = 1,
        WriteOnly = 2
    }
}
