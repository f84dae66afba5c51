
namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// What a first-generation conversion library reads: the original settings and the target
    /// settings already made, by setting name. EditSettings lets the user edit target settings
    /// before the library goes on.
    /// </summary>
    public interface ISettingsAccess1
    {
        void EditSettings(string[] settingsNames);
        bool OriginalSettingsContains(string settingName);
        bool GetOriginalBooleanValue(string settingName);
        bool GetTargetBooleanValue(string settingName);
        short GetOriginalInt16Value(string settingName);
        short GetTargetInt16Value(string settingName);
        int GetOriginalInt32Value(string settingName);
        int GetTargetInt32Value(string settingName);
        byte GetOriginalUInt8Value(string settingName);
        byte GetTargetUInt8Value(string settingName);
        ushort GetOriginalUInt16Value(string settingName);
        ushort GetTargetUInt16Value(string settingName);
        uint GetOriginalUInt32Value(string settingName);
        uint GetTargetUInt32Value(string settingName);
        float GetOriginalFloat32Value(string settingName);
        float GetTargetFloat32Value(string settingName);
        decimal GetOriginalFixed16x16Value(string settingName);
        decimal GetTargetFixed16x16Value(string settingName);
        string GetOriginalStringValue(string settingName);
        string GetTargetStringValue(string settingName);
        string GetOriginalEnumeratedValue(string settingName);
        string GetTargetEnumeratedValue(string settingName);
    }
}
