using System;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Content
{

    /// <summary>
    /// A content node that stands for a file or directory inside an archive.
    /// </summary>
    public interface IArchiveFilesystemNode : IContentNode
    {
        /// <summary>
        /// Absolute path of the archive on disk.
        /// </summary>
        String ArchiveAbsolutePath { get; }

        /// <summary>
        /// Archive file type.
        /// </summary>
        FileType ArchiveType { get; }

        DateTime GetModifiedTimestamp();
        void SetModifiedTimestamp(DateTime value);
        DateTime GetCreationTimestamp();
        long GetSize();
        bool Exists();
    } // IArchiveFilesystemNode interface

} // LORVIVIO.Pipeline.Content namespace
