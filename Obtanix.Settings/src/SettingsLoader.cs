using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writes a settings file to a device, one setting per call: each of the device's settings
    /// that the file holds is written from the file's value. A setting the file lacks, or holds at
    /// its initial value when only non-default settings are written, is skipped.
    /// </summary>
    public class SettingsLoader
    {
        private readonly IParameterDocument _parameterDocument;
        private readonly List<IParameter> _settings;
        private ISettingsFile _settingsFile;
        private int _next;

        public SettingsLoader(IParameterDocument parameterDocument, ICollection parameters, ICollection arrayParameters,
            ICollection lookupTableParameters, ICollection logicManagerParameters, ICollection structureParameters)
        {
            _parameterDocument = parameterDocument;
            _settings = SettingsSaver.AllOf(parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters);
        }

        public bool ExpectSaveValuesAfterLoad { get; set; }

        public bool WriteHasFailed { get; private set; }

        public bool WriteNonDefaultSettingsOnly { get; set; }

        /// <summary>Starts writing from the first setting again, from this file.</summary>
        public void SetSettingsFile(ISettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
            _next = 0;
            WriteHasFailed = false;
        }

        /// <summary>
        /// Starts writing the next setting; writeSettingDelegate reports how it went. Returns false
        /// when no setting is left.
        /// </summary>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            if (_next >= _settings.Count)
            {
                return false;
            }
            var setting = _settings[_next++];
            var name = SettingsSaver.SettingName(setting);
            var source = _settingsFile.GetIParameter(name);
            if (source == null || !source.IsValued || (WriteNonDefaultSettingsOnly && !source.IsDifferentFromInitialValue))
            {
                writeSettingDelegate(WriteSettingResult.Skipped, name);
                return true;
            }
            WriteFinishedDelegate writeFinished = succeeded =>
            {
                if (!succeeded)
                {
                    WriteHasFailed = true;
                    DeviceSettings.TraceWriteError(setting, name.ToString(), "the device did not take the value");
                }
                writeSettingDelegate(succeeded ? WriteSettingResult.Success : WriteSettingResult.Failure, name);
            };
            try
            {
                // A lookup table is written array by array, its index arrays after its output array.
                var values = source is LookupTableParameter table ? table.Value.Arrays : new[] { source };
                Write(values, 0, writeFinished);
            }
            catch (Exception e)
            {
                WriteHasFailed = true;
                DeviceSettings.TraceWriteError(setting, name.ToString(), e.Message);
                writeSettingDelegate(WriteSettingResult.Failure, name);
            }
            return true;
        }

        /// <summary>Writes no further setting; a write under way still reports.</summary>
        public void Abort()
        {
            _next = _settings.Count;
        }

        private void Write(IParameter[] values, int index, WriteFinishedDelegate writeFinished)
        {
            values[index].WriteValue(_parameterDocument, succeeded =>
            {
                if (succeeded && index + 1 < values.Length)
                {
                    Write(values, index + 1, writeFinished);
                }
                else
                {
                    writeFinished(succeeded);
                }
            });
        }
    }
}
