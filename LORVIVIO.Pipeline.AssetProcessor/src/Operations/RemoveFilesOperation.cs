using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation for removing file(s) from the output. If the file marked for
    /// removal doesn't exist we just ignore it.
    /// </summary>
    internal class RemoveFilesOperation : IAssetProcessorOperation
    {
        #region Public Properties

        public LORVIVIO.Pipeline.Services.AssetProcessor.Operation Operation
        {
            get { return (Operation.RemoveFile); }
        }
        #endregion // Public Properties

        #region Public Methods

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<String, System.IO.Compression.ZipArchive>> inputs, System.IO.Compression.ZipArchive output)
        {
            // The names are taken once, before any deletion, and matching is exact and
            // case-sensitive against the URI text as the configuration gives it.
            List<string> currentFiles = output.Entries.Select(entry => entry.FullName).ToList();
            foreach (Uri removeUri in task.Elements)
            {
                // The name must be present, so removing a missing entry is a no-op; if several
                // entries share the name, only one is deleted.
                if (currentFiles.Contains(removeUri.OriginalString))
                {
                    System.IO.Compression.ZipArchiveEntry entry = output.GetEntry(removeUri.OriginalString);
                    entry.Delete();
                }
            }
            return (true);
        }

        #endregion // Public Methods
    }
}
