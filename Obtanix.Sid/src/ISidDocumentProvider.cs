namespace Obtanix.Sid
{
    /// <summary>Supplies the SID of a device that a session reads it from.</summary>
    public interface ISidDocumentProvider
    {
    }
}
