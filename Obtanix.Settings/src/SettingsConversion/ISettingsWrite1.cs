namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// How a first-generation conversion library writes a target setting, creating it when missing;
    /// a value the target refuses throws. The ISettingsAccess1 it is handed also implements this.
    /// </summary>
    public interface ISettingsWrite1
    {
        void SetValue(string settingName, bool value);
        void SetValue(string settingName, short value);
        void SetValue(string settingName, int value);
        void SetValue(string settingName, byte value);
        void SetValue(string settingName, ushort value);
        void SetValue(string settingName, uint value);
        void SetValue(string settingName, float value);
        void SetValue(string settingName, decimal value);
        void SetStringValue(string settingName, string value);
        void SetEnumeratedValue(string settingName, string value);
    }
}
