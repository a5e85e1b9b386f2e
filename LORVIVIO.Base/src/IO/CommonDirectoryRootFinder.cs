/*
 * Finds the longest leading run of directory names shared by every input path and joins it with
 * the platform separator; both public entry points split paths into components, sort them shortest
 * first and pass them to one shared comparison loop.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORVIVIO.Base.IO
{
    public class CommonDirectoryRootFinder
    {
        #region Methods

        public static string GetCommonRootPathFromFilePaths(IList<string> filePaths)
        {
            // Sorting by component count puts the shortest path first, which keeps index n in
            // range for every other path in the loop below.
            var directoryComponents = filePaths.Select(GetDirectoryComponentsFromFilePath)
                .OrderBy(item => item.Count).ToList();

            return GetCommonRootPathInternal(directoryComponents);
        }

        public static string GetCommonRootPathFromDirectoryPaths(IList<string> paths)
        {
            var directoryComponents = paths.Select(GetDirectoryComponentsFromDirectoryPath)
                .OrderBy(item => item.Count).ToList();

            return GetCommonRootPathInternal(directoryComponents);
        }

        private static string GetCommonRootPathInternal(IList<IList<string>> allDirectoryComponents)
        {
            IList<string> commonComponents = new List<string>();
            bool breakOut = false;
            // An empty input list makes First throw.
            IList<string> firstPath = allDirectoryComponents.First();
            for (int n = 0; n < firstPath.Count; n++)
            {
                string componentDirectoryName = firstPath[n];
                for (int i = 1; i < allDirectoryComponents.Count; i++)
                {
                    string testComponentDirectoryName = allDirectoryComponents[i][n];
                    // Ordinal, case-sensitive comparison; the first mismatch ends the scan, so
                    // with separator '/' the paths a/b/c and a/b/d give a/b.
                    if (componentDirectoryName != testComponentDirectoryName)
                    {
                        breakOut = true;
                        break;
                    }
                }

                if (breakOut)
                    break;

                commonComponents.Add(componentDirectoryName);
            }

            return string.Join(Path.DirectorySeparatorChar.ToString(), commonComponents);
        }

        private static IList<string> GetDirectoryComponentsFromFilePath(string filepath)
        {
            // A path whose directory name is null adds no components, which makes the common root
            // empty.
            return Path.GetDirectoryName(filepath)?.Split(Path.DirectorySeparatorChar) ?? new string[0];
        }

        private static IList<string> GetDirectoryComponentsFromDirectoryPath(string path)
        {
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
                .Split(Path.DirectorySeparatorChar);
        }
        #endregion // Methods
    }
}
