/*
 * Forwards each asset process to the wrapper processor named by DEFAULT_WRAPPER_PROCESSOR.
 * Prebuild only wraps PrebuildImpl in a profiling scope. PrebuildImpl loads parameters and
 * validates the batch, then makes one builder per process that copies its inputs, outputs and
 * additional dependent content. It marks each original Complete and returns the new processes,
 * always with an empty sync dependency dictionary.
 */
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LORVIVIO.Pipeline.Processor.Common
{
    /// <summary>
    /// Content tree asset PreProcessor used for parametrisation and generating 
    /// wrapper content to be sent to a platform specific processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Preprocessor)]
    internal class AssetPreProcessor : ProcessorBase2
    {
        #region Constants
        private const string DESCRIPTION = "Asset PreProcessor (DEFAULT)";
        /// <summary>
        /// Passed to ProcessBuilder together with the processor collection to choose which
        /// processor handles each new process.
        /// </summary>
        private const string DEFAULT_WRAPPER_PROCESSOR = "LORVIVIO.Pipeline.Processor.Platform.Rage";
        #endregion // Constants

        #region Constructor
        public AssetPreProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region IProcessor Interface Methods
        public override bool Prebuild(IEngineParameters param, IEnumerable<IProcess> processes, IProcessorCollection processors, IContentTree owner, out IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            using (new ProfileContext(param.Log, "Asset PreProcessor Prebuild."))
            {
                return (this.PrebuildImpl(param, processes, processors, owner, out syncDependencies, out resultantProcesses));
            }
        }
        #endregion // IProcessor Interface Methods

        #region Private Methods
        /// <summary>
        /// Validate our process.
        /// </summary>
        private bool ValidateProcesses(IEngineParameters param, IEnumerable<IProcess> processes)
        {
            using (new ProfileContext(param.Log, "Asset PreProcessor Validation"))
            {
                bool result = true;
                foreach (IProcess process in processes)
                {
                    // A process with no inputs records failure but validation goes on, so every
                    // such process is logged.
                    if (!process.Inputs.Any())
                    {
                        param.Log.Error("Asset PreProcessor process requires one or more input nodes.");
                        result = false;
                    }

                    // Zero or several outputs stop validation at once; for example, a second
                    // process with two outputs returns false before any later process is checked.
                    if (process.Outputs.Count() != 1)
                    {
                        param.Log.Error("Asset PreProcessor requires one output node.");
                        return (false);
                    }
                }
                return (result);
            }
        }

        private bool PrebuildImpl(IEngineParameters param, IEnumerable<IProcess> processes, IProcessorCollection processors, IContentTree owner, out IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            // Both outputs are assigned first, so a validation failure still returns an empty
            // process list and an empty dictionary.
            resultantProcesses = new IProcess[] { };
            syncDependencies = new Dictionary<IProcess, IEnumerable<IContentNode>>();
            
            LoadParameters(param);
            if (!this.ValidateProcesses(param, processes))
            {
                return (false);
            }

            ICollection<ProcessBuilder> builders = new List<ProcessBuilder>();
            ProcessBuilder builder;
            foreach (IProcess process in processes)
            {
                builder = new ProcessBuilder(DEFAULT_WRAPPER_PROCESSOR, processors, owner);
                builder.Inputs.AddRange(process.Inputs);
                builder.Outputs.AddRange(process.Outputs);
                builder.AdditionalDependentContent.AddRange(process.AdditionalDependentContent);

                builders.Add(builder);
                process.State = ProcessState.Complete;
            }

            // Select is deferred, so ToProcess runs every time resultantProcesses is enumerated,
            // and each enumeration creates new process objects.
            resultantProcesses = builders.Select(p => p.ToProcess());

            return (true);
        }
        #endregion // Private Methods
    }
} // namespace LORVIVIO.Pipeline.Processor.Common
