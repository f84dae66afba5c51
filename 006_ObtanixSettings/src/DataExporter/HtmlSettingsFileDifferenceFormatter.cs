namespace Obtanix.DataExporter
{
    /// <summary>
    /// Writes the differences between two settings files as an HTML table.
    /// </summary>
    public class HtmlSettingsFileDifferenceFormatter
    {
    }
}
