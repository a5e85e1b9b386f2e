/*
 * Turns dictionary metadata processes of the in-game animation pipeline into distributed XGE
 * tasks. Prebuild passes each process through unchanged, Prepare builds one metadata tool for the
 * whole batch and one task per process on it, and ParseLog fails the step when the shared output
 * parser reports errors. Unlike Coalesce, Prepare loads no processor parameters and creates no
 * cache folders before it builds tasks.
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
    /// In-Game Animation Dictionary Metadata Processor.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.Default)]
    [Export(typeof(IProcessor))]
    public class DictionaryMetadata : BaseAnimationProcessor
    {
        private static readonly String DESCRIPTION = "Dictionary Build for in-game Animation";
        private static readonly String LOG_CTX = "Animation:DictionaryBuild";
        
        public DictionaryMetadata()
            : base(DESCRIPTION)
        {
        }

        /// <summary>
        /// Produces no child processes or sync dependencies: the incoming process is marked
        /// Prebuilt and returned as the only resultant process.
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

            ITool tool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.DictionaryMetadata, "Animation Dictionary Metadata", true);
            // The tool path is expanded through the branch environment first, because every task
            // below is built from this one tool.
            tool.Path = param.Branch.Environment.Subst(tool.Path);
            prepareTools.Add(tool);

            foreach (IProcess process in processes)
            {
                // One task per process; an empty batch still yields the tool with no tasks.
                ITask task = XGEUtil.GetDictionaryMetadataTask(param.Log, param.Branch.Environment, process, tool);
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
