/*
 * Turns a string into one usable as a file name by replacing each of nine reserved characters with
 * a percent escape, and turns it back again: "a/b:c" encodes to "a%2fb%3ac".
 */
namespace Obtanix.Sid
{
    public class FilenameStringConverter
    {
        /// <summary>
        /// Each escape pairs with the character at the same index in Reserved, so both must keep
        /// the same order.
        /// </summary>
        private static readonly string[] Replacement =
            new[]{
                "%5c", // \
                "%2f", // /
                "%3a", // :
                "%2a", // *
                "%3f", // ?
                "%22", // "
                "%3c", // <
                "%3e", // >
                "%7c"  // |
                };
        private const string Reserved = @"\/:*?""<>|";

        public static string Encode(string rawString)
        {
            string filename = rawString;

            for (int i = 0; i < filename.Length; ++i)
            {
                int index = Reserved.IndexOf(filename[i]);
                if (index >= 0)
                {
                    filename = filename.Remove(i, 1);
                    filename = filename.Insert(i, Replacement[index]);
                    // Moves i to the last inserted character so that the loop's ++i resumes just
                    // after the escape.
                    i += Replacement[index].Length - 1;
                }
            }
            return filename;
        }

        public static string Decode(string filename)
        {
            string paramString = filename; 
            for (int i = 0; i < Replacement.Length; ++i)
            {
                // Both cases are replaced, so "%2F" decodes to '/' as well as "%2f".
                paramString = paramString.Replace(Replacement[i].ToLower(), new string(Reserved[i], 1));
                paramString = paramString.Replace(Replacement[i].ToUpper(), new string(Reserved[i], 1));
            }
            return paramString;
        }
    }
}
