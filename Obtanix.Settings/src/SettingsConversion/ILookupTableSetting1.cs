namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// The arrays of a lookup table setting: its output array, and its index arrays by name.
    /// </summary>
    public interface ILookupTableSetting1
    {
        IArraySetting1 OutputArray();
        IArraySetting1 IndexArray(string name);
    }
}
