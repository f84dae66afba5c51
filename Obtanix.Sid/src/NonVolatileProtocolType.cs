namespace Obtanix.DataAccess.Parameters
{
    /// <summary>How a device keeps written values across a power cycle.</summary>
    public enum NonVolatileProtocolType
    {
        /// <summary>Values are kept as soon as they are written.</summary>
        Immediate = 0,
        /// <summary>Values are kept only when the Save Values command runs, group by group.</summary>
        SaveValues = 1
    }
}
