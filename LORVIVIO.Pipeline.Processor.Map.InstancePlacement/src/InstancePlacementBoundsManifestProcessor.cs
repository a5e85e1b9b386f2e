using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;

namespace LORVIVIO.Pipeline.Processor.Map.InstancePlacement
{    
    /// <summary>
    /// Exported through MEF as an IProcessor so the pipeline can discover it. For each process it
    /// writes a settings file and queues one XGE task that runs the map processor tool with
    /// -boundsManifest.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class InstancePlacementBoundsManifestProcessor
        : ProcessorBase, IProcessor, IHasParameters
    {

        #region Constants
        private static readonly String DESCRIPTION = "Instance Placement Bounds Manifest Processor";
        private static readonly String LOG_CTX = "Instance Placement Bounds Manifest Processor";
        private static readonly String InstancePlacementXmlFilename = "$(assets)/metadata/terrain/InstancePlacement.xml";
        #endregion

        #region Private Member Data
        private String TextureMetadataPath;
        #endregion

        public InstancePlacementBoundsManifestProcessor()
            : base(DESCRIPTION)
        {
        }

        #region IProcessor Interface Members
        /// <summary>
        /// Pre-build step; we work out our exact asset dependencies.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            bool success = true;
            
            // set state to ready so the next stage is run
            process.State = ProcessState.Ready;

            // Resolved here and read in Prepare, so Prebuild must run on this instance before
            // Prepare or the path is null when it is added as a task input.
            this.TextureMetadataPath = param.Branch.Environment.Subst(InstancePlacementXmlFilename);

            // set the sync dependencies
            syncDependencies = new List<IContentNode>();
            // Every input is a sync dependency. Only the .zip files among them are passed on to
            // the tool in Prepare.
            foreach (IContentNode input in process.Inputs)
                (syncDependencies as List<IContentNode>).Add(input);

            resultantProcesses = new List<IProcess>();
            (resultantProcesses as List<IProcess>).Add(process);

            return (success);
        }
        #endregion

        #region IProcessorInterface Members
        /// <summary>
        /// Builds one task per process, all held in a single task group. Remote XGE execution
        /// follows the engine setting and defaults to true.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            bool allowRemote = GetXGEAllowRemote(param, true);

            // place all work into a task group.
            ITaskJobGroup taskGroup = new TaskGroup(DESCRIPTION, null, null, null, null);

            // add a tool for running each individual processor's task
            ITool processTool = XGEFactory.GetMapProcessorTool(param.Log,
                param.Branch.Project.Config, XGEFactory.MapToolType.InstancePlacementProcessor, DESCRIPTION, allowRemote);

            // declare a container to hold a list of the tools that this XGE job
            // will be using; even though we are only using one tool
            ICollection<ITool> xgeTools = new List<ITool>();
            xgeTools.Add(processTool);
            bool success = true;

            int currentCount = 0;
            List<IProcess> balancedProcesses = processes.ToList();
            ICollection<ITask> myXGETasks = new List<ITask>();

            // the steps we are doing in this processor are
            // 1) create the metadata serialisation object, 1 per process (fortunately not param dependant)
            // 2) create 1+ -boundsManifest command line processes, depending upon the cache files
            


            InstancePlacementSerialiserOptions option = new InstancePlacementSerialiserOptions();

