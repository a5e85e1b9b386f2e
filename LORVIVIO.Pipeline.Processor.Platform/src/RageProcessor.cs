/*
 * Turns pipeline processes into Ragebuilder conversion tasks for XGE, grouped by target platform.
 * Prebuild only loads parameters and marks the process prebuilt. Prepare then walks the enabled
 * targets and, for each one, picks the processes whose output platform matches, hands them to
 * Ragebuilder to be batched into packets, and registers one XGE tool and one empty task group for
 * that target. A final pass turns every packet into a convert task and adds it to its target's
 * group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;

namespace LORVIVIO.Pipeline.Processor.Platform
{
    /// <summary>
    /// Ragebuilder (platform) processor.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.Parallel)]
    [Export(typeof(IProcessor))]
    public class RageProcessor : 
        RagebuilderBaseProcessor, 
        IProcessor, 
        IHasParameters
    {
        #region Constants
        private static readonly string DESCRIPTION = "Ragebuilder Platform Conversion Processor";
        private static readonly string LOG_CTX = "Rage";
        #endregion // Constants

        #region Constructor(s)
        public RageProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region IProcessor Interface Methods

        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            LoadParameters(param);

            ISet<IContentNode> syncDeps = new HashSet<IContentNode>();
            ICollection<IProcess> resultProcs = new List<IProcess>();

            // The process is passed through unchanged: no sync dependencies and no new processes
            // are produced, and the method always reports success.
            process.State = ProcessState.Prebuilt;
            resultantProcesses = resultProcs;
            syncDependencies = syncDeps;
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes, out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            IDictionary<ITarget, ITool> toolsByTarget = new Dictionary<ITarget, ITool>();
            IDictionary<ITarget, ITaskJobGroup> tasksByTarget = new Dictionary<ITarget, ITaskJobGroup>();

            // Create sync packets for all manifest content.
            ICollection<RagePacket> manifestPackets = new List<RagePacket>();
            // Packets from every target go into one shared list. Each packet keeps its own Target,
            // which the later loop uses to find the matching tool and task group.
            foreach (ITarget target in enabledTargets)
            {
                IList<IProcess> targetProcesses = new List<IProcess>();
                foreach (IProcess p in processes)
                {
                    // Each process must have at least one input and one output. Only the first of
                    // each decides how the process is matched to a target.
                    IContentNode input = p.Inputs.First();
                    IContentNode output = p.Outputs.First();
                    if (input is LORVIVIO.Pipeline.Content.File && output is Asset)
                    {
                        // Check the output target and compare with our current target.
                        if (((Asset)output).Platform.Equals(target.Platform))
                            targetProcesses.Add(p);
                    }
                    else if (input is LORVIVIO.Pipeline.Content.Directory && output is LORVIVIO.Pipeline.Content.Directory)
                    {
                        // Directory-to-directory conversions carry no asset platform, so the
                        // "platform" parameter decides the match. A process without that parameter
                        // is never assigned to any target.
                        if (p.Parameters.ContainsKey("platform") &&
                            (LORVIVIO.Platform.Platform)p.Parameters["platform"] == target.Platform)
                        {
                            targetProcesses.Add(p);
                        }
                    }
                    else
                    {
                        // This runs once per target, so with two enabled targets the same
                        // unsupported process is logged twice.
                        param.Log.WarningCtx(LOG_CTX, "Unsupported conversion type: {0} => {1}.",
                            input.GetType().ToString(), output.GetType().ToString());
                    }
                }
                Ragebuilder.CreateXGEPacketsForRagebuilderProcesses(param, this, targetProcesses, target, manifestPackets);
                string taskJobGroupName = String.Format("Rage [{0}]", target.Platform);
                bool xgeRemote = base.GetXGEAllowRemote(param, true);
                ITool xgeTool = XGEFactory.GetRagebuilderTool(target, xgeRemote);
                // Dictionary.Add throws if a target appears twice among the enabled targets.
                toolsByTarget.Add(target, xgeTool);
                // The group starts empty and is filled by the packet loop below. A target that
                // gets no packets still yields its tool and an empty group.
                tasksByTarget.Add(target, new TaskGroup(taskJobGroupName, null, null, null, null));
            }

            param.Log.MessageCtx(LOG_CTX, "Creating {0} XGE packets for asset conversion processor.", manifestPackets.Count);
            foreach (RagePacket packet in manifestPackets)
            {
                ITask task = Ragebuilder.GetXgeConvertTask(
                    param.Log,
                    packet.Target,
                    packet.Processes,
                    toolsByTarget[packet.Target]);
                // The lookup assumes every packet's target is one of the enabled targets
                // registered above; any other target throws KeyNotFoundException.
                tasksByTarget[packet.Target].Tasks.Add(task);
            }

            // Both outputs are dictionary value collections with one entry per enabled target, and
            // the tools and groups are keyed to the same targets.
            tools = toolsByTarget.Values;
            tasks = tasksByTarget.Values;

            return (true);
        }
        #endregion // IProcessor Interface Methods
    }
}
