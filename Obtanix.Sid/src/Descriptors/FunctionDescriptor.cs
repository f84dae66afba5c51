using System;
using System.Collections.Generic;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A function the device carries out when a value is written to its invoke parameter.</summary>
    public interface IFunctionDescriptor : IParameterDescriptor
    {
        ParameterDescriptor InvokeParameterDescriptor { get; }
    }

    /// <summary>
    /// A function: its parameters are written first, then InvokeValue to the invoke parameter. The
    /// device shows ReadyValue there when it is idle or done, and a negative error code on failure.
    /// </summary>
    [Serializable]
    public class FunctionDescriptor : IFunctionDescriptor
    {
        public const int ReadyValue = 0;

        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public ParameterDescriptor InvokeParameterDescriptor { get; set; }
        public int InvokeValue { get; set; } = 1;
        public IList<ParameterDescriptor> ParameterDescriptors { get; set; } = new List<ParameterDescriptor>();

        /// <summary>What each error code means.</summary>
        public IDictionary<int, string> ErrorMessages { get; set; } = new Dictionary<int, string>();

        public bool RequiresConfirmation { get; set; }
        public string ConfirmationMessage { get; set; }

        /// <summary>The parameter that must allow the function, when there is one.</summary>
        public PermissiveDescriptor PermissiveDescriptor { get; set; }
    }

    /// <summary>A function that only a true permissive parameter allows; EnablerFunction can set it.</summary>
    [Serializable]
    public class PermissiveDescriptor
    {
        public ParameterName PermissiveParameter { get; set; }
        public ParameterName EnablerFunction { get; set; }
        public string DisabledMessage { get; set; }
    }

    /// <summary>A function with no parameters that runs while its invoke value is held.</summary>
    [Serializable]
    public class MomentaryFunctionDescriptor : FunctionDescriptor
    {
    }

    /// <summary>A command of the device, such as Save Values or Lock I/O, carried out by a function.</summary>
    [Serializable]
    public class FunctionCommandDescriptor
    {
        public ParameterName Function { get; set; }
    }

    /// <summary>
    /// A function of the first SID generation: InvokeValue is written to the invoke parameter, and
    /// the result parameter tells how it went.
    /// </summary>
    [Serializable]
    public class LegacyFunction1Descriptor : IFunctionDescriptor
    {
        public const int ReadyValue = 0;
        public const int InProgressValue = 1;
        public const int ErrorValue = -1;
        public const int InvokeReadyValue = 0;
        public const string InvokeValue = "1";

        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public ParameterDescriptor InvokeParameterDescriptor { get; set; }
        public ParameterDescriptor ResultParameterDescriptor { get; set; }
        public IDictionary<ParameterName, ParameterDescriptor> ParameterDescriptors { get; set; } = new Dictionary<ParameterName, ParameterDescriptor>();
    }

    /// <summary>A function of the second SID generation: the invoke parameter goes back to ReadyValue or to ErrorValue.</summary>
    [Serializable]
    public class LegacyFunction2Descriptor : IFunctionDescriptor
    {
        public const int ReadyValue = 0;
        public const int ErrorValue = -1;

        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public ParameterDescriptor InvokeParameterDescriptor { get; set; }
    }

    /// <summary>As LegacyFunction2Descriptor, with an unsigned invoke parameter.</summary>
    [Serializable]
    public class LegacyFunction3Descriptor : IFunctionDescriptor
    {
        public const uint ReadyValue = 0;
        public const uint ErrorValue = uint.MaxValue;

        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public ParameterDescriptor InvokeParameterDescriptor { get; set; }
    }
}
