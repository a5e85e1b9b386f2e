/*
 * Runs the external cutscene merge step as a pipeline processor backed by distributed tasks.
 * Prebuild returns each process unchanged except that its state becomes prebuilt. Prepare loads
 * the processor parameters first, then creates one merge-external tool, and for every process
 * creates the cache output directory and a task that carries those loaded parameters. ParseLog
 * checks the tool output under this step's log tag and returns false when errors are reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// The MEF export under IProcessor lets composition pick up this processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class MergeExternal : BaseAnimationProcessor
    {
        #region Constants

        /// <summary>
        /// Passed to the base constructor as the description of this processor.
        /// </summary>
        private static readonly string DESCRIPTION = "External Processor";
        /// <summary>
        /// Log context for the parser, distinct from the description string above.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:MergeExternal";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MergeExternal()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Prebuild Functions

        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> newProcesses = new List<IProcess>();
            // The process is set to Prebuilt and returned as the single resultant process, with an
            // empty sync dependency list.
            process.State = ProcessState.Prebuilt;
            newProcesses.Add(process);
            resultantProcesses = newProcesses;
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Has to come before the task loop, since this.Parameters is passed into each
            // merge-external task built there.
            this.LoadParameters(param);

            List<ITool> newTools = new List<ITool>();
            List<ITask> newTasks = new List<ITask>();

            // Create the tool for the processing
            ITool cutsceneMergeExternalTool = XGEFactory.GetAnimationProcessorTool(param.Log,
                param.Branch.Project.Config, XGEFactory.AnimationToolType.CutsceneMergeExternal,
                "Cutscene Merge External", true);
            // Exactly one tool is added however many processes arrive; all tasks below reference
            // it.
            newTools.Add(cutsceneMergeExternalTool);

            foreach (IProcess process in processes)
            {
                XGEUtil.CreateCacheOutputDirectory(process);

                // The processor parameters loaded at the top of Prepare travel with each task,
                // together with the log, the branch environment, the process and the shared tool.
                ITask cutsceneMergeExternalTask = XGEUtil.GetCutsceneMergeExternalTask(
                    param.Log, param.Branch.Environment, process, cutsceneMergeExternalTool, this.Parameters);
                newTasks.Add(cutsceneMergeExternalTask);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }
        #endregion

        #region Public Log Parser Function
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // The method reports success only when the parser's out flag says no errors were
            // found.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion
    } // MergeExternal
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
