/*
 * Defines a settings file: a searchable parameter document whose settings are added, removed,
 * looked up and saved one at a time. AddSetting is overloaded for logic manager, plain, lookup
 * table and structure descriptors, each with or without an initial value. The plain overloads and
 * two of the three structure overloads also take a SID document.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    public interface ISettingsFile : ISearchableParameterDocument, IDescriptorProvider
    {
        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor);
        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor, LogicManagerValue value);
        IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument);
        IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument);
        IParameter AddSetting(LookupTableDescriptor descriptor);
        /// <summary>
        /// A lookup table value is one output TextValue together with a list of index values.
        /// </summary>
        IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues);
        IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument);
        IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument, TextValue value);
        IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value);
        /// <summary>
        /// Adds a derived setting built on a base parameter. The method name says that base
        /// parameter is already in the file.
        /// </summary>
        IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor);
        void Save(Action saveFinished, Action<string> saveFailed);
        void RemoveSetting(ParameterName name);
        /// <summary>
        /// Links the file to a SID document after creation, separate from the SID document passed
        /// to individual AddSetting calls.
        /// </summary>
        void AssociateWith(ISidDocument sidDocument);
        IParameter GetIParameter(ParameterName paramName);

        string SidSpecification { get; }
        ApplicationIdentifier SidIdentifier { get; }
        string ApplicationDescription { get; }
        bool StrictSpecificationCompatibility { get; }
        /// <summary>
        /// The file exposes its SID specification and identifier, whether strict compatibility is
        /// required, and whether partial settings are allowed and in use.
        /// </summary>
        PartialSettingsAllowed PartialSettingsCreationAllowed { get; }
        bool IsPartial { get; }
        string Notes { get; set; }
    }
}
