/*
 * Registers the cutscene light merge step as a pipeline processor that runs on distributed tasks.
 * Prebuild passes each process through as the only resultant process, marked prebuilt. Prepare
 * loads the processor parameters, builds one light merge tool, and resets that tool's path to the
 * value the branch environment's Subst returns for it. It then creates each process's cache output
 * directory and a task that receives the tool and the loaded parameters. ParseLog maps errors
 * found in the tool output to a false result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// The MEF export under IProcessor lets composition find this light merge processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class MergeLights : BaseAnimationProcessor
    {
        #region Constants

        private static readonly string DESCRIPTION = "Merge Lights Processor";
        /// <summary>
        /// Context label given to the parser for this step's messages.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:MergeLights";
        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MergeLights()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region Public Prebuild Functions
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> newProcesses = new List<IProcess>();
            // Sets the state to Prebuilt and returns the process alone, with an empty dependency
            // list and a true result.
            process.State = ProcessState.Prebuilt;
            newProcesses.Add(process);
            resultantProcesses = newProcesses;
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes, 
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Loaded before the loop, because each light merge task is given this.Parameters.
            this.LoadParameters(param);

            List<ITool> newTools = new List<ITool>();
            List<ITask> newTasks = new List<ITask>();

            // Create the tool for the processing
            ITool cutsceneMergeLightsTool = XGEFactory.GetAnimationProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.AnimationToolType.CutsceneMergeLights, "Cutscene Merge Lights", true);
            // The path is passed through the branch environment's Subst before the tool is added,
            // so the tool in tools and every task that uses it see the substituted path; in this
            // group of processors, only this step does so.
            cutsceneMergeLightsTool.Path = param.Branch.Environment.Subst(cutsceneMergeLightsTool.Path);
            newTools.Add(cutsceneMergeLightsTool);

            foreach (IProcess process in processes)
            {
                // Creates the output directory before the task for this process is built.
                XGEUtil.CreateCacheOutputDirectory(process);

                ITask cutsceneMergeLightsTask = XGEUtil.GetCutsceneLightMergeTask(param.Log, param.Branch.Environment,
                    process, cutsceneMergeLightsTool, this.Parameters);
                newTasks.Add(cutsceneMergeLightsTask);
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
            // The out flag from the parser decides the result: any reported error makes the method
            // return false.
            XGEUtil.ParseCutsceneProcessorToolOutput(param.Log, taskLogData, LOG_CTX, out errors);
            return (!errors);
        }
        #endregion
    } // MergeLights
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene
