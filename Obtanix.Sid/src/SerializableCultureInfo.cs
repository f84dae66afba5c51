using System;

namespace Obtanix.Sid
{
    /// <summary>The form in which files of the binary-formatter era stored a value's culture.</summary>
    [Serializable]
    public class SerializableCultureInfo
    {
    }

    /// <summary>The form in which files of the binary-formatter era stored a culture's text information.</summary>
    [Serializable]
    public class SerializableTextInfo
    {
    }

    /// <summary>The form in which files of the binary-formatter era stored a text encoding.</summary>
    [Serializable]
    public class SerializableEncoding
    {
    }
}
