/*
 * Chooses the name-difference subclass for a parameter, either from a descriptor plus a raw value
 * or from a loaded parameter. Both overloads test types in a fixed order: basic first, then lookup
 * table, logic manager and structure. The first match wins, and any other type throws an Exception
 * that names its runtime type.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class NameDifferenceFactory
    {
        public static BaseNameDifference BuildNameDifference(IParameterDescriptor descriptor, object value,
            string otherFileName)
        {
            // ParameterDescriptor is checked before the other kinds, so for a descriptor matching
            // several types the order decides which subclass is built.
            var basicDescriptor = descriptor as ParameterDescriptor;
            if (basicDescriptor != null)
            {
                // Values are cast with as, so a value of the wrong type is passed on as null
                // rather than throwing; for example, a LookupTableValue given with a
                // ParameterDescriptor reaches the constructor as null.
                return new BasicParameterNameDifference(basicDescriptor, value as TextValue, otherFileName);

            }

            var lookupTableDescriptor = descriptor as LookupTableDescriptor;
            if (lookupTableDescriptor != null)
            {
                return new LookupTableParameterNameDifference(lookupTableDescriptor, value as LookupTableValue,
                    otherFileName);
            }

            var logicManagerDescriptor = descriptor as LogicManagerDescriptor;
            if (logicManagerDescriptor != null)
            {
                return new LogicManagerParameterNameDifference(logicManagerDescriptor, value as LogicManagerValue,
                    otherFileName);
            }

            var structureParameterDescriptor = descriptor as StructureParameterDescriptor;
            if (structureParameterDescriptor != null)
            {
                return new StructureParameterNameDifference(structureParameterDescriptor, value as TextValue,
                    otherFileName);
            }

            throw new Exception("Parameter type not supported: " + descriptor.GetType());
        }

        public static BaseNameDifference BuildNameDifference(IParameter parameter, string otherFileName)
        {
            // Anything implementing IBasicOrArrayParameter is handled as basic, and is checked
            // before the other kinds.
            var basicParameter = parameter as IBasicOrArrayParameter;
            if (basicParameter != null)
            {
                return new BasicParameterNameDifference(basicParameter, otherFileName);

            }

            var lookupTableParameter = parameter as LookupTableParameter;
            if (lookupTableParameter != null)
            {
                return new LookupTableParameterNameDifference(lookupTableParameter, otherFileName);
            }

            var logicManagerParameter = parameter as LogicManagerParameter;
            if (logicManagerParameter != null)
            {
                return new LogicManagerParameterNameDifference(logicManagerParameter, otherFileName);
            }

            var structureParameter = parameter as StructureParameter;
            if (structureParameter != null)
            {
                return new StructureParameterNameDifference(structureParameter, otherFileName);
            }

            throw new Exception("Parameter type not supported: " + parameter.GetType());
        }
    }
}
