using System;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Content node for a file inside an archive; e.g. "c:\data\rage.zip|Subdir\foo.txt".
    /// </summary>
    public class ArchiveFile : ArchiveFilesystemNodeBase
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; taking a combined path as input.
        /// </summary>
        internal ArchiveFile(IContentTree owner, String combinedPath)
            : base(owner, combinedPath)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public override DateTime GetModifiedTimestamp()
        {
            DateTime result = DateTime.MinValue;
            WithEntry(e => result = e.ModifiedTime);
            return (result);
        }

        /// <summary>
        /// Timestamps cannot be written into an archive entry.
        /// </summary>
        public override void SetModifiedTimestamp(DateTime value)
        {
            throw (new NotSupportedException());
        }

        public override DateTime GetCreationTimestamp()
        {
            DateTime result = DateTime.MinValue;
            WithEntry(e => result = e.CreationTime);
            return (result);
        }

        /// <summary>
        /// Uncompressed size of the entry; 0 when it does not exist.
        /// </summary>
        public override long GetSize()
        {
            long result = 0;
            WithEntry(e => result = e.UncompressedSize);
            return (result);
        }

        public override bool Exists()
        {
            return (WithEntry(e => { }));
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Run the action on the archive entry (relative paths outermost first); false
        /// when the archive or the entry does not exist.
        /// </summary>
        private bool WithEntry(Action<ZipEntry> action)
        {
            if (!System.IO.File.Exists(this.ArchiveAbsolutePath) || !ZipFile.IsZipFile(this.ArchiveAbsolutePath))
                return (false);

            using (ZipFile zf = new ZipFile(this.ArchiveAbsolutePath))
            {
                ZipEntry entry = GetZipEntryRecursive(zf, this.m_RelativeFilePaths.Reverse().ToList());
                if (null == entry)
                    return (false);
                action(entry);
                return (true);
            }
        }
        #endregion // Private Methods
    } // ArchiveFile class
} // LORVIVIO.Pipeline.Content namespace
