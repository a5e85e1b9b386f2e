using System;
using System.IO;
using System.IO.Compression;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Compression of byte blocks (gzip) and of files into a zip archive.
    /// </summary>
    public static class ZipUtilities
    {
        /// <summary>
        /// The bytes compressed with gzip.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Writes a zip archive holding each existing file under its file name. An existing archive
        /// is replaced with overwrite, otherwise it is an error; two files with the same name are an
        /// error too.
        /// </summary>
        public static void CreateZipFileFromFilePaths(String zipFilePath, bool overwrite, params String[] filePaths)
        {
            if (File.Exists(zipFilePath))
            {
                if (!overwrite)
                {
                    throw new IOException(String.Format("The zip file '{0}' already exists.", zipFilePath));
                }
                File.Delete(zipFilePath);
            }

            String directory = Path.GetDirectoryName(Path.GetFullPath(zipFilePath));
            Directory.CreateDirectory(directory);
            using (ZipArchive archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                foreach (String filePath in filePaths)
                {
                    if (File.Exists(filePath))
                    {
                        // Shared read, so log files still open for writing can be added.
                        using (FileStream source = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (Stream entry = archive.CreateEntry(Path.GetFileName(filePath)).Open())
                        {
                            source.CopyTo(entry);
                        }
                    }
                }
            }
        }
    }
}
