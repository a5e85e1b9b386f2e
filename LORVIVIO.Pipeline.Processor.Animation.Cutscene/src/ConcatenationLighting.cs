/*
 * Exposes the cutscene concatenation-lighting step as a pipeline processor that hands its work to
 * distributed tasks. Prebuild passes each process through as a single prebuilt process. Prepare
 * creates one lighting concatenation tool, makes each process's cache output directory, and builds
 * one task per process on that tool. After the tasks run, ParseLog scans their output under this
 * step's log tag and turns any reported errors into a false result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// Exported through MEF as an IProcessor, so composition can locate it alongside the other
    /// cutscene processors.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class ConcatenationLighting : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Concatenation Lighting Processor";
        /// <summary>
        /// Log tag under which the tool output parser reports this step's messages.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:ConcatenationLighting";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConcatenationLighting()
            : base(DESCRIPTION)
        {
        }

        #endregion

        #region Public Prebuild Functions

        /// <summary>
        /// No splitting and no dependency gathering: one process goes in, the same process comes
        /// out marked Prebuilt, and the call returns true every time.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> newProcesses = new List<IProcess>();
            process.State = ProcessState.Prebuilt;
            newProcesses.Add(process);
            resultantProcesses = newProcesses;
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            List<ITool> newTools = new List<ITool>();
            List<ITask> newTasks = new List<ITask>();

            // Create the tool for the processing
            ITool cutsceneConcatenateLightingTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneConcatenationLighting, "Cutscene Concatenation Lighting", true);
            // The tool is added once, before any task, so tools holds exactly one entry whatever
            // the number of processes, including none.
            newTools.Add(cutsceneConcatenateLightingTool);

            foreach (IProcess process in processes)
            {
                // Creates the directory before the task for this process is built, so the task is
                // described against an output location that already exists.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask task = XGEUtil.GetCutsceneConcatenationLightingTask(param.Log, param.Branch.Environment,
                    process, cutsceneConcatenateLightingTool);
                newTasks.Add(task);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }

        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // The errors flag comes back from the parser; a false return signals that the lighting
            // concatenation output contained errors.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion
    } // ConcatenationLighting
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
