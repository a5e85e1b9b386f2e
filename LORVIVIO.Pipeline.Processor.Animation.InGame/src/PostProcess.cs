/*
 * Runs the final per-platform step of the in-game animation chain through XGE: PreProcess creates
 * one PostProcess process per enabled target, reading that platform's Compression output folder
 * and writing a platform-tagged .icd.zip under the processed clip folder. Prebuild keeps each
 * process as it is, Prepare makes one postprocess tool and a task per process on it, and ParseLog
 * fails the step when the parser reports errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Services;
using System.IO;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Base.IO;
using LORVIVIO.Pipeline.Util.Animation;

namespace LORVIVIO.Pipeline.Processor.Animation.InGame
{
    /// <summary>
    /// In-Game Animation Post Processor.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.Default)]
    [Export(typeof(IProcessor))]
    public class PostProcess : BaseAnimationProcessor
    {
        private static readonly String DESCRIPTION = "Post-processor for in-game Animation";
        private static readonly String LOG_CTX = "Animation:PostProcess";
        
        public PostProcess()
            : base(DESCRIPTION)
        {
        }

        /// <summary>
        /// Adds no child processes or sync dependencies: the incoming process is marked Prebuilt
        /// and returned as the only resultant process.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> prebuildResultProcesses = new List<IProcess>();

            process.State = ProcessState.Prebuilt;
            prebuildResultProcesses.Add(process);

            resultantProcesses = prebuildResultProcesses;
            syncDependencies = new List<IContentNode>();

            return (true);
        }

        /// <summary>
        /// Removes nothing and reports success for every process.
        /// </summary>
        public override bool Clean(IEngineParameters param, IProcess process)
        {
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes, out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            List<ITool> prepareTools = new List<ITool>();
            List<ITask> prepareTasks = new List<ITask>();

            ITool tool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.IngamePostprocess, "Animation Postprocess", true);
            // The tool path is expanded through the branch environment first, because every task
            // below is built from this one tool.
            tool.Path = param.Branch.Environment.Subst(tool.Path);
            prepareTools.Add(tool);

            foreach (IProcess process in processes)
            {
                // One task per process, added in the order the processes are given.
                ITask task = XGEUtil.GetPostProcessTask(param.Log, param.Branch.Environment, process, tool);
                prepareTasks.Add(task);
            }

            tools = prepareTools;
            tasks = prepareTasks;

            return (true);
        }

        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            // The step succeeds exactly when the parser leaves errorsParsed false for the
            // collected log lines.
            bool errorsParsed;
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errorsParsed);
            return (!errorsParsed);
        }
    }
} // LORVIVIO.Pipeline.Processor.Animation.InGame namespace
