using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// A setting that stands in one settings file and not in the other, named by the other file.
    /// Another such setting of the other file can take its value when the two are mapped onto
    /// each other, as a setting renamed between two SIDs is.
    /// </summary>
    public abstract class BaseNameDifference
    {
        public static readonly TextValue HiddenParamValue = new TextValue("<Hidden>");

        protected BaseNameDifference(IParameterDescriptor descriptor, string otherFileName)
        {
            Descriptor = descriptor;
            OtherFileName = otherFileName;
        }

        protected BaseNameDifference(IParameter parameter, IParameterDescriptor descriptor, string otherFileName)
            : this(descriptor, otherFileName)
        {
            Parameter = parameter;
        }

        public IParameterDescriptor Descriptor { get; }

        /// <summary>The setting of the file, when the difference was made from one.</summary>
        public IParameter Parameter { get; }

        /// <summary>The file that lacks the setting.</summary>
        public string OtherFileName { get; }

        public abstract TextValue DisplayValue { get; }

        /// <summary>Whether this setting can take the value of the other one.</summary>
        public abstract bool CanMap(BaseNameDifference other);

        /// <summary>Adds this setting to the file with the value of valueHolder; null when that is of another kind.</summary>
        public abstract IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument);
    }
}
