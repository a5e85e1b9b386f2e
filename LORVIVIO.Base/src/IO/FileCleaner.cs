using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace LORVIVIO.Base.IO
{
    public static class FileCleaner
    {
        /// <summary>
        /// Deletes the an individual file.
        /// Allows for multiple attempts with delay, because it is sometime necessary
        /// Attempts are wrapped in fail-safes, therefore the method should not throw exceptions
        /// </summary>
        /// <returns>
        /// True if the file was successfully deleted or if it did not exist,
        /// false if a file is supposed to exist and continually cannot be deleted over the specified number of attempts
        /// </returns>
        public static bool TryDeleteFile(string pathname, int numOfAttempts = 1, int attemptDelay = 5000)
        {
            // At least one attempt is made only when numOfAttempts is 1 or more; with 0 the method
            // returns false without touching the file.
            int Attempt = 1;
            bool success = false;
            while (!success && Attempt <= numOfAttempts)
            {
                try
                {
                    if (File.Exists(pathname))
                    {
                        // Resetting attributes first clears a read-only flag that would make
                        // File.Delete fail.
                        File.SetAttributes(pathname, FileAttributes.Normal);
                        File.Delete(pathname);
                    }

                    // A missing file counts as success, so deleting twice is harmless.
                    success = true;
                }
                catch
                {
                    ++Attempt;
                    if (attemptDelay > 0)
                    {
                        // Unlike DirectoryCleaner, this also sleeps after the last failed attempt,
                        // adding attemptDelay before returning false.
                        Thread.Sleep(attemptDelay);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Attempts to delete all files from the list
        /// </summary>
        /// <returns>True if all files were deleted successfully</returns>
        public static bool TryDeleteFiles(IEnumerable<string> pathnames, int numOfAttempts = 1, int attemptDelay = 5000)
        {
            bool allSuccess = true;
            foreach (string pathname in pathnames)
            {
                // &= keeps going after a failure so every file gets its attempts, while one
                // failure makes the result false.
                allSuccess &= TryDeleteFile(pathname, numOfAttempts, attemptDelay);
            }

            return allSuccess;
        }

        /// <summary>
        /// Attempts to delete all files from the folder and sub-folders recursively
        /// Fail-safed, does not delete the folder itself, just the content
        /// </summary>
        /// <param name="directory">The folder from which to delete files recursively</param>
        /// <param name="searchPattern">The search pattern, e.g., "*.*" or "*.dds"</param>
        /// <returns>True if all the relevant files were deleted successfully</returns>
        public static bool TryDeleteFilesRecursive(string directory, string searchPattern)
        {
            bool allSuccess = true;
            IEnumerable<string> files;
            try
            {
                // EnumerateFiles is lazy; some errors surface only while iterating below, outside
                // this try.
                files = Directory.EnumerateFiles(directory, searchPattern);
            }
            catch
            {
                // Directory didn't exist
                return false;
            }

            foreach (string file in files)
            {
                try
                {
                    // Unlike TryDeleteFile, a read-only file is not reset here and so is reported
                    // as a failure.
                    File.Delete(file);
                }
                catch
                {
                    allSuccess = false;
                }
            }

            string[] directories = null;
            // The list is materialized before recursing; an exception here is not caught and
            // reaches the caller.
            directories = Directory.EnumerateDirectories(directory).ToArray();
            foreach (string subDirectory in directories)
            {
                allSuccess &= TryDeleteFilesRecursive(subDirectory, searchPattern);
            }

            return allSuccess;
        }
    }
}
