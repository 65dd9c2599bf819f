/*
 * Stores a tool document and its SID files in one zip archive behind a FormattedStream header
 * (type SealedTool, version 1), and reads them back. Open checks the header and records every
 * entry after the first as a SID file name; the first entry is the tool document, which is only
 * parsed when ToolDocument is first read. Each lookup method reopens the zip from the shared
 * stream, copies the entries it needs into memory streams and disposes the zip before returning.
 * SID documents found by specification through GetFirstCompatibleSidDocuments are cached and
 * handed out again on later requests for that specification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using Ionic.Zip;
using Obtanix.Sid;
using Obtanix.Utility;
using ZipFile = Ionic.Zip.ZipFile;

namespace Obtanix.ToolKit.Tool
{
    public class SealedToolDocument : ISidDocumentProvider, IDisposable
    {
        /// <summary>
        /// Written into the header by Save and the only version OpenZipFile accepts; a file with
        /// any other version value raises a FormatException.
        /// </summary>
        private const ushort Version = 1;

        /// <summary>
        /// Only GetCompatibleZippedSidDocument adds to this list, so documents returned by
        /// OpenSidDocument or GetAllCompatibleSidDocuments are never reused.
        /// </summary>
        private List<ISidDocument>  _cachedSidDocuments = new List<ISidDocument>();
        private readonly Stream     _stream;
        private ToolDocument        _toolDocument;
        /// <summary>
        /// Zip entry paths of the SID files, filled by Open from the archive or by AddSidFileName
        /// before Save; every lookup walks them in this order, so the earliest match wins.
        /// </summary>
        private List<string>        _sidFileNames       = new List<string>();
        private string              _toolDocumentName;
        private ushort              _version            = Version;

        /// <summary>
        /// Used by the static readers; _toolDocument stays null here, so the ToolDocument getter
        /// will parse it from the archive.
        /// </summary>
        private SealedToolDocument(Stream stream, string toolDocumentName)
        {
            _stream = stream;
            _toolDocumentName = toolDocumentName;
        }

        /// <summary>
        /// Writing path: the tool document is supplied directly, so Save can add its FileName as
        /// the first entry and the getter never reads the archive.
        /// </summary>
        public SealedToolDocument(Stream outStream, ToolDocument toolDocument)
            : this(outStream, toolDocument.ToolName.ToString())
        {
            _toolDocument = toolDocument;
        }

        #region IDisposable Implementation

        /// <summary>
        /// Closing the shared stream means no method that reopens the zip works afterwards; cached
        /// documents are only removed from the list here.
        /// </summary>
        public void Dispose()
        {
            _cachedSidDocuments.Clear();
            if ( _stream != null )
            {
                _stream.Close();
            }
        }

        #endregion

        #region Public Methods

        public ToolDocument ToolDocument
        {
            get
            {
                // Lazy load on first access; an instance from the writing constructor already has
                // the document and skips this.
                if ( _toolDocument == null )
                {
                    DeserializeToolDocument();
                }
                return _toolDocument;
            }
        }

        /// <summary>
        /// Takes the relative path of a file relative to the tool file
        /// that it will be stored in and adds that file to list of files
        /// relative to the tool file so that when writing the sealed tool
        /// out to a file it knows which files to store
        /// </summary>
        /// <param name="sidFileName">
        /// the relative path of a file relative to the tool file
        /// </param>
        public void AddSidFileName(string sidFileName)
        {
            // No duplicate check is made; each call adds one more entry path for Save to write.
            _sidFileNames.Add(sidFileName);
        }

        public static ToolProperties GetToolProperties(Stream inStream)
        {
            // Throwaway instance with an empty document name; the caller keeps ownership of
            // inStream, which is not closed here.
            SealedToolDocument sealedTool = new SealedToolDocument(inStream, String.Empty);
            ZipFile zipFile = sealedTool.OpenZipFile();
            Stream toolFileStream = sealedTool.ExtractFileFromZip(zipFile, zipFile.EntryFileNames.First());
            // Entry 0 is always treated as the tool file, matching the order Save writes.
            ToolProperties toolProperties = ToolDocument.GetToolProperties(zipFile.EntryFileNames.First(), toolFileStream);
            zipFile.Dispose();
            return toolProperties;
        }

        public static SealedToolDocument Open(string toolFileName, string toolDocumentName)
        {
            Stream stream = null;
            try
            {
                // Opened read-only; on success the returned document owns this stream and closes
                // it in Dispose.
                stream = new FileStream(toolFileName, FileMode.Open, FileAccess.Read);
                FormattedStream formattedStream = new FormattedStream(stream);

                // Header check here gives a clearer error for a non-sealed file; OpenZipFile
                // checks the type again and also the version.
                if ( (long) formattedStream.FormatType != (long) FormattedStream.FormatTypes.SealedTool )
                {
                    throw new ArgumentException("Invalid file type.  File is not a sealed tool.");
                }

                stream.Position = 0;
                return Open(stream, toolDocumentName);
            }
            catch ( Exception exception )
            {
                // No document took ownership on failure, so the stream is closed before the
                // exception is passed on.
                if ( stream != null )
                {
                    stream.Close();
                }
                throw exception;
            }
        }

        public static SealedToolDocument Open(Stream inStream, string toolDocumentName)
        {
            SealedToolDocument sealedTool = new SealedToolDocument(inStream, toolDocumentName);
            ZipFile zipFile = sealedTool.OpenZipFile();
            // Starts at 1 to skip the tool document. Example: entries [tool.xml, a.sid, b.sid]
            // give _sidFileNames = [a.sid, b.sid].
            for ( int i = 1; i < zipFile.EntryFileNames.Count; i++ )
            {
                sealedTool.AddSidFileName(zipFile.EntryFileNames.ElementAt(i));
            }
            zipFile.Dispose();
            return sealedTool;
        }

        private Stream ExtractFileFromZip(ZipFile zipFile, string extractFilename)
        {
            // Copying to memory keeps the entry readable after the zip is disposed; the position
            // is reset so readers start at the first byte.
            MemoryStream extractedStream = new MemoryStream();

            zipFile[extractFilename].Extract(extractedStream);
            extractedStream.Position = 0;

            return extractedStream;
        }

        private ZipFile OpenZipFile()
        {
            // Every call reads the archive again from the shared stream, and FormattedStream reads
            // its header from the current position, so the stream must be rewound first.
            _stream.Position = 0;
            FormattedStream formattedZipFile = null;
            try
            {
                formattedZipFile = new FormattedStream(_stream);

                if ( (long) formattedZipFile.FormatType != (long) FormattedStream.FormatTypes.SealedTool )
                {
                    throw new FormatException("Unsupported file type.");
                }

                _version = formattedZipFile.Version;

                if ( _version != Version )
                {
                    throw new FormatException("Unsupported file version: " + _version + ".");
                }
                // The zip is read through the FormattedStream, which starts after the header.
                return ZipFile.Read(formattedZipFile);
            }
            catch ( Exception err )
            {
                Trace.WriteLine(string.Format("Error reading sealedTool file: {0}", err.Message));
                throw;
            }
        }

        public void Save()
        {
            // The header is written at the stream's current position, followed by the zip; nothing
            // rewinds the stream first.
            FormattedStream fileStream = new FormattedStream(_stream, FormattedStream.FormatTypes.SealedTool, Version);
            ZipFile zipFile = new ZipFile();

            // AddFile reads from disk by path, so the tool file and each SID name must resolve
            // from the current directory or be absolute; the tool file goes first because readers
            // take entry 0 as the tool document.
            zipFile.AddFile(_toolDocument.FileName);

            foreach ( string sidFileName in _sidFileNames  )
            {
                zipFile.AddFile(sidFileName);
            }

            zipFile.Save(fileStream);
            zipFile.Dispose();
        }

        #endregion

        #region ISidDocumentProvider Implementation

        /// <summary>
        /// Returns the first SID entry whose Specification equals the argument, in _sidFileNames
        /// order; entries that fail to extract or parse are skipped by the empty catch, and
        /// non-matching documents are disposed.
        /// </summary>
        private ISidDocument GetCompatibleZippedSidDocument(string specification)
        {
            ZipFile zipFile = null;
            try
            {
                zipFile = OpenZipFile();
                foreach ( string sidFileName in _sidFileNames )
                {
                    try
                    {
                        Stream extractedStream = ExtractFileFromZip(zipFile, sidFileName);
                        ISidDocument sidDocument = new SidDocument(extractedStream);
                        if ( sidDocument.Specification == specification )
                        {
                            _cachedSidDocuments.Add(sidDocument);
                            return sidDocument;
                        }
                        sidDocument.Dispose();
                    }
                    catch ( Exception ) {}
                }
            }
            finally
            {
                if ( zipFile != null )
                {
                    zipFile.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Only FormatException is caught; in that case the returned object keeps a null
        /// Identifier, which the caller uses to drop the entry.
        /// </summary>
        private SidFileProperties GetSidFileProperties(ZipFile zipFile, string sidFileName)
        {
            SidFileProperties sidFileProperties = new SidFileProperties();

            try
            {
                Stream extractedStream = ExtractFileFromZip(zipFile, sidFileName);
                using ( ISidDocument sidDocument = new SidDocument(extractedStream) )
                {
                    sidFileProperties = new SidFileProperties();
                    sidFileProperties.Identifier = sidDocument.Identifier;
                    // Reads _toolDocument directly; the public GetSidFileProperties loads it through
                    // ToolDocument before the zip is opened.
                    sidFileProperties.Location = "Sealed Tool : " + _toolDocument.FileName;
                    sidFileProperties.Specification = sidDocument.Specification;
                    sidFileProperties.Description = sidDocument.ApplicationDescription;
                    sidFileProperties.FileName = sidFileName;
                }
            }
            catch ( FormatException e )
            {
                Trace.WriteLine(string.Format("SidFileStore: Unable to open SID file {0}: {1}", sidFileName, e.Message));
            }
            return sidFileProperties;
        }

        public bool IsOneAndOnlySidProvider
        {
            get { return true; }
        }

        /// <summary>
        /// Delegates to OpenSidDocument, so only the file-name part of the identifier's filename is
        /// compared and the result is not cached.
        /// </summary>
        public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifer)
        {
            return OpenSidDocument(sidIdentifer.AsFilename);
        }

        private ISidDocument GetCompatibleSidDocument(string specification)
        {
            // Cache is checked first, so a repeated specification does not extract the archive
            // again.
            ISidDocument sidDocument = _cachedSidDocuments.Find(delegate(ISidDocument sid) { return sid.Specification.Equals(specification); }  );
            if ( sidDocument != null )
            {
                Trace.WriteLine("Found compatible cached SID document:  " + sidDocument.Identifier);
                return sidDocument;
            }

            sidDocument = GetCompatibleZippedSidDocument(specification);
            if ( sidDocument != null )
            {
                Trace.WriteLine("Found compatible SID Document:  " + specification);
                return sidDocument;
            }

            Trace.WriteLine("Did not find compatible SID document.");
            return null;
        }

        /// <summary>
        /// At most one document per specification, in argument order; unmatched ones are left out.
        /// Example: ["A", "A"] returns the same cached document twice.
        /// </summary>
        public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications)
        {
            List<ISidDocument> fileList = new List<ISidDocument>();

            foreach ( string specification in specifications )
            {
                ISidDocument file = GetCompatibleSidDocument(specification);
                if ( file != null )
                {
                    fileList.Add(file);
                }
            }

            return fileList;
        }

        /// <summary>
        /// Every SID entry is extracted again and none is cached; results are keyed by entry path.
        /// If a specification appears twice and matches, the second Add throws, the inner catch
        /// absorbs it and the first entry stays.
        /// </summary>
        public Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications)
        {
            Dictionary<string, ISidDocument> loadedFiles = new Dictionary<string, ISidDocument>();

            ZipFile zipFile = null;
            try
            {
                zipFile = OpenZipFile();
                foreach ( string sidFileName in _sidFileNames )
                {
                    try
                    {
                        Stream extractedStream = ExtractFileFromZip(zipFile, sidFileName);
                        ISidDocument sidDocument = new SidDocument(extractedStream);
                        foreach ( string specification in specifications )
                        {
                            if ( sidDocument.Specification == specification )
                            {
                                loadedFiles.Add(sidFileName, sidDocument);
                            }
                        }

                        // Matched documents pass to the caller; the rest are disposed here.
                        if ( !loadedFiles.ContainsKey(sidFileName) )
                        {
                            sidDocument.Dispose();
                        }
                    }
                    catch ( Exception ) {}
                }
            }
            finally
            {
                if ( zipFile != null )
                {
                    zipFile.Dispose();
                }
            }

            return loadedFiles;
        }

        public SidFileProperties[] GetSidFileProperties()
        {
            List<SidFileProperties> fileList = new List<SidFileProperties>();
            ToolDocument toolDocument = ToolDocument;

            ZipFile zipFile = null;
            try
            {
                zipFile = OpenZipFile();
                foreach ( string sidFileName in _sidFileNames )
                {
                    SidFileProperties sidFileProperties = GetSidFileProperties(zipFile, sidFileName);
                    // Entries that could not be parsed as SID files are left out of the result.
                    if ( sidFileProperties.Identifier != null )
                    {
                        fileList.Add(sidFileProperties);
                    }
                }
            }
            finally
            {
                if ( zipFile != null )
                {
                    zipFile.Dispose();
                }
            }
            return fileList.ToArray();
        }

        public ISidDocument OpenSidDocument(string sidFilePath)
        {
            ZipFile zipFile = null;
            try
            {
                zipFile = OpenZipFile();
                foreach ( string sidFileName in _sidFileNames )
                {
                    // Only file-name parts are compared, ordinally and case-sensitively, so
                    // "dir/x.sid" matches "C:\other\x.sid"; the first match in _sidFileNames is
                    // returned.
                    if ( Path.GetFileName(sidFileName).Equals(Path.GetFileName(sidFilePath)) )
                    {
                        Stream extractedStream = ExtractFileFromZip(zipFile, sidFileName);
                        // The caller owns this document; the finally block still disposes the zip,
                        // which is fine because the entry is already in memory.
                        return new SidDocument(extractedStream);
                    }
                }
            }
            finally
            {
                if ( zipFile != null )
                {
                    zipFile.Dispose();
                }
            }
            return null;
        }

        public void ReadSidFile(ISidReader sidReader, ApplicationIdentifier sidIdentifier)
        {
            throw new NotImplementedException("Cannot read sid documents with a sealed tool.");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Parses entry 0 as the tool document and sets its FileName to that entry name, which the
        /// Location strings from GetSidFileProperties then show.
        /// </summary>
        private void DeserializeToolDocument()
        {
            ZipFile zipFile = null;
            try
            {
                zipFile = OpenZipFile();
                Stream toolFile = ExtractFileFromZip(zipFile, zipFile.EntryFileNames.First());
                _toolDocument = ToolDocument.Open(toolFile, _toolDocumentName);
                _toolDocument.FileName = zipFile.EntryFileNames.First();
            }
            finally
            {
                if ( zipFile != null )
                {
                    zipFile.Dispose();
                }
            }
        }

        #endregion
    }
}
