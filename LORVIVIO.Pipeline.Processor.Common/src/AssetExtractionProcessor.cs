/*
 * Registers a preprocessor that passes each process through prebuild and then gives every process
 * an asset extraction task. Prebuild hands back the same process object as its only resultant
 * process, with no sync dependencies. Prepare builds one extraction tool, resolves its path
 * through the branch environment, and creates one task per process, all sharing that single tool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Common
{
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Preprocessor | ProcessorFlags.PrebuildChildrenlater)]
    public class AssetExtractionProcessor : ProcessorBase
    {
        #region Constants
        private static readonly string DESCRIPTION = "Extraction Processor";
        private static readonly string LOG_CTX = "Common:Extract";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AssetExtractionProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        override public bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> outProcesses = new List<IProcess>();
            // The incoming process is set to Prepared and returned itself, rather than being
            // marked Complete and replaced by new processes as the pack and pre-processors in this
            // module do.
            process.State = ProcessState.Prepared;
            outProcesses.Add(process);
            
            resultantProcesses = outProcesses;
            syncDependencies = new List<IContentNode>();
            return true;
        }

        override public bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            List<ITool> outTools = new List<ITool>();
            List<ITask> outTasks = new List<ITask>();

            // Extraction Tool.
            ITool extractTool = XGEFactory.GetProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.CommonToolType.AssetExtract, "Asset Extraction", true);
            // The path is substituted once, before the task loop, so every task built from
            // extractTool sees the expanded path rather than the raw configured one.
            extractTool.Path = param.Branch.Environment.Subst(extractTool.Path);
            outTools.Add(extractTool);

            // Build any extraction tasks required.
            foreach (IProcess process in processes)
            {
                // Each process gets exactly one task; an empty process list yields the lone tool
                // and an empty task list, still returning true.
                ITask task = XGEUtil.GetExtractTask(param.Log, param.Branch.Environment, process, extractTool);
                outTasks.Add(task);
            }
            tools = outTools;
            tasks = outTasks;
            return (true);
        }
        #endregion // Controller Methods
    }
} // LORVIVIO.Pipeline.Processor.Common namespace
