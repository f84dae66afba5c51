using System;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    // The types that LegacySerializationBinder maps the classes of binary settings files onto.
    // Binary formatting is gone from .NET, so those files are not read and these stand only for
    // the names they held.

    /// <summary>Every old spelling of the access type stands for the one AccessType.</summary>
    internal static class AccessTypeFunctions
    {
        public static Type GetAccessType(string assemblyName)
        {
            return typeof(AccessType);
        }
    }

    /// <summary>Stands for the old typed scalar parameter classes.</summary>
    internal class ParameterClassConverter
    {
        /// <summary>Stands for the old value of a float parameter.</summary>
        internal class FloatValue
        {
        }
    }

    /// <summary>Stands for the old typed array parameter classes.</summary>
    internal class ArrayParameterClassConverter : IArrayParameterClassConverter
    {
        public ArrayParameter Parameter { get; }
    }

    /// <summary>Stands for the old multi-parameter array parameter class.</summary>
    internal class MultiParameterArrayParameterClassConverter : IArrayParameterClassConverter
    {
        public ArrayParameter Parameter { get; }
    }

    /// <summary>Stands for the old logic manager parameter class.</summary>
    internal class LogicManagerParameterClassConverter
    {
    }
}
