/*
 * Exception type for DelimitedTextReader errors, serializable through the standard serialization
 * constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.DataAccess
{
    [Serializable]
    public class DelimitedTextReaderException : Exception
    {
        /// <summary>
        /// Uses a fixed default message.
        /// </summary>
        public DelimitedTextReaderException()
            : this("The DelimitedTextReader encountered an error.")
        {
        }

        public DelimitedTextReaderException(string message)
            : base(message)
        {
        }

        public DelimitedTextReaderException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DelimitedTextReaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
