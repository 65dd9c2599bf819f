using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Implement the mechanism to persist .properties files from <see cref="PropertiesFile"/>.
    /// </summary>
    internal class UserToolProperties : PropertiesFile
    {
        private const string PropertiesType = "Tool";
        private const string PropertiesExtension = ".properties";

        private string _fileName;

        /// <summary>
        /// This instance class constructor.
        /// </summary>
        /// <param name="fileName">Path and file name to save this <see cref="UserToolProperties"/>.</param>
        public UserToolProperties(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Gets path to save this <see cref="UserToolProperties"/>.
        /// </summary>
        protected override string GetFilePath()
        {
            // Returns the name with the extension already added by the setter.
            return _fileName;
        }

        /// <summary>
        /// Gets the file type for this <see cref="UserToolProperties"/>.
        /// </summary>
        /// <remarks>
        /// Defaults to "Tool".
        /// </remarks>
        protected override string GetPropertiesType()
        {
            return PropertiesType;
        }

        /// <summary>
        /// Gets or Sets the file path and name to save this instance.
        /// </summary>
        public string FileName
        {
            get 
            {
                return _fileName; 
            }
            set 
            {
                // The extension is always appended, so a name that already ends in ".properties"
                // gets it twice.
                _fileName = value + PropertiesExtension; 
                // Every assignment writes the file at once, including the one in the constructor,
                // so creating an instance saves to disk.
                Save();
            }
        }
    }
}
