using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{

    /// <summary>
    /// A content-node that represents a directory in an archive.
    /// </summary>
    public class ArchiveDirectory : ArchiveFilesystemNodeBase
    {
        #region Properties
        /// <summary>
        /// The paths are exposed in stack order, which is the reverse of the combined path.
        /// </summary>
        public IEnumerable<String> RelativeDirectoryPaths
        {
            get 
            {
                return (this.m_RelativeFilePaths);
            }
        }

        public String Wildcard
        {
            get;
            private set;
        }

        public bool Recursive
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; taking a combined path as input.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="combinedPath">Combined path; e.g. "\\FileServer1\Dir1\Dir2\rage.zip|Subdir\Subdir2\Foo"</param>
        /// <param name="wildcard">Wildcard for directory path (default: all files)</param>
        /// <param name="recursive">Whether to recursively search subdirectories for files.</param>
        internal ArchiveDirectory(IContentTree owner, String combinedPath, 
            String wildcard = "*.*", bool recursive = false)
            : this(owner, Guid.NewGuid(), combinedPath, wildcard, recursive)
        {
        }

        /// <summary>
        /// Constructor; taking a combined path as input.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="id"></param>
        /// <param name="combinedPath">Combined path; e.g. "\\FileServer1\Dir1\Dir2\rage.zip|Subdir\Subdir2\Foo"</param>
        /// <param name="wildcard">Wildcard for directory path (default: all files)</param>
        /// <param name="recursive">Whether to recursively search subdirectories for files.</param>
        internal ArchiveDirectory(IContentTree owner, Guid id, 
            String combinedPath, String wildcard = "*.*", bool recursive = false)
            : base(owner, id, combinedPath)
        {
            // The wildcard and recursive flag are stored only after the base constructor has
            // already parsed and validated the path.
            this.Wildcard = wildcard;
            this.Recursive = recursive;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Returns the latest ModifiedTime among the matching entries. A missing or non-zip
        /// archive, or no matches at all, gives DateTime.MinValue.
        /// </summary>
        public override DateTime GetModifiedTimestamp()
        {
            // We need to take the most recent timestamp of any file in our special
            // content directory!
            if (!System.IO.File.Exists(this.ArchiveAbsolutePath))
                return DateTime.MinValue;

            if (!Ionic.Zip.ZipFile.IsZipFile(this.ArchiveAbsolutePath))
                return DateTime.MinValue;

            // The entries are enumerated inside this using block because the query reads from zf.
            using (ZipFile zf = new ZipFile(this.ArchiveAbsolutePath))
            {
                IEnumerable<ZipEntry> results = GetZipEntriesRecursive(zf,
                    this.m_RelativeFilePaths.Reverse(), this.Wildcard, this.Recursive);
                if (!results.Any())
                    return (DateTime.MinValue);

                // We have to iterate here as there may be multiple entries when recursive
                DateTime latestEntry = DateTime.MinValue;
                foreach (ZipEntry entry in results)
                {
                    if (entry.ModifiedTime.IsLaterThan(latestEntry))
                        latestEntry = entry.ModifiedTime;
                }

                return latestEntry;
            }
        }

        /// <summary>
        /// Timestamps cannot be written into an archive entry.
        /// </summary>
        public override void SetModifiedTimestamp(DateTime value)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Uses the latest creation time, not the earliest, so it behaves the same way as the
        /// modified timestamp.
        /// </summary>
        public override DateTime GetCreationTimestamp()
        {
            // We need to take the most recent timestamp of any file in our special
            // content directory!
            if (!System.IO.File.Exists(this.ArchiveAbsolutePath))
                return DateTime.MinValue;

            if (!Ionic.Zip.ZipFile.IsZipFile(this.ArchiveAbsolutePath))
                return DateTime.MinValue;

            using (ZipFile zf = new ZipFile(this.ArchiveAbsolutePath))
            {
                IEnumerable<ZipEntry> results = GetZipEntriesRecursive(zf,
                    this.m_RelativeFilePaths.Reverse(), this.Wildcard, this.Recursive);
                if (!results.Any())
                    return (DateTime.MinValue);

                // We have to iterate here as there may be multiple entries when recursive
                DateTime latestEntry = DateTime.MinValue;
                foreach (ZipEntry entry in results)
                {
                    if (entry.CreationTime.IsLaterThan(latestEntry))
                        latestEntry = entry.CreationTime;
                }

                return latestEntry;
            }
        }

        /// <summary>
        /// Return the size of the directory and it's children.
        /// </summary>
        /// <returns></returns>
        public override long GetSize()
        {
            // The size is the sum of the uncompressed entry sizes. For example, entries of 10 and
            // 25 bytes give 35. A missing archive, or no matches, gives 0.
            if (!System.IO.File.Exists(this.ArchiveAbsolutePath))
                return 0;

            if (!Ionic.Zip.ZipFile.IsZipFile(this.ArchiveAbsolutePath))
                return 0;

            using (ZipFile zf = new ZipFile(this.ArchiveAbsolutePath))
            {
                IEnumerable<ZipEntry> results = GetZipEntriesRecursive(zf,
                    this.m_RelativeFilePaths.Reverse(), this.Wildcard, this.Recursive);
                if (!results.Any())
                    return (0);

                // We have to iterate here as there may be multiple entries when recursive
                long totalFileSize = 0;
                foreach (ZipEntry entry in results)
                    totalFileSize += entry.UncompressedSize;

                return totalFileSize;
            }
        }

        /// <summary>
        /// Return whether directory exists in the archive.
        /// </summary>
        /// <returns></returns>
        public override bool Exists()
        {
            // The directory is reported as existing only when at least one entry matches both the
            // path prefix and the wildcard. A directory that exists but holds no matching files
            // reports false.
            if (!System.IO.File.Exists(this.ArchiveAbsolutePath))
                return false;

            if (!Ionic.Zip.ZipFile.IsZipFile(this.ArchiveAbsolutePath))
                return false;

            using (ZipFile zf = new ZipFile(this.ArchiveAbsolutePath))
            {
                IEnumerable<ZipEntry> results = GetZipEntriesRecursive(zf,
                    this.m_RelativeFilePaths.Reverse(), this.Wildcard, this.Recursive);
                
                return (results.Any());
            }
        }
        #endregion // Controller Methods
    } // ArchiveDirectory class
} // LORVIVIO.Pipeline.Content namespace
