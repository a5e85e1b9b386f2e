using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// Zip archive helpers for the pipeline: create, patch, list and extract archives.
    /// Entry names use '/' separators; extraction returns the extracted file paths.
    /// </summary>
    public static class Zip
    {
        #region Constants
        private static readonly String LOG_CTX = "Zip";
        #endregion // Constants

        #region Creation
        /// <summary>
        /// Create an archive holding the given files, each at the archive root under its
        /// file name. Returns false when a file is missing or the archive cannot be written.
        /// </summary>
        public static bool Create(IBranch branch, String filename, IEnumerable<String> files,
            bool overwrite = true, Func<String, bool> filter = null)
        {
            return (Create(branch, filename,
                files.Select(f => new Pair<String, String>(f, Path.GetFileName(f))), overwrite, filter));
        }

        /// <summary>
        /// Create an archive from (source filename, entry name) pairs. An existing archive
        /// is only replaced when overwrite is set. The filter, when given, selects the source
        /// files to add.
        /// </summary>
        public static bool Create(IBranch branch, String filename, IEnumerable<Pair<String, String>> files,
            bool overwrite = true, Func<String, bool> filter = null)
        {
            filename = Subst(branch, filename);
            if (!overwrite && System.IO.File.Exists(filename))
            {
                Log.StaticLog.ErrorCtx(LOG_CTX, "Zip archive {0} already exists.", filename);
                return (false);
            }
            try
            {
                String directory = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                using (ZipFile zip = new ZipFile())
                {
                    if (!AddEntries(branch, zip, files, filter))
                        return (false);
                    zip.Save(filename);
                }
                return (true);
            }
            catch (Exception ex)
            {
                Log.StaticLog.ExceptionCtx(LOG_CTX, ex, "Failed to create zip archive {0}.", filename);
                return (false);
            }
        }

        /// <summary>
        /// Add or replace entries of an existing archive (created when missing).
        /// </summary>
        public static bool Patch(IBranch branch, String filename, IEnumerable<Pair<String, String>> files)
        {
            filename = Subst(branch, filename);
            if (!System.IO.File.Exists(filename))
                return (Create(branch, filename, files));
            try
            {
                using (ZipFile zip = ZipFile.Read(filename))
                {
                    if (!AddEntries(branch, zip, files, null))
                        return (false);
                    zip.Save();
                }
                return (true);
            }
            catch (Exception ex)
            {
                Log.StaticLog.ExceptionCtx(LOG_CTX, ex, "Failed to patch zip archive {0}.", filename);
                return (false);
            }
        }
        #endregion // Creation

        #region Reading
        /// <summary>
        /// List the file entries of an archive.
        /// </summary>
        public static bool GetFileList(String filename, out IEnumerable<String> files)
        {
            files = new String[0];
            try
            {
                using (ZipFile zip = ZipFile.Read(filename))
                {
                    files = zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).ToList();
                }
                return (true);
            }
            catch (Exception ex)
            {
                Log.StaticLog.ExceptionCtx(LOG_CTX, ex, "Failed to read zip archive {0}.", filename);
                return (false);
            }
        }

        /// <summary>
        /// Extract every file entry (selected by the filter, when given, on the entry
        /// name); existing files are replaced only when overwrite is set.
        /// </summary>
        public static bool ExtractAll(String filename, String destination, bool overwrite,
            Func<String, bool> filter, out IEnumerable<String> extractedFiles)
        {
            return (Extract(filename, destination, filter, (entry, target) =>
                overwrite || !System.IO.File.Exists(target), out extractedFiles));
        }

        /// <summary>
        /// Extract every file entry.
        /// </summary>
        public static bool ExtractAll(String filename, String destination, bool overwrite = true)
        {
            IEnumerable<String> extractedFiles;
            return (ExtractAll(filename, destination, overwrite, null, out extractedFiles));
        }

        /// <summary>
        /// Extract the file entries that are missing or older on disk than in the archive;
        /// the files already up to date are listed too.
        /// </summary>
        public static bool ExtractNewer(String filename, String destination,
            Func<String, bool> filter, out IEnumerable<String> extractedFiles)
        {
            return (Extract(filename, destination, filter, (entry, target) =>
                !System.IO.File.Exists(target) || System.IO.File.GetLastWriteTime(target) < entry.LastModified,
                out extractedFiles));
        }

        /// <summary>
        /// Extract the file entries that are missing or older on disk than in the archive.
        /// </summary>
        public static bool ExtractNewer(String filename, String destination)
        {
            IEnumerable<String> extractedFiles;
            return (ExtractNewer(filename, destination, null, out extractedFiles));
        }

        /// <summary>
        /// Extract one entry into memory; null when the archive has no such entry.
        /// </summary>
        public static MemoryStream ExtractFile(String filename, String entryName)
        {
            using (ZipFile zip = ZipFile.Read(filename))
            {
                return (ExtractFile(zip, entryName));
            }
        }

        /// <summary>
        /// Extract one entry of an archive held in a stream into memory; null when the
        /// archive has no such entry.
        /// </summary>
        public static MemoryStream ExtractFile(Stream archive, String entryName)
        {
            archive.Position = 0;
            using (ZipFile zip = ZipFile.Read(archive))
            {
                return (ExtractFile(zip, entryName));
            }
        }
        #endregion // Reading

        #region Private Methods
        private static String Subst(IBranch branch, String filename)
        {
            return ((null != branch) ? branch.Environment.Subst(filename) : filename);
        }

        private static bool AddEntries(IBranch branch, ZipFile zip, IEnumerable<Pair<String, String>> files,
            Func<String, bool> filter)
        {
            foreach (Pair<String, String> file in files)
            {
                String source = Subst(branch, file.First);
                if (null != filter && !filter(source))
                    continue;
                if (!System.IO.File.Exists(source))
                {
                    Log.StaticLog.ErrorCtx(LOG_CTX, "File {0} does not exist; it cannot be zipped.", source);
                    return (false);
                }
                String entryName = file.Second.Replace('\\', '/');
                if (zip.ContainsEntry(entryName))
                    zip.RemoveEntry(entryName);
                String entryDir = Path.GetDirectoryName(entryName);
                ZipEntry entry = zip.AddFile(source, String.IsNullOrEmpty(entryDir) ? String.Empty : entryDir);
                entry.FileName = entryName;
            }
            return (true);
        }

        private static bool Extract(String filename, String destination, Func<String, bool> filter,
            Func<ZipEntry, String, bool> shouldExtract, out IEnumerable<String> extractedFiles)
        {
            List<String> files = new List<String>();
            extractedFiles = files;
            try
            {
                using (ZipFile zip = ZipFile.Read(filename))
                {
                    foreach (ZipEntry entry in zip.Entries)
                    {
                        if (entry.IsDirectory || (null != filter && !filter(entry.FileName)))
                            continue;
                        String target = Path.GetFullPath(Path.Combine(destination,
                            entry.FileName.Replace('/', Path.DirectorySeparatorChar)));
                        if (shouldExtract(entry, target))
                        {
                            String targetDir = Path.GetDirectoryName(target);
                            if (!Directory.Exists(targetDir))
                                Directory.CreateDirectory(targetDir);
                            using (FileStream fs = System.IO.File.Create(target))
                            {
                                entry.Extract(fs);
                            }
                            System.IO.File.SetLastWriteTime(target, entry.LastModified);
                        }
                        files.Add(target);
                    }
                }
                return (true);
            }
            catch (Exception ex)
            {
                Log.StaticLog.ExceptionCtx(LOG_CTX, ex, "Failed to extract zip archive {0}.", filename);
                return (false);
            }
        }

        private static MemoryStream ExtractFile(ZipFile zip, String entryName)
        {
            ZipEntry entry = zip[entryName.Replace('\\', '/')];
            if (null == entry)
                return (null);
            MemoryStream stream = new MemoryStream();
            entry.Extract(stream);
            stream.Position = 0;
            return (stream);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Services namespace
