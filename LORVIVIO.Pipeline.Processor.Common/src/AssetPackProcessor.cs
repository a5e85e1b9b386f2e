/*
 * Expands asset-pack schedule files into zip-building processes and turns each one into an XGE zip
 * task. Prebuild reads every input file as an AssetPackScheduleFile and creates one prepared
 * process per pack entry, whose inputs are the packed content and whose single output is the
 * archive. It carries the duplicate behaviour, and any force-create flag, as parameters, and marks
 * the supplying process Complete. Prepare writes a temporary file list for each of those
 * processes, points the zip tool at it through a task job, and stores the task on the process.
 * TempXGEFiles is shared instance state: Prebuild clears it, Prepare fills it, and Finished
 * deletes the files it names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Common
{
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Preprocessor)]
    public class AssetPackProcessor : ProcessorBase
    {
        #region Constants
        private static readonly string DESCRIPTION = "Asset Packaging Processor";
        private static readonly string LOG_CTX = "Asset Pack";
        /// <summary>
        /// Contains an environment token, so it is only usable after Subst in Prepare.
        /// </summary>
        private static readonly string PATH_ZIP_CREATE_TMP = "$(toolstemp)\\zip_create";
        /// <summary>
        /// Key under which Prebuild stores a DuplicateBehaviour and from which Prepare casts it
        /// back, so both sides must keep using this same key and type.
        /// </summary>
        private static readonly string DUPLICATE_BEHAVIOUR = "Duplicate Behaviour";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Temporary files we create hat need deleting.
        /// </summary>
        private ICollection<String> TempXGEFiles;
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AssetPackProcessor()
            : base(DESCRIPTION)
        {
            this.TempXGEFiles = new List<String>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        override public bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;
            ICollection<IProcess> processes = new List<IProcess>();

            // Clearing drops any paths still recorded on this instance, and Finished will then no
            // longer delete those files.
            this.TempXGEFiles.Clear();
            foreach (IContentNode inputNode in process.Inputs)
            {
                // Assumes every input of the supplying process is a File; any other node type
                // throws InvalidCastException here.
                File input = (File)inputNode;
                String inputPath = param.Branch.Environment.Subst(input.AbsolutePath);
                // A missing schedule file sets the result to false, but the loop carries on, so
                // the other schedule files still produce processes.
                if (!System.IO.File.Exists(inputPath))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Asset Pack Processor XML input doesn't exist: {0}.", inputPath);
                    result = false;
                    continue;
                }

                AssetPackScheduleFile apsFile = new AssetPackScheduleFile(owner, inputPath);
                // Each entry maps the archive output node (Key) to its content nodes (Item1) and
                // its duplicate behaviour (Item2).
                foreach (KeyValuePair<IContentNode, Tuple<IEnumerable<IContentNode>, DuplicateBehaviour>> assetPack in apsFile.Assets)
                {
                    ProcessBuilder builder = new ProcessBuilder(this, owner);
                    builder.Inputs.AddRange(assetPack.Value.Item1);
                    builder.Outputs.Add(assetPack.Key);                    
                    builder.Parameters.Add(DUPLICATE_BEHAVIOUR, assetPack.Value.Item2);

                    // The force-create flag is copied only when the supplying process has it, so
                    // built processes otherwise leave that parameter unset.
                    if (process.Parameters.ContainsKey(Pipeline.Core.Constants.Force_Create_If_Empty))
                    {
                        builder.Parameters.Add(Pipeline.Core.Constants.Force_Create_If_Empty, process.Parameters[Pipeline.Core.Constants.Force_Create_If_Empty]);
                    }
                    IProcess buildProcess = builder.ToProcess();
                    buildProcess.State = ProcessState.Prepared;
                    processes.Add(buildProcess);
                }
            }
            
            // Mark our supply process as complete.
            process.State = ProcessState.Complete;

            resultantProcesses = processes;
            syncDependencies = new List<IContentNode>();
            return (result);
        }

        override public bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            bool result = true;
            bool allowRemote = this.GetXGEAllowRemote(param, true);
            ITool tool = XGEFactory.GetZipTool(param.Log, param.Branch.Project.Config, "Create Zip", allowRemote);
            ICollection<ITask> zipTasks = new List<ITask>();
            int taskJobIndex = 0;

            // The temp directory is created once, before the loop, so every file list below can be
            // written into it.
            string tmpXGEDir = param.Branch.Environment.Subst(PATH_ZIP_CREATE_TMP);
            if (!System.IO.Directory.Exists(tmpXGEDir))
                System.IO.Directory.CreateDirectory(tmpXGEDir);

            foreach (IProcess process in processes)
            {
                try
                {
                    // Only the first output is used as the archive; processes built in Prebuild
                    // have exactly one.
                    File output = (File)process.Outputs.First();

                    // Create the temporary file list.
                    String contentFilename = param.Branch.Environment.Subst(
                        String.Format("{0}\\{1}.txt", tmpXGEDir, Guid.NewGuid()));
                    // The GUID name keeps each process's list distinct within the shared temp
                    // directory.
                    using (FileStream stream = new FileStream(contentFilename, FileMode.Create, FileAccess.Write))
                    using (StreamWriter sw = new StreamWriter(stream))
                    {
                        foreach (IContentNode inputNode in process.Inputs)
                        {
                            // Nodes that are neither File nor Directory write no line and are
                            // skipped silently.
                            if (inputNode is File)
                            {
                                File inputFile = (File)inputNode;
                                String inputFilename = inputFile.AbsolutePath;
                                String outputFilename = String.Empty; // Filename in ZIP archive.
                                if (inputNode.Parameters.ContainsKey(Pipeline.Core.Constants.Asset_ZipPath))
                                {
                                    // Override relative filename within ZIP archive.
                                    outputFilename = (String)inputNode.Parameters[Pipeline.Core.Constants.Asset_ZipPath];
                                }
                                else
                                {
                                    // Use default filename.
                                    outputFilename = Path.GetFileName(inputFilename);
                                }
                                // A file line is "absolute path,name in archive"; for example,
                                // C:\data\a.txt with no zip path writes "C:\data\a.txt,a.txt".
                                sw.WriteLine("{0},{1}", inputFilename, outputFilename);
                            }
                            else if (inputNode is Directory)
                            {
                                Directory inputDir = (Directory)inputNode;
                                String outputDirectory = string.Empty;

                                //let's see if the directory has any of these properties and set our strings up appropriately
                                if (inputNode.Parameters.ContainsKey(Pipeline.Core.Constants.Asset_ZipPath))
                                {
                                    //if we have a content-zip path we can simply assume we're going to use it as it's root and add the content relative to that
                                    outputDirectory = (String)inputNode.Parameters[Pipeline.Core.Constants.Asset_ZipPath];
                                }

                                // Recursive takes precedence: a recursive directory writes
                                // "recursive" as the third field, so any zip path set on it is not
                                // written. For example, C:\d with wildcard *.xml gives
                                // "C:\d,*.xml,recursive".
                                if (((Directory)inputNode).Recursive)
                                {
                                    // Recursive.
                                    sw.WriteLine("{0},{1},{2}", inputDir.AbsolutePath, inputDir.Wildcard, "recursive");
                                }
                                else if (outputDirectory != string.Empty)
                                {
                                    // All files.
                                    sw.WriteLine("{0},{1},{2}", inputDir.AbsolutePath, inputDir.Wildcard, outputDirectory);
                                }
                                else
                                {
                                    // All files.
                                    sw.WriteLine("{0},{1}", inputDir.AbsolutePath, inputDir.Wildcard);
                                }
                            }
                        }
                    }
                    // The path is recorded only after the writer has closed, and a list that
                    // failed to write is not tracked for deletion.
                    TempXGEFiles.Add(contentFilename);

                    // Create the task.
                    String outputShortFilename = Path.GetFileName(output.AbsolutePath);
                    // The post-increment numbers tasks 0, 1, 2 and so on within this call, giving
                    // a name such as "Create Zip 0 [pack.zip]".
                    String xgeTaskName = String.Format("Create Zip {0} [{1}]", taskJobIndex++, outputShortFilename);
                    // Throws if the parameter is absent or of another type; the catch below logs
                    // the error and marks the result false.
                    String duplicateBehaviour = AssetPackScheduleFile.ResolveDupeBehaviourEnum((DuplicateBehaviour)process.Parameters[DUPLICATE_BEHAVIOUR]);
                    ITaskJob taskJob = new TaskJob(xgeTaskName);
                    zipTasks.Add(taskJob);
                    taskJob.Caption = xgeTaskName;
                    taskJob.Tool = tool;
                    taskJob.Parameters =
                        String.Format("-output {0} -filelist {1} -dupebehaviour {2}", 
                            output.AbsolutePath, contentFilename, duplicateBehaviour);
                    // Declaring the list file as an input and the archive as an output describes
                    // to XGE what the job reads and writes.
                    taskJob.SourceFile = contentFilename;
                    taskJob.InputFiles.Add(contentFilename);
                    taskJob.OutputFiles.Add(output.AbsolutePath);
                    
                    // Store the KEY -> string value; so that we can add a link to the task..
                    process.Parameters.Add(Pipeline.Core.Constants.ProcessXGE_TaskName, xgeTaskName.Replace(' ', '_'));
                    process.Parameters.Add(Pipeline.Core.Constants.ProcessXGE_Task, taskJob);
                }
                catch (Exception ex)
                {
                    // A failure affects only this process; the loop continues with the rest, and
                    // the tool is still returned.
                    param.Log.ExceptionCtx(LOG_CTX, ex, "Error creating zip filelist data.");
                    result = false;
                }
            }
            
            ICollection<ITool> xgeTools = new List<ITool>();
            xgeTools.Add(tool);
            tools = xgeTools;
            tasks = zipTasks;
            return (result);
        }
        #endregion // Controller Methods

        #region Pipeline Methods
        /// <summary>
        /// Each list file is deleted independently, and a failed delete is logged rather than
        /// rethrown so the remaining files are still attempted.
        /// </summary>
        public override void Finished(IEngineParameters param)
        {
            foreach (String contentFile in this.TempXGEFiles)
            {
                try
                {
                    System.IO.File.Delete(contentFile);
                }
                catch (Exception ex)
                {
                    param.Log.ExceptionCtx(LOG_CTX, ex,
                        "Error deleting temporary ZIP data file: {0}.", contentFile);
                }
            }
        }
        #endregion // Pipeline Methods
    }
}
