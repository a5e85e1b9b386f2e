/*
 * Publishes the cutscene prefix injection step as a pipeline processor that runs as distributed
 * tasks. Prebuild keeps each process as a single prebuilt process with no sync dependencies.
 * Prepare builds one prefix injection tool, creates each process's cache output directory, and
 * then builds that process's task against the shared tool. ParseLog decides success from the
 * errors the output parser finds, under this step's log tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// The MEF export under IProcessor is what makes this class discoverable to composition.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class InjectPrefix : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Inject Prefix Processor";
        /// <summary>
        /// Context string given to the parser so its messages name this step.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:InjectPrefix";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public InjectPrefix()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Does no expansion: the single input process becomes the single output process, marked
        /// Prebuilt, and the call returns true.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> newProcesses = new List<IProcess>();
            process.State = ProcessState.Prebuilt;
            newProcesses.Add(process);
            resultantProcesses = newProcesses;
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            List<ITool> newTools = new List<ITool>();
            List<ITask> newTasks = new List<ITask>();

            // Create the tool for the processing
            ITool cutsceneInjectPrefixTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneInjectPrefix, "Cutscene Inject Prefix", true);
            // One tool for the whole batch; with zero processes, tools still holds this entry
            // while tasks stays empty.
            newTools.Add(cutsceneInjectPrefixTool);

            foreach (IProcess process in processes)
            {
                // Ensures the process's cache output directory exists before the task for that
                // process is built.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask cutsceneInjectPrefixTask = XGEUtil.GetCutsceneInjectPrefixTask(param.Log, param.Branch.Environment,
                    process, cutsceneInjectPrefixTool);
                newTasks.Add(cutsceneInjectPrefixTask);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }

        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // The parser writes errors through the out argument, and the return value is its
            // negation.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }

        #endregion
    } // InjectPrefix
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
