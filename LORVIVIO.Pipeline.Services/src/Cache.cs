/*
 * Empties a directory tree, printing progress to the console and logging each item it cannot
 * remove. ClearDirectory deletes the files at one level, then clears each subdirectory recursively
 * before deleting it, and reports overall success as one flag. The starting directory itself is
 * left in place.
 */
using System;
using System.IO;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services
{
    public static class Cache
    {
        #region Static Controller Methods

        /// <summary>
        /// Clear the entire cache.
        /// </summary>
        public static bool ClearDirectory(IUniversalLog log, String directory)
        {
            bool result = true;
            DirectoryInfo di = new DirectoryInfo(directory);
            foreach (FileInfo fi in di.GetFiles())
            {
                try
                {
                    Console.Write(".");
                    // Clearing the read-only flag first lets Delete remove files it would
                    // otherwise refuse.
                    fi.IsReadOnly = false;
                    fi.Delete();
                }
                catch (IOException)
                {
                    // Only IOException is caught; other failures, such as access being denied,
                    // propagate out of the whole call.
                    log.Error("Failed to delete file: {0}", fi.FullName);
                    result = false;
                }
            }
            foreach (DirectoryInfo subDi in di.GetDirectories())
            {
                Console.WriteLine();
                Console.Write("[{0}] ", subDi.FullName);
                // The compound assignment always runs the recursive call, and a failure anywhere
                // below turns result false for every caller up the chain.
                result &= ClearDirectory(log, subDi.FullName);
                try
                {
                    // If the recursive clear left anything behind, the directory is not empty and
                    // this Delete fails with IOException, which is logged below.
                    subDi.Delete();
                }
                catch (IOException)
                {
                    log.Error("Failed to delete directory: {0}", subDi.FullName);
                    result = false;
                }
            }
            return (result);
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Pipeline.Services namespace
