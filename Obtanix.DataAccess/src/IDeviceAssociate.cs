/*
 * Contract for any object that carries a settable device name.
 */
namespace Obtanix.DataAccess
{
    public interface IDeviceAssociate
    {
        DeviceName DeviceName { get; set; }
    }
}
