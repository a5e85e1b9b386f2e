/*
 * Marks a cutscene post-process processor for MEF export and turns its processes into XGE tasks.
 * Prebuild returns the given process marked Ready. Prepare creates one post-process tool and one
 * task per process, all using that tool. ParseLog reports success unless the cutscene tool output
 * parser flags an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(LORVIVIO.Pipeline.Core.IProcessor))]
    public class PostProcess : BaseAnimationProcessor
    {
        #region Constructor(s)
        public PostProcess()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Public BaseProcessor functions

        public override Boolean Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> resultantProcessesList = new List<IProcess>();

            // The input process itself becomes the single resultant process once Ready, with no
            // sync dependencies, so no further processes are added.
            process.State = ProcessState.Ready;
            resultantProcessesList.Add(process);

            // Set resultant processes.
            resultantProcesses = resultantProcessesList;
            syncDependencies = new List<IContentNode>();

            return true;
        }

        public override Boolean Prepare(IEngineParameters param, IEnumerable<IProcess> processes, out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            List<ITool> toolsCollection = new List<ITool>();
            List<ITask> tasksCollection = new List<ITask>();

            // A single tool is shared by all tasks, so with no processes the result is one tool
            // and an empty task list.
            ITool tool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.CutscenePostprocess, "Cutscene PostProcess", true);
            toolsCollection.Add(tool);

            foreach (IProcess process in processes)
            {
                // Each process gets its cache output directory before its task is built.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask task = XGEUtil.GetCutscenePostProcessTask(param.Log, param.Branch.Environment, process, tool);
                tasksCollection.Add(task);
            }

            // Set resultant XGE Tasks & Tools
            tools = toolsCollection;
            tasks = tasksCollection;

            return true;
        }

        public override Boolean ParseLog(LORVIVIO.Pipeline.Core.IEngineParameters param, IEnumerable<string> taskLogData)
        {
            bool error = false;
            // Output goes through the same cutscene parser that MergeSubtitles uses, tagged with
            // LOG_CTX, and a flagged error makes this return false.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out error);
            return !error;
        }
        #endregion // Public BaseProcessor functions

        #region Private Data
        /// <summary>
        /// Fixed description passed to the base constructor.
        /// </summary>
        private static readonly String DESCRIPTION = "Post-Process Processor";
        private static readonly String LOG_CTX = "Cutscene:PostProcess";
        #endregion
    }
}
