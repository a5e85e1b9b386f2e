using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using Content = LORVIVIO.Pipeline.Content;
using XGE = LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// Exported through MEF as an IProcessor so the pipeline can discover it, with no processor
    /// flags set. Each cutscene process becomes one slice dice task.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class SliceDice : BaseAnimationProcessor
    {
        #region Constants
        private static readonly String DESCRIPTION = "Slice Dice Processor";
        private static readonly String LOG_CTX = "Cutscene:SliceDice";
        #endregion // Constants

        #region Constructor
        public SliceDice()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region Methods
        #region LORVIVIO.Pipeline.Core.IProcessor Methods
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> rps = new List<IProcess>();

            // The process is marked Prebuilt and handed back as its own result, so it waits for
            // Prepare instead of the regular compile step.
            process.State = ProcessState.Prebuilt;
            // This blocks processing - so that the regular compile step doesn't run. The rebuilt
            // scene fills its folder and its shots' folders; the folder of the scene's own cut file
            // (a concatenation's part "data") is filled by a process of its own.
            rps.AddRange(PrebuildEachFolder(process, process.Outputs.OfType<Content.Directory>().Where((folder, i) => 0 == i ||
                String.Equals(Path.GetFileName(folder.AbsolutePath), "data", StringComparison.OrdinalIgnoreCase)).Cast<IContentNode>().ToList()));
            resultantProcesses = rps;
            // Nothing needs syncing before this step runs, so an empty list is returned rather
            // than null.
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        public override bool Prepare(
            IEngineParameters param,
            IEnumerable<IProcess> processes,
            out IEnumerable<XGE.ITool> tools,
            out IEnumerable<XGE.ITask> tasks)
        {
            List<XGE.ITool> xgTools = new List<XGE.ITool>();
            List<XGE.ITask> xgTasks = new List<XGE.ITask>();
            
            // A single tool is shared by every task created below, and it is always added even
            // when there are no processes.
            XGE.ITool xgTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.CutsceneSliceDice, "Cutscene Slice Dice", true);
            xgTools.Add(xgTool);

            foreach (IProcess p in processes)
            {
                XGE.ITask task = XGEUtil.GetCutsceneSliceTask(param.Log, param.Branch.Environment, p, xgTool);
                xgTasks.Add(task);
            }

            tools = xgTools;
            tasks = xgTasks;

            return (true);
        }

        /// <summary>
        /// This will parse the slice dice tool output for any errors that where reported
        /// </summary>
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            // Only whether an error was reported matters here; the parser writes its messages to
            // the log under LOG_CTX.
            bool errorReported;
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errorReported);

            return (!errorReported);
        }
        #endregion // LORVIVIO.Pipeline.Core.IProcessor Methods
        #endregion // Methods
    } // SliceDice
}
