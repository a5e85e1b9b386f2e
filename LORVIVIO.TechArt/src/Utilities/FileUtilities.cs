using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace LORVIVIO.TechArt.Utilities
{
    /// <summary>
    /// Helpers for files on disk.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// The streams that hold the locked files open for the life of the process.
        /// </summary>
        private static readonly List<FileStream> LockedFiles = new List<FileStream>();

        /// <summary>
        /// Opens each file and keeps it open, allowing other processes only the given sharing
        /// (for instance FileShare.Read stops them changing or deleting it). Files that can't be
        /// opened are skipped; the number locked is returned.
        /// </summary>
        public static int Lock(IEnumerable<String> filePaths, FileShare share)
        {
            int locked = 0;
            foreach (String filePath in filePaths)
            {
                try
                {
                    FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, share);
                    lock (LockedFiles)
                    {
                        LockedFiles.Add(stream);
                    }
                    locked++;
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return locked;
        }

        /// <summary>
        /// Shows the file selected in a new Explorer window.
        /// </summary>
        public static void ShowFile(String filePath)
        {
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + filePath + "\"") { UseShellExecute = false });
        }
    }
}
