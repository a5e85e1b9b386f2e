/*
 * Marks a cutscene subtitle-merge processor for MEF export and turns its processes into XGE tasks.
 * Prebuild hands back the given process marked Ready. Prepare builds one merge-subtitles tool that
 * a task per process shares. ParseLog reduces the tool's log output to a success flag.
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
    public class MergeSubtitles : BaseAnimationProcessor
    {
        #region Constructor(s)
        public MergeSubtitles()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Public BaseProcessor functions

        public override Boolean Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> resultantProcessesList = new List<IProcess>();

            // Returning the same process, now Ready, as the only result adds no extra processes,
            // and sync dependencies stay empty.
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

            // One tool is built per call and shared by every task, so an empty processes list
            // still yields one tool and zero tasks.
            ITool tool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.CutsceneMergeSubtitles, "Cutscene Merge Subtitles", true);
            toolsCollection.Add(tool);

            foreach (IProcess process in processes)
            {
                // The cache output directory is created before that process's task is built.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask task = XGEUtil.GetCutsceneMergeSubtitlesTask(param.Log, param.Branch.Environment, process, tool);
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
            // The parser reports failure through error, so the result is true only when no error
            // was flagged.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out error);
            return !error;
        }
        #endregion // Public BaseProcessor functions

        #region Private Data
        private static readonly String DESCRIPTION = "Subtitle Processor";
        /// <summary>
        /// Context label handed to the log parser for its messages.
        /// </summary>
        private static readonly String LOG_CTX = "Cutscene:MergeSubtitles";
        #endregion
    }
}
