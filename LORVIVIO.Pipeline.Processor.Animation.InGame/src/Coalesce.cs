/*
 * Runs the coalesce step of the in-game animation chain through XGE: PreProcess creates one
 * Coalesce process per clip dictionary, reading the ClipDictionaryProcessor output folder and
 * writing the folder the Compression processes read. Prebuild keeps each process as it is, Prepare
 * turns every process into a task on one shared tool, and ParseLog fails the step when the output
 * parser reports errors.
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
    /// In-Game Animation Coalesce Processor.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.Default)]
    [Export(typeof(IProcessor))]
    public class Coalesce : BaseAnimationProcessor
    {
        private static readonly String DESCRIPTION = "Coalesce processor for in-game Animation";
        private static readonly String LOG_CTX = "Animation:Coalesce";
        
        public Coalesce()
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

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes, out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Has to run before the task loop, because the loaded Parameters are passed to every
            // coalesce task.
            LoadParameters(param);

            List<ITool> prepareTools = new List<ITool>();
            List<ITask> prepareTasks = new List<ITask>();

            ITool tool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.Coalesce, "Animation Coalesce", true);
            // The tool path is expanded before any task is built, because every task receives this
            // one tool.
            tool.Path = param.Branch.Environment.Subst(tool.Path);
            prepareTools.Add(tool);

            foreach (IProcess process in processes)
            {
                // The process's cache output folder is created before its task is built.
                XGEUtil.CreateCacheOutputDirectory(process);
                ITask task = XGEUtil.GetCoalesceTask(param.Log, param.Branch.Environment, process, tool, this.Parameters);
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
