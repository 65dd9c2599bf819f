using Obtanix.Sid;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Converts settings files to the specification it is made for. Libraries are public classes
    /// with a constructor taking nothing, in the assemblies of the settings conversion folder.
    /// </summary>
    public interface ISettingsConversionLibrary2
    {
        /// <summary>
        /// The SID specification the library converts to.
        /// </summary>
        string Specification { get; }

        bool CanConvertFrom(string sourceSpecification);

        /// <summary>
        /// Fills the target through settings; what the user should know goes to messages.
        /// </summary>
        void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages messages);
    }
}
