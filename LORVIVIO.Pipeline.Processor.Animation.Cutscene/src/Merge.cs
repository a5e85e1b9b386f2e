/*
 * Handles the cutscene merge step as a pipeline processor that runs on distributed tasks. Prebuild
 * hands each process back as the only resultant process, marked prebuilt. Prepare makes one merge
 * tool and, per process, creates the cache output directory and builds a merge task using that
 * tool. Once the tasks have run, ParseLog passes their output to the shared cutscene parser and
 * reports success only when no errors come back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// Exported via MEF as an IProcessor so composition can find this merge step.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class Merge : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Merge Processor";
        /// <summary>
        /// Tag used when the tool output is parsed, so that log messages are attributed to this
        /// processor.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:Merge";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Merge()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Prebuild Functions

        /// <summary>
        /// Marks the process Prebuilt and returns it alone, with no sync dependencies; the result
        /// is always true.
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
            ITool cutsceneMergeTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneMerge, "Cutscene Merge", true);
            // The single merge tool is shared by every task built in the loop below.
            newTools.Add(cutsceneMergeTool);

            foreach (IProcess process in processes)
            {
                // The directory is created before the merge task is built for the same process, so
                // the task has its output location ready.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask cutsceneMergeTask = XGEUtil.GetCutsceneMergeTask(param.Log, param.Branch.Environment, process, cutsceneMergeTool);
                newTasks.Add(cutsceneMergeTask);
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
            // A true errors flag from the parser turns into a false return.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion
    } // Merge
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
