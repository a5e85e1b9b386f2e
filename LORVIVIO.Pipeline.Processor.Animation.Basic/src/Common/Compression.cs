using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Animation.Common
{
    /// <summary>
    /// Processor that compresses a clip folder with a platform's compression settings (the compression program).
    /// </summary>
    [ProcessorFlags(ProcessorFlags.Default)]
    [Export(typeof(IProcessor))]
    public class Compression : BaseAnimationProcessor
    {
        #region Constants
        private static readonly String DESCRIPTION = "Compression processor for Animation";
        private static readonly String LOG_CTX = "Animation:Compression";
        #endregion // Constants

        #region Constructor
        public Compression()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region IProcessor Interface Methods
        /// <summary>
        /// Nothing to expand: the process is marked Prebuilt and handed back.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            process.State = ProcessState.Prebuilt;
            resultantProcesses = new List<IProcess>() { process };
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        /// <summary>
        /// One tool for the batch and one XGE task a process, its output folder made first.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            LoadParameters(param);
            ITool tool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.Compress, "Animation Compression", true);
            tool.Path = param.Branch.Environment.Subst(tool.Path);

            List<ITask> prepareTasks = new List<ITask>();
            foreach (IProcess process in processes)
            {
                XGEUtil.CreateCacheOutputDirectory(process);
                prepareTasks.Add(XGEUtil.GetCompressionTask(param.Log, param.Branch.Environment, process, tool, this.Parameters));
            }
            tools = new List<ITool>() { tool };
            tasks = prepareTasks;
            return (true);
        }

        /// <summary>
        /// Success when the program's output holds no error line.
        /// </summary>
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors;
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion // IProcessor Interface Methods
    }
} // LORVIVIO.Pipeline.Processor.Animation.Common namespace
