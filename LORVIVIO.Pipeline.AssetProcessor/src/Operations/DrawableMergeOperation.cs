/*
 * Copies every entry of each input archive into the output under a folder named after that input's
 * file, so entries from different inputs land in separate folders. The folder name comes from the
 * input path, each entry keeps its own path beneath it, and the bytes are streamed across
 * unchanged.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using System.IO.Compression;
using System.IO;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation copying the entries of each input asset into a child
    /// directory of the output named after that input.
    /// </summary>
    internal class DrawableMergeOperation : IAssetProcessorOperation
    {
        #region Public Properties

        public Operation Operation
        {
            get { return (Operation.DrawableMerge); }
        }
        #endregion // Public Properties

        #region Public Methods

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<string, ZipArchive>> inputs, ZipArchive output)
        {
            foreach (Tuple<String, ZipArchive> asset in inputs)
            {
                String filename = asset.Item1;
                // Only the last extension is removed, so X:/build/car.idr.zip gives the folder
                // car.idr.
                String outputChildDirectory = Path.GetFileNameWithoutExtension(filename);
                ZipArchive archive = asset.Item2;
                foreach (ZipArchiveEntry input in archive.Entries)
                {
                    // With the folder car.idr and the entry mesh/body.mesh, the new entry name is
                    // car.idr/mesh/body.mesh.
                    Uri entryUri = new Uri(String.Format("{0}/{1}", outputChildDirectory, input.FullName), UriKind.Relative);
                    ZipArchiveEntry entry = output.CreateEntry(entryUri.ToString());
                    using (Stream s = entry.Open())
                    {
                        using (Stream i = input.Open())
                        {
                            i.CopyTo(s);
                        }
                    }
                }
            }
            // Success is reported for any inputs, including none.
            return (true);
        }

        #endregion // Public Methods
    }

} // LORVIVIO.Pipeline.AssetProcessor.Operations namespace
