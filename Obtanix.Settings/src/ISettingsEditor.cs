/*
 * Contract for editing a settings file against a list of parameter descriptors, taking an Action
 * callback.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    public interface ISettingsEditor
    {
        void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished);
    }
}
