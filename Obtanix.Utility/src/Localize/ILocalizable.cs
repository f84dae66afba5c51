using System.Collections.Generic;

namespace Obtanix.Localize
{
    /// <summary>An object whose texts can be given, and stripped of, the indices of their translations.</summary>
    public interface ILocalizable
    {
        void AddLocalizationIndicesTo(ICollection<string> indices);
        void AssignLocalizationIndices();
        void ClearLocalizationIndices();
    }
}
