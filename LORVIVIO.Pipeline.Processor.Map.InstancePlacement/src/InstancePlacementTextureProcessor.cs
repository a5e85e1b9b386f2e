/*
 * Prepares one job per process that runs the instance placement tool with -splitTextures against a
 * config XML generated for that process. Prebuild marks each process ready, resolves the
 * InstancePlacement.xml metadata path and declares as sync dependencies that metadata file plus
 * every non-XML input. Prepare then reads each process's texture and source inputs, maps its
 * outputs to serialiser outputs, writes the config XML into the processed map cache directory and
 * builds the command line. All jobs share one tool and go into a single task group.
 * TextureMetadataPath is written in Prebuild and read in Prepare, so Prebuild must run first on
 * the same instance.
 */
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
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class InstancePlacementTextureProcessor
        : ProcessorBase, IProcessor, IHasParameters
    {

        #region Constants
        private static readonly String DESCRIPTION = "Instance Placement Texture Processor";
        private static readonly String LOG_CTX = "Instance Placement Texture Processor";
        private static readonly String InstancePlacementXmlFilename = "$(assets)/metadata/terrain/InstancePlacement.xml";
        #endregion

        #region Private Member Data
        /// <summary>
        /// Absolute path of InstancePlacement.xml after environment substitution; Prepare adds it
        /// to every job's input files.
        /// </summary>
        private String TextureMetadataPath;
        #endregion

        public InstancePlacementTextureProcessor()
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
            
            // The filter is deferred and only runs at the AddRange below; it treats every input as
            // a File, and XML inputs are left out because the metadata XML is added to the sync
            // dependencies explicitly.
            var nonXmlInputs = process.Inputs.Where(input => (input as File).Extension!=".xml");
 

            this.TextureMetadataPath = param.Branch.Environment.Subst(InstancePlacementXmlFilename);

            bool success = true;

            // set state to ready so the next stage is run
            process.State = ProcessState.Ready;

            // set the sync dependencies
            syncDependencies = new List<IContentNode>();
            (syncDependencies as List<IContentNode>).Add(owner.CreateFile(this.TextureMetadataPath));

            (syncDependencies as List<IContentNode>).AddRange(nonXmlInputs);
            
            resultantProcesses = new List<IProcess>();
            (resultantProcesses as List<IProcess>).Add(process);

            return (success);
        }
        #endregion

        #region IProcessorInterface Members
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Passed as false whatever the engine parameters say, rather than read from them.
            bool allowRemote = false;

            // place all work into a task group.
            ITaskJobGroup taskGroup = new TaskGroup(DESCRIPTION, null, null, null, null);

            // add a tool for running each individual processor's task
            ITool processTool = XGEFactory.GetMapProcessorTool(param.Log,
                param.Branch.Project.Config, XGEFactory.MapToolType.InstancePlacementProcessor, DESCRIPTION, allowRemote);
            // Set on the one shared tool, so the setting applies to every job in the group.
            processTool.SingleInstancePerAgent = true;


            // declare a container to hold a list of the tools that this XGE job
            // will be using; even though we are only using one tool
            ICollection<ITool> xgeTools = new List<ITool>();
            xgeTools.Add(processTool);
            bool success = true;

            // Numbers both the job labels and the config filenames: the third process gets label
            // "Instance Placement Texture Processor 2" and config
            // instance_placement_textures_2.xml.
            int currentCount = 0;
            List<IProcess> balancedProcesses = processes.ToList();
            ICollection<ITask> myXGETasks = new List<ITask>();

            // the steps we are doing in this processor are
            // 1) create the metadata serialisation object, 1 per process (fortunately not param dependant)
            // 2) create a -splitTextures command line processes


            
            foreach (IProcess process in balancedProcesses)
            {
                // create label identifying the task being done in this process
                String label = string.Format("{0} {1}", DESCRIPTION, currentCount);

                TaskJob myXGETask = new TaskJob(label);

                // Stores the job and its label on the process so later stages can find the job
                // that belongs to it.
                process.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ProcessXGE_Task, myXGETask);
                process.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ProcessXGE_TaskName, label);

                // Input order matters: element 0 is the texture and element 1 the source file, so
                // each process needs at least two inputs, both Files.
                String texture_path = (process.Inputs.ElementAt(0) as File).AbsolutePath;
                String cburst_source_path = (process.Inputs.ElementAt(1) as File).AbsolutePath;
                myXGETask.InputFiles.Add(cburst_source_path);

                InstancePlacementSerialiserInputTexture input = new InstancePlacementSerialiserInputTexture(texture_path, InstancePlacementTextureType.PerLod);


                


                var outputs = new List<InstancePlacementTextureSerialiserOutput>();
                foreach (IContentNode dependentProjectContentNode in process.Outputs)
                {

                    // Stays empty when an output node carries no processed collision parameter.
                    String processedCollision = "";
                    if (dependentProjectContentNode.Parameters.ContainsKey(LORVIVIO.Pipeline.Processor.Map.InstancePlacement.Consts.InstancePlacement_ProcessedCollision))
                    {
                        processedCollision = (string)dependentProjectContentNode.Parameters[LORVIVIO.Pipeline.Processor.Map.InstancePlacement.Consts.InstancePlacement_ProcessedCollision];
                    }

                    var outputFile = dependentProjectContentNode as File;
                    String absPath = outputFile.AbsolutePath;
                    myXGETask.OutputFiles.Add(absPath);

                    // Each output pairs its absolute path with its processed collision value;
                    // every output is also registered as a job output file.
                    var serialiserOutput = new InstancePlacementTextureSerialiserOutput(absPath, processedCollision);
                    outputs.Add(serialiserOutput);
                }


                // One serialiser task per config, named after the job label.
                var serialiserTask = new InstancePlacementTextureSerialiserTask(label, cburst_source_path, input, outputs);
                List<InstancePlacementTextureSerialiserTask> instancePlacementTasks = new List<InstancePlacementTextureSerialiserTask>();
                instancePlacementTasks.Add(serialiserTask);


                InstancePlacementTextureSerialiserConfig serialiserConfig = new InstancePlacementTextureSerialiserConfig(instancePlacementTasks);



                // The cache directory is always read from the first process, so every config lands
                // in that one directory and only the count suffix keeps the filenames apart.
                String serialiserTempPath = (string)processes.First().Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];
                serialiserTempPath = param.Branch.Environment.Subst(serialiserTempPath);
                String serialiserTempConfigXMLFilename = String.Format("instance_placement_textures_{0}.xml", currentCount);
                String serialiserTempXMLFilename = System.IO.Path.Combine(serialiserTempPath, serialiserTempConfigXMLFilename);
                // GetFullPath makes the path absolute, since it is passed to the tool on the
                // command line.
                serialiserTempXMLFilename = System.IO.Path.GetFullPath(serialiserTempXMLFilename);



                // The config is written now, while preparing, so it exists on disk before the job
                // that reads it runs.
                serialiserConfig.Serialise(param.Log, serialiserTempXMLFilename);




                StringBuilder parameters = new StringBuilder();

                // console tools get "-rebuild" over "-r", but incredibuild doesnt take '/' or '--', so we need to custom build the rebuild flag
                if (param.Flags.HasFlag(EngineFlags.Rebuild))
                    parameters.Append("-rebuild ");

                // if we rebuild then the xgeconsoletool. also need to create valid metadata
                parameters.AppendFormat("-splitTextures -config \"{0}\" ", serialiserTempXMLFilename);
                // Incremented only after the label and filename are formatted, so the next process
                // gets the next index.
                currentCount++;

                myXGETask.Parameters = parameters.ToString();
                // The config file is both the job's source file and one of its inputs, alongside
                // the texture and the metadata XML.
                myXGETask.SourceFile = serialiserTempXMLFilename;
                myXGETask.InputFiles.Add(serialiserTempXMLFilename);
                myXGETask.InputFiles.Add(texture_path);

                myXGETask.InputFiles.Add(this.TextureMetadataPath);

                myXGETask.Caption = label;
                myXGETask.Tool = processTool;
                myXGETasks.Add(myXGETask);
            }

            // Jobs are collected first and then moved into the group, so the caller gets them all
            // under one task.
            foreach (ITaskJob task in myXGETasks)
            {
                taskGroup.Tasks.Add(task);
            }

            // set the out variables
            tools = xgeTools;
            // The tasks output holds only the group, not the individual jobs.
            tasks = new List<ITask>(new ITask[]
            {
                taskGroup
            });

            return (success);
        }
        #endregion
    }
}
