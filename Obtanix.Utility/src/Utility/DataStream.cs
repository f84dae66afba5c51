using System.IO;

namespace Obtanix.Utility
{
    /// <summary>
    /// The bytes of one message exchanged with a device. The protocol layer that fills and reads
    /// it belongs to the device's connection.
    /// </summary>
    public class DataStream : MemoryStream
    {
    }
}
