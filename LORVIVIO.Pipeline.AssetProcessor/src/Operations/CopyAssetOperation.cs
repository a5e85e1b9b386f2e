/*
 * Copies every entry of every input archive into the output archive unchanged, keeping each
 * entry's full path. Inputs are walked in the order given and their entries in archive order, with
 * the bytes streamed from each input entry to its new output entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using System.IO.Compression;
using System.Security.AccessControl;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation copying every entry of the input assets into the output.
    /// </summary>
    internal class CopyAssetOperation : IAssetProcessorOperation
    {
        #region Public Properties

        public Operation Operation
        {
            get { return (Operation.CopyAsset); }
        }
        #endregion // Public Properties

        #region Public Methods

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<string, ZipArchive>> inputs, ZipArchive output)
        {
            foreach (Tuple<String, ZipArchive> asset in inputs)
            {
                ZipArchive archive = asset.Item2;
                foreach (ZipArchiveEntry input in archive.Entries)
                {
                    // FullName keeps the directory part, so textures/a.dds stays textures/a.dds in
                    // the output; the name is not checked against entries already present.
                    string filename = input.FullName;
                    ZipArchiveEntry entry = output.CreateEntry(filename);
                    using (Stream s = entry.Open())
                    {
                        using (Stream i = input.Open())
                        {
                            i.CopyTo(s);
                        }
                    }
                }
            }
            // Always reports success; an exception from opening or copying an entry reaches the
            // caller instead.
            return (true);
        }

        #endregion // Public Methods
    }

} // LORVIVIO.Pipeline.AssetProcessor.Operations namespace
