namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A second-generation conversion library: a plug-in that converts settings of the SIDs it
    /// accepts into settings of its own SID specification.
    /// </summary>
    public interface ISettingsConversionLibrary2
    {
        string Specification { get; }
        bool CanConvertFrom(string specification);
        void Convert(string sourceSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages);
    }
}
