using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Pipeline.Services.Platform.Texture;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Pipeline.Processor.Platform
{
    /// <summary>
    /// Exported through MEF as an IProcessor so the pipeline can discover it without a direct
    /// reference.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class ManifestConvert : RagebuilderBaseProcessor
    {
        #region Constants
        private static readonly string DESCRIPTION = "Ragebuilder Manifest Conversion Processor";
        private static readonly string LOG_CTX = "Manifest Convert";
        #endregion // Constants

        #region Constructor
        public ManifestConvert()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region IProcessor Interface Methods
        /// <summary>
        /// Load parameters and mark the process as prepared.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
                                      IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
                                      out IEnumerable<IProcess> resultantProcesses)
        {
            bool success = true;
            // Loads parameters, marks the process Prepared and returns empty sync dependency and
            // resultant process sets; no per-asset dependencies are added at this stage.
            LoadParameters(param);

            ISet<IContentNode> syncDependenciesSet = new HashSet<IContentNode>();
            ICollection<IProcess> resultantProcessesSet = new List<IProcess>();

            process.State = ProcessState.Prepared;
            resultantProcesses = resultantProcessesSet;
            syncDependencies = syncDependenciesSet;
            return (success);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Find all the enabled targets in this pipeline 
            IEnumerable<ITarget> targets = PlatformProcessBuilder.GetEnabledTargets(param);
            
            // Iterate over the enabled platform targets creating XGE tasks for each one
            IDictionary<ITarget, ITool> xgeTools = new Dictionary<ITarget, ITool>();
            // One XGE task group and one tool are created for each enabled target; packets from
            // every target share a single list and are routed back to their group by target.
            IDictionary<ITarget, ITaskJobGroup> xgeTaskGroups = new Dictionary<ITarget, ITaskJobGroup>();
            ICollection<RagePacket> xgePackets = new List<RagePacket>();
            foreach (ITarget target in targets)
            {
                // Find all the input processes that are targetting this target from
                // the list of processes passed to this method
                List<IProcess> targettedProcesses = new List<IProcess>();
                foreach (IProcess proc in processes)
                {
                    // Only the first input and first output decide the target; any extra inputs or
                    // outputs added by dependency gathering are ignored here.
                    IContentNode input = proc.Inputs.First();
                    IContentNode output = proc.Outputs.First();

                    // Is this pairing valid?
                    if (input is File && output is Asset)
                    {
                        // Processes are filtered once per target, so a process whose pairing is
                        // unsupported is warned about once for every enabled target.
                        if (((Asset)output).Platform.Equals(target.Platform))
                        {
                            targettedProcesses.Add(proc);
                        }
                    }
                    else
                    {
                        // Unsupported conversion type.
                        param.Log.WarningCtx(LOG_CTX, "Unsupported conversion type: {0} => {1}.",
                            input.GetType().ToString(), output.GetType().ToString());
                    }
                }

                // Collection all the suubmission objects for all the input asset processes 
                // so we can send them to Ragebuilder as a mini batch as it leads to better 
                // XGE performance
                Ragebuilder.CreateXGEPacketsForRagebuilderProcesses(param, this, targettedProcesses, target, xgePackets);

                // Create a XGE tool object for this platform
                String xgeTaskName = String.Format("Manifest Convert [{0}]", target.Platform);
                // Remote execution on other agents is allowed by default unless the parameters say
                // otherwise.
                bool remote = GetXGEAllowRemote(param, true);
                ITool xgeTool = XGEFactory.GetRagebuilderTool(target, remote);
                xgeTools.Add(target, xgeTool);
                // Groups are keyed by target, so every packet target must be one of the enabled
                // targets or the lookups below throw.
                xgeTaskGroups.Add(target, new TaskGroup(xgeTaskName, null, null, null, null));
            }

            // Create tasks depending on the objects in each mini bath we created above 
            param.Log.MessageCtx(LOG_CTX, "Creating {0} XGE packets for manifest conversion processor.", xgePackets.Count);
            bool success = true;
            // Each packet holds a batch of processes for one target and becomes a single convert
            // task in that target's group.
            foreach (RagePacket xgePacket in xgePackets)
            {
                ITask xgeTask = Ragebuilder.GetXgeConvertTask(param.Log, xgePacket.Target, xgePacket.Processes,
                    xgeTools[xgePacket.Target]);
                xgeTaskGroups[xgePacket.Target].Tasks.Add(xgeTask);
            }

            tools = xgeTools.Values;
            // Targets with no matching processes still return an empty task group and their tool.
            tasks = xgeTaskGroups.Values;
            return (success);
        }
        #endregion // IProcessor Interface Methods
    }
} // LORVIVIO.Pipeline.Processor.Platform namespace
