/*
 * Redirects type names read from older binary-serialized data to the types now in use, as a
 * SerializationBinder that a formatter consults for each serialized type. Culture, text-info and
 * three encoding types are swapped for serializable wrappers whatever assembly they name.
 * Framework types have embedded references to the old "Sid" assembly rewritten before lookup.
 * Types recorded as coming from "Sid" are matched by full name to types in Obtanix.Sid, and
 * everything else is resolved by its assembly-qualified name as recorded.
 */
using System;
using System.Linq;
using System.Text;
using Obtanix.Utility;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.Globalization;

namespace Obtanix.DataAccess.Serialization
{
    public class LegacySerializationBinderBase : SerializationBinder
    {
        /// <summary>
        /// All comparisons are exact and case-sensitive, so a type name must match character for
        /// character, including the "+" between an outer type and a nested one.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Keeps only the simple assembly name: "Sid, Version=…, Culture=neutral,
            // PublicKeyToken=null" yields "Sid".
            var assembly = assemblyName.Split(',')[0];

            // Checked before the assembly, so these framework types are replaced no matter which
            // assembly the data names.
            if (typeName.Equals("System.Globalization.CultureInfo")) return typeof(SerializableCultureInfo);
            if (typeName.Equals("System.Globalization.TextInfo")) return typeof(SerializableTextInfo);
            if (typeName.Equals("System.Text.ASCIIEncoding") || typeName.Equals("System.Text.UnicodeEncoding") || typeName.Equals("System.Text.UTF8Encoding")) return typeof(SerializableEncoding);

            // Framework types can carry generic arguments whose assembly-qualified names still
            // point at Sid, such as a List`1 of Obtanix.Sid.TextValue.
            if (assembly.Equals("mscorlib"))
            {
                // In the pattern, \S matches any single non-whitespace character, so "Sid,
                // Version" matches starting at its S and becomes "Obtanix.Sid, Version";
                // "[[Obtanix.Sid.TextValue, Sid, Version=…]]" turns into "[[Obtanix.Sid.TextValue,
                // Obtanix.Sid, Version=…]]".
                var fixedTypeName = System.Text.RegularExpressions.Regex.Replace(typeName, "\\Sid, Version", "Obtanix.Sid, Version");

                // The outer type carries no assembly, so it is looked up in the calling assembly
                // and the core library; Type.GetType returns null rather than throwing when the
                // name cannot be resolved.
                var tmpType = Type.GetType(fixedTypeName);
                // The exception quotes the name as read, not the rewritten one.
                if (tmpType == null)
                    throw new Exception("Could not parse the string " + typeName + " to a valid type.");
                return tmpType;
            }

