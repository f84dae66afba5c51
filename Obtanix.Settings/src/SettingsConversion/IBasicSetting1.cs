using System;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// One value of a setting; a source setting's value cannot be set.
    /// </summary>
    public interface IBasicSetting1
    {
        IConvertible Value { get; set; }
    }
}
