/*
 * Turns map processes into XGE build jobs for the metadata serialiser. Processes are grouped into
 * buckets, and each bucket becomes one TaskJob plus one XML configuration file in a cache folder.
 * For every process in a bucket, its SceneXml inputs and output directory are added to the job,
 * and a merge or plain serialiser task is built from its parameters. The bucket's tasks and
 * options are written to the configuration file, which the tool receives on its command line, and
 * the job and its name are stored in each process's parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.Metadata;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Pipeline.Processor.Map
{

    /// <summary>
    /// Task creation of the map metadata serialiser: one configuration file and one build job
    /// per bucket of processes.
    /// </summary>
    public partial class MetadataSerialiser
    {
        #region Constants
        private static readonly String CONFIG_FILENAME_FORMAT = "map_metadata_serialiser_{0}.xml";
        #endregion // Constants

        #region Private methods
        /// <summary>
        /// Split the processes into buckets, write a serialiser configuration for each and create
        /// the build job that runs the serialiser on it.
        /// </summary>
        private bool CreateTaskJobsFromProcesses(IEngineParameters param, IEnumerable<IProcess> processes, ITool xgeTool,
            int maxTasksPerJob, int lodTaskWeight, String nonSerialisedTimeCycleTypes, out ITaskJob[] taskJobs)
        {
            // Turns false when a process has no directory output or a configuration fails to
            // serialise; jobs are still built in both cases, so a false return comes with a filled
            // array.
            bool result = true;
            List<ITaskJob> jobs = new List<ITaskJob>();
            // The cache parameter is used when present, else the system temp folder; after
            // substitution, GetFullPath resolves a relative path against the current directory.
            String cacheDirectory = this.Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory) ?
                (String)this.Parameters[Consts.MapProcess_ProcessedMapCacheDirectory] : Path.GetTempPath();
            cacheDirectory = Path.GetFullPath(param.Branch.Environment.Subst(cacheDirectory));

            // Gives each bucket's configuration its own file name: the first bucket writes
            // map_metadata_serialiser_0.xml, the second _1, and so on.
            int jobIndex = 0;
            foreach (KeyValuePair<String, IEnumerable<IProcess>> bucket in SplitProcessesIntoBuckets(processes, maxTasksPerJob, lodTaskWeight))
            {
                TaskJob taskJob = new TaskJob(bucket.Key);
                List<MapMetadataSerialiserTaskBase> tasks = new List<MapMetadataSerialiserTaskBase>();
                String sceneOverridesDirectory = null;
                foreach (IProcess process in bucket.Value)
                {
                    LORVIVIO.Pipeline.Content.Directory outputDirectory = GetIMAPStreamDirOutput(param, process) as LORVIVIO.Pipeline.Content.Directory;
                    // Such a process adds nothing to the job or its configuration, and its
                    // parameters never receive the job.
                    if (null == outputDirectory)
                    {
                        result = false;
                        continue;
                    }

                    // Materialised once so that the job's inputs and the task see the same list.
                    IEnumerable<String> inputs = GetSceneXmlInputs(process).ToList();
                    taskJob.InputFiles.AddRange(inputs);
                    taskJob.OutputFiles.Add(outputDirectory.AbsolutePath);
                    // The first process in the bucket with this parameter set fixes the overrides
                    // folder for the whole bucket; values on later processes are ignored.
                    if (null == sceneOverridesDirectory)
                        sceneOverridesDirectory = GetParameter<String>(process, Consts.MetadataSerialiser_SceneOverridesDirectoryParameterName, null);

                    // Falls back to the bucket key when the process has no outputs.
                    String name = process.Outputs.OfType<IContentNode>().Select(n => n.Name).FirstOrDefault() ?? bucket.Key;
                    String additions = GetParameter<String>(process, Consts.MetadataSerialiser_MapExportAdditionsPathnameParameterName, null);
                    String audioCollision = GetParameter<String>(process, Consts.MetadataSerialiser_AudioCollisionMapPathnameParameterName, null);
                    String combineDocument = GetParameter<String>(process, Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName, null);
                    bool exportArchetypes = GetParameter(process, Constants.ParamMap_ExportArchetypes, true);
                    bool exportEntities = GetParameter(process, Constants.ParamMap_ExportEntities, true);
                    IEnumerable<String> forceItyp = GetParameter<IEnumerable<String>>(process, Constants.ParamMap_ForceItypDependency, null);
                    IEnumerable<MapMetadataSerialiserManifestDependency> manifestDependencies =
                        GetParameter<IEnumerable<MapMetadataSerialiserManifestDependency>>(process, Consts.MetadataSerialiser_AdditionalManifestDependenciesParameterName, null);

                    // The ITYP merge parameter picks the merge task, which takes no LOD flag.
                    if (GetParameter(process, Consts.MetadataSerialiser_ITYPMergeParameterName, false))
                        tasks.Add(new MapMetadataSerialiserMergeTask(name, inputs, outputDirectory.AbsolutePath, additions, audioCollision,
                            combineDocument, exportArchetypes, exportEntities, forceItyp, manifestDependencies));
                    else
                        tasks.Add(new MapMetadataSerialiserTask(name, inputs, outputDirectory.AbsolutePath, additions, audioCollision,
                            combineDocument, exportArchetypes, exportEntities, forceItyp, manifestDependencies,
                            GetParameter(process, Consts.MetadataSerialiser_IsLODParameterName, false)));

                    // Every process in a bucket points at the same shared job.
                    process.Parameters[Constants.ProcessXGE_Task] = taskJob;
                    process.Parameters[Constants.ProcessXGE_TaskName] = bucket.Key;
                }

                MapMetadataSerialiserConfig config = new MapMetadataSerialiserConfig(
                    new MapMetadataSerialiserOptions(sceneOverridesDirectory, nonSerialisedTimeCycleTypes), tasks);
                String configFilename = Path.Combine(cacheDirectory, String.Format(CONFIG_FILENAME_FORMAT, jobIndex++));
                // The &= keeps any earlier failure, and the job is still added when writing fails.
                result &= config.Serialise(param.Log, configFilename);

                StringBuilder commandArguments = new StringBuilder();
                commandArguments.AppendFormat("--branch \"{0}\" ", param.Branch.Name);
                commandArguments.AppendFormat("--config \"{0}\"", configFilename);
                taskJob.Parameters = commandArguments.ToString();
                // Listing the configuration as source and input makes the job depend on it.
                taskJob.SourceFile = configFilename;
                taskJob.InputFiles.Add(configFilename);
                taskJob.Caption = bucket.Key;
                taskJob.Tool = xgeTool;
                jobs.Add(taskJob);
            }

            taskJobs = jobs.ToArray();
            return (result);
        }

        /// <summary>
        /// The SceneXml files a process serialises: the exported scenes stored under the
        /// input-to-process parameters, else its own .xml inputs.
        /// </summary>
        private static IEnumerable<String> GetSceneXmlInputs(IProcess process)
        {
            // Only parameters whose key starts with the prefix count; a value that is not a node
            // sequence contributes nothing, and only File nodes are kept.
            List<String> inputs = process.Parameters
                .Where(p => p.Key.StartsWith(Consts.MetadataSerialiser_InputToProcessParameterPrefix))
                .SelectMany(p => (p.Value as IEnumerable<IContentNode>) ?? Enumerable.Empty<IContentNode>())
                .OfType<File>().Select(f => f.AbsolutePath).ToList();
            // Used only when the parameters gave no file: inputs a.xml, b.XML and c.txt give a.xml
            // and b.XML.
            if (!inputs.Any())
                inputs.AddRange(process.Inputs.OfType<File>().Select(f => f.AbsolutePath)
                    .Where(f => f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)));
            // Case is ignored, so "X:/a.xml" and "x:/A.XML" count once, the first kept.
            return (inputs.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A process parameter, or the default when it is not set.
        /// </summary>
        private static T GetParameter<T>(IProcess process, String name, T defaultValue)
        {
            // A value of another type, or a stored null, gives the default: a string "true" stored
            // for a bool parameter yields defaultValue.
            return (process.Parameters.ContainsKey(name) && process.Parameters[name] is T) ? (T)process.Parameters[name] : defaultValue;
        }
        #endregion // Private methods
    }

} // LORVIVIO.Pipeline.Processor.Map namespace
