// A settings conversion plug-in, standing in for those that come with each new SID version: it
// converts settings of a pump's SID PUMP-2.1 into settings of PUMP-2.2, in which "Delay" is
// named "Start Delay". SettingsConversionBuilder loads it from a folder at run time.
using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion.Pump
{
    public class PumpSettingsConversion : ISettingsConversionLibrary2
    {
        private static readonly Dictionary<string, string> Renamed = new Dictionary<string, string> { ["Delay"] = "Start Delay" };

        public string Specification => "PUMP-2.2";

        public bool CanConvertFrom(string specification) => specification == "PUMP-2.1";

        /// <summary>
        /// The target starts with the settings that kept their name, kind and a value it takes.
        /// Each other setting is added under its new name, or reported when it cannot be.
        /// </summary>
        public void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages)
        {
            settings.SetTargetNotes(settings.SourceNotes);
            foreach (var name in settings.SourceSettingNames)
            {
                var isRenamed = Renamed.TryGetValue(name, out var targetName);
                targetName = isRenamed ? targetName : name;
                try
                {
                    settings.TargetBasicSetting(targetName);
                    continue;
                }
                catch (Exception)
                {
                }
                try
                {
                    settings.AddTargetBasicSetting(targetName, settings.SourceBasicSetting(name).Value);
                    if (isRenamed)
                    {
                        userMessages.AddInformation(name + " is now " + targetName + ".");
                    }
                }
                catch (Exception e)
                {
                    userMessages.AddWarning(name + " is not converted: " + e.Message);
                }
            }
        }
    }
}
