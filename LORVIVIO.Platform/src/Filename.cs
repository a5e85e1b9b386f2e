using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Platform
{
    /// <summary>
    /// Static helper class for filename operations.
    /// </summary>
    public static class Filename
    {
        #region Constants
        private const string AssetsNamespace = "asset:";
        private const uint DefaultGuidNumberOfFolderLevels = 3;
        #endregion // Constants

        #region Static Methods

        /// <summary>
        /// Return filename basename given an asset filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetBasename(string filename)
        {
            String fn = Path.GetFileName(filename);
            // The first dot is used, not the last, so "a.ifp.sca" gives "a". A name starting with
            // a dot gives an empty basename.
            int firstDotIndex = fn.IndexOf('.');
            if (firstDotIndex == -1)
                return (fn);
            
            return (fn.Substring(0, firstDotIndex));
        }

        /// <summary>
        /// Return full filename extension(s) given an asset filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        /// This will return all beyond the first '.' character, basically
        /// returning the full extension.
        public static string GetFullExtension(String filename)
        {
            string fn = Path.GetFileName(filename);
            int firstDotIndex = fn.IndexOf('.');
            if (firstDotIndex == -1)
                return (String.Empty);

            // The leading dot is kept, so "c.sca.zip" gives ".sca.zip". A name with no dot gives
            // an empty string.
            return (fn.Substring(firstDotIndex));
        }

        /// <summary>
        /// Return all extensions for a given filename (or filepath).
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>Array of extensions.</returns>
        /// e.g. ".ifp"
        /// e.g. ".ifp.sca"
        ///
        public static string[] GetExtensions(String filename)
        {
            List<String> extensions = new List<String>();
            // Extensions are peeled from the right, so "c.sca.zip" yields [".zip", ".sca"]. This
            // is the reverse of their order in the name.
            String name = Path.GetFileNameWithoutExtension(filename);
            String extension = Path.GetExtension(filename);
            while (!String.IsNullOrEmpty(extension))
            {
                extensions.Add(extension);
                // The extension is read from the current name before that name is shortened.
                // Swapping these two lines would skip every other extension.
                extension = Path.GetExtension(name);
                name = Path.GetFileNameWithoutExtension(name);
            }

            return (extensions.ToArray());
        }

        /// <summary>
        /// Returns the file type of a given extension.
        /// </summary>
        /// <param name="extensions"></param>
        /// <returns>Array of file type.</returns>
        /// e.g. ".ifp" Animation.
        /// e.g. ".sca" CutScene.
        ///
        public static FileType[] GetFileTypes(IEnumerable<string> extensions)
        {
            return (extensions.Select(ext => FileTypeUtils.ConvertExtensionToFileType(ext)).ToArray());
        }

        /// <summary>
        /// Returns true of the filename is a sub-path of the supplied root, false otherwise.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public static bool IsSubPath(String path, String root)
        {
            // This is a prefix test on the full paths that must end at a separator, so "c:\data2"
            // does not count as lying under "c:\data". A path also counts as lying under itself.
            String fullPath = System.IO.Path.GetFullPath(path).ToLower();
            String fullRoot = System.IO.Path.GetFullPath(root).ToLower().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return (fullPath == fullRoot || fullPath.StartsWith(fullRoot + Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Returns true if the full canonical paths are equal
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static bool ComparePaths(String path1, String path2)
        {
            String fullPath1 = System.IO.Path.GetFullPath(path1);
            String fullPath2 = System.IO.Path.GetFullPath(path2);
            // Both paths are made absolute first, so relative and absolute forms of the same file
            // compare equal. Case is ignored, but trailing separators are not trimmed.
            return fullPath1.Equals(fullPath2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Return all extension for a filepath.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        /// e.g. "a.ifp" - [Animation]
        /// e.g. "c.sca.zip" [Cutscene, Archive]
        ///
        public static FileType[] GetFileTypes(string filename)
        {
            // The file types come out in the same right-to-left order as GetExtensions returns.
            return (GetFileTypes(new List<String>(GetExtensions(filename))));
        }

        /// <summary>
        /// Convert game filename to a equivalent pipeline filename, occurring just before the splitting occur
        /// </summary>
        /// <param name="gameFilename"></param>
        /// <returns></returns>
        public static string GameToPipelineFilename(string gameFilename)
        {
            // Lower-casing happens before the prefix tests, so "Common:/" and "PLATFORM:/" also
            // match. It also means the returned path is lower-case even when neither rule applies.
            gameFilename = gameFilename.ToLower();
            string pipelineFilename = gameFilename;

            // The tail is taken from the first '/', so "common:/a/b.zip" becomes
            // "$(build)/common/a/b.zip". Both prefixes end in ":/", which keeps that slash at the
            // start of the copied tail.
            if (gameFilename.Contains("common:/") || gameFilename.Contains("commoncrc:/"))
            {
                // if a filename contains the string "common:/", it means that it is a level based common file therefore
                // a pipeline path should be "$(build)/common<path>
                pipelineFilename = String.Format("$(build)/common{0}", gameFilename.Substring(gameFilename.IndexOf('/')));
            }

            // This test runs after the common rule and reads the original string, so a name
            // holding both markers ends up with the $(target) form.
            if (gameFilename.Contains("platform:/"))
            {
                // Convert "platform:/blah.zip/content" --> "$(target)/blah.zip/content"
                pipelineFilename = String.Format("$(target){0}", gameFilename.Substring(gameFilename.IndexOf('/')));
            }

            return pipelineFilename;
        }

        /// <summary>
        /// Determines whether the specified path refers to a vault asset using the
        /// asset prefix.
        /// </summary>
        public static bool IsVaultAssetPath(string path)
        {
            return path.StartsWith(AssetsNamespace, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a new enumerator which contains a lower-case, 'windows' formatted absolute
        /// representation of the path for each entry.
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetFullPaths(IEnumerable<string> paths)
        {
            return
                paths
                .Where(f => !String.IsNullOrEmpty(f))
                .Select(p =>
                {
                    // Vault asset paths are passed through untouched. Path.GetFullPath would not
                    // resolve an "asset:" name into a file path, and the name keeps its original
                    // case.
                    return
                        IsVaultAssetPath(p)
                        ? p
                        : Path.GetFullPath(p).Replace("/", "\\").ToLower();
                });
        }

        /// <summary>
        /// Returns the output path of a guid (e.g. \targeth\types\00\78\E4\E4-F3-49-BC\Model\sktD\Dev).
        /// </summary>
        /// <param name="rootPath">Root of output path.</param>
        /// <param name="guid">GUID to process.</param>
        /// <param name="extension">Extension.</param>
        /// <param name="numberOfFolderLevels">Levels of subdirectories.</param>
        /// <returns>Output path</returns>
        [Obsolete("Use LORVIVIO.Base.LocalPath.GetGuidPath instead")]
        public static String GetGuidPath(String rootPath, Guid guid, String extension = "", uint numberOfFolderLevels = DefaultGuidNumberOfFolderLevels)
        {
            // The false argument is passed through unchanged on every call. The default depth is
            // DefaultGuidNumberOfFolderLevels, which is 3.
            return LocalPath.GetGuidPath(rootPath, guid, false, extension, numberOfFolderLevels);
        }
        #endregion
    }

} // LORVIVIO.Platform namespace
