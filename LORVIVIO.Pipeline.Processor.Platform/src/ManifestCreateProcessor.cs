/*
 * Turns each incoming process into one build-farm task that creates an RPF manifest. Prebuild
 * marks each process ready and passes it through unchanged. Prepare then builds one task job per
 * process, all sharing a single tool and one task group. For each process it reads optional
 * parameters naming map export and bounds addition files, writes an instance placement listing XML
 * and an asset bindings XML to disk, and builds the task's command-line arguments pointing at
 * those files. It also stores the task name and job back into the process parameters, and ParseLog
 * later reads the task's console output for errors.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Linq;

using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Pipeline.Services.Platform.Manifest;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Processor.Platform
{
    /// <summary>
    /// RPF Manifest Creation Processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class ManifestCreateProcessor : ProcessorBase
    {
        #region Static Variables
        /// <summary>
        /// Passed to the base constructor as this processor's description.
        /// </summary>
        private static readonly String DESCRIPTION = "Manifest Creation Processor";
        /// <summary>
        /// Context tag used by every log call here and by ParseLog when parsing task output.
        /// </summary>
        private static readonly String LOG_CTX = "RPF Manifest";
        #endregion // Static Variables

        #region Constructor(s)
        public ManifestCreateProcessor()
            : base(ManifestCreateProcessor.DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods
        /// <summary>
        /// Initialise the RPF Manifest creation and populated map 
        /// data processing; adding these to the process collection
        /// directly.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param, 
            IProcess process, IProcessorCollection processors, 
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            // Prebuild adds only the incoming process, so the resultant set is exactly one
            // process.
            ICollection<IProcess> processes = new List<IProcess>();

            // We are the process.
            process.State = ProcessState.Ready;
            processes.Add(process);

            // No content nodes need syncing before this processor runs, and Prebuild returns true
            // on every path.
            syncDependencies = new List<IContentNode>();
            resultantProcesses = processes;
            return (true);
        }

        /// <summary>
        /// Generate XGE data for each RPF process; this also 
        /// writes the Asset Bindings and Instance Placement data.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="inputDependencies"></param>
        /// <param name="tools"></param>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public override bool Prepare(IEngineParameters param, 
            IEnumerable<IProcess> processes, 
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            bool result = true;
            ICollection<ITool> toolsColl = new List<ITool>();
            ICollection<ITask> tasksColl = new List<ITask>();

            // Check to see if we should enable 'allow remote'.
            bool allowRemote = GetXGEAllowRemote(param, false);
            // One tool instance is created per Prepare call and assigned to every task job built
            // in the loop below.
            ITool xgeTool = XGEFactory.GetRpfTool(param.Log, param.Branch.Project.Config,
                "RPF Manifest Create", XGEFactory.RpfToolType.RpfManifest, allowRemote);
            toolsColl.Add(xgeTool);

            // A single group holds every job and is added to the task list after the loop, so an
            // empty process list still yields one empty group.
            ITaskJobGroup xgeTaskJobGroup = new TaskGroup("RPF Manifest");
            // The counter makes task names unique within one Prepare call, e.g. "RPF Manifest 0",
            // then "RPF Manifest 1".
            int i=0;
            foreach (IProcess process in processes)
            {
                // Output RPF filename in the process.
                String outputFilename = 
                    ((Content.File)process.Outputs.First()).AbsolutePath;

                // Generate XGE task for RPF.
                String taskName = String.Format("RPF Manifest {0}", i++);
                ITaskJob taskJob = new TaskJob(taskName);

                // Global Map Additions
                String mapExportAdditionsFilename = String.Empty;
                // This parameter is optional. A value that is not a String only logs a warning and
                // leaves the filename empty, so no -map argument is emitted.
                if (process.Parameters.ContainsKey(Constants.ManifestProcess_MapExportAdditions))
                {
                    if (!(process.Parameters[Constants.ManifestProcess_MapExportAdditions] is String))
                    {
                        param.Log.WarningCtx(ManifestCreateProcessor.LOG_CTX,
                            "Map export additions specified as non-String filename!  Internal warning.");
                    }
                    else
                    {
                        mapExportAdditionsFilename = (String)process.Parameters[Constants.ManifestProcess_MapExportAdditions];
                    }
                }

                // Bounds Processor Additions
                String boundsProcessorFilename = String.Empty;
                // This is handled the same way as the map additions. A missing or non-String value
                // means no -bounds argument.
                if (process.Parameters.ContainsKey(Constants.ManifestProcess_BoundsProcessorAdditions))
                {
                    if (!(process.Parameters[Constants.ManifestProcess_BoundsProcessorAdditions] is String))
                    {
                        param.Log.WarningCtx(ManifestCreateProcessor.LOG_CTX,
                            "Bounds processor additions specified as non-String filename!  Internal warning.");
                    }
                    else
                    {
                        boundsProcessorFilename = (String)process.Parameters[Constants.ManifestProcess_BoundsProcessorAdditions];
                    }
                }

                // Instance Placement 
                IList<String> additionalInstanceFileNames = new List<String>();
                // This stays empty unless the instance placement parameter exists. Together with
                // the list count, it decides whether -instancePlacement is emitted.
                String instancePlacementDataFileName = "";
                if (process.Parameters.ContainsKey(Constants.ManifestProcess_InstancePlacementProcessorAdditions))
                {
                    // The listing is written into the first input's path, which the cast requires
                    // to be a Content.Directory; any other node type makes the cast throw.
                    String tempDirectoryName = ((Content.Directory)process.Inputs.First()).AbsolutePath;
                    instancePlacementDataFileName = Path.Combine(tempDirectoryName, "InstancePlacementManifestListing.xml");

                    // If the value is not a List<String>, the list stays empty. An empty listing
                    // file is still written below, but the count check later keeps it off the
                    // command line.
                    if (!(process.Parameters[Constants.ManifestProcess_InstancePlacementProcessorAdditions] is List<String>))
                    {
                        param.Log.WarningCtx(ManifestCreateProcessor.LOG_CTX,
                            "Instance placement processor additions specified as non-List<String>!  Internal warning.");
                    }
                    else
                    {
                        additionalInstanceFileNames = (List<String>)process.Parameters[Constants.ManifestProcess_InstancePlacementProcessorAdditions];
                    }

                    // Ensure we create root directory if it doesn't already exist.
                    if (!System.IO.Directory.Exists(tempDirectoryName))
                        System.IO.Directory.CreateDirectory(tempDirectoryName);

                    // The listing is written to disk now, before the task runs, so the task can
                    // read it via -instancePlacement.
                    InstancePlacementManifest manifest = new InstancePlacementManifest(additionalInstanceFileNames);
                    manifest.Serialize(instancePlacementDataFileName);
                }

                // Asset Bindings
                String assetBindingsFilename = Path.Combine(XGEFactory.GetTempDirectory(param.Branch), String.Format("{0}_AssetBindings.xml", taskName.Replace(' ', '_')));
                // The name is derived from the task name with spaces replaced, e.g. "RPF Manifest
                // 2" gives "RPF_Manifest_2_AssetBindings.xml" in the XGE temp directory.
                WriteAssetBindings(param, process, assetBindingsFilename);

                StringBuilder taskParameters = new StringBuilder();
                // Each option is followed by a trailing space so the options join into one
                // argument string. The task name uses underscores so it stays a single token, e.g.
                // "-taskname RPF_Manifest_0 ".
                taskParameters.AppendFormat("-taskname {0} ", taskName.Replace(' ', '_'));
                if (!String.IsNullOrWhiteSpace(mapExportAdditionsFilename))
                    taskParameters.AppendFormat("-map {0} ", mapExportAdditionsFilename);
                if (!String.IsNullOrWhiteSpace(boundsProcessorFilename))
                    taskParameters.AppendFormat("-bounds {0} ", boundsProcessorFilename);
                // The argument is emitted only when the parameter was present and supplied at
                // least one file name.
                if (additionalInstanceFileNames.Count > 0 && !String.IsNullOrEmpty(instancePlacementDataFileName))
                    taskParameters.AppendFormat("-instancePlacement {0} ", instancePlacementDataFileName);
                // Asset bindings and output are always passed. The bindings file holds an empty
                // root element when no input qualifies.
                taskParameters.AppendFormat("-assetbindings {0} ", assetBindingsFilename);
                taskParameters.AppendFormat("-output {0} ", outputFilename);

                taskJob.Caption = taskName;
                taskJob.Tool = xgeTool;
                // Only inputs that are filesystem nodes contribute input files; other content
                // nodes are skipped by OfType.
                taskJob.InputFiles.AddRange(process.Inputs.OfType<IFilesystemNode>().Select(@file => @file.AbsolutePath));
                taskJob.OutputFiles.Add(outputFilename);
                taskJob.Parameters = taskParameters.ToString();
                xgeTaskJobGroup.Tasks.Add(taskJob);

                // The underscored name matches the -taskname argument, and the job is stored so
                // later stages can find the task for this process.
                process.Parameters.Add(Constants.ProcessXGE_TaskName, taskName.Replace(' ','_'));
                process.Parameters.Add(Constants.ProcessXGE_Task, taskJob);
            }
            tasksColl.Add(xgeTaskJobGroup);

            // Return all of our pipeline components back to our caller.
            tools = toolsColl;
            tasks = tasksColl;

            return (result);
        }

        /// <summary>
        /// Examine the RPF Manifest log output for warnings.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="taskLogData"></param>
        /// <returns></returns>
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            // The parser logs the task output under this processor's context and sets errors. The
            // method returns true only when no errors were reported.
            bool errors;
            LogParsing.ParseConsoleLogOutput(param.Log, LOG_CTX, taskLogData, out errors);
            return (!errors);
        }
        #endregion // IProcessor Interface Methods

        #region Private Methods
        /// <summary>
        /// Write RPF asset binding information for post-processing on the 
        /// vanilla console (for additional map exports).
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="filename"></param>
        private bool WriteAssetBindings(IEngineParameters param, 
            IProcess process, String filename)
        {
            bool result = true;
            try
            {
                // Bindings are collected first and written in one XML document after the loop.
                ICollection<HDTXDAssetBinding> bindings = new List<HDTXDAssetBinding>();
                foreach (IContentNode input in process.Inputs)
                {
                    // Only Asset inputs that carry an HD TXD asset parameter produce a binding;
                    // all other inputs are skipped silently.
                    if ((input is Content.Asset) && input.Parameters.ContainsKey(Constants.Asset_HDTXD))
                    {
                        Asset asset = (input as Asset);
                        Asset hdtxd = input.Parameters[Constants.Asset_HDTXD] as Asset;
                        // Each recognised map file type maps to one binding type: MapHTD to HTD,
                        // MapHTN to HTN, MapPTx to Paired and MapDNx to dTxD.
                        switch (asset.AssetType)
                        {
                            case(FileType.MapHTD):
                                bindings.Add(
                                    new HDTXDAssetBinding(HDTXDBindingType.HTD, 
                                        asset.Name, hdtxd.Name));
                                // continue skips the warning below, so only unmatched asset types
                                // reach it.
                                continue;
                            case (FileType.MapHTN):
                                bindings.Add(
                                    new HDTXDAssetBinding(HDTXDBindingType.HTN, 
                                        asset.Name, hdtxd.Name));
                                continue;
                            case(FileType.MapPTx):
                                bindings.Add(
                                    new HDTXDAssetBinding(HDTXDBindingType.Paired, 
                                        asset.Name, hdtxd.Name));
                                continue;
                            case (FileType.MapDNx):
                                bindings.Add(
                                    new HDTXDAssetBinding(HDTXDBindingType.dTxD, 
                                        asset.Name, hdtxd.Name));
                                continue;
                        }
                        // Unmatched types are logged and no binding is added, so the file simply
                        // omits them.
                        param.Log.WarningCtx(ManifestCreateProcessor.LOG_CTX, 
                            "Unrecognised asset type for HD TXD binding: {0}.  Ignored.", 
                            asset.AssetType);
                    }
                }

                param.Log.MessageCtx(ManifestCreateProcessor.LOG_CTX, 
                    "Saving manifest asset binding information to {0}.", filename);
                // The target directory is created first so Save does not fail on a missing folder.
                String dir = Path.GetDirectoryName(filename);
                if (!System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);
                // The resulting XML has a UTF-8 declaration and one root, HDTxdAssetBindings,
                // holding one "Item" element per collected binding in input order.
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    new XElement("HDTxdAssetBindings",
                        from b in bindings
                        select b.AsCHDTxdAssetBinding("Item")));
                xmlDoc.Save(filename);
            }
            catch (Exception ex)
            {
                // Any exception while building or saving is logged with the filename and turns the
                // result into false instead of propagating to Prepare.
                param.Log.ExceptionCtx(ManifestCreateProcessor.LOG_CTX, ex,
                    "Manifest asset binding write failure: {0}.", filename);
                result = false;
            }
            return (result);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Processor.Platform namespace
