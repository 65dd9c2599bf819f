using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Obtanix.Sid
{
    /// <summary>
    /// The SID files of the given paths: a path is a SID file, or a folder whose *.sid files are
    /// taken. The cache folder (the SIDs read from devices; null for none) is searched first. A
    /// file that is not a valid SID is passed over.
    /// </summary>
    public class SidFileStore : ISidDocumentProvider
    {
        private readonly string _cacheDirectory;
        private readonly string[] _sidPaths;

        public SidFileStore(string cacheDirectory, string[] sidPaths)
        {
            _cacheDirectory = cacheDirectory;
            _sidPaths = sidPaths ?? new string[0];
        }

        public bool IsOneAndOnlySidProvider
        {
            get { return false; }
        }

        /// <summary>
        /// The first SID of the identifier; null when there is none.
        /// </summary>
        public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier)
        {
            return SidDocuments().FirstOrDefault(sid => Keep(sid, sid.Identifier.Equals(sidIdentifier)));
        }

        /// <summary>
        /// For each specification the first SID of it, where there is one.
        /// </summary>
        public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications)
        {
            var found = new Dictionary<string, ISidDocument>();
            foreach (ISidDocument sid in SidDocuments())
            {
                if (Keep(sid, specifications.Contains(sid.Specification) && !found.ContainsKey(sid.Specification)))
                {
                    found.Add(sid.Specification, sid);
                }
            }
            return specifications.Where(found.ContainsKey).Select(specification => found[specification]).ToList();
        }

        public ISidDocument OpenSidDocument(string sidFilePath)
        {
            return new SidDocument(sidFilePath);
        }

        public SidFileProperties[] GetSidFileProperties()
        {
            return SidFiles().Select(file => Properties(file)).Where(properties => properties != null).ToArray();
        }

        private IEnumerable<string> SidFiles()
        {
            IEnumerable<string> paths = _cacheDirectory == null ? _sidPaths : new[] { _cacheDirectory }.Concat(_sidPaths);
            return paths.SelectMany(path => Directory.Exists(path) ? Directory.GetFiles(path, "*.sid") : File.Exists(path) ? new[] { path } : new string[0]);
        }

        private IEnumerable<ISidDocument> SidDocuments()
        {
            return SidFiles().Select(Open).Where(sid => sid != null);
        }

        private static ISidDocument Open(string file)
        {
            ISidDocument sid = null;
            try
            {
                sid = new SidDocument(file);
                // A SID is parsed on first use: its header is read here, so that a file that is
                // not a valid SID fails now.
                ApplicationIdentifier identifier = sid.Identifier;
                return sid;
            }
            catch (Exception e)
            {
                if (sid != null)
                {
                    sid.Dispose();
                }
                Trace.WriteLine(string.Format("SidFileStore: Unable to open SID file {0}: {1}", file, e.Message));
                return null;
            }
        }

        private static SidFileProperties Properties(string file)
        {
            using (ISidDocument sid = Open(file))
            {
                return sid == null ? null : new SidFileProperties { Identifier = sid.Identifier, Specification = sid.Specification,
                    Description = sid.ApplicationDescription, Location = Path.GetDirectoryName(Path.GetFullPath(file)), FileName = file };
            }
        }

        /// <summary>
        /// A SID not kept is disposed.
        /// </summary>
        private static bool Keep(ISidDocument sid, bool keep)
        {
            if (!keep)
            {
                sid.Dispose();
            }
            return keep;
        }
    }
}
