using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ionic.Zip;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Base;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// The base for nodes that live inside a zip archive, addressed by a combined path such as
    /// "C:\a.zip|inner.zip|dir". The first part is the archive on disk, and each later part is a
    /// path inside the previous archive.
    /// </summary>
    public abstract class ArchiveFilesystemNodeBase : NodeBase, IArchiveFilesystemNode
    {
        #region Constants
        /// <summary>
        /// The directory separator string to split up different directory paths
        /// </summary>
        public static readonly String COMBINED_PATH_SEPARATOR_STR = "|";

        /// <summary>
        /// The directory separator char to split up different directory paths
        /// </summary>
        public static readonly Char COMBINED_PATH_SEPARATOR_CHAR = '|';
        #endregion // Constants

        #region Properties
        public String ArchiveAbsolutePath
        {
            get;
            private set;
        }

        public FileType ArchiveType
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// The relative paths are pushed onto a stack, so enumeration yields them last-first. For
        /// "a.zip|x.zip|dir" it gives "dir" before "x.zip".
        /// </summary>
        protected Stack<String> m_RelativeFilePaths;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; taking a combined path as input.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="combinedPath">Combined path; e.g. "\\FileServer1\Dir1\Dir2\rage.zip|Subdir\Subdir2\foo.txt|bar.txt"</param>
        internal ArchiveFilesystemNodeBase(IContentTree owner, String combinedPath)
            : this(owner, Guid.NewGuid(), combinedPath)
        {
        }

        /// <summary>
        /// Constructor; taking a combined path as input.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="id"></param>
        /// <param name="combinedPath">Combined path; e.g. "\\FileServer1\Dir1\Dir2\rage.zip|Subdir\Subdir2\foo.txt|bar.txt"</param>
        internal ArchiveFilesystemNodeBase(IContentTree owner, Guid id, String combinedPath)
            : base(owner, id, combinedPath)
        {
            // Split the path into its component parts; verifying that we actually have  
            // some paths in it.
            String[] parts = SplitAndVerifyCombinedPath(combinedPath);
            // The separator check in SplitAndVerifyCombinedPath guarantees at least two parts, so
            // parts[0] is the archive path and at least one relative path follows.
            this.ArchiveAbsolutePath = parts[0];
            m_RelativeFilePaths = new Stack<String>();
            for (int i = 1; i < parts.Length; ++i)
                m_RelativeFilePaths.Push(parts[i]);

            // The extension check is case-sensitive, so "A.ZIP" is rejected.
            if (!this.ArchiveAbsolutePath.EndsWith(".zip"))
            {
                throw new NotSupportedException("Illegal archive type!");
            }

            this.ArchiveType = FileTypeUtils.ConvertExtensionToFileType(
                Path.GetExtension(this.ArchiveAbsolutePath));
        }
        #endregion // Constructors

        #region IArchiveFilesystemNode Interface Methods
        public abstract DateTime GetModifiedTimestamp();

        public abstract void SetModifiedTimestamp(DateTime value);

        public abstract DateTime GetCreationTimestamp();

        public abstract long GetSize();

        public abstract bool Exists();
        #endregion // IArchiveFilesystemNode Interface Methods

        #region Protected Methods
        /// <summary>
        /// Split the combined path into component components and verify that
        /// we have a valid archive path in there.
        /// </summary>
        /// <param name="combinedPath"></param>
        /// <returns></returns>
        protected String[] SplitAndVerifyCombinedPath(String combinedPath)
        {
            // A path without "|" is rejected. As a result the archive on disk itself can never be
            // the node.
            if (!combinedPath.Contains(ArchiveFilesystemNodeBase.COMBINED_PATH_SEPARATOR_STR))
            {
                throw (new NotSupportedException(String.Format(
                    "Illegal combined path.  No combined path separator character ('{0}').",
                    ArchiveFilesystemNodeBase.COMBINED_PATH_SEPARATOR_STR)));
            }

            // Path validity test; find a .zip file in our combined str.
            String[] paths = combinedPath.Split(
                ArchiveFilesystemNodeBase.COMBINED_PATH_SEPARATOR_CHAR);
            // String.Split always returns at least one element, so this check never fails.
            if (paths.Length < 1)
            {
                throw (new NotSupportedException(String.Format(
                    "Invalid number of separator characters ('{0}').",
                    ArchiveFilesystemNodeBase.COMBINED_PATH_SEPARATOR_STR)));
            }

            return (paths);
        }

        /// <summary>
        /// Get the ZipEntry (if any); from multiple relative paths.
        /// </summary>
        /// <param name="zf">Parent zip file (file, or memory stream).</param>
        /// <returns>ZipEntry or null.</returns>
        protected ZipEntry GetZipEntryRecursive(ZipFile zf, IEnumerable<String> paths)
        {
            // Each level consumes the first path. It needs at least one element, because First()
            // throws on an empty sequence.
            String nextPath = paths.First();
            IEnumerable<String> nextPaths = paths.Skip(1);

            if (nextPaths.Any())
            {
                // This is an archive in an archive in an archive, etc; go recursive.
                if (nextPath.EndsWith(".zip"))
                {
                    // Make sure our zip file has this entry
                    if (!zf.ContainsEntry(nextPath))
                        return null;

                    // Ok, this is also an archive; so get the entry and extract
                    // it into memory and open that as a zip file.
                    ZipEntry archiveEntry = zf[nextPath];
                    // A nested archive is extracted fully into memory. The int cast limits the
                    // capacity to 2 GB, and a larger size wraps to an invalid value.
                    MemoryStream ms = new MemoryStream((int)archiveEntry.UncompressedSize);
                    {
                        archiveEntry.Extract(ms);
                        ms.Position = 0;
                        ZipFile nestedZip = ZipFile.Read(ms);
                        {
                            // The returned ZipEntry belongs to nestedZip and ms, which are left open
                            // so that its data stays readable.
                            return (GetZipEntryRecursive(nestedZip, nextPaths));
                        }
                    }
                }
                else
                {
                    // This is an unknown file type.
                    throw (new NotSupportedException("Invalid archive found!"));
                }
            }
            else if (!nextPaths.Any())
            {
                // This is the last relative archive path.
                // If in this last archive we don't have the path we simply return null
                if (!zf.ContainsEntry(nextPath))
                    return null;

                return ( zf[nextPath] );
            }
            else
            {
                throw (new NotSupportedException("Invalid archive found!"));
            }
        }

        /// <summary>
        /// Get the ZipEntry's (if any); from multiple relative paths.
        /// </summary>
        /// <param name="zf">Parent zip file (file, or memory stream).</param>
        /// <param name="paths">List of relative paths in the zip file.</param>
        /// <param name="wildcard">Wildcard to use for file filtering only (directory names are untouched), only relevant when recursive is true.</param>
        /// <param name="recursive">Whether to recursively search subdirectories for files, false otherwise (only top level).</param>
        /// <returns></returns>
        protected IEnumerable<ZipEntry> GetZipEntriesRecursive(ZipFile zf, 
            IEnumerable<String> paths, String wildcard, bool recursive)
        {
            // This follows the same layering as GetZipEntryRecursive. The descent into nested
            // archives happens whatever the value of recursive.
            String nextPath = paths.First();
            IEnumerable<String> nextPaths = paths.Skip(1);

            // Descend into the nested archive while more paths remain.
            if (nextPaths.Any())
            {
                // This is an archive in an archive in an archive, etc; go recursive.
                if (nextPath.EndsWith(".zip"))
                {
                    // Make sure our zip file has this entry
                    if (!zf.ContainsEntry(nextPath))
                        return null;

                    // Ok, this is also an archive; so get the entry and extract
                    // it into memory and open that as a zip file.
                    ZipEntry archiveEntry = zf[nextPath];
                    // As above, the nested archive is fully buffered, and the int cast limits its
                    // size.
                    MemoryStream ms = new MemoryStream((int)archiveEntry.UncompressedSize);
                    {
                        archiveEntry.Extract(ms);
                        ms.Position = 0;
                        ZipFile nestedZip = ZipFile.Read(ms);
                        {
                            // The query below is deferred, so the nested ZipFile and its stream
                            // are left open for the result to be enumerated later.
                            return (GetZipEntriesRecursive(nestedZip, nextPaths, wildcard, recursive));
                        }
                    }
                }
                else
                {
                    // This is an unknown file type.
                    throw (new NotSupportedException("Invalid archive found!"));
                }
            }
            else if (!nextPaths.Any())
            {
                // This is the last path of the relative archive path
                // If in this last archive we don't have the path we simply return an empty list
                Wildcard wc = new Wildcard(wildcard, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Entries must lie under the directory path itself. The wildcard is tested against
                // the whole entry name, directories included.
                IEnumerable<ZipEntry> matchingEntries = (from entry in zf.Entries
                                                         where IsEntryUnder(entry.FileName, nextPath, recursive) && wc.IsMatch(entry.FileName)
                                                         select entry);
                return matchingEntries;
            }
            else
            {
                throw (new NotSupportedException("Invalid archive found!"));
            }
        }

        private static bool IsEntryUnder(String fileName, String dir, bool recursive)
        {
            if (fileName == dir)
                return true;
            String prefix = (dir.Length == 0 || dir.EndsWith("/")) ? dir : dir + "/";
            if (!fileName.StartsWith(prefix))
                return false;
            return recursive || fileName.Substring(prefix.Length).TrimEnd('/').IndexOf('/') < 0;
        }
        #endregion // Protected Methods
    } // ArchiveFilesystemNodeBase class
} // LORVIVIO.Pipeline.Content namespace
