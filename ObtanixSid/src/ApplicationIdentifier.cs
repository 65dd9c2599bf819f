using System;

namespace Obtanix.Sid
{
    /// <summary>
    /// The identifier of a device application, which also names its SID file: the identifier with
    /// the characters a file name cannot hold percent-encoded, plus the extension.
    /// </summary>
    [Serializable]
    public class ApplicationIdentifier
    {
        private const string SidFileExtension = ".sid";

        private readonly string _identifier;
        private readonly string _extension;

        public ApplicationIdentifier()
            : this(string.Empty)
        {
        }

        public ApplicationIdentifier(string identifier)
            : this(identifier, SidFileExtension)
        {
        }

        public ApplicationIdentifier(string identifier, string extension)
        {
            _identifier = identifier ?? string.Empty;
            _extension = extension;
        }

        public string AsFilenameWithoutExtension => FilenameStringConverter.Encode(_identifier);

        public string AsFilename => AsFilenameWithoutExtension + _extension;

        public override string ToString() => _identifier;

        public override bool Equals(object obj)
        {
            ApplicationIdentifier other = obj as ApplicationIdentifier;
            return other != null && _identifier == other._identifier;
        }

        public override int GetHashCode() => _identifier.GetHashCode();
    }
}
