/*
 * Limits the types Json.NET may name in settings JSON to a fixed list and writes type names as
 * bare class names. When writing, BindToName drops the assembly and namespace. When reading,
 * BindToType looks the bare name up in the list, so a type round-trips only if it is listed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.Serialization
{
    public class SettingsTypesBinder : ISerializationBinder
    {
        /// <summary>
        /// Lookups go by Type.Name alone, so every entry needs a distinct simple name. Arrays count
        /// separately: IProtocolProperties[] has the name IProtocolProperties[], not
        /// IProtocolProperties.
        /// </summary>
        private readonly List<Type> _knownTypes = new List<Type>
        {
            // Object types            
            typeof(IProtocolProperties),
            typeof(IProtocolProperties[]),
            typeof(BasicParameter),
            typeof(ComputedParameter),
            typeof(ArrayParameter),
            typeof(IBasicParameterValueCache),
            typeof(IStructureParameterValueCache),
            typeof(IArrayParameterValueCache),
            typeof(ILogicManagerParameterValueCache),
            typeof(CommunicationProperties),
            typeof(BasicParameterValueCache),
            typeof(StructureParameterValueCache),
            typeof(ArrayParameterValueCache),

            typeof(ParameterDescriptor),
            typeof(BitFieldParameter),
            typeof(StructureFieldParameter),            
            typeof(StructureParameter),
            typeof(StructureDescriptor),
            typeof(StructureFieldDescriptor),
            typeof(FloatDescriptor),
            typeof(IntegerDescriptor),
            typeof(BooleanDescriptor),
            typeof(BitFieldBooleanDescriptor),
            typeof(BitFieldEnumeratedIntegerDescriptor),
            typeof(BitFieldIntegerDescriptor),
            typeof(BitFieldDescriptor),
            typeof(BitFieldsDescriptor),
            typeof(EnumeratedIntegerDescriptor),
            typeof(BitVectorDescriptor),
            typeof(EnumerationDescriptor),
            typeof(ExpressionDescriptor),
            typeof(FixedRealDescriptor),
            typeof(StructureParameterDescriptor),            
            typeof(StructureFieldParameterDescriptor),
            typeof(LookupTableParameter),
            typeof(LookupTableValue),
            typeof(LookupTableDescriptor),
            typeof(ParameterName),
            typeof(ArrayDescriptor),
            typeof(BaseArrayDescriptor),
            typeof(WgTimeDescriptor),
            typeof(TimerDescriptor),
            typeof(LogicManagerParameter),
            typeof(LogicManagerParameterValueCache),
            typeof(LogicManagerValue),
            typeof(LogicManagerDescriptor),
            typeof(StringDescriptor),
            typeof(SerializableEncoding),
            typeof(SettingsHeader),
            typeof(ApplicationIdentifier),
            typeof(TextValue),
            typeof(SerializableCultureInfo),
            typeof(MultiParameterArrayParameterValueCache),
            typeof(MultiParameterArrayDescriptor),
            typeof(LocalizedEnumeration),
            typeof(MultiParamArrayElementDescriptor),            
        };
         
        /// <summary>
        /// assemblyName is ignored. SingleOrDefault returns null for a name not in the list and
        /// throws InvalidOperationException if two listed types share a name. For example, typeName
        /// "FloatDescriptor" yields typeof(FloatDescriptor) whatever assembly the JSON names.
        /// </summary>
        public Type BindToType(string assemblyName, string typeName)
        {
            return _knownTypes.SingleOrDefault(t => t.Name == typeName);
        }


        /// <summary>
        /// A null assemblyName leaves the assembly out of the written type name, matching
        /// BindToType, which never reads it.
        /// </summary>
        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }
}
