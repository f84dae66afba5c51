namespace Obtanix.Sid
{
    /// <summary>Whether a settings file may hold only part of a device's settings.</summary>
    public enum PartialSettingsAllowed
    {
        No = 0,
        Yes = 1
    }
}
