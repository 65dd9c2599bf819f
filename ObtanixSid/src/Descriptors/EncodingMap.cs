using System.Text;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The text encodings a SID names for String items ("ASCII", "UTF-8", "UTF-16", ...).
    /// </summary>
    public static class EncodingMap
    {
        private const string Ascii = "ASCII";

        /// <summary>
        /// Throws ArgumentException for a name no encoding has.
        /// </summary>
        public static Encoding GetEncoding(string sidName)
        {
            return Encoding.GetEncoding(sidName);
        }

        public static string GetSidName(Encoding encoding)
        {
            return encoding is ASCIIEncoding ? Ascii : encoding.WebName.ToUpperInvariant();
        }
    }
}
