using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Animation.Common
{
    /// <summary>
    /// Processor that prepares a clip dictionary zip into the clip folder the coalesce step reads (the clip dictionary program).
    /// </summary>
    [ProcessorFlags(ProcessorFlags.Default)]
    [Export(typeof(IProcessor))]
    public class ClipDictionaryProcessor : BaseAnimationProcessor
    {
        #region Constants
        private static readonly String DESCRIPTION = "Clip dictionary processor for Animation";
        private static readonly String LOG_CTX = "Animation:ClipDictionary";
        #endregion // Constants

        #region Constructor
        public ClipDictionaryProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region IProcessor Interface Methods
        /// <summary>
        /// A process with one output folder is marked Prebuilt and handed back. One with more (a
        /// concatenation's extraction: the scene's folder, then the folder of the part the
        /// concatenation reads) is replaced by one process a folder, each preparing the dictionary
        /// into its folder.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            syncDependencies = new List<IContentNode>();
            resultantProcesses = PrebuildEachFolder(process, process.Outputs.OfType<Directory>().Cast<IContentNode>().ToList());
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
                XGEFactory.AnimationToolType.ClipDictionaryProcess, "Animation Clip Dictionary", true);
            tool.Path = param.Branch.Environment.Subst(tool.Path);

            List<ITask> prepareTasks = new List<ITask>();
            foreach (IProcess process in processes)
            {
                XGEUtil.CreateCacheOutputDirectory(process);
                prepareTasks.Add(XGEUtil.GetClipDictionaryTask(param.Log, param.Branch.Environment, process, tool, this.Parameters));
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
