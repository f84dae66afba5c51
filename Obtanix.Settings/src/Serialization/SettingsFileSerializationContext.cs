/*
 * Picks the serialization engine from the settings file version: any version below 25 gives
 * Version0, and 25 or above gives Version1. For example, 24 gives Version0 and 25 gives Version1.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Sid;

namespace Obtanix.Settings.Serialization
{
    public class SettingsFileSerializationContext : DocumentSerializationContext, ISerializationEngineTypeProvider
    {
        public SettingsFileSerializationContext(int version) : base(version)
        {
           
        }

        public SerializationEngineType EngineType
        {
            get
            {
                if (Version < 25)
                {
                    return SerializationEngineType.Version0;
                }

                return SerializationEngineType.Version1;
            }
        }
    }
}
