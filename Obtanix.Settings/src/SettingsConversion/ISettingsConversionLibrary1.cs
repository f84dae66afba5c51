namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A first-generation conversion library: a plug-in that converts settings of the SIDs it
    /// accepts into settings of its own SID specification.
    /// </summary>
    public interface ISettingsConversionLibrary1
    {
        string Specification { get; }
        bool CanConvertFrom(string specification);
        void Convert(string sourceSpecification, ISettingsAccess1 settingsAccess, IUserMessages userMessages);
    }
}