            // Each listed full name maps to the type of the same name in Obtanix.Sid, and a Sid
            // name that is not listed falls through to the general lookup at the end.
            if (assembly == "Sid")
            {
                if (typeName.Equals("Obtanix.Sid.ApplicationIdentifier")) return typeof(Obtanix.Sid.ApplicationIdentifier);
                if (typeName.Equals("Obtanix.Sid.AccessType")) return typeof(Obtanix.Sid.AccessType);
                if (typeName.Equals("Obtanix.Sid.PartialSettingsAllowed")) return typeof(Obtanix.Sid.PartialSettingsAllowed);
                if (typeName.Equals("Obtanix.Sid.Descriptors.ArrayDescriptor")) return typeof(Obtanix.Sid.Descriptors.ArrayDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BitFieldBooleanDescriptor")) return typeof(Obtanix.Sid.Descriptors.BitFieldBooleanDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BitFieldDescriptor")) return typeof(Obtanix.Sid.Descriptors.BitFieldDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BitFieldEnumeratedIntegerDescriptor")) return typeof(Obtanix.Sid.Descriptors.BitFieldEnumeratedIntegerDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BitFieldIntegerDescriptor")) return typeof(Obtanix.Sid.Descriptors.BitFieldIntegerDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BitFieldsDescriptor")) return typeof(Obtanix.Sid.Descriptors.BitFieldsDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BitVectorDescriptor")) return typeof(Obtanix.Sid.Descriptors.BitVectorDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.IBitFieldDataTypeDescriptor")) return typeof(Obtanix.Sid.Descriptors.IBitFieldDataTypeDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.IDataTypeDescriptor")) return typeof(Obtanix.Sid.Descriptors.IDataTypeDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.BooleanDescriptor")) return typeof(Obtanix.Sid.Descriptors.BooleanDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.CommunicationProperties")) return typeof(Obtanix.Sid.Descriptors.CommunicationProperties);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor")) return typeof(Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EnumerationDescriptor")) return typeof(Obtanix.Sid.Descriptors.EnumerationDescriptor);
                // Serialized names write nested types with "+", and they are mapped here to the C#
                // nested type.
                if (typeName.Equals("Obtanix.Sid.Descriptors.EnumerationDescriptor+EnumerationElement")) return typeof(Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EventStatusDescriptor")) return typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EventStatusDescriptor+AttributeDescriptor")) return typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EventStatusDescriptor+EventDescriptor")) return typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor.EventDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EventStatusDescriptor+CommandDescriptor")) return typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.EventStatusDescriptor+CommandDescriptor+SelectorType")) return typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor.SelectorType);
                if (typeName.Equals("Obtanix.Sid.Descriptors.ExpressionDescriptor")) return typeof(Obtanix.Sid.Descriptors.ExpressionDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.FixedRealDescriptor")) return typeof(Obtanix.Sid.Descriptors.FixedRealDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.FloatDescriptor")) return typeof(Obtanix.Sid.Descriptors.FloatDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.FunctionDescriptor")) return typeof(Obtanix.Sid.Descriptors.FunctionDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.GroupDescriptor")) return typeof(Obtanix.Sid.Descriptors.GroupDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.IntegerDescriptor")) return typeof(Obtanix.Sid.Descriptors.IntegerDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.LegacyFunction1Descriptor")) return typeof(Obtanix.Sid.Descriptors.LegacyFunction1Descriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.LegacyFunction2Descriptor")) return typeof(Obtanix.Sid.Descriptors.LegacyFunction2Descriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.LegacyFunction3Descriptor")) return typeof(Obtanix.Sid.Descriptors.LegacyFunction3Descriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.LookupTableDescriptor")) return typeof(Obtanix.Sid.Descriptors.LookupTableDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.MomentaryFunctionDescriptor")) return typeof(Obtanix.Sid.Descriptors.MomentaryFunctionDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.MultiParamArrayElementDescriptor")) return typeof(Obtanix.Sid.Descriptors.MultiParamArrayElementDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.MultiParameterArrayDescriptor")) return typeof(Obtanix.Sid.Descriptors.MultiParameterArrayDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterDescriptor")) return typeof(Obtanix.Sid.Descriptors.ParameterDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterName")) return typeof(Obtanix.Sid.Descriptors.ParameterName);
                if (typeName.Equals("Obtanix.Sid.Descriptors.PermissiveDescriptor")) return typeof(Obtanix.Sid.Descriptors.PermissiveDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.RangeLimitDescriptor")) return typeof(Obtanix.Sid.Descriptors.RangeLimitDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.StringDescriptor")) return typeof(Obtanix.Sid.Descriptors.StringDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.StructureDescriptor")) return typeof(Obtanix.Sid.Descriptors.StructureDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.StructureFieldDescriptor")) return typeof(Obtanix.Sid.Descriptors.StructureFieldDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.StructureFieldParameterDescriptor")) return typeof(Obtanix.Sid.Descriptors.StructureFieldParameterDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.StructureParameterDescriptor")) return typeof(Obtanix.Sid.Descriptors.StructureParameterDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.TimerDescriptor")) return typeof(Obtanix.Sid.Descriptors.TimerDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.WgTimeDescriptor")) return typeof(Obtanix.Sid.Descriptors.WgTimeDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.WgTimeDescriptor+WgTimeType")) return typeof(Obtanix.Sid.Descriptors.WgTimeDescriptor.WgTimeType);
                if (typeName.Equals("Obtanix.Sid.LogicManagerDescriptor")) return typeof(Obtanix.Sid.LogicManagerDescriptor);
                // The three serializable wrappers are also matched under their Obtanix.Sid names
                // and mapped to the same types used for the framework redirections above.
                if (typeName.Equals("Obtanix.Sid.SerializableCultureInfo")) return typeof(SerializableCultureInfo);
                if (typeName.Equals("Obtanix.Sid.SerializableTextInfo")) return typeof(SerializableTextInfo);
                if (typeName.Equals("Obtanix.Sid.SerializableEncoding")) return typeof(SerializableEncoding);
                if (typeName.Equals("Obtanix.Sid.SidDescription")) return typeof(Obtanix.Sid.SidDescription);
                if (typeName.Equals("Obtanix.Sid.TextValue")) return typeof(Obtanix.Sid.TextValue);
                if (typeName.Equals("Obtanix.Sid.Descriptors.FloatDescriptor+PrecisionEnum")) return typeof(Obtanix.Sid.Descriptors.FloatDescriptor.PrecisionEnum);
            }

            // Joins the recorded type and assembly names into an assembly-qualified name; if that
            // cannot be resolved, null is handed back to the formatter.
            return Type.GetType(string.Concat(typeName, ",", assemblyName));
        }
    }
}
