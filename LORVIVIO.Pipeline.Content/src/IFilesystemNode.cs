using System;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{

    /// <summary>
    /// A content node that stands for a file or directory on disk.
    /// </summary>
    public interface IFilesystemNode : IContentNode
    {
        /// <summary>
        /// Absolute path on disk.
        /// </summary>
        String AbsolutePath { get; }

        /// <summary>
        /// Last modified time.
        /// </summary>
        DateTime GetModifiedTimestamp();

        /// <summary>
        /// Set the last modified time.
        /// </summary>
        void SetModifiedTimestamp(DateTime value);

        /// <summary>
        /// Creation time.
        /// </summary>
        DateTime GetCreationTimestamp();

        /// <summary>
        /// Size in bytes.
        /// </summary>
        long GetSize();

        /// <summary>
        /// Whether it exists on disk.
        /// </summary>
        bool Exists();

        /// <summary>
        /// Set the modified time to the given time (UTC), or now.
        /// </summary>
        bool Touch(DateTime? when_utc = null);
    } // IFilesystemNode interface

} // LORVIVIO.Pipeline.Content namespace
