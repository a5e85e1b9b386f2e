/*
 * Turns asset-processing pipeline processes into batched Incredibuild XGE tasks that run an
 * external AssetProcessor tool. Prebuild checks each process's inputs, its single File output and
 * its operations parameter, then hands the same process back for the engine to build. Prepare
 * walks the processes in order and converts each one's operation dictionary from content nodes to
 * URIs. It gathers the resulting configs into packets, and each packet is saved as a numbered XML
 * file in the config cache directory and becomes one TaskJob whose command line points at that
 * file. Each process is tagged with the name and object of the task that carries it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Interop.Incredibuild.XGE;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Pipeline.Processor.Common
{
    /// <summary>
    /// Exported through MEF as an IProcessor, so the processor collection can discover it by that
    /// contract.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public sealed class AssetProcessor : ProcessorBase
    {
        #region Constants
        private const String DESCRIPTION = "AssetProcessor Processor";
        private const string LoggingContext = "AssetProcessor config cooker";
        private const string AssetProcessorConfigPrefix = "asset_processor_config";

        // Process Parameters
        private const String ConfigCacheDirectory = "Config Cache Directory";

        #endregion

        // by default, one protocol packet should contain up to 10Mo.
        private const long DefaultPacketSize = 1024 * 1024 * 10;
        /// <summary>
        /// Defaults for the "XGE Packet Size" and "XGE File Limit" parameters read in Prepare; the
        /// packet size above works out to 1024 * 1024 * 10 = 10,485,760.
        /// </summary>
        private const int DefaultNumberInputs = 20;
        #region Constructor(s)

        public AssetProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region ProcessorBase Interface
        /// <summary>
        /// Checks that the process has at least one File input, exactly one File output and a non-empty
        /// operations dictionary. Every error is logged before returning, instead of stopping at
        /// the first one.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
                                      IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
                                      out IEnumerable<IProcess> resultantProcesses)
        {
            var success = true;

            // Basic validation
            if (!process.Inputs.Any(i => i is File))
            {
                param.Log.ErrorCtx(LoggingContext, "AssetProcessor requires at least one input");
                success = false;
            }

            // A process with no outputs passes this check but then fails the File-output check
            // below.
            if (process.Outputs.Count() > 1)
            {
                param.Log.ErrorCtx(LoggingContext, "AssetProcessor does not support multiple outputs.");
                success = false;
            }

            if (!process.Outputs.Any(o => o is File))
            {
                param.Log.ErrorCtx(LoggingContext, "AssetProcessor requires a File output.");
                success = false;
            }

            object operationsRaw;
            if (!process.Parameters.TryGetValue(Constants.AssetProcessor_Operations, out operationsRaw))
            {
                param.Log.ErrorCtx(LoggingContext, "AssetProcessorOperations parameter not found in process parameters. Have you forgotten to pass that as a parameter?");
                success = false;
            }
            else
            {
                // The 'as' cast yields null for a value of any other type, including a dictionary
                // with other key or value types, so that case is logged below instead of throwing.
                var operations = operationsRaw as Dictionary<Operation, IEnumerable<IContentNode>>;
                if (operations == null)
                {
                    param.Log.ErrorCtx(LoggingContext, "AssetProcessorOperations parameter is not of the right type. 'Dictionary<Operation, IEnumerable<Uri>>' expected, {0} found.", operationsRaw.GetType());
                    success = false;
                }
                else if (operations.Count == 0)
                {
                    param.Log.ErrorCtx(LoggingContext, "AssetProcessorOperations parameter does not contain any actual operation. At least one is expected.");
                    success = false;
                }
            }
            
            syncDependencies = new IContentNode[] { };

            // The process is passed through unchanged and marked Prepared whether or not
            // validation succeeded; only the return value carries the failure.
            process.State = ProcessState.Prepared;
            resultantProcesses = new IProcess[] { process };
            return (success);
        }

        public override bool Prepare(IEngineParameters param,
                             IEnumerable<IProcess> processes,
                             out IEnumerable<ITool> tools,
                             out IEnumerable<ITask> tasks)
        {
            // Loads the configured parameters so the GetParameter calls below see them; remote XGE
            // execution defaults to allowed.
            LoadParameters(param);
            var remote = GetXGEAllowRemote(param, true);

            // Register as an XGE tool.
            var assetProcessorExe = XGEFactory.GetAssetProcessorTool(param.Log, param.Branch.Project.Config, "AssetProcessor", remote);

            var xgeTasks = new List<ITask>();
            var packetSize = GetParameter<long>("XGE Packet Size", DefaultPacketSize);
            var maxFilesCount = GetParameter<int>("XGE File Limit", DefaultNumberInputs);
            // Environment substitution is applied to the configured path; a missing parameter
            // falls back to an empty string, which aborts Prepare before any task is built.
            var directory = param.Branch.Environment.Subst(GetParameter<String>(ConfigCacheDirectory, ""));

            if (String.IsNullOrEmpty(directory))
            {
                param.Log.ToolErrorCtx(LoggingContext, "An error occurred while retrieving the Config Cache Directory. Aborting.");
                tools = new ITool[] { };
                tasks = new ITask[] { };
                return false;
            }

            // Created up front because every packet's XML config is written into this directory.
            if (false == System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);

            int taskNumber = 1;
            List<AssetProcessorConfig> configs = new List<AssetProcessorConfig>();
            
            long currentPacketSize = 0;
            int fileCount = 0;

            // Task numbers are zero-padded to three digits, so task 1 is named "AssetProcessor
            // 001" and writes "asset_processor_config_001.xml"; past 999 the number just grows
            // wider.
            const int padWidth = 3;
            String taskName = String.Format("AssetProcessor {0}", taskNumber.ToString("D" + padWidth));
            TaskJob currentTask = new TaskJob(taskName);

            foreach (var process in processes)
            {
                // A process without a File output has been reported by Prebuild, which the engine
                // still hands on for building; it is left out here.
                if (!process.Outputs.OfType<File>().Any())
                    continue;

                // The limits are tested before the current process is added, against the totals of
                // processes already in the packet. With the default limit of 20 and eight inputs
                // per process, the packet holds 24 files after three processes, and only the
                // fourth process opens task 002.
                if ((currentPacketSize > packetSize) || (fileCount > maxFilesCount))
                {
                    String xmlFilename = String.Format("{0}_{1}.xml", AssetProcessorConfigPrefix, taskNumber.ToString("D" + padWidth));
                    String xmlConfigFilepath = Path.Combine(directory, xmlFilename);
                    AssetProcessorConfig.Save(xmlConfigFilepath, configs);

                    currentTask.Caption = taskName;
                    currentTask.Tool = assetProcessorExe;
                    currentTask.Parameters = String.Format("-config {0}", xmlConfigFilepath);
                    xgeTasks.Add(currentTask);

                    // Reset
                    configs = new List<AssetProcessorConfig>();
                    // A new list is needed because the saved configs belong to the task just
                    // queued; the counters restart for the next packet.
                    currentPacketSize = 0;
                    fileCount = 0;
                    ++taskNumber;

                    taskName = String.Format("AssetProcessor {0}", taskNumber.ToString("D" + padWidth));
                    currentTask = new TaskJob(taskName);
                }
                // The cast relies on the dictionary type that Prebuild checked for.
                var operations = process.Parameters[Constants.AssetProcessor_Operations] as Dictionary<Operation, IEnumerable<IContentNode>>;
                var translatedOperations = TranslateParamToOperationDictionary(operations);
                var inputs = process.Inputs.OfType<File>().ToList();
                // Only File inputs become URIs; the Select is lazy, so its Uri objects are built
                // whenever the sequence is enumerated.
                var inputUris = inputs.Select(i => new Uri(i.AbsolutePath, UriKind.Absolute));
                // This takes the first File output; processes without one were left out above.
                var outputUri = new Uri(process.Outputs.OfType<File>().First().AbsolutePath, UriKind.Absolute);
                List<AssetProcessorTask> tasksForProcess = translatedOperations.Select(op => new AssetProcessorTask(op.Key, op.Value)).ToList();

                AssetProcessorConfig config = new AssetProcessorConfig(tasksForProcess, inputUris, outputUri, param.Log);
                configs.Add(config);

                // Packet size sums the inputs' GetSize values; the output is not counted.
                currentPacketSize += inputs.Sum(i => i.GetSize());
                fileCount += inputs.Count;

                // Each process records the task that carries it: the name with spaces replaced by
                // underscores, e.g. "AssetProcessor_001", and the TaskJob object itself, which may
                // still gain more processes before it is queued.
                process.SetParameter(Constants.ProcessXGE_TaskName, taskName.Replace(" ", "_"));
                process.SetParameter(Constants.ProcessXGE_Task, currentTask);
            }

            // Flushes the last, partly filled packet. When no process had a File output, nothing
            // is saved and no task is queued, yet the tool is still returned.
            if (configs.Count > 0)
            {
                String xmlFilename = String.Format("{0}_{1}.xml", AssetProcessorConfigPrefix, taskNumber.ToString("D" + padWidth));
                String xmlConfigFilepath = Path.Combine(directory, xmlFilename);
                AssetProcessorConfig.Save(xmlConfigFilepath, configs);

                currentTask.Caption = taskName;
                currentTask.Tool = assetProcessorExe;
                currentTask.Parameters = String.Format("-config {0}", xmlConfigFilepath);
                xgeTasks.Add(currentTask);
            }

            tools = new ITool[] { assetProcessorExe };
            tasks = xgeTasks;

            // Returns true even when no task was built.
            return true;
        }
        #endregion // ProcessorBase Interface
        
        #region Private Methods

        /// <summary>
        /// Translates the json style operation parameter (used within pipeline processes) to a more manageable dictionary.   
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static Dictionary<Operation, IEnumerable<Uri>> TranslateParamToOperationDictionary(Dictionary<Operation, IEnumerable<IContentNode>> source)
        {
            // The result has one entry per source operation, with the keys copied as they are.
            var translatedOperations = new Dictionary<Operation, IEnumerable<Uri>>(source.Count);
            foreach (var keyValuePair in source)
            {
                var key = keyValuePair.Key;
                var paramOperands = keyValuePair.Value;

                // Each operand node is cast to File, so any other node type throws
                // InvalidCastException; each path becomes a Uri that may be relative or absolute.
                var constructedOperands =  paramOperands.Select(node => new Uri(((File)node).AbsolutePath, UriKind.RelativeOrAbsolute)).ToList();
                translatedOperations.Add(key, constructedOperands);
            }
            return translatedOperations;
        }

        #endregion // Private Methods
    }
}
