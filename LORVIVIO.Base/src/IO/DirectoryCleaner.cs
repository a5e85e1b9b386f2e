using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Provides functionality to recursively delete a directory and all its sub-directories and files.
    /// Works similar to Directory.Delete(path, true) - but retries deletion a certain amount of times
    /// in case the directory is locked by another program (i.e., the Windows indexer) for a short moment.
    /// </summary>
    public static class DirectoryCleaner
    {
        /// <summary>
        /// Recursively deletes a directory as well as any subdirectories and files.
        /// </summary>
        public static bool TryDeleteDirectory(string pathname, int numOfAttempts, int attemptDelayMs)
        {
            // A missing directory counts as failure, unlike TryDeleteFile where a missing file
            // counts as success.
            if (!Directory.Exists(pathname))
            {
                return false;
            }

            // Deleting files in a directory is more asynchronous then deleting the directory
            // so wait for the files to delete
            if (TryClearDirectory(pathname, "*"))
            {
                // Deleting a directory will fail in regards to Windows indexing sometimes
                // Inject a delay and then try to delete it again
                for (int Attempt = 1; Attempt <= numOfAttempts; ++Attempt)
                {
                    // Directory.Delete without recursion succeeds only on an empty folder, so
                    // everything below must already be gone.
                    try
                    {
                        // Directory might not exist after deletion
                        // when the method is run in parallel by different call sites
                        if (Directory.Exists(pathname))
                        {
                            Directory.Delete(pathname);
                        }

                        // True is also returned when another caller removed the folder between the
                        // check and the delete.
                        return true;
                    }
                    catch
                    {
                        // Directory is locked by another source - wait a certain time and retry
                        if (attemptDelayMs > 0 && Attempt < numOfAttempts)
                        {
                            // No sleep follows the last attempt, so a failed call waits
                            // (numOfAttempts - 1) × attemptDelayMs, e.g. 3 attempts of 500 ms wait
                            // 1000 ms.
                            Thread.Sleep(attemptDelayMs);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each directory is tried on its own; failures are neither collected nor reported.
        /// </summary>
        public static void TryDeleteDirectories(IEnumerable<string> pathnames, int numOfAttempts, int attemptDelayMs)
        {
            foreach (string directory in pathnames)
            {
                TryDeleteDirectory(directory, numOfAttempts, attemptDelayMs);
            }
        }

        /// <summary>
        /// Clears any files that follow the search path
        /// Also deletes any sub-folders now empty folders
        /// </summary>
        /// <returns>True if all the relevant files were cleared</returns>
        public static bool TryClearDirectory(string directory, string searchPattern)
        {
            // Short-circuit: subfolders are removed only when every matching file was deleted.
            try
            {
                return FileCleaner.TryDeleteFilesRecursive(directory, searchPattern) 
                    && TryDeleteEmptySubDirectories(directory);
            }
            catch
            {
                return false;
            }
        }

        private static bool TryDeleteEmptySubDirectories(string directory)
        {
            // A subfolder counts as empty when no file exists anywhere beneath it, so trees
            // holding only empty folders are removed whole.
            string[] emptyDirectories = Directory.GetDirectories(directory)
                .Where(subDirectory => Directory.GetFiles(subDirectory, "*.*", SearchOption.AllDirectories).Length == 0)
                .ToArray();

            bool allSuccess = true;
            foreach (var emptyDirectory in emptyDirectories)
            {
                try
                {
                    Directory.Delete(emptyDirectory, true);
                }
                catch
                {
                    allSuccess = false;
                }
            }

            return allSuccess;
        }
    }
}
