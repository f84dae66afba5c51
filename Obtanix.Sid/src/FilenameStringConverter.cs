using System.Text;

namespace Obtanix.Sid
{
    /// <summary>Turns a text, such as a SID specification, into a file name that is valid on every system.</summary>
    public static class FilenameStringConverter
    {
        private const string Reserved = "\\/:*?\"<>|%";

        /// <summary>Writes each character that a file name may not hold, and '%' itself, as '%' and two hex digits.</summary>
        public static string Encode(string text)
        {
            var encoded = new StringBuilder();
            foreach (var c in text)
            {
                if (c < ' ' || Reserved.IndexOf(c) >= 0)
                {
                    encoded.Append('%').Append(((int)c).ToString("X2"));
                }
                else
                {
                    encoded.Append(c);
                }
            }
            return encoded.ToString();
        }
    }
}
