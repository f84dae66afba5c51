namespace Obtanix.DataAccess
{
    /// <summary>
    /// Creates the parameter document of a device's session: its parameters come from the
    /// protocol's parameter builder, and its settings are read and written through the device
    /// settings the delegate supplies.
    /// </summary>
    public class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        private readonly IApplicationProtocolFactory _applicationProtocolFactory;
        private readonly ParameterDocument.DeviceSettingsDelegate _deviceSettingsProvider;

        public ParameterDocumentBuilder(IApplicationProtocolFactory applicationProtocolFactory, ParameterDocument.DeviceSettingsDelegate deviceSettingsProvider)
        {
            _applicationProtocolFactory = applicationProtocolFactory;
            _deviceSettingsProvider = deviceSettingsProvider;
        }

        public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            return new ParameterDocument(toolDeviceToSpecificationsMap, session, _applicationProtocolFactory.ParameterBuilder, _deviceSettingsProvider, new ChangeStatus());
        }
    }
}
