/*
 * Contract for a device's settings file and the groups it saves. Saving and writing proceed
 * through SaveNextSetting and WriteNextSetting, each of which returns a bool, and each direction
 * has its own abort call and failure flag.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IDeviceSettings
    {
        ISettingsFile File { get; set; }

        ICollection<GroupDescriptor> SaveSettingsGroups { get; set; }

        int Count { get; }

        bool ExpectSaveValuesAfterSettingsLoad { get; set; }

        bool WriteHasFailed { get; }

        bool ReadFailed { get; }

        bool WriteNonDefaultSettingsOnly { get; set; }

        bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate);

        void AbortSavingSettings();

        void AssignSettingsFileProperties();

        void Save(Action saveFinished, Action<String> saveFailed);

        bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate);

        void AbortWritingSettings();
    }
}
