/*
 * Describes a host key as a name, a length, raw bytes and a text form "name length hex:hex:...".
 * One constructor builds that text from the bytes, and the other parses it back. Message,
 * HelpMessage, CanTrust and CanCache are plain settable properties with no logic here.
 */
using System;
using System.Linq;

namespace Obtanix.DataAccess.Security
{
    public class FingerPrint
    {
        public FingerPrint(byte[] key, string keyName, int keyLength, string hostName)
        {
            KeyName = keyName;
            KeyLength = keyLength;
            Key = key;
            HostName = hostName;
            // Must run after Key is assigned; a null Key makes BitConverter throw.
            KeyAsText = FormatKeyText();
        }

        public FingerPrint(string formattedKeyText, string hostName)
        {
            HostName = hostName;
            // Splits on single spaces, so at least three parts are needed and any beyond the third
            // are ignored; for example, "x 2048 1f:a0" gives name x, length 2048 and bytes 0x1F
            // and 0xA0.
            var items = formattedKeyText.Split(' ');
            if (items.Length < 3)
            {
                throw new ArgumentException("Invalid formatted key text.");
            }

            KeyName = items[0];
            // A non-numeric length throws FormatException; the length is not checked against the
            // number of key bytes.
            KeyLength = Int32.Parse(items[1]);
            Key = items[2].Split(':').Select(s => Convert.ToByte(s, 16)).ToArray();
            // Keeps the caller's text as given and does not rebuild it, so uppercase hex stays
            // uppercase.
            KeyAsText = formattedKeyText;
        }

        public string HostName
        {
            get;
        }

        public string KeyName
        {
            get;
        }

        public int KeyLength
        {
            get;
        }

        public byte[] Key
        {
            get;
        }

        public string KeyAsText
        {
            get;
        }

        public string Message
        {
            get;
            set;
        }

        public string HelpMessage
        {
            get;
            set;
        }

        public bool CanTrust
        {
            get;
            set;
        }

        public bool CanCache
        {
            get;
            set;
        }

        private string FormatKeyText()
        {
            // BitConverter produces "1F-A0"; dashes become colons and letters become lowercase,
            // giving "1f:a0".
            var keyContents = BitConverter.ToString(Key).Replace("-", ":").ToLower();
            return KeyName + " " + KeyLength + " " + keyContents;
        }
    }
}
