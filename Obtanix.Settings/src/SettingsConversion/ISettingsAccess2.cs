using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// What a second-generation conversion library reads and writes: the source settings and the
    /// target settings as setting objects, by setting name. The Add methods create a target
    /// setting with its values, and throw when the target refuses them.
    /// </summary>
    public interface ISettingsAccess2
    {
        ICollection<string> SourceSettingNames { get; }
        string SourceNotes { get; }
        void SetTargetNotes(string notes);

        IBasicSetting1 SourceBasicSetting(string name);
        IBasicSetting1 TargetBasicSetting(string name);
        void AddTargetBasicSetting(string name, IConvertible value);

        IArraySetting1 SourceArraySetting(string name);
        IArraySetting1 TargetArraySetting(string name);
        void AddTargetArraySetting(string name, IEnumerable<IConvertible> values);

        IStructureSetting1 SourceStructureSetting(string name);
        IStructureSetting1 TargetStructureSetting(string name);
        void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues);

        ILookupTableSetting1 SourceLookupTableSetting(string name);
        ILookupTableSetting1 TargetLookupTableSetting(string name);
        void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues);
    }
}
