/*
 * Merges the entries of all input archives into one flat output archive, keeping each entry's full
 * path. A set of the names seen so far is shared across all inputs, so the first input in order
 * that supplies a name wins, and later entries with that name are logged and skipped.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation merging the entries of all input assets into the output,
    /// reporting entries whose names are already present.
    /// </summary>
    internal class MergeFilesOperation : IAssetProcessorOperation
    {
        #region Public Properties

        public Operation Operation
        {
            get { return (Operation.Merge); }
        }
        #endregion // Public Properties

        #region Public Methods

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<String, System.IO.Compression.ZipArchive>> inputs, System.IO.Compression.ZipArchive output)
        {
            // Names are compared with the default case-sensitive comparer, and only names taken
            // from the inputs are recorded, not entries already in the output.
            HashSet<String> inputAssets = new HashSet<String>();

            // Copy assets straight across.

            foreach (Tuple<String, System.IO.Compression.ZipArchive> asset in inputs)
            {
                System.IO.Compression.ZipArchive archive = asset.Item2;
                foreach (System.IO.Compression.ZipArchiveEntry input in archive.Entries)
                {
                    // Add returns false when the name was seen in an earlier input or earlier in
                    // the same archive.
                    if (!inputAssets.Add(input.FullName))
                    {
                        // An entry with that name exists already.
                        log.ToolErrorCtx("MergeFilesOperations", "An entry with the same name is already present in the merged file:\n{0}", input.FullName);
                        continue;
                    }

                    System.IO.Compression.ZipArchiveEntry entry = output.CreateEntry(input.FullName);
                    using (System.IO.Stream s = entry.Open())
                    {
                        using (System.IO.Stream i = input.Open())
                        {
                            i.CopyTo(s);
                        }
                    }
                }
            }
            // Duplicates do not make this return false; they appear only as logged errors.
            return (true);
        }

        #endregion // Public Methods
    }

} // LORVIVIO.Pipeline.AssetProcessor.Operations namespace
