namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// The fields of a structure or logic manager setting, by name.
    /// </summary>
    public interface IStructureSetting1
    {
        IBasicSetting1 Field(string name);
    }
}
