using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Reads a device's settings into a settings file, one setting per call: each setting's value
    /// is read from the device and added to the file. With groups chosen, only their settings are
    /// read.
    /// </summary>
    public class SettingsSaver
    {
        private readonly IParameterDocument _parameterDocument;
        private readonly List<IParameter> _settings;
        private int _next;

        public SettingsSaver(IParameterDocument parameterDocument, ICollection parameters, ICollection arrayParameters,
            ICollection lookupTableParameters, ICollection logicManagerParameters, ICollection structureParameters)
        {
            _parameterDocument = parameterDocument;
            _settings = AllOf(parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters);
        }

        public ISettingsFile File { get; set; }

        public ICollection<GroupDescriptor> SaveSettingsGroups { get; set; } = new List<GroupDescriptor>();

        public bool ReadFailed { get; private set; }

        /// <summary>
        /// Starts reading the next setting; saveSettingDelegate reports it once its value is in the
        /// file, or the read failed. Returns false when no setting is left.
        /// </summary>
        public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
        {
            var setting = NextSetting();
            if (setting == null)
            {
                return false;
            }
            var name = SettingName(setting);
            var values = setting is LookupTableParameter table ? table.Value.Arrays.Cast<IUpdateValue>().ToList() : new List<IUpdateValue> { (IUpdateValue)setting };
            var updated = new HashSet<IUpdateValue>();
            Action<IUpdateValue> valueUpdated = null;
            valueUpdated = value =>
            {
                updated.Add(value);
                if (updated.Count < values.Count)
                {
                    return;
                }
                // The value is taken before unsubscribing, which may leave the parameter unvalued.
                var succeeded = setting.IsValued;
                if (succeeded)
                {
                    AddToFile(setting);
                }
                else
                {
                    ReadFailed = true;
                    DeviceSettings.TraceSaveError(setting, name.ToString(), "its value could not be read");
                }
                values.ForEach(read => read.ValueUpdated -= valueUpdated);
                saveSettingDelegate(succeeded, name);
            };
            values.ForEach(read => read.SubscribeValueUpdatedNoImmediateCallback(valueUpdated));
            values.ForEach(read => read.UpdateValue());
            return true;
        }

        /// <summary>Reads no further setting; a read under way still reports.</summary>
        public void Abort()
        {
            _next = _settings.Count;
        }

        private IParameter NextSetting()
        {
            while (_next < _settings.Count)
            {
                var setting = _settings[_next++];
                if (SaveSettingsGroups.Count == 0 || SaveSettingsGroups.Any(group => group.ParameterNames.Contains(SettingName(setting))))
                {
                    return setting;
                }
            }
            return null;
        }

        private void AddToFile(IParameter setting)
        {
            var sidDocument = _parameterDocument.SidDocument;
            switch (setting)
            {
                case IBasicOrArrayParameter parameter:
                    File.AddSetting(parameter.Descriptor, parameter.TextValue, sidDocument);
                    break;
                case LookupTableParameter table:
                    File.AddSetting(table.Descriptor, table.OutputArray.TextValue, table.IndexArrays.Select(index => index.TextValue).ToList());
                    break;
                case ILogicManagerParameter logicManager:
                    File.AddSetting(logicManager.Descriptor, (LogicManagerValue)logicManager.Value);
                    break;
                case StructureParameter structure:
                    File.AddSetting(structure.Descriptor, sidDocument, structure.TextValue);
                    break;
            }
        }

        internal static List<IParameter> AllOf(params ICollection[] settings)
        {
            return settings.SelectMany(collection => collection.Cast<IParameter>()).ToList();
        }

        /// <summary>A lookup table is known by its own name; its parameter takes its output array's.</summary>
        internal static ParameterName SettingName(IParameter setting)
        {
            return setting is LookupTableParameter table ? table.Descriptor.Name : setting.Name;
        }
    }
}
