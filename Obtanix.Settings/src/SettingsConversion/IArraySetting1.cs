using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// The elements of an array setting, by index or in order.
    /// </summary>
    public interface IArraySetting1
    {
        IBasicSetting1 this[uint index] { get; }
        IEnumerator<IBasicSetting1> GetEnumerator();
    }
}
