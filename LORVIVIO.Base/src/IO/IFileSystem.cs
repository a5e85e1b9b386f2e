using System;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// The path rules of a file system that <see cref="FilePath"/> and <see cref="DirectoryPath"/>
    /// follow.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Character that separates the segments of a path.
        /// </summary>
        char DirectorySeparatorChar { get; }

        /// <summary>
        /// Whether the file system is read-only; its existing files then count as read-only.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// The path in the file system's normal form (e.g. with its own separator).
        /// </summary>
        String GetNormalizedPath(String path);

        /// <summary>
        /// Whether the path is absolute.
        /// </summary>
        bool IsPathRooted(String path);

        /// <summary>
        /// Whether the path starts with an environment variable (e.g. "%TEMP%\a"), which is left
        /// unexpanded.
        /// </summary>
        bool StartsWithEnvironmentVariable(String path);

        /// <summary>
        /// Combines two paths; a rooted second path is returned as it is.
        /// </summary>
        String Combine(String path1, String path2);
    }
}
