/*
 * Makes the cutscene depth-of-field injection step available as a pipeline processor whose work
 * runs as distributed tasks. Prebuild returns each process unchanged apart from setting its state
 * to prebuilt. Prepare builds one injection tool and, for every process, creates the cache output
 * directory and then a task tied to that tool. ParseLog checks the tasks' output for errors under
 * this step's own log tag.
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
    /// Exported via MEF under IProcessor so that composition can discover this processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class InjectDof : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Inject Dof Processor";
        /// <summary>
        /// Label used by the output parser to attribute messages to this step.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:InjectDof";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public InjectDof()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Passes the process straight through as the only resultant process, in state Prebuilt,
        /// with an empty sync dependency list; the method never reports failure.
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
            ITool cutsceneInjectDofTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneInjectDof, "Cutscene Inject Dof", true);
            // Only this one tool is added, so every task below runs on the same tool instance.
            newTools.Add(cutsceneInjectDofTool);

            foreach (IProcess process in processes)
            {
                // The cache output directory is created first, so it exists before the task for
                // this process is built.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask cutsceneInjectDofTask = XGEUtil.GetCutsceneInjectDofTask(param.Log, param.Branch.Environment,
                    process, cutsceneInjectDofTool);
                newTasks.Add(cutsceneInjectDofTask);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }

        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // Errors are reported through the out flag; the method returns false when any were
            // found.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }

        #endregion
    } // InjectDof
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
