/*
 * Runs the cutscene cut-file finalise step as a pipeline processor built on distributed tasks.
 * Prebuild leaves each process as it is apart from marking it prebuilt. Prepare first loads the
 * processor parameters, then creates one finalise tool and, for each process, a cache output
 * directory and a task built from the engine parameters, the process, the tool and those loaded
 * parameters. ParseLog maps errors found in the tool output to a false result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// The MEF export as IProcessor lets composition discover this finalise step.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class Finalise : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Finalise Processor";
        /// <summary>
        /// Context label passed to the output parser so errors are reported as coming from this
        /// step.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:Finalise";

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Finalise()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Prebuild Functions

        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> newProcesses = new List<IProcess>();
            // The process is flagged Prebuilt and returned as the sole resultant process, with no
            // sync dependencies.
            process.State = ProcessState.Prebuilt;
            newProcesses.Add(process);
            resultantProcesses = newProcesses;
            syncDependencies = new List<IContentNode>();
            return (true);
        }


        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Must run before the loop, because this.Parameters is passed into every finalise
            // task; if it were moved after the loop, the tasks would receive whatever Parameters
            // held beforehand.
            this.LoadParameters(param);

            List<ITool> newTools = new List<ITool>();
            List<ITask> newTasks = new List<ITask>();

            // Create the tool for the processing
            ITool cutsceneFinaliseTool = 
                XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneFinaliseCutfile, "Cutscene Finalise", true);
            // A single finalise tool is shared by every task built below.
            newTools.Add(cutsceneFinaliseTool);

            foreach (IProcess process in processes)
            {
                XGEUtil.CreateCacheOutputDirectory(process);

                // Unlike most cutscene steps in this group, which pass only the log and
                // environment, the finalise task takes the whole engine parameters plus the loaded
                // processor parameters.
                ITask cutsceneFinaliseTask = XGEUtil.GetCutsceneFinaliseTask(param, process, cutsceneFinaliseTool, this.Parameters);
                newTasks.Add(cutsceneFinaliseTask);
            }

            tools = newTools;
            tasks = newTasks;
            return (true);
        }
        #endregion

        #region Public Log Parser Function
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors = false;
            // Success is the inverse of the errors flag set by the parser.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion
    } // Finalise
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
