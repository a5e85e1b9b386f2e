using System;
using System.Collections.Generic;
using System.IO.Compression;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor
{
    /// <summary>
    /// An operation run by the Asset Processor on its inputs and output archive.
    /// </summary>
    internal interface IAssetProcessorOperation
    {
        #region Public Properties
        /// <summary>
        /// The Operation value that this implementation handles.
        /// </summary>
        Operation Operation { get; }
        #endregion // Public Properties

        #region Public Methods
        /// <summary>
        /// Returns false to stop later tasks; errors logged during the call also fail the run. The
        /// output archive is open for update and shared by every task.
        /// </summary>
        bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log,
            IEnumerable<Tuple<String, ZipArchive>> inputs, System.IO.Compression.ZipArchive output);
        #endregion // Public Methods
    }

} // LORVIVIO.Pipeline.AssetProcessor namespace
