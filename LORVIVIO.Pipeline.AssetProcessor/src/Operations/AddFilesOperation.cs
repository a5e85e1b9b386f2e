/*
 * Writes each file named by the task's element URIs into the output archive as a new entry,
 * ignoring the input archives entirely. Elements are handled in order, and each file's bytes are
 * streamed straight into its entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation that IMPORTS a file onto the end of an asset
    /// without using the input zips.
    /// </summary>
    internal class AddFilesOperation : IAssetProcessorOperation
    {
        #region Public Properties

        public Operation Operation
        {
            get { return Operation.NewEntry; }
        }

        #endregion

        #region Public Methods

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<string, ZipArchive>> inputs, ZipArchive output)
        {

            foreach (Uri u in task.Elements)
            {
                string file = u.LocalPath;
                // A path that does not exist is skipped without logging, and the run still reports
                // success.
                if (File.Exists(file))
                {
                    // Only the file name is kept, so C:/art/tex/a.dds becomes the entry a.dds at
                    // the archive root.
                    string filename = Path.GetFileName(file);
                    ZipArchiveEntry entry = output.CreateEntry(filename);
                    using (Stream s = entry.Open())
                    {
                        using (FileStream infile = File.OpenRead(file))
                        {
                            infile.CopyTo(s);
                        }
                    }
                }
            }

            return true;
        }

        #endregion // Public Methods
    }
}
