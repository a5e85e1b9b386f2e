/*
 * Sets up cutscene section builds to run as distributed tasks, and is discoverable as an
 * IProcessor through MEF composition. Prebuild marks each incoming process Prebuilt and hands it
 * back as its own result, with no sync dependencies. Prepare builds one shared cutscene-section
 * tool and one task per process, using parameters loaded from the engine parameters. ParseLog
 * scans the tool's output for reported errors and turns them into a pass or fail result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Platform;
using XGE = LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class Section : BaseAnimationProcessor
    {
        #region Constants
        private static readonly String DESCRIPTION = "Section Processor";
        private static readonly String LOG_CTX = "Cutscene:Section";
        #endregion // Constants
        #region Constructor
        public Section()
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

            process.State = ProcessState.Prebuilt;
            // This blocks processing - so that the regular compile step doesn't run
            rps.Add(process);
            resultantProcesses = rps;
            // An empty list rather than null, so callers can enumerate the sync dependencies
            // without a null check.
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        public override bool Prepare(
            IEngineParameters param,
            IEnumerable<IProcess> processes,
            out IEnumerable<XGE.ITool> tools,
            out IEnumerable<XGE.ITask> tasks)
        {
            // This must run before the loop, because each task is built from this.Parameters.
            this.LoadParameters(param);

            List<XGE.ITool> xgTools = new List<XGE.ITool>();
            List<XGE.ITask> xgTasks = new List<XGE.ITask>();
            
            // One tool is shared by every task created below, however many processes are passed
            // in.
            XGE.ITool xgTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config, XGEFactory.AnimationToolType.CutsceneSection, "Cutscene Section", true);
            xgTool.SingleInstancePerAgent = true;
            xgTools.Add(xgTool);

            foreach (IProcess p in processes)
            {
                // Creates the process's cache output directory before its task is built, so that
                // location exists when the task runs.
                XGEUtil.CreateCacheOutputDirectory(p);
                XGE.ITask task = XGEUtil.GetCutsceneSectionTask(param.Log, param.Branch, p, xgTool, this.Parameters);
                xgTasks.Add(task);
            }

            tools = xgTools;
            tasks = xgTasks;

            return (true);
        }

        /// <summary>
        /// This will parse the section processor tool output for any errors that where reported
        /// </summary>
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errorReported;
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errorReported);

            // Succeeds only when the parser reported no error; any errors found go to param.Log
            // under the "Cutscene:Section" context.
            return (!errorReported);
        }
        #endregion // LORVIVIO.Pipeline.Core.IProcessor Methods
        #endregion // Methods
    } // Section
}