            // currentCount numbers both the task label and the settings file name. Because of
            // this, every process gets its own file and no two tasks overwrite each other's
            // settings.
            foreach (IProcess process in balancedProcesses)
            {
                // create label identifying the task being done in this process
                String label = string.Format("{0} {1}", DESCRIPTION, currentCount);

                TaskJob myXGETask = new TaskJob(label);

                // Add throws if the key is already present. This means a process can only be
                // prepared once.
                process.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ProcessXGE_Task, myXGETask);
                process.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ProcessXGE_TaskName, label);


                // Only .zip inputs become serialiser inputs. A process with no zips still gets a
                // task, but with an empty input list.
                List<IContentNode> dependentProjectContent = process.Inputs.Where(n => n is File && (n as File).Extension == ".zip").ToList();

                // loop through the input that we need
                var inputs = new List<InstancePlacementSerialiserInput>();
                foreach (IContentNode dependentProjectContentNode in dependentProjectContent)
                {
                    String filepath = (dependentProjectContentNode as File).AbsolutePath;
                    var serialiserInput = new InstancePlacementSerialiserInput("", filepath);
                    inputs.Add(serialiserInput);
                    myXGETask.InputFiles.Add(filepath);
                }

                var outputs = new List<InstancePlacementSerialiserOutput>();
                // so it turns out that we only ever declare 1 output per process
                // for this particular process, we'll map the one and only output as the target of this option set

                var outputFile = process.Outputs.First() as File;
                // First() throws on a process with no outputs. Any outputs after the first are
                // ignored and are not declared to XGE.
                String absOutput = outputFile.AbsolutePath;
                var serialiserOutput = new InstancePlacementSerialiserOutput(System.IO.Path.GetDirectoryName(absOutput), absOutput, "", "", "");
                outputs.Add(serialiserOutput);
                myXGETask.OutputFiles.Add(absOutput);


                var embeddedImaps = new List<InstancePlacementIntersectionInput>();
                var textures = new List<InstancePlacementSerialiserInputTexture>();
                var removals = new List<string>();



                // The bounds task uses no embedded imaps, textures or removals. These lists stay
                // empty but are still required by the task constructor.
                var type = new InstancePlacementType();
                var task = new InstancePlacementSerialiserTask("BoundsManifest", inputs, embeddedImaps, textures, outputs, removals, type);


                List<InstancePlacementSerialiserTask> instancePlacementTasks = new List<InstancePlacementSerialiserTask>();
                instancePlacementTasks.Add(task);


                InstancePlacementSerialiserConfig serialiserConfig = new InstancePlacementSerialiserConfig(option, instancePlacementTasks);



                // The cache directory is always read from the first process, not the current one.
                // All settings files therefore land in one directory, and the parameter must be
                // present there or the lookup throws.
                String serialiserTempPath = (string)processes.First().Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];
                serialiserTempPath = param.Branch.Environment.Subst(serialiserTempPath);

                String serialiserTempConfigXMLFilename = String.Format("instance_placement_bounds_{0}.xml", currentCount);
                String serialiserTempXMLFilename = System.IO.Path.Combine(serialiserTempPath, serialiserTempConfigXMLFilename);
                // Made absolute because the path is quoted into the command line and may be used
                // on another XGE agent. For example, on count 2 the name is
                // instance_placement_bounds_2.xml.
                serialiserTempXMLFilename = System.IO.Path.GetFullPath(serialiserTempXMLFilename);



                // Written before the task is queued, so the file exists by the time the tool reads
                // it.
                serialiserConfig.Serialise(param.Log, serialiserTempXMLFilename);




                StringBuilder parameters = new StringBuilder();

                // console tools get "-rebuild" over "-r", but incredibuild doesnt take '/' or '--', so we need to custom build the rebuild flag
                if (param.Flags.HasFlag(EngineFlags.Rebuild))
                    parameters.Append("-rebuild ");

                // if we rebuild then the xgeconsoletool. also need to create valid metadata
                parameters.AppendFormat("-boundsManifest -config \"{0}\" ", serialiserTempXMLFilename);
                // Incremented only after the file name and label for this pass are built.
                currentCount++;


                myXGETask.Parameters = parameters.ToString();
                myXGETask.SourceFile = serialiserTempXMLFilename;
                // Listing the settings file and the shared InstancePlacement.xml as inputs means a
                // change to either one counts as a changed input.
                myXGETask.InputFiles.Add(serialiserTempXMLFilename);
                myXGETask.InputFiles.Add(this.TextureMetadataPath);

                myXGETask.Caption = label;
                myXGETask.Tool = processTool;
                myXGETasks.Add(myXGETask);
            }

            foreach (ITaskJob task in myXGETasks)
            {
                taskGroup.Tasks.Add(task);
            }

            // set the out variables
            tools = xgeTools;
            tasks = new List<ITask>(new ITask[]
            {
                taskGroup
            });

            return (success);
        }
        #endregion
    }
}
