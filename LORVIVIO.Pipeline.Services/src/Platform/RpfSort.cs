using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services.Platform
{
    /// <summary>
    /// Orders the entries of an RPF before packing: entries whose source lies in the
    /// metadata directory come first, then the rest grouped by extension, each group by entry
    /// name (case-insensitive), so that the same inputs always pack in the same order.
    /// </summary>
    public static class RpfSort
    {
        private static readonly String LOG_CTX = "RPF Sort";

        /// <summary>
        /// Sort a list of (source filename, entry name) pairs.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="files">Source filename and entry name pairs.</param>
        /// <param name="sortedFiles">The sorted pairs.</param>
        /// <param name="metadataDirectory">Metadata directory (null or empty for none).</param>
        public static void SortFileList(IUniversalLog log, IEnumerable<Pair<String, String>> files,
            out IEnumerable<Pair<String, String>> sortedFiles, String metadataDirectory)
        {
            String metadataRoot = String.IsNullOrEmpty(metadataDirectory) ? null :
                Path.GetFullPath(metadataDirectory).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

            List<Pair<String, String>> list = files.
                OrderBy(f => IsMetadata(f.First, metadataRoot) ? 0 : 1).
                ThenBy(f => Path.GetExtension(f.Second), StringComparer.OrdinalIgnoreCase).
                ThenBy(f => f.Second, StringComparer.OrdinalIgnoreCase).
                ToList();
            log.MessageCtx(LOG_CTX, "Sorted {0} RPF entries.", list.Count);
            sortedFiles = list;
        }

        private static bool IsMetadata(String filename, String metadataRoot)
        {
            if (null == metadataRoot || String.IsNullOrEmpty(filename))
                return (false);
            return (Path.GetFullPath(filename).StartsWith(metadataRoot, StringComparison.OrdinalIgnoreCase));
        }
    }
} // LORVIVIO.Pipeline.Services.Platform namespace
