using System;
using System.IO;
using System.Text;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Builds local and vault paths for assets that are stored by GUID.
    /// </summary>
    public static class LocalPath
    {
        #region Static Methods
        /// <summary>
        /// Returns the path of a GUID-named file under a root: one folder for each of the first
        /// <paramref name="numberOfFolderLevels"/> pairs of hex digits of the GUID, then the GUID
        /// itself with the extension (e.g. root/3f/2a/90/3f2a90c1-....ext).
        /// </summary>
        /// <param name="rootPath">Root of the path; a trailing separator is dropped.</param>
        /// <param name="guid">GUID to build the path from.</param>
        /// <param name="useForwardSlashes">
        /// True for vault paths, which are separated by '/'; false for file system paths, which
        /// use the platform's directory separator.
        /// </param>
        /// <param name="extension">Extension, with or without its period; empty for none.</param>
        /// <param name="numberOfFolderLevels">Levels of subfolders (at most 16).</param>
        /// <returns>The path.</returns>
        public static String GetGuidPath(String rootPath, Guid guid, bool useForwardSlashes, String extension = "", uint numberOfFolderLevels = 3)
        {
            char separator = useForwardSlashes ? '/' : Path.DirectorySeparatorChar;
            String digits = guid.ToString("N");
            // A GUID has 32 hex digits, so there are at most 16 pairs to make folders from.
            uint levels = System.Math.Min(numberOfFolderLevels, (uint)(digits.Length / 2));

            StringBuilder path = new StringBuilder(rootPath.TrimEnd('/', '\\'));
            for (int level = 0; level < levels; ++level)
            {
                path.Append(separator).Append(digits, level * 2, 2);
            }
            path.Append(separator).Append(guid.ToString("D"));

            if (!String.IsNullOrEmpty(extension))
            {
                if (!extension.StartsWith("."))
                {
                    path.Append('.');
                }
                path.Append(extension);
            }
            return path.ToString();
        }
        #endregion // Static Methods
    } // LocalPath
} // LORVIVIO.Base.IO namespace
