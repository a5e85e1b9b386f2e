using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.Services.CollisionProcessor;

namespace LORVIVIO.Pipeline.CollisionProcessor
{
    /// <summary>
    /// Collision processor operation interface.
    /// </summary>
    internal interface ICollisionProcessorOperation
    {
        /// <summary>
        /// Operation this implementation supports.
        /// </summary>
        Operation Operation { get; }

        /// <summary>
        /// Run the collision processor operation.
        /// </summary>
        bool Run(CommandOptions options, IUniversalLog log, CollisionProcessorTask task, 
            IEnumerable<String> inputFiles, IEnumerable<BNDFile> inputAssets, bool rebuild);
    }

} // LORVIVIO.Pipeline.CollisionProcessor namespace
