using System;
using System.IO;
using System.Text;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writes one row of separated fields per call. The separator defaults to a comma when none is
    /// given.
    /// </summary>
    public class DelimitedTextWriter : StreamWriter
    {
        char _separator;

        public DelimitedTextWriter(string filename)
            : this(filename, ',', false)
        { }

        public DelimitedTextWriter(string filename, bool append)
            : this(filename, ',', append)
        { }

        public DelimitedTextWriter(string filename, Encoding enc, bool append)
            : this(filename, enc, ',', append)
        { }

        public DelimitedTextWriter(string filename, char separator, bool append)
            : base(filename, append)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(string filename, Encoding enc, char separator, bool append)
            : base(filename, append, enc)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(Stream stream)
            : this(stream, ',')
        { }

        public DelimitedTextWriter(Stream stream, char separator)
            : base(stream)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(Stream stream, Encoding enc, char separator)
            : base(stream, enc)
        {
            _separator = separator;
        }

        public char Separator
        {
            get
            {
                return _separator;
            }
            set
            {
                _separator = value;
            }
        }

        /// <summary>
        /// Provides a convenient means of writing an array of values to the object, where each element is separated by a 
        /// separator.  The only unique feature of this implementation is that it inserts quotes around any fields that
        /// contain either the separator or a quote.
        /// </summary>
        public void WriteFields(object[] content)
        {
            for (int i = 0; i < content.Length; i++)
            {
                // A null element becomes an empty field, so the column count stays the same.
                var text = content[i] != null ? content[i].ToString() : string.Empty;
                if (text.IndexOfAny(new char[] { this.Separator, '"' }) >= 0)
                {
                    // A field containing the separator or a quote is wrapped in quotes and each
                    // inner quote is doubled, so a"b,c becomes "a""b,c". Other fields are written
                    // as they are.
                    text = "\"" + text.Replace("\"", "\"\"") + "\"";
                }
                this.Write(text);
                // The separator goes only between fields, so three values give two separators and
                // no trailing one.
                if (i < content.Length - 1)
                {
                    this.Write(_separator);
                }
            }
            // The row always ends with a newline, even when the array is empty.
            this.Write(this.NewLine);
        }
    }
}
