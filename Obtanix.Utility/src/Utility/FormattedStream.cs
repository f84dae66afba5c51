using System;
using System.IO;

namespace Obtanix.Utility
{
    /// <summary>
    /// Reads the body of a formatted file: one that starts with its header as JSON text, ended by
    /// a NUL byte, with the body after it. The header is skipped on the first read, and the body is
    /// read from the underlying stream, which is disposed with this one.
    /// </summary>
    public class FormattedStream : Stream
    {
        /// <summary>Ends the header; JSON text never holds it.</summary>
        public const byte HeaderTerminator = 0;

        private readonly Stream _stream;
        private bool _headerSkipped;

        public FormattedStream(Stream stream)
        {
            _stream = stream;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_headerSkipped)
            {
                int b;
                while ((b = _stream.ReadByte()) != HeaderTerminator)
                {
                    if (b < 0)
                    {
                        throw new InvalidDataException("The stream has no end of header.");
                    }
                }
                _headerSkipped = true;
            }
            return _stream.Read(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
