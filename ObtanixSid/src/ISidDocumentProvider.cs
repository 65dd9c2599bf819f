using System.Collections.Generic;

namespace Obtanix.Sid
{
    /// <summary>
    /// A source of SID documents: a folder of SID files, or the SIDs sealed in a tool.
    /// </summary>
    public interface ISidDocumentProvider
    {
        /// <summary>
        /// True when no other source is to be searched after this one.
        /// </summary>
        bool IsOneAndOnlySidProvider { get; }

        ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier);

        List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications);

        ISidDocument OpenSidDocument(string sidFilePath);

        SidFileProperties[] GetSidFileProperties();
    }
}
