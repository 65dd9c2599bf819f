using System.IO;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The diagnostics log: the file the program's trace (ToolKitDiagnosticTraceListner) is
    /// written to, in the user data folder, begun anew at each start. It stays readable while it
    /// is written, for the Diagnostics Log window.
    /// </summary>
    public class ToolKitDiagnosticsFileStream : FileStream
    {
        public ToolKitDiagnosticsFileStream()
            : base(FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)
        {
        }

        public static string FilePath
        {
            get { return Path.Combine(ToolKitApplication.UserDataPath, "Diagnostics.log"); }
        }

        /// <summary>
        /// What the log holds so far; empty when there is no log yet.
        /// </summary>
        public static string AsText
        {
            get
            {
                if (!File.Exists(FilePath))
                {
                    return string.Empty;
                }
                using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Writes what the log holds so far to the file.
        /// </summary>
        public static void Export(string fileName)
        {
            File.WriteAllText(fileName, AsText);
        }
    }
}
