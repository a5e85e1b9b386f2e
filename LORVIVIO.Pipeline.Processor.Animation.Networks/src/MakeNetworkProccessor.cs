/*
 * Turns one .ivmf input file into one .mrt output file by running an external make-network tool
 * through XGE. Prebuild first checks that the process has exactly one File input and one File
 * output, calls LoadParameters, and marks the process Prepared. Prepare then reads the
 * "MakeNetworkExe" entry from base.Parameters and builds a single remote-capable tool. It adds one
 * XGE task per process and stores each task and its name back on the process's Parameters.
 * Prebuild is therefore expected to run on a process before Prepare handles it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Command;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Processor.Animation.Networks.Resources;

namespace LORVIVIO.Pipeline.Processor.Animation.Networks
{
    /// <summary>
    /// Network Make Processor.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    public class MakeNetworkProccessor : BaseAnimationProcessor
    {
        #region Constants

        /// <summary>
        /// Passed to the base constructor as this processor's description.
        /// </summary>
        private static readonly string DESCRIPTION = "Network processor for creating a .mrt file from a .ivmf";
        /// <summary>
        /// Context tag attached to every error this class logs.
        /// </summary>
        private static readonly string LOG_CTX = "Animation:MakeNetworkProccessor";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public MakeNetworkProccessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region Controller Methods

        /// <summary>
        /// Prepare the processes for processing.
        /// This sets the full process dependencies and state.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            // Because || short-circuits, the type check runs only after the count check has
            // confirmed exactly one input, so ValidateInputType never sees an empty input list.
            if (!ValidateInputCount(param, process) ||
                !ValidateInputType(param, process))
            {
                // Out parameters must be assigned on every path, so a failed validation hands back
                // empty collections together with false.
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return false;
            }

            if (!ValidateOutputCount(param, process) ||
                !ValidateOutputType(param, process))
            {
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return false;
            }

            // The process passes through unchanged as its own single resultant process, with no
            // sync dependencies, and is marked Prepared.
            this.LoadParameters(param);
            syncDependencies = new List<IContentNode>();
            resultantProcesses = Enumerable.Repeat(process, 1);
            process.State = ProcessState.Prepared;
            return (true);
        }

        /// <summary>
        /// Convert the input process/content into XGE options.
        /// </summary>
        public override bool Prepare(IEngineParameters param, 
            IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // The lists are created outside the try block so that anything built before an
            // exception is still returned.
            List<ITool> outputTools = new List<ITool>();
            List<ITask> outputTasks = new List<ITask>();
            try
            {
                object exeParam;
                // If the executable parameter is missing, an error is logged and the method
                // returns false with empty tools and tasks, before any process is touched.
                if (!base.Parameters.TryGetValue("MakeNetworkExe", out exeParam))
                {
                    param.Log.ErrorCtx(LOG_CTX, StringTable.MissingExeParameter);
                    tools = new List<ITool>();
                    tasks = new List<ITask>();
                    return false;
                }
                // Subst expands environment tokens in the configured executable path.
                string exe = param.Branch.Environment.Subst(exeParam.ToString());

                // One tool instance is shared by every task created below, and AllowRemote lets
                // XGE run those tasks on other machines.
                Tool makeNetworkTool = new Tool(StringTable.ToolName, exe, string.Empty);
                makeNetworkTool.AllowRemote = true;
                outputTools.Add(makeNetworkTool);

                // The caption comes from the input file name without its extension, and the
                // internal name is that caption with spaces turned into underscores. For example,
                // a caption "Make walk net" becomes the internal name "Make_walk_net".
                foreach (IProcess proc in processes)
                {
                    string inputFilename = ((Content.File)proc.Inputs.First()).AbsolutePath;
                    string inputFilenameWithoutExt = Path.GetFileNameWithoutExtension(inputFilename);
                    string taskCaption = String.Format(StringTable.TaskName, inputFilenameWithoutExt);
                    string taskInternalName = taskCaption.Replace(' ', '_');
                    TaskJob makeNetworkTask = new TaskJob(taskInternalName);
                    makeNetworkTask.Caption = taskCaption;
                    makeNetworkTask.Tool = makeNetworkTool;

                    // The task name and the task object are stored on the process itself so that
                    // later pipeline stages can find the XGE task built for it.
                    proc.Parameters.Add(Constants.ProcessXGE_TaskName, taskInternalName);
                    proc.Parameters.Add(Constants.ProcessXGE_Task, makeNetworkTask);

                    // These casts and First() calls rely on Prebuild having checked for exactly
                    // one File output and one File input. If that check did not happen, they throw
                    // and the catch below handles it.
                    string outputFilename = ((Content.File)proc.Outputs.First()).AbsolutePath;

                    // The command-line arguments come from StringTable.Args formatted with the
                    // input path first and the output path second.
                    makeNetworkTask.Parameters = String.Format(StringTable.Args, inputFilename, outputFilename);

                    outputTasks.Add(makeNetworkTask);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. Execution then falls through to return
                // true with whatever tools and tasks were built before the failure.
                param.Log.ToolException(ex, StringTable.ExceptionPrepare);
            }

            tools = outputTools;
            tasks = outputTasks;
            return (true);
        }


        #endregion // Controller Methods

        #region Private Methods

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateInputCount(IEngineParameters param, IProcess process)
        {
            // Exactly one input is required. Two inputs, for example, log InvalidInputCount
            // formatted with 2 and return false.
            int inputCount = process.Inputs.Count();
            if (inputCount == 1)
                return (true);

            String message = String.Format(StringTable.InvalidInputCount, inputCount);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateInputType(IEngineParameters param, IProcess process)
        {
            // The as-cast yields null for any node that is not a Content.File, and the logged
            // message names the node's actual runtime type.
            IContentNode input = process.Inputs.FirstOrDefault();
            Content.File inputFile = (input as Content.File);
            if (null != inputFile)
                return (true);

            String message = String.Format(StringTable.InvalidInputType, input.GetType().Name);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateOutputCount(IEngineParameters param, IProcess process)
        {
            // Exactly one output is required, otherwise the actual count is logged.
            int outputCount = process.Outputs.Count();
            if (outputCount == 1)
                return (true);

            String message = String.Format(StringTable.InvalidOutputCount, outputCount);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateOutputType(IEngineParameters param, IProcess process)
        {
            // Reached only after the count check, so output is non-null here, and any node that is
            // not a File fails with its type name logged.
            IContentNode output = process.Outputs.FirstOrDefault();
            Content.File outputFile = (output as Content.File);
            if (null != outputFile)
                return (true);

            String message = String.Format(StringTable.InvalidOutputType, output.GetType().Name);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        #endregion // Private Methods
    }
}
