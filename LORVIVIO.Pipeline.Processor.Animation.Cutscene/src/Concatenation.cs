/*
 * Registers the cutscene concatenation step with the pipeline and turns its processes into
 * distributed tool tasks. Prebuild passes each process through as prebuilt. Prepare then builds
 * one concatenation tool and one task per process, all sharing that tool. ParseLog reads the
 * tasks' output back and decides whether the step succeeded. Prepare creates each process's cache
 * output directory before it asks for that process's task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// The MEF export under IProcessor is what lets composition pick this class up as a processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class Concatenation : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Concatenation Processor";
        /// <summary>
        /// Tag handed to the log parser so that parsed messages are attributed to this step.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:Concatenation";

        #endregion

        #region Constructors

        public Concatenation()
            : base(DESCRIPTION)
        {
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns the incoming process as the only resultant process, marked Prebuilt, with an
        /// empty sync dependency list, and always reports success.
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
            ITool cutsceneConcatenateTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneConcatenation, "Cutscene Concatenation", true);
            newTools.Add(cutsceneConcatenateTool);

            // One task per process, all bound to the single tool above; an empty process list
            // still yields that tool but no tasks.
            foreach (IProcess process in processes)
            {
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask cutsceneConcatenateTask = XGEUtil.GetCutsceneConcatenationTask(
                    param.Log, param.Branch.Environment, process, cutsceneConcatenateTool);
                newTasks.Add(cutsceneConcatenateTask);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }

        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // The parser sets errors through its out argument, so the method returns true only
            // when the parser reports none.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }

        #endregion
    } // Concatenation
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
