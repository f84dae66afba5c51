/*
 * Presents one device's settings as a single object by forwarding saving to the supplied
 * SettingsSaver and writing to a SettingsLoader that the constructor builds from the same
 * parameter collections. The five parameter dictionaries are kept only so Count can check names
 * against them. Setting File passes one settings file to both the saver and the loader, so File
 * must be assigned before Save or AssignSettingsFileProperties is called, since both use the
 * stored file directly. The static trace helpers give saver and loader code one shared
 * error-logging format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public class DeviceSettings : IDeviceSettings
    {
        /// <summary>
        /// Each of the five dictionaries is searched by ParameterName in Count, so their keys are
        /// expected to be ParameterName values.
        /// </summary>
        readonly IDictionary _logicManagerParameters;

        readonly IDictionary _lookupTableParameters;

        readonly IDictionary _arrayParameters;

        readonly IDictionary _parameters;

        readonly IDictionary _structureParameters;

        /// <summary>
        /// Null until the File setter runs, and Save and AssignSettingsFileProperties use it
        /// without a null check.
        /// </summary>
        ISettingsFile _settingsFile;

        readonly ISidDocument _sidDocument;

        readonly SettingsSaver _settingsSaver;

        readonly SettingsLoader _settingsLoader;

        /// <summary>
        /// Creates a <see cref="DeviceSettings"/> object initialized with the <see cref="IParameterDocument"/>,
        /// the <see cref="IParameter"/> dictionaries and its SID file.
        /// </summary>
        /// <param name="sidDocument">This must be the SID file that is related
        /// to those <see cref="IParameter"/> objects, but it need not be the actual SID file
        /// that goes with what the SID mechanisms have provided (i.e., this SID file
        /// can be the previous SID file in order to convert all of the <see cref="IParameter"/>
        /// objects to support reading an old SID file and a new one).</param>
        public DeviceSettings(
            IParameterDocument parameterDocument,
            IDictionary parameters,
            IDictionary arrayParameters,
            IDictionary lookupTableParameters,
            IDictionary logicManagerParameters,
            IDictionary structureParameters,
            ISidDocument sidDocument,
            SettingsSaver settingsSaver
            )
        {
            _sidDocument = sidDocument;
            _parameters = parameters;
            _arrayParameters = arrayParameters;
            _lookupTableParameters = lookupTableParameters;
            _logicManagerParameters = logicManagerParameters;
            _structureParameters = structureParameters;
            _settingsSaver = settingsSaver;
            // The loader gets only the Values of each dictionary, while this class keeps the
            // dictionaries themselves for name lookups.
            _settingsLoader = new SettingsLoader(parameterDocument,
                parameters.Values, arrayParameters.Values, lookupTableParameters.Values, logicManagerParameters.Values, structureParameters.Values);
        }

        public ISettingsFile File
        {
            get
            {
                return _settingsFile;
            }
            set
            {
                // The same file goes to this object, the saver and the loader, so all three work
                // on one file after a single assignment.
                _settingsFile = value;

                _settingsSaver.File = _settingsFile;
                _settingsLoader.SetSettingsFile(_settingsFile);
            }
        }

        /// <summary>
        /// This object contains the collection of groups that are to be saved.
        /// </summary>
        public ICollection<GroupDescriptor> SaveSettingsGroups
        {
            get
            {
                return _settingsSaver.SaveSettingsGroups;
            }
            set
            {
                _settingsSaver.SaveSettingsGroups = value;
            }
        }

        public int Count
        {
            get
            {
                // With no groups selected, every parameter counts, so Count is the plain sum of
                // the five dictionary sizes, and a name held in two dictionaries is counted twice.
                if (SaveSettingsGroups.Count == 0)
                {
                    return _parameters.Count + _arrayParameters.Count + _lookupTableParameters.Count + _logicManagerParameters.Count +
                        _structureParameters.Count;
                }
                else
                {
                    // With groups selected, only names that are in at least one dictionary are
                    // counted, and each name once. For example, if two groups both list "A", which
                    // is in _parameters, and one also lists "B", which is in no dictionary, Count
                    // is 1.
                    var parameterNames = new List<ParameterName>();
                    foreach (var group in SaveSettingsGroups)
                    {
                        foreach (var paramName in group.ParameterNames)
                        {
                            if ( _parameters.Contains(paramName) || _arrayParameters.Contains(paramName) || 
                                 _lookupTableParameters.Contains(paramName) || _logicManagerParameters.Contains(paramName) ||
                                 _structureParameters.Contains(paramName))
                            {
                                if ( ! parameterNames.Contains(paramName))
                                {
                                    parameterNames.Add(paramName);
                                }
                            }
                        }
                    }
                    return parameterNames.Count;
                }
            }
        }

        /// <summary>
        /// Returns the saver's result unchanged, so any loop that calls this until it returns false
        /// is driven by the saver.
        /// </summary>
        public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
        {
            return _settingsSaver.SaveNextSetting(saveSettingDelegate);
        }
        

        public void AbortSavingSettings()
        {
            _settingsSaver.Abort();
        }

        public bool ExpectSaveValuesAfterSettingsLoad
        {
            get { return _settingsLoader.ExpectSaveValuesAfterLoad; }
            set { _settingsLoader.ExpectSaveValuesAfterLoad = value; }
        }

        public bool WriteHasFailed
        {
            get
            {
                return _settingsLoader.WriteHasFailed;
            }
        }

        public bool ReadFailed
        {
            get
            {
                return _settingsSaver.ReadFailed;
            }
        }

        public bool WriteNonDefaultSettingsOnly
        {
            get
            {
                return _settingsLoader.WriteNonDefaultSettingsOnly;
            }
            set
            {
                _settingsLoader.WriteNonDefaultSettingsOnly = value;
            }
        }

        /// <summary>
        /// Returns the loader's result unchanged, and WriteNonDefaultSettingsOnly and
        /// ExpectSaveValuesAfterSettingsLoad both set loader state that this call uses.
        /// </summary>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            return _settingsLoader.WriteNextSetting(writeSettingDelegate);
        }
        

        public void AbortWritingSettings()
        {
            _settingsLoader.Abort();
        }


        public void AssignSettingsFileProperties()
        {
            // Links the settings file to the SID document given to the constructor, which need not
            // be the device's current SID document.
            _settingsFile.AssociateWith(_sidDocument);
        }

        public void Save(Action saveFinished, Action<string> saveFailed)
        {
            // The file is linked to the SID document first, so each save writes that association
            // along with the values.
            AssignSettingsFileProperties();
            _settingsFile.Save(saveFinished, saveFailed);
        }

        public static void TraceWriteError(IParameter parameter, string identifier, string errorMessage)
        {
            // A hidden parameter is reported by the given identifier instead of its Name, and the
            // "Load Settings" category separates these messages from save errors.
            if (parameter.IsHidden)
            {
                Trace.WriteLine("Error writing setting " + identifier + ": " + errorMessage, "Load Settings");
            }
            else
            {
                Trace.WriteLine("Error writing setting " + parameter.Name + ": " + errorMessage, "Load Settings");
            }
        }

        public static void TraceSaveError(IParameter parameter, string identifier, string errorMessage)
        {
            // Follows the same hidden-parameter rule as TraceWriteError, but logs under the "Save
            // Settings" category.
            if (parameter.IsHidden)
            {
                Trace.WriteLine("Error saving setting " + identifier + ": " + errorMessage, "Save Settings");
            }
            else
            {
                Trace.WriteLine("Error saving setting " + parameter.Name + ": " + errorMessage, "Save Settings");
            }
        }
    }
}
