/*
 * Exposes the cutscene facial merge step as a pipeline processor that runs through distributed
 * tasks. Prebuild marks each process prebuilt and passes it on as the only resultant process.
 * Prepare builds a single facial merge tool, then for every process creates the cache output
 * directory before it builds that process's task on the shared tool. ParseLog gives the task
 * output to the common cutscene parser and turns reported errors into a false result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// Exported through MEF as IProcessor so that composition can discover the facial merge step.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class MergeFacial : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Merge Facial Processor";
        /// <summary>
        /// Label under which parsed output from the facial merge tool is logged.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:MergeFacial";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MergeFacial()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Prebuild Functions

        /// <summary>
        /// One process in and the same process out, marked Prebuilt, with no sync dependencies; the
        /// method does not fail.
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
            ITool cutsceneFacialMergeTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneMergeFacial, "Cutscene Merge Facial", true);
            // Only this tool is added; if processes is empty, the method returns it with an empty
            // task list.
            newTools.Add(cutsceneFacialMergeTool);

            foreach (IProcess process in processes)
            {
                // Output directory creation precedes task construction for each process.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask cutsceneFacialMergeTask = XGEUtil.GetCutsceneFacialMergeTask(param.Log, param.Branch.Environment,
                    process, cutsceneFacialMergeTool);
                newTasks.Add(cutsceneFacialMergeTask);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }

        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // Success depends only on the errors flag written by the parser.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion
    } // MergeFacial
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
