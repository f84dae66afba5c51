/*
 * Maps type and assembly names found in older serialized settings data to the types that now read
 * that data, and hands any name it does not know to the base binder. The checks run from first to
 * last and the first match wins, so checks that depend on the assembly name come before the
 * general type-name checks. Most legacy parameter classes resolve to converter types instead of
 * keeping a one-to-one type match.
 */
using System;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    class LegacySerializationBinder : LegacySerializationBinderBase
    {
        public LegacySerializationBinder()
        {
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only data from this exact Sid assembly version maps the three array descriptor names
            // to ParameterDescriptor. The same names from any other assembly skip this branch and
            // go on to the later checks.
            if (assemblyName.StartsWith("Sid, Version=1.0.45.0"))
            {
                if (typeName.Equals("Obtanix.Sid.Descriptors.IArrayDescriptor") ||
                    typeName.Equals("Obtanix.Sid.Descriptors.ArrayDescriptor") ||
                    typeName.Equals("Obtanix.Sid.Descriptors.MultiParameterArrayDescriptor"))
                {
                    return typeof(ParameterDescriptor);
                }
            }
            // The "+" form is the CLR notation for a nested type, so the nested AccessType and the
            // top-level one both resolve through the helper, which picks a type from the assembly
            // name.
            if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterDescriptor+AccessType") ||
                typeName.Equals("Obtanix.Sid.AccessType"))
            {
                return AccessTypeFunctions.GetAccessType(assemblyName);
            }
            if (typeName.Equals("Obtanix.DataAccess.BitParameter"))
            {
                return typeof(Obtanix.DataAccess.BitFieldParameter);
            }
            if (typeName.Equals("Obtanix.Sid.Descriptors.BitDescriptor"))
            {
                return typeof(BitFieldBooleanDescriptor);
            }
            // These names match from any assembly. For example,
            // "Obtanix.Settings.Parameter.Integer16Parameter" always binds to
            // ParameterClassConverter, whatever its version.
            if (typeName.Equals("Obtanix.Settings.Parameter.Integer8Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer16Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer32Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger8Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger16Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger32Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.BooleanParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.EnumeratedIntegerParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Fixed16x16Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Float32Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.StringParameter"))
            {
                return typeof(ParameterClassConverter);
            }
            // The nested FloatValue name is matched separately because a nested type's full name
            // differs from its outer class name, so the Float32Parameter check above does not
            // catch it.
            if (typeName.Equals("Obtanix.Settings.Parameter.Float32Parameter+FloatValue"))
            {
                return typeof(ParameterClassConverter.FloatValue);
            }
            // Array parameter classes of every element type share one converter, while the
            // multi-parameter array has its own converter.
            if (typeName.Equals("Obtanix.Settings.Parameter.Integer8ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer16ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer32ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger8ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger16ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger32ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Float32ArrayParameter"))
            {
                return typeof(ArrayParameterClassConverter);
            }
            if (typeName.Equals("Obtanix.Settings.Parameter.MultiParameterArrayParameter"))
            {
                return typeof(MultiParameterArrayParameterClassConverter);
            }
            // Unlike its neighbours, the lookup table name binds straight to the current data
            // access type, not to a converter.
            if (typeName.Equals("Obtanix.Settings.Parameter.LookupTableParameter"))
            {
                return typeof(Obtanix.DataAccess.LookupTableParameter);
            }
            if (typeName.Equals("Obtanix.Settings.Parameter.LogicManagerParameter"))
            {
                return typeof(LogicManagerParameterClassConverter);
            }
            // Header and value cache types are remapped only when the assembly name starts with
            // "Settings"; the same names from any other assembly fall through to the base binder.
            if (assemblyName.StartsWith("Settings"))
            {
                if (typeName.Equals("Obtanix.Settings.SettingsHeader"))
                {
                    return typeof(SettingsHeader);
                }
                if (typeName.Equals("Obtanix.Settings.ArrayParameterValueCache"))
                {
                    return typeof(ArrayParameterValueCache);
                }
                if (typeName.Equals("Obtanix.Settings.BasicParameterValueCache"))
                {
                    return typeof(BasicParameterValueCache);
                }
                if (typeName.Equals("Obtanix.Settings.LogicManagerParameterValueCache"))
                {
                    return typeof(LogicManagerParameterValueCache);
                }
                if (typeName.Equals("Obtanix.Settings.MultiParameterArrayParameterValueCache"))
                {
                    return typeof(MultiParameterArrayParameterValueCache);
                }
                if (typeName.Equals("Obtanix.Settings.StructureParameterValueCache"))
                {
                    return typeof(StructureParameterValueCache);
                }
            }
            // Reached by every name that no check above matched, including the Settings-only names
            // when they come from another assembly.
            return base.BindToType(assemblyName, typeName);
        }
    }
}
