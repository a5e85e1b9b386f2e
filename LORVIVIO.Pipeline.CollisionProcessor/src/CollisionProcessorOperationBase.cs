/*
 * Base class for collision processor operations. It holds the Operation value fixed at
 * construction and leaves Run abstract, so each derived operation processes a task's input files
 * and BND assets with a rebuild flag. It also supplies a helper that returns the newest write time
 * among given files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.Services.CollisionProcessor;

namespace LORVIVIO.Pipeline.CollisionProcessor
{
    internal abstract class CollisionProcessorOperationBase : ICollisionProcessorOperation
    {
        #region Properties
        public Operation Operation
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public CollisionProcessorOperationBase(Operation op)
        {
            this.Operation = op;
        }
        #endregion // Constructor(s)

        #region Public Methods

        /// <summary>
        /// Run operation.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="log"></param>
        /// <param name="task"></param>
        /// <param name="inputFiles"></param>
        /// <param name="inputAssets"></param>
        /// <param name="rebuild"></param>
        /// <returns></returns>
        public abstract bool Run(CommandOptions options, IUniversalLog log, CollisionProcessorTask task, IEnumerable<String> inputFiles, 
            IEnumerable<BNDFile> inputAssets, bool rebuild);

        #endregion // Public Methods

        /// <summary>
        /// Get the latest modified time of the specified input files.
        /// </summary>
        /// <param name="inputFiles"></param>
        /// <returns></returns>
        protected DateTime GetFilesLatestModTime(params String[] inputFiles)
        {
            // DateTime.MinValue is returned unchanged when the list is empty or none of the files
            // exist.
            DateTime latest = DateTime.MinValue;

            foreach (String inputFile in inputFiles)
            {
                // Missing files are skipped rather than treated as an error.
                if (!File.Exists(inputFile))
                    continue;

                FileInfo info = new FileInfo(inputFile);
                // UTC times keep the comparison independent of the local time zone.
                DateTime time = info.LastWriteTimeUtc;
                // IsLaterThan comes from LORVIVIO.Base.Extensions; a time replaces latest only
                // when it reports the time as later.
                if (time.IsLaterThan(latest))
                    latest = time;
            }
            return (latest);
        }
    } // CollisionProcessorOperationBase
} // LORVIVIO.Pipeline.CollisionProcessor namespace
