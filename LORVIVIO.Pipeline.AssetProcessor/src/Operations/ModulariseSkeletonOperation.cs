/*
 * Provides the skeleton modularisation operation as a step that reads nothing, writes nothing to
 * the output archive and returns success, so a task list containing it runs on to its next task.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation for modularising a skeleton; it performs no work and always succeeds.
    /// </summary>
    internal class ModulariseSkeletonOperation : IAssetProcessorOperation
    {
        public Operation Operation
        {
            get { return (Operation.ModulariseSkeleton); }
        }

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<string, System.IO.Compression.ZipArchive>> inputs, System.IO.Compression.ZipArchive output)
        {
            return true;
        }
    }
}
