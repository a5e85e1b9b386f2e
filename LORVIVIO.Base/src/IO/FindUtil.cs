using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Utility class for finding files by wildcard and searching within them.
    /// </summary>
    public static class FindUtil
    {
        #region Static Methods
        /// <summary>
        /// Get all files below a certain directory recursively if the bool is true, else
        /// it fetches the files directly below the directory in the wildcard.
        /// </summary>
        /// <param name="wildcard"></param>
        /// <param name="recurse"></param>
        /// <returns>All files as a pathname + filename if recursive, else
        /// files below the passed wildcard as pathname + filename.</returns>
        public static string[] Find(string wildcard, bool recurse)
        {
            List<String> foundFiles = new List<String>();
            String wildpath = System.IO.Path.GetDirectoryName(wildcard);
            // wildext and wildfile hold the same value; wildext is what gets passed down to the
            // recursive calls.
            String wildext = System.IO.Path.GetFileName(wildcard);
            String wildfile = System.IO.Path.GetFileName(wildcard);
            Wildcard fileWildcard = new Wildcard(wildfile);

            String directory;
            String[] dirs;
            String[] files;
            String file;
            if (recurse)
            {
                // In this branch files directly in wildpath are collected first, then each
                // subdirectory is handled by a recursive call.
                files = System.IO.Directory.GetFiles(wildpath);
                for (int i = 0; i < files.Length; ++i)
                {
                    file = files[i];
                    // The match is tested against the full path returned by GetFiles, not just
                    // the file name.
                    if (!fileWildcard.IsMatch(file))
                        continue;

                    foundFiles.Add(file);
                }
                dirs = Directory.GetDirectories(wildpath);
                for (int n = 0; n < dirs.Length; ++n)
                {
                    directory = dirs[n];
                    // Recursion scans each subdirectory's own files and then its subdirectories,
                    // so every directory below the root is visited once.
                    foundFiles.AddRange(new List<String>(Find(System.IO.Path.Combine(directory, wildext), recurse)));
                }
            }
            else
            {
                files = Directory.GetFiles(wildpath);
                for (int i = 0; i < files.Length; ++i)
                {
                    file = files[i];
                    if (!fileWildcard.IsMatch(file))
                        continue;

                    foundFiles.Add(file);
                }
            }

            return (foundFiles.ToArray());
        }

        /// <summary>
        /// Result to return when performing a grep
        /// </summary>
        public class GrepResult
        {
            /// <summary>
            /// A regular expression match object.
            /// </summary>
            public Match Match;

            /// <summary>
            /// The filename (including path) matched.
            /// </summary>
            public String Filename;

            /// <summary>
            /// The regular expression that match it.
            /// </summary>
            public Regex Regex;

            /// <summary>
            /// Line number that created the match.
            /// </summary>
            public int LineNumber;

            /// <summary>
            /// The actual line of text (from the file) that matched.
            /// </summary>
            public String Line;
        }

        /// <summary>
        /// Yields all of the matches of a regex on the files long with the file name and line number
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="res"></param>
        /// <returns>IEnumerable of GrepResult objects</returns>
        static public IEnumerable<GrepResult> GrepInFiles(IEnumerable<string> filenames, IEnumerable<Regex> res)
        {
            foreach (var filename in filenames)
            {
                // The reader stays open while results are being consumed lazily, and is disposed
                // only when enumeration moves past the file or stops early.
                using (var file = new StreamReader(filename))
                {
                    string line;
                    int lineNumber = 1;
                    // Lines are numbered from 1, and the number advances once per line whether or
                    // not any pattern matched.
                    while ((line = file.ReadLine()) != null)
                    {
                        // Every regex is tried on each line, so one line can yield several
                        // results, one per matching regex, in the order given.
                        foreach (var re in res)
                        {
                            var match = re.Match(line);
                            if (match.Success)
                            {
                                yield return
                                    new GrepResult { Match = match, Filename = filename, Regex = re, LineNumber = lineNumber, Line = line };
                            }
                        }
                        lineNumber++;
                    }
                }
            }
        }
        #endregion // Static Methods
    } // FindUtil
}
