/*
 * Prebuilds one map processing step by turning its export zip inputs into a graph of follow-on
 * build processes. Prebuild first validates the process and consults three singleton coordinators
 * (asset combine, inter-container LOD dependencies and metadata merge/split). It then extracts
 * each export zip into a source cache directory, sorts the extracted files, and wires them into
 * process builders: metadata serialiser, collision, material presets, instance placement, parent
 * texture dictionaries, clip dictionaries, asset packing and the Rage platform step. The builders
 * are turned into processes and returned together with a set of sync dependencies. LoadParameters
 * must run before any cache-directory or pipeline-switch lookup in Parameters, and ResetStaticData
 * clears the coordinator state that persists between Prebuild calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Model.MaterialPresets;
using LORVIVIO.Model.GlobalTXD;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;
using LORVIVIO.Pipeline.Services.Map;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Processor.Map.InterContainerLODDependencies;
using LORVIVIO.Pipeline.Processor.Map.MetadataMergeSplit;
using LORVIVIO.SceneXml.MapExport;

using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;

using AttrNames = LORVIVIO.SceneXml.AttrNames;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Map
{
    /// <summary>
    /// Pre Map processor; walk dependencies and setup new build pipelines for
    /// materials, bounds and rpf creation.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class PreProcess : MapProcessorBase
    {
        #region Constants
        private static readonly String DESCRIPTION = "Map Preprocessor";
        private static readonly String LOG_CTX = "Map PreProcess";
        /// <summary>
        /// Folder names joined onto cache paths: the animation names go under each clip
        /// dictionary's folder, the transformed drawables name goes under a source-zip cache
        /// folder, and the metadata, instance placement and processed bounds names go under a
        /// processed-zip cache folder.
        /// </summary>
        private static readonly String ANIMATION_WORKING_DIR_NAME = "map_animation";
        private static readonly String ANIMATION_GROUP_DIR_NAME = "group_2";
        private static readonly String ANIMATION_COMPRESSED_DIR_NAME = "compressed";
        private static readonly String METADATA_DIR_NAME = "map_metadata";
        private static readonly String INSTANCE_PLACEMENT_DIR_NAME = "instance_placement";
        private static readonly String PROCESSED_BOUNDS_DIR_NAME = "processed_bounds";
        private static readonly String TRANSFORMED_DRAWABLES_DIR_NAME = "transformed_drawables";
        /// <summary>
        /// Asset pack schedule written during Prebuild into the processed zip's cache folder; it is
        /// the single input of the asset pack builder.
        /// </summary>
        private static readonly String PROCESSED_MAP_ASSET_PACK_SCHEDULE_FILENAME = "map_asset_pack_schedule.xml";
        #endregion
        #region Constructor
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public PreProcess()
            : base(DESCRIPTION)
        {
        }
        #endregion

        #region IProcessor Interface Methods
        /// <summary>
        /// Generate any required dependency nodes simulating the cost of the map
        /// export.
        /// </summary>
        /// <param name="process"></param>
        /// <param name="dependencies"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param,
            IProcess process,
            IProcessorCollection processors,
            IContentTree targetContentTree,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            // Collects every node returned as syncDependencies; the extraction and metadata
            // helpers add to it, and because it is a HashSet, nodes added again by later inputs
            // are stored once.
            HashSet<IContentNode> invalidationDependenceies = new HashSet<IContentNode>();
            Stopwatch timer = Stopwatch.StartNew();

            // Both out values are set to empty arrays first, so every early return of false still
            // hands back non-null, empty results.
            resultantProcesses = new IProcess[0];
            syncDependencies = new IContentNode[0];

            // On success the process has exactly one output, and it is a ZipArchive Asset; the
            // later casts of Outputs.First() to Asset and File depend on this.
            if (!ValidateProcess(param, process))
            {
                return false;
            }

            // This runs before any read of this.Parameters below, such as the cache directories,
            // GTXD switches and instance placement settings.
            LoadParameters(param);

            // Worked out once and passed both to the collision builder, where it decides whether a
            // separate collision pack is made, and to the merge/split coordinator.
            bool buildingProcessedZips = this.BuildingProcessedZips(param);

            // A process the LOD dependencies coordinator has already handled, for instance as a
            // dependent of an earlier container, is only marked Prebuilt; it returns no new
            // processes and no sync dependencies.
            if (InterContainerLODDependencies.Coordinator.Instance.HasProcessBeenConsidered(process))
            {
                process.State = ProcessState.Prebuilt;

                return true;
            }

            Debug.Assert(process.Outputs.First() is Asset); // Checked in ValidateProcess
            Asset mapProcessZipAsset = (Asset)process.Outputs.First();
            // The substituted absolute path becomes the name of the zip archive in the asset pack
            // schedule built further down.
            String mapProcessZipAssetFullFilename = param.Branch.Environment.Subst(mapProcessZipAsset.AbsolutePath);

            ContentTreeHelper contentTreeHelper = new ContentTreeHelper(process.Owner);
            IContentNode[] sceneXmlNodes = contentTreeHelper.GetSceneXmlNodesFromExportZipNodes(process.Inputs);
            // A non-null merge node means this container's metadata is merged with other
            // containers, which picks the merged serialiser path below instead of the per-map one.
            IContentNode mergeSplitNode = contentTreeHelper.GetMetadataMergeNodeFromSceneXmlNodes(sceneXmlNodes);
            MetadataMergeSplit.MergeSplitDetails mergeDetails = null;

            // We'll be modifying these boolean node(s).
            String mapExportAdditionsPathname = Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "manifest", process.Outputs.First().Name, "MapExportAdditions.xml");
            String boundsProcessorAdditionsPathname = Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "manifest", process.Outputs.First().Name, "BoundsProcessorAdditions.xml");
            // Both paths come from the core branch assets even for a DLC branch; they become
            // metadata serialiser inputs and sync dependencies.
            String audioCollisionMapPathname = Path.Combine(param.CoreBranch.Assets, "maps", "ModelAudioCollisionList.csv");
            String sceneOverridesDirectory = Path.Combine(param.CoreBranch.Assets, "maps", "scene_overrides");

            // Stays null whenever a merge node exists; every later use checks for null first.
            ProcessBuilder mapMetadataProcessBuilder = null;

            // We output a map splits processed map zip that just contains an additions to the metadata exported
            // from the map combine process.
            if (mergeSplitNode == null)
            {
                if (!CreateMetadataSerialiserProcessBuilder(param, process, processors, targetContentTree, invalidationDependenceies,
                    mapExportAdditionsPathname, audioCollisionMapPathname, sceneOverridesDirectory, out mapMetadataProcessBuilder))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Failed to create metadata serialiser process.");
                    return (false);
                }
            }
            else
            {
                // An empty path makes CreateRAGEProcessBuilder leave out the map export additions
                // parameter, because the merged serialiser writes the additions file named in the
                // merge details instead.
                mapExportAdditionsPathname = String.Empty;

                // Merge details are fetched only the first time a merge node is seen; later
                // processes that share the node keep mergeDetails null, so the merged serialiser
                // and merged processes are built just once.
                if (!MetadataMergeSplit.Coordinator.Instance.HasMergeNodeBeenConsidered(mergeSplitNode))
                {
                    mergeDetails = MetadataMergeSplit.Coordinator.Instance.GetMergeDetails(mergeSplitNode, param, contentTreeHelper);
                }
            }

            // Computed before the builders are made and used at the end to decide whether the
            // coordinator's dependent processes are appended.
            bool processHasDependencies = InterContainerLODDependencies.Coordinator.Instance.ProcessHasDependencies(param, contentTreeHelper, process);

            // Run asset combine on inputs
            String mapCacheDirectory = (String)this.Parameters[Consts.MapProcess_SourceMapCacheDirectory];
            // The source map cache directory after environment substitution, made absolute; it is
            // shared by asset combine, the collision pack schedule and the merged content
            // processes.
            String mapCacheDirectoryFullPath = Path.GetFullPath(param.Branch.Environment.Subst(mapCacheDirectory));
            String combineDocumentPathname;

            // The coordinator may hand back a combine document path; a null or empty value means
            // no combine document applies to these inputs.
            if (!AssetCombine.Coordinator.Instance.ConsiderInputs(param, targetContentTree, contentTreeHelper,
                process.Inputs, mapCacheDirectoryFullPath, out combineDocumentPathname))
            {
                param.Log.ErrorCtx(LOG_CTX, "Asset Combine failed");
                return false;
            }

            if (mapMetadataProcessBuilder != null)
            {
                // The combine document is only passed on when one was produced.
                if (!String.IsNullOrEmpty(combineDocumentPathname))
                {
                    mapMetadataProcessBuilder.Parameters.Add(Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName, combineDocumentPathname);
                }

                // determine whether the source map is an LOD container
                bool isLODContainer = false;
                // The flags are ORed together, so a single LOD container among the inputs marks
                // the whole serialiser run as LOD; inputs (map, LOD) give true.
                foreach (IContentNode input in process.Inputs)
                {
                    isLODContainer |= contentTreeHelper.ExportNodeIsLODContainer(input);
                }
                mapMetadataProcessBuilder.Parameters.Add(Consts.MetadataSerialiser_IsLODParameterName, isLODContainer);
            }

            ProcessBuilder collisionProcessBuilder = null;
            ProcessBuilder collisionPackBuilder = null;
            bool buildCollision = true;
            // Collision defaults to on for each input that lacks the parameter, and once any input
            // turns it off it stays off; inputs with true, false, true give false.
            foreach (IContentNode input in process.Inputs)
            {
                buildCollision = buildCollision ? input.GetParameter(Constants.Map_Process_Collision, true) : buildCollision;
            }

            if (buildCollision)
            {
                // On success the collision builder is non-null, and the pack builder is non-null
                // only when processed zips are being built.
                if (!CreateCollisionProcessBuilder(param, process, processors, targetContentTree, boundsProcessorAdditionsPathname,
                    mapCacheDirectoryFullPath, buildingProcessedZips, out collisionProcessBuilder, out collisionPackBuilder))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Failed to create collision process.");
                    return (false);
                }
            }
            else
            {
                param.Log.MessageCtx(LOG_CTX, "Container content has been tagged to exclude collision.  " +
                    "No collision will be generated.");
            }

            // Assign the target scene the exported meshes as dependencies.
            List<ProcessBuilder> materialPresetProcessBuilders = new List<ProcessBuilder>();
            List<IContentNode> metadataInputsToProcess = new List<IContentNode>();
            List<String> outputDirectories = new List<String>();
            List<IContentNode> outputFiles = new List<IContentNode>();
            List<IContentNode> unprocessedCollisionInputNodes = new List<IContentNode>();
            List<IContentNode> clipDictionaryNodes = new List<IContentNode>();
            List<IContentNode> parentTextureDictionaryNodes = new List<IContentNode>();

            HashSet<IContentNode> exportXmlFileDependencies = new HashSet<IContentNode>();
            // Fills the lists declared above from the extracted zips; for a DLC branch where no
            // input zip exists on disk it only marks the process Prebuilt.
            ExtractAndProcessInputs(param, process, processors, contentTreeHelper, targetContentTree, mapMetadataProcessBuilder,
                collisionProcessBuilder, materialPresetProcessBuilders, invalidationDependenceies, outputFiles, outputDirectories,
                exportXmlFileDependencies, metadataInputsToProcess, unprocessedCollisionInputNodes,
                clipDictionaryNodes, parentTextureDictionaryNodes);

            // The state is checked here because ExtractAndProcessInputs sets Prebuilt when it
            // skips extraction, and none of the later wiring is wanted then.
            if (process.State == ProcessState.Prebuilt)
            {
                // Our input was a processed zip; we don't need to worry about any of the
                // post-stuff.
                return (true);
            }

            ProcessBuilder instanceMetadataProcessBuilder = null;
            ProcessBuilder assetPackerProcessBuilder = null;

            List<MapMetadataSerialiserManifestDependency> additionalManifestDependencies = new List<MapMetadataSerialiserManifestDependency>();
            List<ProcessBuilder> instancePlacementProcessBuilders = null;
            // May replace metadataInputsToProcess with the instance placement outputs and may
            // create the instance placement and instance metadata builders through the ref
            // parameters, so it must run before those lists are numbered and collected below.
            this.PrepareInstancePlacement(param, process, processors, targetContentTree, contentTreeHelper, exportXmlFileDependencies,
                collisionProcessBuilder, mapMetadataProcessBuilder, ref instanceMetadataProcessBuilder, additionalManifestDependencies,
                outputFiles, outputDirectories, mergeDetails, mapExportAdditionsPathname, ref metadataInputsToProcess, ref instancePlacementProcessBuilders);

            List<IProcess> parentTextureDictionaryProcesses = null;
            // The parent texture dictionary processes are only made when the GTXD pipeline is on,
            // either globally or for this branch and project.
            if (this.IsMapGtxdPipelineEnabled(param.Branch))
            {
                CreateParentTextureDictionaryProcessBuilder(param, process, processors, targetContentTree, contentTreeHelper, parentTextureDictionaryNodes, out parentTextureDictionaryProcesses);
            }

            List<ProcessBuilder> clipProcessBuilders = new List<ProcessBuilder>();
            List<IContentNode> processedClipContainerNodes = new List<IContentNode>();
            // Only File nodes are passed on; each one yields a clip dictionary, compression and
            // asset pack builder plus a processed clip container node.
            ProcessClipDictionaryInputs(param, processors, targetContentTree, clipDictionaryNodes.OfType<File>(), clipProcessBuilders, processedClipContainerNodes);

            if (mapMetadataProcessBuilder != null)
            {
                // add any LOD links to the dependencies
                IContentNode[] lodLinkDependencies = GetLODLinkDependencyNodes(process, contentTreeHelper);
                if (lodLinkDependencies.Length > 0)
                {
                    mapMetadataProcessBuilder.Inputs.AddRange(lodLinkDependencies);
                }

                // add parameters for the processed container xml files
                for (Int32 n = 0; n < metadataInputsToProcess.Count; n++)
	            {
                    // Keys are the prefix plus a zero-based index; two metadata inputs give
                    // prefix0 and prefix1.
                    String paramKey = String.Format("{0}{1}", Consts.MetadataSerialiser_InputToProcessParameterPrefix, n);
                    mapMetadataProcessBuilder.Parameters.Add(paramKey, metadataInputsToProcess[n]);
	            }
            }

            // This list is only filled while a collision builder exists, so it is empty whenever
            // collisionProcessBuilder is null.
            foreach (IContentNode item in unprocessedCollisionInputNodes)
            {
                collisionProcessBuilder.Inputs.Add(item);
            }

            // Create Asset pack to package up all the processed zips.
            if (!CreateAssetPackProcessBuilder(param, process, processors, targetContentTree, out assetPackerProcessBuilder))
            {
                param.Log.ErrorCtx(LOG_CTX, "Failed to create asset pack process.");
                return (false);
            }

            String processedZipDirectory = String.Empty;
            if (mergeSplitNode != null)
            {
                // For a merged container the metadata folder belongs to the merge node's processed
                // cache directory, not to this process's output.
                processedZipDirectory = GetProcessedZipAssetCacheDir(param, mergeSplitNode as File);
                processedZipDirectory = Path.Combine(processedZipDirectory, METADATA_DIR_NAME);
            }
            else
            {
                processedZipDirectory = GetProcessedZipAssetCacheDir(param, process.Outputs.First() as File);
                processedZipDirectory = Path.Combine(processedZipDirectory, METADATA_DIR_NAME);
            }

            ProcessBuilder rageProcessBuilder = null;
            // The output zip is passed as the input node so that the existing Rage processes that
            // consume it can be found and their outputs reused.
            if (!CreateRAGEProcessBuilder(param, process, processors, targetContentTree, process.Outputs.First(), processedZipDirectory,
                mapExportAdditionsPathname, boundsProcessorAdditionsPathname, out rageProcessBuilder))
            {
                param.Log.ErrorCtx(LOG_CTX, "Failed to create RAGE process.");
                return (false);
            }

            // Connect the outputs of the processed zip's directory to the input of the rpf creation
            // as well as the outputs of processed bounds and metadata creation
            String processedZipAssetDirectory = GetProcessedZipAssetCacheDir(param, mapProcessZipAsset);
            // The folder must exist on disk because the asset pack schedule is saved into it
            // during this prebuild.
            if (!System.IO.Directory.Exists(processedZipAssetDirectory))
                System.IO.Directory.CreateDirectory(processedZipAssetDirectory);

            String processedZipMetaDataDirectory = Path.Combine(processedZipAssetDirectory, METADATA_DIR_NAME);
            String processedZipBoundsDirectory = Path.Combine(processedZipAssetDirectory, PROCESSED_BOUNDS_DIR_NAME);
            String processedZipAssetPackSchedule = Path.Combine(processedZipAssetDirectory, PROCESSED_MAP_ASSET_PACK_SCHEDULE_FILENAME);

            // Only add the container xml files to the zip if it is not a merged container
            if (mergeSplitNode == null)
            {
                // A merged container gets its metadata from the merged serialiser, so its own
                // metadata folder is not packed.
                outputDirectories.Add(processedZipMetaDataDirectory);
            }

            AssetPackScheduleBuilder assetPackSchedule = new AssetPackScheduleBuilder();
            // One archive at the output zip path, overwriting duplicate entries; each file or
            // folder packed into it is also added as a Rage input so that step depends on it.
            AssetPackZipArchive assetPackArchive = assetPackSchedule.AddZipArchive(mapProcessZipAssetFullFilename, DuplicateBehaviour.Overwrite);
            foreach (IContentNode outputFile in outputFiles)
            {
                assetPackArchive.AddFile((outputFile as IFilesystemNode).AbsolutePath);
                rageProcessBuilder.Inputs.Add(outputFile);
            }
            foreach (String dir in outputDirectories)
            {
                assetPackArchive.AddDirectory(dir);
                rageProcessBuilder.Inputs.Add(targetContentTree.CreateDirectory(dir));
            }
            // The processed bounds folder is packed twice, once for each of the two patterns, but
            // only the *.ibn.zip view becomes a Rage input.
            assetPackArchive.AddDirectory(processedZipBoundsDirectory, null, "*.ibn.zip", false);
            assetPackArchive.AddDirectory(processedZipBoundsDirectory, null, "*.ibd.zip", false);
            rageProcessBuilder.Inputs.Add(targetContentTree.CreateDirectory(processedZipBoundsDirectory, "*.ibn.zip", false));

            // Clip containers are packed like the other processed files, and the Rage step waits
            // for them.
            foreach (File clipContainer in processedClipContainerNodes.OfType<File>())
            {
                assetPackArchive.AddFile(clipContainer.AbsolutePath);
                rageProcessBuilder.Inputs.Add(clipContainer);
            }


            // Saved now, during prebuild, so the file node created from it can be the asset pack
            // builder's input.
            assetPackSchedule.Save(processedZipAssetPackSchedule);
            IContentNode assetPackageSchedule = targetContentTree.CreateFile(processedZipAssetPackSchedule);
            assetPackerProcessBuilder.Inputs.Add(assetPackageSchedule);

            // Last but not least; sort out our dependencies.
            ICollection<IProcess> processCollection = new List<IProcess>();
            if (instancePlacementProcessBuilders != null)
            {
                foreach (ProcessBuilder pb in instancePlacementProcessBuilders)
                {
                    processCollection.Add(pb.ToProcess());
                }
            }
            
            if (instanceMetadataProcessBuilder != null)
            {
                processCollection.Add(instanceMetadataProcessBuilder.ToProcess());
            }

            if (parentTextureDictionaryProcesses != null)
            {
                processCollection.AddRange(parentTextureDictionaryProcesses);
            }

            if (materialPresetProcessBuilders.Count > 0)
            {
                materialPresetProcessBuilders.ForEach(materialProcess => processCollection.Add(materialProcess.ToProcess()));
            }

            if (mapMetadataProcessBuilder != null)
            {
                // The manifest dependencies collected from instance placement outputs are only
                // attached when at least one exists.
                if (additionalManifestDependencies.Any())
                {
                    mapMetadataProcessBuilder.Parameters.Add(Consts.MetadataSerialiser_AdditionalManifestDependenciesParameterName, additionalManifestDependencies);
                }
                processCollection.Add(mapMetadataProcessBuilder.ToProcess());
            }

            if (mergeDetails != null)
            {
                ProcessBuilder metadataPb = null;
                Directory outputDir = null;
                // Builds the single serialiser for all containers in the merge, writing into the
                // merge node's metadata folder; that folder node is then handed to the
                // coordinator.
                if (!CreateMetadataSerialiserProcessBuilderForMergeSplit(param, processors, contentTreeHelper, targetContentTree, invalidationDependenceies,
                    mergeDetails, combineDocumentPathname, 
                    audioCollisionMapPathname, sceneOverridesDirectory, out metadataPb, out outputDir))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Failed to create metadata serialiser process for merge.");
                    return (false);
                }

                // An empty list passed to the coordinator, which receives it as its bounds
                // dependencies argument.
                List<MapMetadataSerialiserManifestDependency> boundsDependencies = new List<MapMetadataSerialiserManifestDependency>();

                processCollection.Add(metadataPb.ToProcess());
                IProcess[] mergeSplitProcesses = MetadataMergeSplit.Coordinator.Instance.BuildMergedContentProcesses(mergeDetails, outputDir, mapCacheDirectoryFullPath, boundsDependencies, processors, process.Owner, targetContentTree, buildingProcessedZips);
                processCollection.AddRange(mergeSplitProcesses);
            }

            // When buildCollision is true, CreateCollisionProcessBuilder has succeeded, so
            // collisionProcessBuilder is non-null here.
            if (buildCollision)
            {
                processCollection.Add(collisionProcessBuilder.ToProcess());
                if (collisionPackBuilder != null)
                {
                    processCollection.Add(collisionPackBuilder.ToProcess());
                }
            }

            bool exportingHasProps = process.Inputs.Any(input => contentTreeHelper.ExportNodeIsPropContainer(input));

            // The asset pack process is only returned when an input is a prop container; otherwise
            // the schedule saved above is not consumed by any process in this collection.
            if (exportingHasProps)
            {
                processCollection.Add(assetPackerProcessBuilder.ToProcess());
            }

            // Always added; its inputs are the packed files, folders and clip containers wired
            // above.
            processCollection.Add(rageProcessBuilder.ToProcess());

            foreach (ProcessBuilder clipProcessBuilder in clipProcessBuilders)
            {
                processCollection.Add(clipProcessBuilder.ToProcess());
            }

            // Asked on every successful prebuild; the coordinator's own state decides which
            // combine processes, if any, it returns.
            IProcess[] combineProcesses = AssetCombine.Coordinator.Instance.BuildMergedContentProcesses(param, processors, process.Owner, targetContentTree);
            processCollection.AddRange(combineProcesses);

            if (processHasDependencies)
            { 
                // Add processes for other proc dictionaries which are dependent on this one
                IProcess[] dependentProcesses = InterContainerLODDependencies.Coordinator.Instance.GetDependentProcesses(process);
                processCollection.AddRange(dependentProcesses);
            }

            // Earlier SceneXml collection.
            IContentNode[] allSceneXmlNodes = contentTreeHelper.GetAllPropSceneXmlNodes();
            invalidationDependenceies.AddRange(allSceneXmlNodes);

            IContentNode[] allInteriorSceneXmlNodes = contentTreeHelper.GetAllInteriorSceneXmlNodes();
            invalidationDependenceies.AddRange(allInteriorSceneXmlNodes);

            IContentNode audioCollisionMap = targetContentTree.CreateFile(audioCollisionMapPathname);
            IContentNode directory = targetContentTree.CreateDirectory(sceneOverridesDirectory);
            invalidationDependenceies.Add(audioCollisionMap);
            invalidationDependenceies.Add(directory);

            // Both definition folders are added with a "*.*" filter and true as the third
            // argument, as the recursive folder nodes used for these dependencies.
            invalidationDependenceies.Add(targetContentTree.CreateDirectory(Path.Combine(param.CoreBranch.Metadata, "definitions/game/scene"), "*.*", true));
            invalidationDependenceies.Add(targetContentTree.CreateDirectory(Path.Combine(param.CoreBranch.Metadata, "definitions/rage/framework/src/fwscene"), "*.*", true));

            // State and the out values are only replaced on this fully successful path.
            process.State = ProcessState.Prebuilt;
            resultantProcesses = processCollection;
            syncDependencies = invalidationDependenceies;

            timer.Stop();
            // The log names the output zip without its extension, with the elapsed time in
            // milliseconds.
            String inputBasename = Path.GetFileNameWithoutExtension(mapProcessZipAsset.AbsolutePath);
            param.Log.MessageCtx(LOG_CTX, "Prebuild for '{0}' took {1} ms", inputBasename, timer.ElapsedMilliseconds);

            return (true);
        }
        #endregion // IProcessor

        #region Private Methods
        /// <summary>
        /// Determines whether the map GTXD pipeline is enabled for this branch.
        /// </summary>
        /// <returns></returns>
        private bool IsMapGtxdPipelineEnabled(IBranch branch)
        {
            // First consider the global value 
            bool gtxdEnabled = this.GetParameter(Consts.MapProcess_MapGTXDPipelineEnabled, false);
            // A true global parameter wins outright; only when it is false or absent is the
            // per-branch setting checked.
            if (gtxdEnabled)
                return gtxdEnabled;

            // Then consider the current branch.
            gtxdEnabled = this.IsMapGtxdPipelineEnabledForBranch(branch);
            if (gtxdEnabled)
                return gtxdEnabled;

            return false;
        }


        /// <summary>
        /// Determines whether the map GTXD pipeline is enabled for the branch.
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        private bool IsMapGtxdPipelineEnabledForBranch(IBranch branch)
        {
            // Semicolon-separated branch names; a missing or blank value disables the per-branch
            // route.
            String pipelinedEnabledBranches = this.GetParameter(Consts.MapProcess_MapGTXDPipelineEnabledPerBranch, String.Empty);
            if (String.IsNullOrWhiteSpace(pipelinedEnabledBranches))
                return false;

            // For "dev;main" with branch "dev" the branch passes and the project check decides;
            // branch "test" is rejected at once.
            ISet<String> branches = pipelinedEnabledBranches.Split(';').ToSet();
            if (!branches.Contains(branch.Name))
                return false;

            return IsMapGtxdPipelineEnabledForProject(branch.Project);
        }

        /// <summary>
        /// Determines whether the map GTXD pipeline is enabled for the project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private bool IsMapGtxdPipelineEnabledForProject(LORVIVIO.Configuration.IProject project)
        {
            // The reverse default applies here: a missing or blank project list allows every
            // project, since a branch has already been listed.
            String pipelineEnabledProjects = this.GetParameter(Consts.MapProcess_MapGTXDPipelineEnabledPerProject, String.Empty);
            if (String.IsNullOrWhiteSpace(pipelineEnabledProjects))
                return true;

            // Project "p1" against "p1;p2" gives true; against "p2" gives false.
            ISet<String> projects = pipelineEnabledProjects.Split(';').ToSet();
            if (projects.Contains(project.Name))
                return true;

            return false;
        }

        /// <summary>
        /// Get any input nodes whose processedmap.zip or .lodlink files are need if the
        /// is an LOD container.
        /// </summary>
        /// <param name="process"></param>
        /// <param name="contentTreeHelper"></param>
        private IContentNode[] GetLODLinkDependencyNodes(IProcess process, ContentTreeHelper contentTreeHelper)
        {
            // A HashSet, so a container reached through more than one combine input is returned
            // once.
            HashSet<IContentNode> sceneLODLinkDependencies = new HashSet<IContentNode>();

            // Filter out export nodes that are not LOD.
            IContentNode[] lodExportInputs = process.Inputs.Where(input => contentTreeHelper.ExportNodeIsLODContainer(input)).ToArray();
            IContentNode[] nonLODExportInputs = process.Inputs.Where(input => contentTreeHelper.ExportNodeIsMapContainer(input)).ToArray();

            if (lodExportInputs.Length > 0)
            {
                // LOD container case input .lodlink.
                IContentNode combineOutputNode = contentTreeHelper.GetCombineOutputForNodes(lodExportInputs);
                // With no combine output there is nothing to pair with, and an empty array is
                // returned.
                if (combineOutputNode != null)
                {
                    HashSet<IContentNode> combineInputs = contentTreeHelper.GetAllInputsForNode(combineOutputNode);
                    IContentNode[] mapInputs = combineInputs.Where(input => contentTreeHelper.ExportNodeIsMapContainer(input)).ToArray();

                    foreach (IFilesystemNode mapInput in mapInputs.OfType<IFilesystemNode>())
                    {
                        // The dependency is the sibling .xml of each paired map container's export
                        // file, created as a platform independent asset; "a.zip" gives "a.xml".
                        String mapXmlPathname = Path.ChangeExtension(mapInput.AbsolutePath, "xml");
                        IContentNode mapXmlNode = contentTreeHelper.CreateAsset(mapXmlPathname, Platform.Platform.Independent);
                        sceneLODLinkDependencies.Add(mapXmlNode);
                    }
                }
            }
            else if (nonLODExportInputs.Length > 0)
            {
                // Non-LOD container case Input .lodlink from LOD container
                IContentNode combineOutputNode = contentTreeHelper.GetCombineOutputForNodes(nonLODExportInputs);
                // The mirror case: a map container depends on the .xml of the LOD containers
                // combined with it.
                if (combineOutputNode != null)
                {
                    HashSet<IContentNode> combineInputs = contentTreeHelper.GetAllInputsForNode(combineOutputNode);
                    IContentNode[] lodInputs = combineInputs.Where(input => contentTreeHelper.ExportNodeIsLODContainer(input)).ToArray();

                    foreach(IFilesystemNode lodInput in lodInputs.OfType<IFilesystemNode>())
                    {
                        String lodXmlPathname = Path.ChangeExtension(lodInput.AbsolutePath, "xml");
                        IContentNode lodXmlNode = contentTreeHelper.CreateAsset(lodXmlPathname, Platform.Platform.Independent);
                        sceneLODLinkDependencies.Add(lodXmlNode);
                    }
                }
            }
            
            return (sceneLODLinkDependencies.ToArray());
        }

        /// <summary>
        /// Get additional dependencies from the target scene file; including 
        /// exported processed-map.zip and .xml files for all referenced
        /// containers.
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        private void GetSceneDependencies(Scene scene, IProcess process,
            ISet<IContentNode> exportXmlFileDependencies, ISet<IContentNode> processedZipDependencies, ISet<IContentNode> materialDependencies)
        {
            // Local set that makes sure each referenced container file is followed only once,
            // however many objects reference it.
            ISet<IContentNode> dependencies = new HashSet<IContentNode>();

            // Forced processed Container deps.
            foreach (TargetObjectDef objDef in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (objDef.IsRefObject() && objDef.RefFile != null)
                {
                    IContentNode refContainerNode = process.Owner.CreateFile(objDef.RefFile);
                    // Add returns false for a container already seen, and MiloTri references are
                    // recorded but not followed to their processed zips.
                    if (dependencies.Add(refContainerNode) && (!objDef.IsMiloTri()))
                    {
                        // Finds every process that reads the referenced container and keeps the
                        // outputs whose path ends in ".zip".
                        IEnumerable<File> targetOutputs = Search.FindProcessesWithInput(process.Owner, refContainerNode).
                            SelectMany(p => p.Outputs).OfType<File>();
                        IEnumerable<File> processedZips = targetOutputs.Where(n => n.AbsolutePath.EndsWith(".zip"));

                        foreach (File processedZip in processedZips)
                        {
                            // The export xml sits beside its zip with the same name; "x.zip" gives
                            // "x.xml".
                            String xmlFilename = Path.ChangeExtension(processedZip.AbsolutePath, "xml");
                            exportXmlFileDependencies.Add(process.Owner.CreateFile(xmlFilename));

                            // Goes one step further: the .zip outputs of processes that read the
                            // processed zip are collected as processed zip dependencies.
                            IEnumerable<IProcess> sourceOutputs = Search.FindProcessesWithInput(process.Owner, processedZip);
                            IEnumerable<File> processedZipDeps = sourceOutputs.SelectMany(p => p.Outputs).
                                OfType<File>().Where(n => n.AbsolutePath.EndsWith(".zip"));
                            processedZipDependencies.AddRange(processedZipDeps);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects lowercased names of dynamic objects and entity set members; the caller tests
        /// drawable file-name prefixes against this list with a case-sensitive Contains.
        /// </summary>
        private void GetSceneDynamicObjects(Scene scene, ICollection<String> objectList)
        {
            foreach (TargetObjectDef objDef in scene.Walk(Scene.WalkMode.DepthFirst))
            {
                if (objDef.IsObject())
                {
                    if (((objDef.IsDynObject()) || (objDef.IsPartOfAnEntitySet())))
                    {
                        objectList.Add(objDef.Name.ToLower());
                    }
                }
            }
        }


        /// <summary>
        /// Get additional dependencies from the material definitions for a map scene.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="materials"></param>
        /// <param name="dependencies"></param>
        private void GetSceneMaterialDependencies(IContentTree owner, IEnumerable<MaterialDef> materials, ISet<IContentNode> dependencies)
        {
            // Recursive: a material with sub-materials contributes only its sub-materials'
            // textures, never its own.
            foreach (MaterialDef material in materials)
            {
                if (material.HasSubMaterials)
                {
                    GetSceneMaterialDependencies(owner, material.SubMaterials, dependencies);
                    continue;
                }
                // Each texture path becomes a file node in the owner tree, and the set drops
                // repeats.
                dependencies.AddRange(material.Textures.Select(texture => owner.CreateFile(texture.FilePath)));
            }
        }

        /// <summary>
        /// After extracting the initial map export zip files, need to prepare the instance placement processors 
        /// with intersection loaders and make sure that they are dependent on the relevant zip inputs/outputs.
        /// </summary>
        /// <returns>True if successfully created all inputs, false if errors were reported</returns>
        private bool PrepareInstancePlacement(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree targetContentTree, ContentTreeHelper contentTreeHelper,
            HashSet<IContentNode> exportXMLDependencies, ProcessBuilder collisionProcessBuilder, ProcessBuilder metadataProcessBuilder, ref ProcessBuilder instanceMetadataProcessBuilder,
            List<MapMetadataSerialiserManifestDependency> additionalManifestDependencies,
            List<IContentNode> outputFiles, List<String> outputDirectories, MetadataMergeSplit.MergeSplitDetails metadataMergeSplitDetails,
            String mapExportAdditionsPathname, ref List<IContentNode> metadataInputsToProcess, ref List<ProcessBuilder> instancePlacementProcessBuilders)
        {
            // The whole step is skipped unless the parameter exists and is true; a missing
            // parameter counts as off.
            if (Parameters.ContainsKey(Consts.MapProcess_MapInstancePlacementPipelineEnabled) && ((bool)Parameters[Consts.MapProcess_MapInstancePlacementPipelineEnabled]) == true)
            {
                List<IContentNode> metadataOutputs = new List<IContentNode>();

                // First create the instance placement but without the isect info
                if (!CreateInstancePlacementProcessBuilder(param, process, processors, targetContentTree, contentTreeHelper,
                    metadataInputsToProcess, exportXMLDependencies, out metadataOutputs, out instancePlacementProcessBuilders))
                {
                    // When no instance placement builder can be made this still returns true and
                    // none of the wiring below runs.
                    return (true);
                }

                // Merge collision outputs will all be processed by the engine (so they need to be inputs to the collision processor).
                if (collisionProcessBuilder != null)
                {
                    // Each instance placement builder's outputs become collision inputs, so
                    // collision runs after placement.
                    foreach (ProcessBuilder pb in instancePlacementProcessBuilders)
                    {
                        collisionProcessBuilder.Inputs.AddRange(pb.Outputs);
                    }
                }

                // Similarly, any instance placement outputs will need to be inputs into the metadata serialiser, since they are
                // in the map's processed zip
                if (metadataProcessBuilder != null)
                {
                    // Likewise the metadata serialiser reads the placement outputs, because they
                    // go into the map's processed zip.
                    foreach (ProcessBuilder pb in instancePlacementProcessBuilders)
                    {
                        metadataProcessBuilder.Inputs.AddRange(pb.Outputs);
                    }
                }

                // Now update the processed container xml objects as well
                metadataInputsToProcess = metadataOutputs;

                // Update the additional dependencies list with new instance placement processor outputs
                foreach (ProcessBuilder instanceProcessBuilder in instancePlacementProcessBuilders)
                {
                    // Every builder holds the same list object, created once in
                    // CreateInstancePlacementProcessBuilder, that contains the shared output
                    // folder.
                    List<IContentNode> additionalManifestDependencyNodes =
                        instanceProcessBuilder.Parameters[Consts.InstancePlacement_AdditionalManifestDependenciesParameter] as List<IContentNode>;

                    additionalManifestDependencyNodes.ForEach(output =>
                        {
                            MapMetadataSerialiserManifestDependency mapMSMD = null;
                            // A file output is packed as a file and listed as a manifest
                            // dependency by path.
                            if (output is File)
                            {
                                File outputFile = output as File;
                                String outputPath = outputFile.AbsolutePath;
                                outputFiles.Add(output);
                                mapMSMD = new MapMetadataSerialiserManifestDependency(outputPath, false);
                            }
                            else if (output is Directory)
                            {
                                Directory outputDir = output as Directory;
                                String outputPath = outputDir.AbsolutePath;
                                // A folder is added once: with two placement types both builders
                                // report the same folder, and the second time a dependency with
                                // that IMAPPath already exists, so it is neither packed nor listed
                                // again.
                                IEnumerable<MapMetadataSerialiserManifestDependency> existingDependencies = additionalManifestDependencies.Where(
                                    dependency => (dependency.IMAPPath == outputPath));
                                if (!existingDependencies.Any())
                                {
                                    outputDirectories.Add(outputPath);
                                    // Folder dependencies are listed with an "*.imap" filter.
                                    mapMSMD = new MapMetadataSerialiserManifestDependency(outputPath, "*.imap", false);
                                }
                            }

                            if (mapMSMD != null)
                            {
                                additionalManifestDependencies.Add(mapMSMD);
                            }
                        });
                }
                
                // Create the instance metadata process now populated with the relevant inputs
                if (metadataMergeSplitDetails != null)
                {
                    // Update the tag parameters parameter in place each of the input nodes stored on the merge database
                    foreach (File input in metadataInputsToProcess)
                    {
                        String inputName = Path.GetFileName(input.AbsolutePath);
                        for (Int32 n = 0; n < metadataMergeSplitDetails.InputSceneXmlNodes.Count(); n++)
                        {
                            String searchInputFilename = Path.GetFileName((metadataMergeSplitDetails.InputSceneXmlNodes[n] as File).AbsolutePath);
                            // Matches by file name alone, ignoring case; the match is kept as the
                            // SourceInputParameter and the merge entry is replaced by the
                            // placement output, so the merged serialiser can later trace back to
                            // the original scene xml.
                            if (String.Compare(searchInputFilename, inputName, true) == 0)
                            {
                                input.Parameters[Consts.MetadataSerialiser_SourceInputParameter] = metadataMergeSplitDetails.InputSceneXmlNodes[n];
                                metadataMergeSplitDetails.InputSceneXmlNodes[n] = input;
                            }
                        }
                    }

                    // We output a map splits processed map zip that just contains an additions to the metadata exported
                    // from the map combine process.
                    mapExportAdditionsPathname = Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "manifest", process.Outputs.First().Name, "MapExportAdditions.xml");

                    // The instance metadata serialiser reads every placement builder's outputs and
                    // writes into this map's metadata folder.
                    if (!CreateInstanceMetadataSerialiserProcessBuilder(param, process, processors, targetContentTree, instancePlacementProcessBuilders.Select(pb => pb.Outputs), mapExportAdditionsPathname, out instanceMetadataProcessBuilder))
                    {
                        param.Log.ErrorCtx(LOG_CTX, "Failed to create metadata serialiser process.");
                        return (false);
                    }

                    instanceMetadataProcessBuilder.Parameters.Add(Consts.MetadataSerialiser_AdditionalManifestDependenciesParameterName, additionalManifestDependencies);
                }
            }

            return (true);
        }

        /// <summary>
        /// Validate the map preprocess.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateProcess(IEngineParameters param, IProcess process)
        {
            // A missing input is recorded but checking goes on; each output check returns at once.
            bool valid = true;

            if (!process.Inputs.Any())
            {
                param.Log.ErrorCtx(LOG_CTX, "Map PreProcess requires one or more input nodes.");
                valid = false;
            }

            // Exactly one output is required; zero or two outputs both fail.
            if (1 != process.Outputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Map PreProcess requires one or more input nodes.");
                return (false);
            }

            IContentNode outputNode = process.Outputs.First();
            if (!(outputNode is Asset))
            {
                param.Log.ErrorCtx(LOG_CTX, "Map PreProcess output must be of type Asset.");
                return (false);
            }

            Asset outputAsset = (Asset)outputNode;
            // The output must be a zip archive asset, which Prebuild relies on when it builds
            // cache paths from it.
            if (FileType.ZipArchive != outputAsset.AssetType)
            {
                param.Log.ErrorCtx(LOG_CTX, "Map PreProcess output Asset must have an AssetType of ZipArchive.");
                return (false);
            }

            return (valid);
        }

        /// <summary>
        /// Extract the export zip inputs and wire their content into the metadata, collision,
        /// material preset, clip dictionary and parent texture dictionary processing.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="contentTreeHelper"></param>
        /// <param name="targetContentTree"></param>
        /// <param name="mapMetadataProcessBuilder"></param>
        /// <param name="collisionProcessBuilder"></param>
        /// <param name="outputFiles"></param>
        /// <param name="outputDirectories"></param>
        private void ExtractAndProcessInputs(IEngineParameters param, IProcess process, IProcessorCollection processors,
            ContentTreeHelper contentTreeHelper, IContentTree targetContentTree,
            ProcessBuilder mapMetadataProcessBuilder, ProcessBuilder collisionProcessBuilder,
            ICollection<ProcessBuilder> materialPresetProcessBuilders, ICollection<IContentNode> syncDependenciesCollection,
            ICollection<IContentNode> outputFiles, ICollection<String> outputDirectories,
            ISet<IContentNode> exportXmlFileDependencies,
            ICollection<IContentNode> metadataInputsToProcess, ICollection<IContentNode> unprocessedCollisionInputNodes,
            ICollection<IContentNode> clipDictionaryNodes, ICollection<IContentNode> parentTextureDictionaryNodes)
        {
            // Index for the numbered collision parameters; it only advances for inputs that
            // extract successfully, so keys stay contiguous. Inputs A (ok), B (missing file), C
            // (ok) give suffixes 0 and 1.
            int collisionProcessInputCount = 0;

            if (param.Branch.Project.IsDLC && !param.Branch.Project.ForceFlags.AllNewContent)
            {
                // Only bother doing the map extraction is core no longer contains one of our
                // map pack files.
                bool regenerateContent = true;
                // The first input zip found on disk stops the search and extraction goes ahead; if
                // none exists the process is marked Prebuilt and the caller returns straight away.
                foreach (IContentNode processInput in process.Inputs)
                {
                    if (processInput is Asset && (FileType.ZipArchive == (processInput as Asset).AssetType))
                    {
                        Asset inputAsset = (processInput as Asset);
                        String dependencyFilename = param.Branch.Environment.Subst(inputAsset.AbsolutePath);
                        if (System.IO.File.Exists(dependencyFilename))
                        {
                            regenerateContent = false;
                            break;
                        }
                    }
                }

                if (regenerateContent)
                {
                    process.State = ProcessState.Prebuilt;
                    return;
                }
            }

            // True only when every input is a prop container, and for an empty input list; the
            // collision step receives it as a flag.
            bool allInputsAreProps = process.Inputs.All(contentTreeHelper.ExportNodeIsPropContainer);
            if (collisionProcessBuilder != null)
            {
                collisionProcessBuilder.SetParameter<bool>(Consts.Collision_AllInputsAreProps, allInputsAreProps);
            }

            foreach (IContentNode input in process.Inputs)
            {
                String collisionProcessInputPathname;
                // Only zip archive assets are extracted; any other input is ignored and does not
                // advance the collision index.
                if ((input is Asset) && 
                    ((FileType.ZipArchive == (input as Asset).AssetType)))
                {
                    Asset inputAsset = (input as Asset);
                    String assetFilename = param.Branch.Environment.Subst(inputAsset.AbsolutePath);
                    String assetDirOut = GetSourceZipAssetCacheDir(param, inputAsset);
                    if (!System.IO.File.Exists(assetFilename))
                    {
                        // A missing zip or a folder that cannot be created is logged and the input
                        // skipped; processing goes on with the next input.
                        param.Log.Error("Input file: '{0}' does not exist.", assetFilename);
                    }
                    else if (!System.IO.Directory.CreateDirectory(assetDirOut).Exists)
                    {
                        param.Log.Error("Destination directory: '{0}' does not exist and could not be created.  Is it locked?",
                            assetDirOut);
                    }
                    else
                    {
                        IEnumerable<String> extractedFiles;
                        bool extracted = true;
                        // A full rebuild or forced rebuild extracts every entry with overwrite;
                        // otherwise only newer entries are extracted. Either way extractedFiles
                        // drives the sorting below.
                        if ((process.Rebuild == RebuildType.Full) || param.Flags.HasFlag(EngineFlags.ForceRebuild))
                        {
                            extracted = Services.Zip.ExtractAll(assetFilename, assetDirOut, true, null, out extractedFiles);
                        }
                        else
                        {
                            extracted = Services.Zip.ExtractNewer(assetFilename, assetDirOut, null, out extractedFiles);
                        }

                        if (!extracted)
                        {
                            param.Log.Error("Extracting '{0}' to '{1}' failed.", (input as File).AbsolutePath, assetDirOut);
                            continue;
                        }
                        
                        List<String> drawableNames = new List<String>();
                        List<IContentNode> drawableContentNodes = new List<IContentNode>();
                        List<IContentNode> transformedDrawableContentNodes = new List<IContentNode>();
                        bool propContainer = contentTreeHelper.ExportNodeIsPropContainer(input);
                        // The export scene xml sits beside the export zip with the same name.
                        String exportZipSceneXmlPath = Path.ChangeExtension(assetFilename, ".xml");
                        Scene exportZipScene = new Scene(contentTreeHelper.ContentTree, contentTreeHelper, exportZipSceneXmlPath, LoadOptions.All, true);
                        List<String> dynamicObjectList = new List<String>();
                        // Dynamic objects are only gathered for non-prop containers; for props the
                        // list stays empty.
                        if (!propContainer)
                        {
                            // Get a list of dynamic objects.
                            GetSceneDynamicObjects(exportZipScene, dynamicObjectList);
                        }

                        // Drawable and texture dictionary copies go to this folder inside the
                        // source cache directory, where the collision and parent texture steps
                        // work on them.
                        String transformedDirectory = Path.Combine(assetDirOut, TRANSFORMED_DRAWABLES_DIR_NAME);

                        foreach (String extractedFilename in extractedFiles)
                        {
                            // The file types come from the chain of extensions: one type means a
                            // plain file, more than one means an archive with its inner kind
                            // second, and a name with no recognised type is dropped.
                            String[] extension = Filename.GetExtensions(extractedFilename);
                            FileType[] fileTypes = Filename.GetFileTypes(extension);
                            IContentNode extractedFileNode = targetContentTree.CreateFile(extractedFilename);
                            // We keep track of the non zip files
                            if (fileTypes.Length == 1)
                            {
                                // Zip metadata and export stream files are left out of the packed
                                // outputs.
                                if (fileTypes[0] != FileType.ZipArchiveMetaData && fileTypes[0] != FileType.ZipArchiveExportStream)
                                {
                                    outputFiles.Add(extractedFileNode);
                                }
                            }
                            // If we encountered a zip file containing another archive we need to detect the type of the archive 
                            // before we can add it into the output files
                            else if (fileTypes.Length > 1)
                            {
                                // special case here is for clip dictionaries which contain a zip archive.
                                if (fileTypes[0] == FileType.ZipArchive && fileTypes[1] == FileType.ClipDictionary)
                                {
                                    // Clip dictionary archives are not packed directly;
                                    // ProcessClipDictionaryInputs turns each into its own
                                    // animation pipeline.
                                    clipDictionaryNodes.Add(targetContentTree.CreateFile(extractedFilename));
                                }
                                else if (propContainer && (fileTypes[0] == FileType.ZipArchive) && (fileTypes[1] == FileType.ZipArchiveDrawables))
                                {
                                    // Prop containers have their material's extracted here.
                                    String materialFilename = Path.GetFileName(extractedFilename);
                                    // For prop containers every drawable goes on the collision
                                    // drawable list, and the extracted file is a collision input
                                    // while the transformed copy is its output.
                                    drawableNames.Add(materialFilename);
                                    String filename = Path.Combine(transformedDirectory, materialFilename);
                                    transformedDrawableContentNodes.Add(targetContentTree.CreateFile(filename));
                                    drawableContentNodes.Add(extractedFileNode);

                                    // Only the transformed copy is added to the packed outputs,
                                    // not the extracted original.
                                    CopyToTransformedDirectory(targetContentTree, outputFiles, transformedDirectory, extractedFilename, filename);

                                    ProcessMaterialPresets(param, targetContentTree, processors, inputAsset, filename, ref materialPresetProcessBuilders);
                                }
                                else if (((fileTypes[0] == FileType.ZipArchive) && (fileTypes[1] == FileType.ZipArchiveDrawables)))
                                {
                                    // Non-prop drawables feed the parent texture dictionary step
                                    // as well as the transformed copy.
                                    parentTextureDictionaryNodes.Add(targetContentTree.CreateFile(extractedFilename));

                                    String drawableId = "";
                                    String fileOnly = Path.GetFileName(extractedFilename);
                                    String transformedFileName = Path.Combine(transformedDirectory, fileOnly);
                                    // The id is the text before the first dot, so "rock_01.a.zip"
                                    // gives "rock_01"; a name without a dot gives an empty id.
                                    int nodeLoc = fileOnly.IndexOf(".");
                                    if (nodeLoc != -1)
                                    {
                                        drawableId = fileOnly.Substring(0, nodeLoc);
                                    }

                                    // Check if this a "dynamic drawable" which does'nt make it into the final build.
                                    if (dynamicObjectList.Contains(drawableId))
                                    {
                                        drawableNames.Add(fileOnly);
                                        transformedDrawableContentNodes.Add(targetContentTree.CreateFile(transformedFileName));
                                        drawableContentNodes.Add(targetContentTree.CreateFile(extractedFilename));
                                    }

                                    CopyToTransformedDirectory(targetContentTree, outputFiles, transformedDirectory, extractedFilename, transformedFileName);

                                    ProcessMaterialPresets(param, targetContentTree, processors, inputAsset, transformedFileName, ref materialPresetProcessBuilders);
                                }
                                else if (((fileTypes[0] == FileType.ZipArchive) && (fileTypes[1] == FileType.ZipTXD)))
                                {
                                    // Texture dictionary archives go to the parent texture step
                                    // and are copied for packing, but have no material presets and
                                    // no collision role.
                                    parentTextureDictionaryNodes.Add(targetContentTree.CreateFile(extractedFilename));

                                    String assetFilenameOnly = Path.GetFileName(extractedFilename);
                                    String transformedFileName = Path.Combine(transformedDirectory, assetFilenameOnly);
                                    CopyToTransformedDirectory(targetContentTree, outputFiles, transformedDirectory, extractedFilename, transformedFileName);
                                }
                                else if ((fileTypes[0] == FileType.ZipArchive && fileTypes[1] == FileType.ZipArchiveContainers))
                                {
                                    // add in .ityp and .imap files into outputfiles
                                    String containerFileName = Path.GetFileName(extractedFilename);
                                    
                                    // Find the corresponding container name in the xmlcontainers
                                    String nodeName = "";
                                    // The container object is looked up in the export scene by the
                                    // name before the first dot.
                                    int nodeLocation = containerFileName.IndexOf(".");
                                    if (nodeLocation != -1)
                                    {
                                        nodeName = containerFileName.Substring(0, nodeLocation);
                                    }
                                    TargetObjectDef containerNode = exportZipScene.FindObject(nodeName);
                                    // A container found in the scene and not flagged as cloth is
                                    // marked as needing tuning; an unknown name is packed without
                                    // the flag.
                                    if (containerNode != null && !containerNode.GetAttribute(AttrNames.OBJ_IS_CLOTH, false))
                                    {
                                        extractedFileNode.SetParameter(Constants.ParamMap_NeedsTuning, true);
                                    }
                                    outputFiles.Add(extractedFileNode);
                                }
                                else
                                {
                                    // catch all for other zip files.
                                    outputFiles.Add(extractedFileNode);
                                }
                            }
                        }

                        ISet<IContentNode> processedZipDependencies = new HashSet<IContentNode>();
                        ISet<IContentNode> materialDependencies = new HashSet<IContentNode>();
                        // exportXmlFileDependencies is shared by all inputs and keeps growing, so
                        // each input adds the whole accumulated set to the sync dependencies; the
                        // HashSet keeps a single copy.
                        GetSceneDependencies(exportZipScene, process, exportXmlFileDependencies, processedZipDependencies, materialDependencies);

                        // Update the Max xml to the sync dependency. We assume the extraction just has pulled
                        // the scene.xml for the map but put a new one.
                        syncDependenciesCollection.AddRange(exportXmlFileDependencies);
                        syncDependenciesCollection.AddRange(processedZipDependencies);

                        // Pass the MaxXML to collision processor.
                        IContentNode mapExportSceneXmlNode = targetContentTree.CreateFile(exportZipSceneXmlPath);

                        // The returned node is not kept; the call registers the cache folder in
                        // the target tree.
                        targetContentTree.CreateDirectory(assetDirOut);

                        // Filter out files which have been marked for exclusion (via AssetCombine coordinator)
                        String[] filesMarkedForExclude = Pipeline.Processor.Map.AssetCombine.Coordinator.Instance.GetFilesMarkedForExclude(input);
                        // For each excluded name the first output file with that name, compared
                        // without case, is removed; a name with no match changes nothing.
                        for (Int32 n = 0; n < filesMarkedForExclude.Length; n++)
                        {
                            String fileMarkedForExclusion = filesMarkedForExclude[n];
                            IContentNode outputFileMarkedForExclusion = outputFiles.FirstOrDefault(outputFile =>
                                fileMarkedForExclusion.Equals(Path.GetFileName((outputFile as IFilesystemNode).AbsolutePath), StringComparison.OrdinalIgnoreCase));
                            if (outputFileMarkedForExclusion != null)
                            {
                                outputFiles.Remove(outputFileMarkedForExclusion);
                            }
                        }

                        // Add Input container .xml file and the export zip dependency for the collision processor.
                        // mapMetadataProcessBuilder is not null unless I have already run...
                        // this can happen in the map container split.
                        if (mapMetadataProcessBuilder != null)
                        {
                            // Each scene xml becomes both a serialiser input and a numbered
                            // metadata input, in input order.
                            mapMetadataProcessBuilder.Inputs.Add(mapExportSceneXmlNode);
                            metadataInputsToProcess.Add(mapExportSceneXmlNode);
                            
                            // Need export zip dependency or merge/split won't create a correct dep which means it will stomp
                            // file we need.
                            mapMetadataProcessBuilder.Inputs.AddRange(exportXmlFileDependencies);
                        }

                        // Remove the unprocessed collision zip from the output of the PreProcess
                        // as the one outputted from the collision process is used instead.
                        if (Collision.GetUnprocessedCollisionPathname(extractedFiles, out collisionProcessInputPathname))
                        {
                            outputFiles.Remove(outputFiles.First(outputFile => (outputFile as IFilesystemNode).AbsolutePath.Equals(collisionProcessInputPathname, StringComparison.OrdinalIgnoreCase)));
                        }

                        // Wire up collision processor so it can perform processing of
                        // unprocessed bounds files and .maxxml.
                        if (collisionProcessBuilder != null)
                        {
                            if (Collision.GetUnprocessedCollisionPathname(extractedFiles, out collisionProcessInputPathname))
                            {
                                // The unprocessed bounds zip is queued and only added to the
                                // collision builder after instance placement has been prepared in
                                // Prebuild.
                                unprocessedCollisionInputNodes.Add(targetContentTree.CreateFile(collisionProcessInputPathname));
                                String unprocessedBoundsZipKey = String.Format("{0}{1}", Consts.Collision_UnprocessedBoundsZipParameterPrefix, collisionProcessInputCount);
                                collisionProcessBuilder.Parameters.Add(unprocessedBoundsZipKey, collisionProcessInputPathname);
                            }
                            if (drawableNames.Count > 0)
                            {
                                String drawableListKey = String.Format("{0}{1}", Consts.Collision_DrawableListParameterPrefix, collisionProcessInputCount);
                                // Drawable names are joined with ";", so two drawables give
                                // "a.zip;b.zip" under the key for this input's index.
                                String drawableListValue = String.Join(";", drawableNames.Select<String, String>(i => i.ToString()).ToArray());
                                collisionProcessBuilder.Parameters.Add(drawableListKey, drawableListValue);
                            }
                            String sceneXmlKey = String.Format("{0}{1}", Consts.Collision_SceneXmlParameterPrefix, collisionProcessInputCount);
                            collisionProcessBuilder.Parameters.Add(sceneXmlKey, exportZipSceneXmlPath);
                            // Every input gets its scene xml path and scene type under the same
                            // numeric suffix, so the collision step can match the keys up per
                            // input.
                            String sceneType = contentTreeHelper.GetSceneTypeForExportNode(input);
                            String sceneTypeKey = String.Format("{0}{1}", Consts.Collision_SceneTypeParameterPrefix, collisionProcessInputCount);
                            collisionProcessBuilder.Parameters.Add(sceneTypeKey, sceneType);
                            collisionProcessBuilder.Inputs.Add(targetContentTree.CreateFile(exportZipSceneXmlPath));

                            // Build up our contentNode dependencies for collision as well
                            collisionProcessBuilder.Inputs.AddRange(exportXmlFileDependencies);
                            collisionProcessBuilder.Inputs.AddRange(processedZipDependencies);
                            // Drawables read by collision are inputs and their transformed copies
                            // are outputs, tying collision to the files it rewrites.
                            collisionProcessBuilder.Inputs.AddRange(drawableContentNodes);
                            collisionProcessBuilder.Outputs.AddRange(transformedDrawableContentNodes);
                        }

                        if (contentTreeHelper.ExportNodeIsOcclusionContainer(input))
                        { 
                            // Remove .occl if earlier exists.  otherwise our map zip will have it in the test game folder for the test game client.
                            String occlusionXmlFilename = String.Format("{0}.occl.zip", input.Name);
                            IContentNode occlusionContentNode = outputFiles.FirstOrDefault(outputFile =>
                                occlusionXmlFilename.Equals(Path.GetFileName((outputFile as IFilesystemNode).AbsolutePath), StringComparison.OrdinalIgnoreCase));
                            if (occlusionContentNode != null)
                            {
                                outputFiles.Remove(occlusionContentNode);
                            }
                        }

                        // Advanced only after the input is fully wired, so failed inputs leave no
                        // gap in the numbered keys.
                        collisionProcessInputCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Copies one extracted archive into the transformed folder, overwriting any earlier copy,
        /// and adds the copy to the packed outputs; the folder is created on first use.
        /// </summary>
        private static void CopyToTransformedDirectory(IContentTree targetContentTree, ICollection<IContentNode> outputFiles, String transformedDirectory, String extractedPathname, String transformedDrawable)
        {
            // Copy over our drawables into a directory for the pre-bounds so we can transform them appropriately.
            if (!System.IO.Directory.Exists(transformedDirectory))
            {
                System.IO.Directory.CreateDirectory(transformedDirectory);
            }
            System.IO.File.Copy(extractedPathname, transformedDrawable, true);
            IContentNode extractedFileNode = targetContentTree.CreateFile(transformedDrawable);

            outputFiles.Add(extractedFileNode);
        }

        /// <summary>
        /// Extracts a drawable zip so its material files can be found, and adds a material preset
        /// builder only when some are present.
        /// </summary>
        private bool ProcessMaterialPresets(IEngineParameters param, IContentTree targetContentTree, IProcessorCollection processors, File asset, String drawableZip, ref ICollection<ProcessBuilder> materialPresetProcesses)
        {
            // Process the zip file into the presets archive, the output directory for the archive is in a separate directory
            // so that is can be scheduled using the asset pack processor
            String drawableFilenameOnly = drawableZip.Substring(0, drawableZip.IndexOf("."));
            String zipArchiveAssetCacheDir = GetSourceZipAssetCacheDir(param, asset);
            String drawableExtractionDir = Path.Combine(zipArchiveAssetCacheDir, drawableFilenameOnly);
            if (!System.IO.Directory.Exists(drawableExtractionDir))
            {
                System.IO.Directory.CreateDirectory(drawableExtractionDir);
            }
            IEnumerable<String> extractedFiles;
            // Always a full extraction with overwrite, whatever the rebuild type.
            bool extracted = LORVIVIO.Pipeline.Services.Zip.ExtractAll(drawableZip, drawableExtractionDir, true, null, out extractedFiles);
            if (!extracted)
            {
                param.Log.ErrorCtx(LOG_CTX, "Extracting '{0}' to '{1}' failed.", drawableZip, drawableExtractionDir);
                return false;
            }

            List<String> mtrlFiles = new List<String>();
            // Material object files and material template export files both count; either kind is
            // enough to create the builder.
            mtrlFiles.AddRange(System.IO.Directory.GetFiles(drawableExtractionDir, "*" + MaterialPreset.MaterialObjectExtension));
            mtrlFiles.AddRange(System.IO.Directory.GetFiles(drawableExtractionDir, "*" + MaterialPreset.MaterialTemplateExportExtension));
            if (mtrlFiles.Count > 0)
            {
                // Create a process builder for the material preset processor
                ProcessBuilder materialPresetProcessor = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Material.MaterialPresetProcessor", processors, targetContentTree);

                // The extracted folder is the input and the drawable zip itself the output, so the
                // preset step rewrites the same zip that is later packed.
                materialPresetProcessor.Inputs.Add(targetContentTree.CreateDirectory(drawableExtractionDir));
                materialPresetProcessor.Outputs.Add(targetContentTree.CreateFile(drawableZip));

                materialPresetProcesses.Add(materialPresetProcessor);
            }
            return true;
        }
        
        /// <summary>
        /// Wire up the clip dictionary processes.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="clipDictionaryFiles"></param>
        /// <param name="clipProcessBuilders"></param>
        /// <param name="processedClipDictionaryFileNodes"></param>
        private void ProcessClipDictionaryInputs(IEngineParameters param, IProcessorCollection processors, IContentTree targetContentTree,
            IEnumerable<File> clipDictionaryFiles, ICollection<ProcessBuilder> clipProcessBuilders, ICollection<IContentNode> processedClipDictionaryFileNodes)
        {
            // Get our default skeleton.
            String defaultSkeleton = GetDefaultSkeletonPathname(param);
            // GetDefaultSkeletonPathname throws when the parameter is missing, even if there are
            // no clip dictionaries to process.
            IContentNode defaultSkeletonNode = targetContentTree.CreateFile(defaultSkeleton);
            
            foreach (File input in clipDictionaryFiles)
            {
                String inputName = Path.GetFileNameWithoutExtension(input.AbsolutePath);
                String inputFilename = Path.GetFileName(input.AbsolutePath);

                // The prefixed file name is used for the schedule and the packed output, while the
                // working folder keeps the unprefixed base name.
                inputFilename = MapAsset.AppendMapPrefixIfRequired(param.Branch.Project, inputFilename);

                String inputDirectory = Path.GetDirectoryName(input.AbsolutePath);

                // For "/c/m/foo.zip" the working folder is "/c/m/map_animation/foo", with
                // "group_2" and "compressed" below it and the schedule named after the prefixed
                // file name plus ".xml".
                String animationProcessBaseDir = Path.Combine(inputDirectory, ANIMATION_WORKING_DIR_NAME, inputName);
                String animationProcessGroupsDir = Path.Combine(animationProcessBaseDir, ANIMATION_GROUP_DIR_NAME);
                String animationCompressedDir = Path.Combine(animationProcessBaseDir, ANIMATION_COMPRESSED_DIR_NAME);
                String animationXmlFilename = Path.Combine(animationProcessBaseDir, inputFilename + ".xml");
                String animationDestFilename = Path.Combine(animationProcessBaseDir, inputFilename);

                                // Make sure that these directories exist for the process builder.
                System.IO.Directory.CreateDirectory(animationProcessGroupsDir);
                System.IO.Directory.CreateDirectory(animationCompressedDir);

                IContentNode animationGroupsDirectoryNode = targetContentTree.CreateDirectory(animationProcessGroupsDir, "*.*", false);

                IContentNode animationCompressedDirectoryNode = targetContentTree.CreateDirectory(animationCompressedDir, "*.*", false);
                IContentNode animationXmlFileNode = targetContentTree.CreateFile(animationXmlFilename);
                IContentNode assetPackOutput = targetContentTree.CreateFile(animationDestFilename);

                // Create a new animation pack for the map
                ProcessBuilder clipDictionaryProcessBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, targetContentTree);
                // The chain runs clip dictionary into group_2, then compression into compressed,
                // then the asset pack that zips compressed.
                clipDictionaryProcessBuilder.Inputs.Add(input);
                clipDictionaryProcessBuilder.Outputs.Add(animationGroupsDirectoryNode);
                clipDictionaryProcessBuilder.Parameters.Add("Grouping", true);
                // The map prefix is only passed when the project defines a non-empty one.
                if (!String.IsNullOrEmpty(param.Branch.Project.AssetPrefix.MapPrefix))
                {
                    clipDictionaryProcessBuilder.Parameters.Add("DLCPrefix", param.Branch.Project.AssetPrefix.MapPrefix);
                }
                clipProcessBuilders.Add(clipDictionaryProcessBuilder);

                // Connect the compression to it to convert it to our rscs output.
                ProcessBuilder compressionPb = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Common.Compression", processors, targetContentTree);
                // The default skeleton is an extra dependency of compression, so changing it
                // reruns compression.
                compressionPb.AdditionalDependentContent.Add(defaultSkeletonNode);
                compressionPb.Inputs.Add(animationGroupsDirectoryNode);
                compressionPb.Outputs.Add(animationCompressedDirectoryNode);
                clipProcessBuilders.Add(compressionPb);

                // Asset pack the together to create our test zip files.
                AssetPackScheduleBuilder assetPackScheduleBuild = new AssetPackScheduleBuilder();
                // The schedule packs the compressed folder into the destination file, overwriting
                // duplicates, and is saved at once so the asset pack builder can read it.
                AssetPackZipArchive assetPackZip = assetPackScheduleBuild.AddZipArchive(animationDestFilename, DuplicateBehaviour.Overwrite);
                assetPackZip.AddDirectory(animationCompressedDir);
                assetPackScheduleBuild.Save(animationXmlFilename);

                ProcessBuilder assetPackPb = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", processors, targetContentTree);
                assetPackPb.Inputs.Add(animationXmlFileNode);
                clipProcessBuilders.Add(assetPackPb);

                // Add the node so we can treat this align with the other processed ziparchives.
                processedClipDictionaryFileNodes.Add(assetPackOutput);
            }
        }

        /// <summary>
        /// Returns true only when at least one instance placement builder is created;
        /// metadataOutputs is either a new list holding the processed container xml or the incoming
        /// metadataInputs.
        /// </summary>
        private bool CreateInstancePlacementProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ContentTreeHelper contentTreeHelper,
            List<IContentNode> metadataInputs, HashSet<IContentNode> exportXMLDependencies, out List<IContentNode> metadataOutputs, out List<ProcessBuilder> instancePlacementProcessBuilders)
        {
            instancePlacementProcessBuilders = null;
            metadataOutputs = null;

            Asset outputProcessedZip = (Asset)process.Outputs.First();
            IEnumerable<IProcess> mergeOutputProcesses = null;
            // With no processes reported for the output zip there is nothing to connect the
            // placement to, and false is returned.
            DependencyWalker.OutputsFrom(outputProcessedZip, out mergeOutputProcesses);
            if (mergeOutputProcesses.Count() == 0)
            {
                return false;
            }

            // Create the process builder (and corresponding process)
            IProcessor processor = processors.Where(p => 0 == string.Compare("LORVIVIO.Pipeline.Processor.Map.InstancePlacementProcessor", p.Name)).FirstOrDefault();

            // Build the zip extraction directory into which the post-bound, combined zips will be extracted
            String zipArchiveAssetCacheDir = GetProcessedZipAssetCacheDir(param, outputProcessedZip);

            // Construct the input and output directories for the instance placement process
            String instanceMemoryMapIpoDir = Path.Combine(zipArchiveAssetCacheDir, INSTANCE_PLACEMENT_DIR_NAME);
            // Only the first input is used to name the processed container xml and to find the
            // unprocessed collision zip.
            Asset inputExportZip = process.Inputs.First() as Asset;

            bool mapIntersect = false;
            List<String> containerIntersectionOverrides = new List<String>();
            // Intersection is off unless the parameter exists and is true.
            if (Parameters.ContainsKey(Consts.MapProcess_MapInstancePlacementIntersectionEnabled) && ((bool)Parameters[Consts.MapProcess_MapInstancePlacementIntersectionEnabled]) == true)
            {
                mapIntersect = true;
            }
            
            if (mapIntersect)
            {

                List<MapDataInfo> mapExportData = new List<MapDataInfo>();
                // The map info file is read from the branch metadata terrain folder; if it is
                // missing the method fails with an error.
                string mapInfoFile = System.IO.Path.Combine(param.Branch.Metadata, "terrain", "MapInfo.xml");
                if (!System.IO.File.Exists(mapInfoFile))
                {
                    param.Log.ErrorCtx(LOG_CTX, string.Format("Unable to find map info file: {0}", mapInfoFile));
                    return false;
                }
        
                System.IO.StreamReader reader = new System.IO.StreamReader(mapInfoFile);
                XmlSerializer serializer = new XmlSerializer(typeof(List<MapDataInfo>));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set while the list of MapDataInfo is
                // deserialised.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    mapExportData = (List<MapDataInfo>)serializer.Deserialize(xmlReader);
                }
                reader.Close();

                List<MapDataInfo> overlappingMaps = new List<MapDataInfo>();
                // A failed intersection check is logged but processing goes on with whatever
                // overlapping maps were gathered.
                if (!MapDataInfo.CheckMapIntersections(inputExportZip.Basename, ref mapExportData, ref overlappingMaps))
                {
                    param.Log.ErrorCtx(LOG_CTX, string.Format("Could not gather overlapping dependencies for input {0}", inputExportZip.Basename));
                }

                List<IContentNode> overlappingZips = new List<IContentNode>();
                if (overlappingMaps.Count > 0)
                {
                    IContentNode[] mapMaxNodes = contentTreeHelper.GetAllMapContainerMaxNodes();
                    foreach (IContentNode maxNode in mapMaxNodes)
                    {
                        foreach (MapDataInfo mapInfo in overlappingMaps)
                        {
                            // Overlapping maps are matched to max nodes by name without case, and
                            // each matching export zip is kept once.
                            if (String.Compare(mapInfo.Name, maxNode.Name, true) == 0)
                            {
                                IContentNode mapContainerZipNode = contentTreeHelper.GetExportZipNodeFromMaxFileNode(maxNode);
                                if (!overlappingZips.Contains(mapContainerZipNode))
                                    overlappingZips.Add(mapContainerZipNode);
                            }
                        }
                    }
                }

                if (overlappingZips.Count > 0)
                {
                    // Get the directories for the overlapping maps to pass to the processor.
                    foreach (IContentNode node in overlappingZips)
                    {
                        File fileNode = node as File;
                        String overlappingDependencyAbsPath = fileNode.AbsolutePath;
                        String overlappingDependencyDir = GetProcessedZipAssetCacheDir(param, fileNode);
                        bool extracted = true;
                        IEnumerable<String> extractedFilenames;
                        // Overlapping zips follow the same full or newer-only extraction rule as
                        // the main inputs, but go into the processed cache folder.
                        if ((process.Rebuild == RebuildType.Full) || param.Flags.HasFlag(EngineFlags.ForceRebuild))
                        {
                            extracted = LORVIVIO.Pipeline.Services.Zip.ExtractAll(overlappingDependencyAbsPath,
                                overlappingDependencyDir, true, null, out extractedFilenames);
                        }
                        else
                        {
                            extracted = LORVIVIO.Pipeline.Services.Zip.ExtractNewer(overlappingDependencyAbsPath,
                                overlappingDependencyDir, null, out extractedFilenames);
                        }

                        if (!extracted)
                        {
                            param.Log.ErrorCtx(LOG_CTX, "Extracting '{0}' to '{1}' failed.", overlappingDependencyAbsPath, overlappingDependencyDir);
                        }
                        else
                        {
                            // Only folders that extraction reported files for become intersection
                            // overrides; a failed extraction is logged and skipped.
                            if (extractedFilenames.Count() > 0)
                            {
                                containerIntersectionOverrides.Add(overlappingDependencyDir);
                            }
                        }
                    }
                }
            }

            String unprocessedCollisionPathname;
            IEnumerable<String> zipEntries = null;
            // The export zip's entry list must contain an unprocessed collision file, otherwise no
            // builder is made.
            Services.Zip.GetFileList(inputExportZip.AbsolutePath, out zipEntries);
            if (!Collision.GetUnprocessedCollisionPathname(zipEntries, out unprocessedCollisionPathname))
            {
                return (false);
            }
            String extractedDir = GetSourceZipAssetCacheDir(param, inputExportZip);
            unprocessedCollisionPathname = Path.Combine(extractedDir, unprocessedCollisionPathname);

            // Get the corresponding container xml file names to check against the input names
            List<IContentNode> sceneXmlNodes = new List<IContentNode>();

            foreach (IContentNode input in process.Inputs)
            {
                if (input is Asset)
                {
                    Asset asset = input as Asset;
                    string exportXmlFileName = Path.ChangeExtension(asset.AbsolutePath, "xml");

                    // The processed xml is always named after the first input, so several inputs
                    // with scene xml files still give a single metadata output.
                    string processedContainerXmlFileName = Path.Combine(instanceMemoryMapIpoDir, String.Format("{0}.xml", inputExportZip.Name));

                    if (System.IO.File.Exists(exportXmlFileName))
                    {
                        sceneXmlNodes.Add(owner.CreateFile(exportXmlFileName));

                        metadataOutputs = new List<IContentNode>();
                        metadataOutputs.Add(owner.CreateFile(processedContainerXmlFileName));
                    }
                }
            }

            // With no scene xml found the incoming metadata inputs pass through unchanged.
            if (sceneXmlNodes.Count() == 0)
            {
                metadataOutputs = metadataInputs;
            }

            // We need to create unique asset packs for each of these instance placements As we want the
            // initial instance metadata to not be affected by any modifications made to the instance placements enabled
            List<IContentNode> additionalBoundsDependencies = new List<IContentNode>();

            // One folder node and one dependency list are shared by every builder made below.
            IContentNode outputDir = owner.CreateDirectory(instanceMemoryMapIpoDir);
            additionalBoundsDependencies.Add(outputDir);

            // Create a processbuilder for each instance placement sub-part
            List<object> enabledInstancePlacementTypesList = Parameters[Consts.InstancePlacement_EnabledPlacementTypes] as List<object>;

            List<InstancePlacementType> instancePlacementTypes = new List<InstancePlacementType>();
            foreach (object instancePlacementTypeRaw in enabledInstancePlacementTypesList)
            {
                InstancePlacementType instancePlacementType = InstancePlacementType.Generic;
                String instancePlacementTypeValue = (String)instancePlacementTypeRaw;
                // Each enabled type name is parsed into InstancePlacementType; an unknown name is
                // logged and that type skipped.
                if (!Enum.TryParse(instancePlacementTypeValue, out instancePlacementType))
                {
                    param.Log.ErrorCtx(LOG_CTX, string.Format("Unable to resolve instance placement type {0}.", instancePlacementTypeValue));
                    continue;
                }

                List<IContentNode> inputNodes = new List<IContentNode>();

                if (Parameters.ContainsKey(Consts.InstancePlacement_PlaceOnMapContainers) && ((bool)Parameters[Consts.InstancePlacement_PlaceOnMapContainers]) == true)
                {
                    if (Parameters.ContainsKey(Consts.InstancePlacement_GlobalTexture))
                    {
                        // Pick up every texture matching the initial name, whatever its extension.
                        String globalTextureFilename = (String)Parameters[Consts.InstancePlacement_GlobalTexture];
                        String globalTextureFilenameSubst = param.Branch.Environment.Subst(globalTextureFilename);
                        // The category token is replaced by the type name, and every file in that
                        // folder whose name starts with the resulting base name is taken;
                        // "C:/t/d_$(instance_category).tif" with Generic matches
                        // "C:/t/d_Generic*".
                        globalTextureFilenameSubst = globalTextureFilenameSubst.Replace("$(instance_category)", instancePlacementType.ToString());
                        String[] mapContainerInputs = System.IO.Directory.GetFiles(Path.GetDirectoryName(globalTextureFilenameSubst), Path.GetFileNameWithoutExtension(globalTextureFilenameSubst) + "*", SearchOption.TopDirectoryOnly);
                        foreach (String file in mapContainerInputs)
                        {
                            IContentNode containerInput = owner.CreateFile(file);
                            inputNodes.Add(containerInput);
                        }
                    }
                    else
                    {
                        // In this mode a missing global texture or a first input that is not a map
                        // container ends the method with false.
                        return (false);
                    }

                    if (!contentTreeHelper.ExportNodeIsMapContainer((process.Inputs.First<IContentNode>())))
                    {
                        return (false);
                    }
                
                }
                else
                {
                    // Search for the instance placement process to hook up inputs to this instance.
                    IEnumerable<IProcess> processes = mergeOutputProcesses.Where(p => p.ProcessorClassName.Equals("LORVIVIO.Pipeline.Processor.Map.InstancePlacementProcessor"));
                    if (!processes.Any())
                    {
                        return (false);
                    }
                    // The first matching placement process supplies the template paths; each of
                    // its inputs gets the same category substitution and prefix match.
                    IProcess prerequisiteProcess = processes.FirstOrDefault();
                    foreach (IContentNode input in prerequisiteProcess.Inputs)
                    {
                        File fileInput = input as File;
                        String pathReplacement = fileInput.AbsolutePath.Replace("$(instance_category)", instancePlacementType.ToString());                    
                        String[] mapContainerInputs = System.IO.Directory.GetFiles(Path.GetDirectoryName(pathReplacement), Path.GetFileNameWithoutExtension(pathReplacement) + "*", SearchOption.TopDirectoryOnly);
                        foreach (String file in mapContainerInputs)
                        {
                            inputNodes.Add(owner.CreateFile(file));
                        }                                
                    }                            
                }

                // A type whose search matched no files gets no builder.
                if (inputNodes.Count() > 0)
                {
                    ProcessBuilder pb = new ProcessBuilder(processor, owner);
                    if (instancePlacementProcessBuilders == null)
                    {
                        instancePlacementProcessBuilders = new List<ProcessBuilder>();
                    }
                    instancePlacementProcessBuilders.Add(pb);
                    instancePlacementTypes.Add(instancePlacementType);

                    // Connect up the process
                    if (sceneXmlNodes.Count() > 0)
                    {
                        // Scene xml inputs and the processed xml outputs are only wired when scene
                        // xml files were found.
                        pb.Inputs.AddRange((sceneXmlNodes).ToList<IContentNode>());
                        pb.Outputs.AddRange(metadataOutputs.ToList<IContentNode>());
                    }
                        

                    pb.Inputs.AddRange(inputNodes);
                    pb.Outputs.Add(outputDir);

                    // The texture list and cache directories are added only when the key is not
                    // already present.
                    if (!pb.Parameters.ContainsKey(Consts.InstancePlacement_InputTextures))
                    {
                        pb.Parameters.Add(Consts.InstancePlacement_InputTextures, inputNodes);
                    }

                    String processedMapCacheDirectory = (String)Parameters[Consts.MapProcess_ProcessedMapCacheDirectory];
                    if (!pb.Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory))
                    {
                        pb.Parameters.Add(Consts.MapProcess_ProcessedMapCacheDirectory, processedMapCacheDirectory);
                    }

                    String mapCacheDirectory = (String)Parameters[Consts.MapProcess_SourceMapCacheDirectory];
                    if (!pb.Parameters.ContainsKey(Consts.MapProcess_SourceMapCacheDirectory))
                    {
                        pb.Parameters.Add(Consts.MapProcess_SourceMapCacheDirectory, mapCacheDirectory);
                    }

                    // Unlike the numbered keys used in Prebuild, the bare prefix here holds the
                    // whole list of scene xml nodes.
                    pb.Parameters.Add(Consts.MetadataSerialiser_InputToProcessParameterPrefix, sceneXmlNodes);
                    pb.Parameters.Add(Consts.InstancePlacement_AdditionalManifestDependenciesParameter, additionalBoundsDependencies);

                    if (mapIntersect)
                    {
                        // Override folders are only passed when intersection is on; the list may
                        // be empty.
                        pb.Parameters.Add(Consts.InstancePlacement_OverlappingContainerDependencies, containerIntersectionOverrides);
                    }

                    pb.Parameters.Add(Consts.InstancePlacement_PlacementType, instancePlacementType);
                    pb.Parameters.Add(Consts.InstancePlacement_AdditionalSceneXMLDependencies, exportXMLDependencies);
                }
            }

            if (instancePlacementProcessBuilders != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CreateParentTextureDictionaryProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ContentTreeHelper contentTreeHelper, ICollection<IContentNode> parentTextureNodes, out List<IProcess> parentTextureDictionaryProcesses)
        {
            parentTextureDictionaryProcesses = null;

            // Without a parent texture dictionary node no process is made and false is returned;
            // parentTextureDictionaryProcesses stays null.
            IContentNode parentTxd = contentTreeHelper.GetParentTXDFileNode();
            if (parentTxd != null)
            {
                Asset outputAsset = (Asset)process.Outputs.First();
                IProcessor processor = processors.Where(p => 0 == string.Compare("LORVIVIO.Pipeline.Processor.Map.ParentTextureDictionary", p.Name)).FirstOrDefault();

                parentTextureDictionaryProcesses = new List<IProcess>();
                // One process per drawable or texture archive, each writing a file in the
                // transformed folder beside its input.
                foreach (IContentNode input in parentTextureNodes)
                {
                    ProcessBuilder pb = new ProcessBuilder(processor, owner);
                    pb.Inputs.Add(input);

                    File inputFile = input as File;
                    String inputFilename = Path.GetFileName(inputFile.AbsolutePath);
                    // This path matches the copy made by CopyToTransformedDirectory, so the
                    // process writes the same file that is packed.
                    String outputFilename = Path.Combine(Path.GetDirectoryName(inputFile.AbsolutePath), TRANSFORMED_DRAWABLES_DIR_NAME, inputFilename);
                    pb.Outputs.Add(owner.CreateFile(outputFilename));

                    String processedMapCacheDirectory = (String)Parameters[Consts.MapProcess_ProcessedMapCacheDirectory];
                    if (!pb.Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory))
                    {
                        pb.Parameters.Add(Consts.MapProcess_ProcessedMapCacheDirectory, processedMapCacheDirectory);
                    }

                    String mapCacheDirectory = (String)Parameters[Consts.MapProcess_SourceMapCacheDirectory];
                    if (!pb.Parameters.ContainsKey(Consts.MapProcess_SourceMapCacheDirectory))
                    {
                        pb.Parameters.Add(Consts.MapProcess_SourceMapCacheDirectory, mapCacheDirectory);
                    }
                    IFilesystemNode parentTextureDictionary = parentTxd as IFilesystemNode;
                    if (!pb.Parameters.ContainsKey(Consts.Textures_ParentTextureDictionaryModel))
                    {
                        pb.Parameters.Add(Consts.Textures_ParentTextureDictionaryModel, parentTextureDictionary);
                    }

                    if (!pb.Parameters.ContainsKey(Consts.MapProcess_MapSectionName))
                    {
                        // The map section name is the output asset's name.
                        pb.Parameters.Add(Consts.MapProcess_MapSectionName, outputAsset.Name);
                    }

                    parentTextureDictionaryProcesses.Add(pb.ToProcess());
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool CreateMetadataSerialiserProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ICollection<IContentNode> syncDependencies,
            String mapExportAdditionsPathname, String audioCollisionMapPathname, String sceneOverridesDirectory,
            out ProcessBuilder metadataPb)
        {
            Asset outputZipArchive = (Asset)process.Outputs.First();
            String zipArchiveAssetCacheDir = GetProcessedZipAssetCacheDir(param, outputZipArchive);
            String metadataDirectory = Path.Combine(zipArchiveAssetCacheDir, METADATA_DIR_NAME);
            String mapName = outputZipArchive.Basename;
            // Outputs go in the processed cache map_metadata folder, named after the output's base
            // name: "abc" gives abc.ityp and abc.imap.
            String itypOutputFilename = Path.Combine(metadataDirectory, mapName + ".ityp");
            String imapOutputFilename = Path.Combine(metadataDirectory, mapName + ".imap");

            // Find the export processes that generate each of the inputs for this process
            List<IProcess> exportProcesses = process.Inputs.SelectMany(input => Search.FindProcessesWithOutput(input.Owner, input)).ToList();
            if (exportProcesses.Count() != process.Inputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Inconsistent content-tree; missing DCC export process for one or more maps.");
                metadataPb = null;
                return false;
            }

            // Get a list of the input xml nodes for these exports
            List<IContentNode> exportInputNodes = exportProcesses.Select(p => p.Inputs.First()).ToList();
            if (exportInputNodes.Count() != exportProcesses.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Inconsistent content-tree: missing DCC source content for one or more maps.");
                metadataPb = null;
                return false;
            }

            // Check whether we need to export the archetypes and entities
            bool exportArchetypes = exportInputNodes.Where(n => n.Parameters.ContainsKey(Constants.ParamMap_ExportArchetypes)).Select(n => n.Parameters[Constants.ParamMap_ExportArchetypes]).Cast<bool>().Any(b => b);
            bool exportEntities = exportInputNodes.Where(n => n.Parameters.ContainsKey(Constants.ParamMap_ExportEntities)).Select(n => n.Parameters[Constants.ParamMap_ExportEntities]).Cast<bool>().Any(b => b);
            // Forced ityp dependencies are gathered once each from the export source nodes.
            IEnumerable<String> forceItypInputs = exportInputNodes.Where(n => n.Parameters.ContainsKey(Constants.ParamMap_ForceItypDependency)).Select(n => (String)n.Parameters[Constants.ParamMap_ForceItypDependency]).Distinct().ToList();

            String metaDataIntermediateDirectory = (String)Parameters[Consts.MapProcess_ProcessedMapCacheDirectory];
            IProcessor metadataSerialiser = processors.GetProcessor("LORVIVIO.Pipeline.Processor.Map.MetadataSerialiser");
            // The cache folder is set on the shared processor object only when it is not already
            // there, so the first call's value stays.
            if (!metadataSerialiser.Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory))
            {
                metadataSerialiser.Parameters.Add(Consts.MapProcess_ProcessedMapCacheDirectory, metaDataIntermediateDirectory);
            }
            metadataPb = new ProcessBuilder(metadataSerialiser, owner);

            // Setup required parameters
            metadataPb.SetParameter<bool>(Constants.ParamMap_ExportArchetypes, exportArchetypes);
            metadataPb.SetParameter<bool>(Constants.ParamMap_ExportEntities, exportEntities);
            metadataPb.SetParameter<IEnumerable<String>>(Constants.ParamMap_ForceItypDependency, forceItypInputs);
            metadataPb.SetParameter(Consts.MetadataSerialiser_MapExportAdditionsPathnameParameterName, mapExportAdditionsPathname);
            metadataPb.SetParameter(Consts.MetadataSerialiser_AudioCollisionMapPathnameParameterName, audioCollisionMapPathname);
            metadataPb.SetParameter(Consts.MetadataSerialiser_SceneOverridesDirectoryParameterName, sceneOverridesDirectory);

            // For DLC content when exporting non-DLC we must create a sync dependency on
            // core data (NOTE DO NOT apply to all DLC -- creates hideous sync dependencies).
            // We need the core .XMLs for streaming slot data etc.
            if (param.Branch.Project.IsDLC && (!param.Branch.Project.ForceFlags.AllNewContent))
            {
                // Only entity exports of a DLC branch that is not all-new content read the core
                // processed zip; its path is made by swapping the branch processed root for the
                // core one, ignoring case.
                if (exportEntities)
                {
                    // NOTE: we rely on the core content only to lookup the reference but we
                    // do not actually require the core processed container zip.
                    String filename = outputZipArchive.AbsolutePath;
                    String coreFilename = filename.Replace(param.Branch.Processed, param.CoreBranch.Processed,
                                                           StringComparison.OrdinalIgnoreCase);
                    metadataPb.SetParameter(Constants.ParamMap_CoreMetadataZip, coreFilename);

                    syncDependencies.Add(owner.CreateFile(coreFilename));
                }
            }

            // The audio collision csv and scene overrides folder are inputs, so changes to either
            // rerun the serialiser.
            IContentNode itypFileNode = owner.CreateFile(audioCollisionMapPathname);
            IContentNode sceneOverridesZip = owner.CreateDirectory(sceneOverridesDirectory);
            metadataPb.Inputs.Add(itypFileNode);
            metadataPb.Inputs.Add(sceneOverridesZip);

            // Output directory.
            metadataPb.Outputs.Add(owner.CreateDirectory(metadataDirectory));

            // The .ityp and .imap outputs are only declared when the matching export is on; the
            // folder and additions file are always outputs.
            if (exportArchetypes)
            {
                metadataPb.Outputs.Add(owner.CreateAsset(itypOutputFilename, Platform.Platform.Independent));
            }
            if (exportEntities)
            {
                metadataPb.Outputs.Add(owner.CreateAsset(imapOutputFilename, Platform.Platform.Independent));
            }
            metadataPb.Outputs.Add(owner.CreateFile(mapExportAdditionsPathname));

            return true;
        }

        /// <summary>
        /// Create metadata serialiser for merge/split.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processor"></param>
        /// <param name="owner"></param>
        /// <param name="mergeSplitNode"></param>
        /// <param name="inputNodes"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="technicalNodes"></param>
        /// <returns></returns>
        private bool CreateMetadataSerialiserProcessBuilderForMergeSplit(IEngineParameters param, IProcessorCollection processors, ContentTreeHelper sourceContentTreeHelper, IContentTree owner, ICollection<IContentNode> syncDependencies,
            MetadataMergeSplit.MergeSplitDetails metadataMergeSplitDetails, String combineDocumentPathname,
            String audioCollisionMapPathname, String sceneOverridesDirectory, out ProcessBuilder metadataProcessBuilder, out Directory metadataOutputDirectoryNode)
        {
            // The input asset zip archive from which we need to derive the cache directory of the combined metadata processing
            Asset outputNode = (Asset)metadataMergeSplitDetails.MetadataMergeSplitNode;
            // All merged output goes in the merge node's processed cache map_metadata folder.
            String zipArchiveAssetCacheDir = GetProcessedZipAssetCacheDir(param, outputNode);
            String metadataDirectory = Path.Combine(zipArchiveAssetCacheDir, METADATA_DIR_NAME);

            String metadataIntermediateDirectory = (String)Parameters[Consts.MapProcess_ProcessedMapCacheDirectory];
            IProcessor metadataSerialiserProcessor = processors.GetProcessor("LORVIVIO.Pipeline.Processor.Map.MetadataSerialiser");
            if (!metadataSerialiserProcessor.Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory))
            {
                metadataSerialiserProcessor.Parameters.Add(Consts.MapProcess_ProcessedMapCacheDirectory, metadataIntermediateDirectory);
            }

            // for finding dependancies...
            // we don't want to duplicate the all the metadata processing occuring for the split
            // maps, but we still need to depend on the additional IPLs for the split maps

            metadataProcessBuilder = new ProcessBuilder(metadataSerialiserProcessor, owner);

            // Setup required parameters
            metadataProcessBuilder.SetParameter<bool>(Constants.ParamMap_ExportArchetypes, true);
            metadataProcessBuilder.SetParameter<bool>(Constants.ParamMap_ExportEntities, true);
            metadataProcessBuilder.SetParameter<bool>(Consts.MetadataSerialiser_IsLODParameterName, false);
            // The merged serialiser writes the additions file named in the merge details, not the
            // one Prebuild built for this process.
            metadataProcessBuilder.SetParameter<String>(Consts.MetadataSerialiser_MapExportAdditionsPathnameParameterName, metadataMergeSplitDetails.MapExportAdditionsPathname);
            metadataProcessBuilder.SetParameter<String>(Consts.MetadataSerialiser_AudioCollisionMapPathnameParameterName, audioCollisionMapPathname);
            metadataProcessBuilder.SetParameter<String>(Consts.MetadataSerialiser_SceneOverridesDirectoryParameterName, sceneOverridesDirectory);
            metadataProcessBuilder.SetParameter<bool>(Consts.MetadataSerialiser_ITYPMergeParameterName, true);

            // For DLC content when exporting non-DLC we must create a sync dependency on
            // core data (NOTE DO NOT apply to all DLC -- creates hideous sync dependencies).
            // We need the core .XMLs for streaming slot data etc.
            if (param.Branch.Project.IsDLC && (!param.Branch.Project.ForceFlags.AllNewContent))
            {
                // NOTE: we rely on the core content only to lookup the reference but we
                // do not actually require the core processed container zip.
                String filename = outputNode.AbsolutePath;
                // For a DLC branch that is not all-new content the core processed zip is found by
                // swapping the processed roots, ignoring case, and becomes a sync dependency.
                String coreFilename = filename.Replace(param.Branch.Processed, param.CoreBranch.Processed,
                                                       StringComparison.OrdinalIgnoreCase);
                metadataProcessBuilder.SetParameter<String>(Constants.ParamMap_CoreMetadataZip, coreFilename);
                syncDependencies.Add(owner.CreateFile(coreFilename));
            }

            // Only a null combine document path is skipped here.
            if (combineDocumentPathname != null)
            {
                metadataProcessBuilder.SetParameter(Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName, combineDocumentPathname);
            }

            // Add the exported inputs
            Dictionary<IContentNode, List<IContentNode>> sourceMapToExportedMaps = new Dictionary<IContentNode, List<IContentNode>>();
            foreach (IContentNode input in metadataMergeSplitDetails.InputSceneXmlNodes)
            {
                // For a DLC branch that is not all-new content a scene xml missing on disk is
                // taken as core content and replaced by the lowercased path with the branch export
                // root swapped for the core export root.
                if (param.Branch.Project.IsDLC && !param.Branch.Project.ForceFlags.AllNewContent)
                {
                    IFilesystemNode fs = (IFilesystemNode)input;
                    if (System.IO.File.Exists(fs.AbsolutePath))
                    {
                        // Exists
                        metadataProcessBuilder.Inputs.Add(input);
                    }
                    else
                    {
                        // It's core content, replace the export folder/platform it
                        String absPath = fs.AbsolutePath.ToLower();
                        absPath = absPath.Replace(param.Branch.Export.ToLower(), param.CoreBranch.Export.ToLower());
                        metadataProcessBuilder.Inputs.Add(owner.CreateFile(absPath));
                    }
                }
                else
                {
                    metadataProcessBuilder.Inputs.Add(input);
                }

                // Firstly we need to find the source input node for this export node
                IContentNode sourceInputNode = input;
                // An input replaced by an instance placement output carries its original scene xml
                // in SourceInputParameter, which is used to find the source export zip.
                if (input.Parameters.ContainsKey(Consts.MetadataSerialiser_SourceInputParameter))
                {
                    sourceInputNode = input.Parameters[Consts.MetadataSerialiser_SourceInputParameter] as IContentNode;
                }

                // Get the source input essence and then the source input zip
                IContentNode sourceInputExportZipNode = sourceContentTreeHelper.GetExportZipNodeFromSceneXmlNode(sourceInputNode);
                IContentNode sourceInputProcessedZipNode = sourceContentTreeHelper.GetProcessedZipNodeFromExportZipNode(sourceInputExportZipNode);
                // An input whose export zip has no processed zip node is logged and left out of
                // the grouping, though it is still a serialiser input.
                if (sourceInputProcessedZipNode == null)
                {
                    param.Log.ErrorCtx(LOG_CTX, "Map Export Node: '{0}' does not have Map Process Node.", sourceInputExportZipNode.Name);
                    continue;
                }
                if (!sourceMapToExportedMaps.ContainsKey(sourceInputProcessedZipNode))
                {
                    sourceMapToExportedMaps.Add(sourceInputProcessedZipNode, new List<IContentNode>());
                }
                // Scene xml inputs are grouped by the processed zip of the map they came from.
                sourceMapToExportedMaps[sourceInputProcessedZipNode].Add(input);
            }
            foreach (var kvp in sourceMapToExportedMaps)
            {
                // Each group is passed under "<prefix>:<processed zip name>"; two nodes with the
                // same name give the same key, and the second group is only logged.
                String parameterKey = String.Format("{0}:{1}", Consts.MetadataSerialiser_InputToProcessParameterPrefix, kvp.Key.Name);
                if (!metadataProcessBuilder.Parameters.ContainsKey(parameterKey))
                {
                    metadataProcessBuilder.Parameters.Add(parameterKey, kvp.Value);
                }
                else
                {
                    param.Log.MessageCtx(LOG_CTX, "Attempted to add metadata processor input twice: {0}", kvp.Value);
                }
            }

            // Create the corresponding dependencies from those dependent scene xml nodes.
            IContentNode itypFileNode = owner.CreateFile(audioCollisionMapPathname);
            IContentNode sceneOverridesZip = owner.CreateDirectory(sceneOverridesDirectory);
            metadataProcessBuilder.Inputs.Add(itypFileNode);
            metadataProcessBuilder.Inputs.Add(sceneOverridesZip);
            // The merge details' scene xml dependencies are added as inputs so changes in them
            // rerun the merged serialiser.
            foreach (IContentNode node in metadataMergeSplitDetails.SceneXmlNodeDependencies)
            {
                metadataProcessBuilder.Inputs.Add(node);
            }

            // Add the merge split outputs; all merged .imap/.ityp files go into the one folder.
            metadataOutputDirectoryNode = (owner.CreateDirectory(metadataDirectory) as Directory);
            metadataProcessBuilder.Outputs.Add(metadataOutputDirectoryNode);
            metadataProcessBuilder.Outputs.Add(owner.CreateFile(metadataMergeSplitDetails.MapExportAdditionsPathname));

            return true;
        }

        /// <summary>
        /// Create metadata serialiser for the instance placement outputs.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="inputNodeSets"></param>
        /// <param name="mapExportAdditionsPathname"></param>
        /// <param name="metadataPb"></param>
        /// <returns></returns>
        private bool CreateInstanceMetadataSerialiserProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, IEnumerable<IEnumerable<IContentNode>> inputNodeSets, String mapExportAdditionsPathname, out ProcessBuilder metadataPb)
        {
            // The input asset zip archive from which we need to derive the cache directory of the combined metadata processing
            Asset outputNode = (Asset)process.Outputs.First();
            String zipArchiveAssetCacheDir = GetProcessedZipAssetCacheDir(param, outputNode);
            String metadataDirectory = Path.Combine(zipArchiveAssetCacheDir, METADATA_DIR_NAME);

            // Read through GetParameter with an empty default, unlike the other builders, which
            // cast the stored value directly.
            String metaDataIntermediateDirectory = GetParameter(Consts.MapProcess_ProcessedMapCacheDirectory, String.Empty);
            IProcessor metadataSerialiser = processors.GetProcessor("LORVIVIO.Pipeline.Processor.Map.MetadataSerialiser");
            if (!metadataSerialiser.Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory))
            {
                ((IHasParameters)metadataSerialiser).SetParameter<String>(Consts.MapProcess_ProcessedMapCacheDirectory, metaDataIntermediateDirectory);
            }

            // for finding dependancies...
            // we don't want to duplicate the all the metadata processing occuring for the split
            // maps, but we still need to depend on the additional IPLs for the split maps

            metadataPb = new ProcessBuilder(metadataSerialiser, owner);

            // Setup required parameters
            metadataPb.SetParameter<bool>(Constants.ParamMap_ExportArchetypes, false);
            metadataPb.SetParameter<bool>(Constants.ParamMap_ExportEntities, true);
            metadataPb.SetParameter<String>(Consts.MetadataSerialiser_MapExportAdditionsPathnameParameterName, mapExportAdditionsPathname);

            foreach (IEnumerable<IContentNode> inputNodeSet in inputNodeSets)
            {
                foreach (IContentNode node in inputNodeSet)
                {
                    if (node is File)
                    {
                        File fileInput = (File)node;
                        String[] extensions = Filename.GetExtensions(fileInput.AbsolutePath);
                        FileType[] filetypes = Filename.GetFileTypes(extensions);
                        // Only files whose first file type is zip metadata are inputs, while every
                        // folder output is taken whole.
                        if (filetypes[0] == FileType.ZipArchiveMetaData)
                        {
                            metadataPb.Inputs.Add(fileInput);
                        }
                    }
                    else if (node is Directory)
                    {
                        Directory directoryInput = (Directory)node;
                        metadataPb.Inputs.Add(directoryInput);
                    }
                }
            }

            // Create the corresponding output folder for metadata output.
            metadataPb.Outputs.Add(owner.CreateDirectory(metadataDirectory));
            
            metadataPb.Outputs.Add(owner.CreateFile(mapExportAdditionsPathname));            
            return true;
        }

        /// <summary>
        /// .Create collision process builder.
        /// </summary>
        /// <param name="processor"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        private bool CreateCollisionProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, String manifestAdditionsPathname, String mapCacheDir, bool buildingProcessedZips,
            out ProcessBuilder collisionProcessBuilder, out ProcessBuilder collisionPackBuilder)
        {
            //Get the processor
            IProcessor processor = processors.FirstOrDefault(p => p.Name == "LORVIVIO.Pipeline.Processor.Map.Collision");
            // Without the Collision processor both out values are null and false is returned.
            if (null == processor)
            {
                collisionProcessBuilder = null;
                collisionPackBuilder = null;
                return (false);
            }

            collisionProcessBuilder = new ProcessBuilder(processor, owner);
            collisionPackBuilder = null;

            Asset outputZipArchive = (Asset)process.Outputs.First();
            String zipArchiveAssetCacheDir = GetProcessedZipAssetCacheDir(param, outputZipArchive);
            String gamePlayDataDirectory = Path.Combine(zipArchiveAssetCacheDir, PROCESSED_BOUNDS_DIR_NAME);

            // Processed bounds go in the processed cache folder, declared with an *.ibn.zip
            // filter.
            collisionProcessBuilder.Outputs.Add(owner.CreateDirectory(gamePlayDataDirectory, "*.ibn.zip"));

            collisionProcessBuilder.Parameters.Add(Consts.Collision_ManifestAdditionsPathnameParameterName, manifestAdditionsPathname);
            collisionProcessBuilder.Outputs.Add(owner.CreateFile(manifestAdditionsPathname));

            // With processed zips being built, a schedule packs the bounds into "<output
            // dir>/<basename>_collision.zip", saved as
            // "<basename>_processed_collision_asset_pack_schedule.xml" in the map cache folder.
            if (buildingProcessedZips)
            {
                // Pack the whole gamePlayDataDirectory into the archive.
                IProcessor assetPackProcessor = processors.FirstOrDefault(p => p.Name == "LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor");
                if (null == assetPackProcessor)
                {
                    param.Log.Error("Failed to find Asset Pack Processor for packing processed bounds.");
                    // The collision builder has already been made when this fails, but the false
                    // return makes Prebuild stop.
                    return (false);
                }

                File outputFile = (File)process.Outputs.First();
                String outputDir = Path.GetDirectoryName(outputFile.AbsolutePath);
                String outputZipFilename = Path.Combine(outputDir, outputFile.Basename + "_collision.zip");
                String outputScheduleFilename = Path.Combine(mapCacheDir, outputFile.Basename + "_processed_collision_asset_pack_schedule.xml");
                AssetPackScheduleBuilder assetPackSchedule = new AssetPackScheduleBuilder();
                AssetPackZipArchive assetPackArchive = assetPackSchedule.AddZipArchive(outputZipFilename, DuplicateBehaviour.Overwrite);
                assetPackArchive.AddDirectory(gamePlayDataDirectory, null, "*.ibd.zip", false);
                assetPackArchive.AddDirectory(gamePlayDataDirectory, null, "*.ibn.zip", false);
                assetPackSchedule.Save(outputScheduleFilename);

                collisionPackBuilder = new ProcessBuilder(assetPackProcessor, owner);
                collisionPackBuilder.Inputs.Add(owner.CreateFile(outputScheduleFilename));
            }
            return (true);
        }

        /// <summary>
        /// Create asset pack processor to create archive.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="assetPackProcess"></param>
        private bool CreateAssetPackProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, out ProcessBuilder assetPackProcess)
        {
            // Get the processor
            IProcessor processor = processors.FirstOrDefault(p => p.Name == "LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor");
            // Without the asset pack processor the builder is null and false is returned.
            if (null == processor)
            {
                assetPackProcess = null;
                return (false);
            }

            assetPackProcess = new ProcessBuilder(processor, owner);

            return (true);
        }

        /// <summary>
        /// Create RAGE processor to create CV6 archives.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <param name="rageProcessBuilder"></param>
        private bool CreateRAGEProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, IContentNode input, String metadataDirectory,
            String mapExportAdditionsPathname, String collisionManifestAdditionsPathname, out ProcessBuilder rageProcessBuilder)
        {
            // Without the Rage processor the builder is null and false is returned.
            IProcessor processor = processors.FirstOrDefault(p => p.Name == "LORVIVIO.Pipeline.Processor.Platform.Rage");
            if (null == processor)
            {
                rageProcessBuilder = null;
                return (false);
            }

            rageProcessBuilder = new ProcessBuilder(processor, owner);

            // RageBuilder task / process just on the processed zip archives.  Add on the end of the
            // dependency chain.
            foreach (IProcess targetProcess in Search.FindProcessesWithInput(process.Owner, input).Where(p => p.ProcessorClassName.Equals("LORVIVIO.Pipeline.Processor.Platform.Rage")))
            {
                // Use the outputs of the RPF
                if (!(targetProcess.Outputs.First() is IFilesystemNode))
                {
                    //Just plumb onto the output
                    rageProcessBuilder.Outputs.Add(targetProcess.Outputs.First());
                }
                else
                {
                    // Create a file node in the targetcontenttree so that it wont create sync dependency but we
                    // can still plumb the input dependcies from further down
                    IFilesystemNode outputNode = targetProcess.Outputs.First() as IFilesystemNode;
                    IContentNode outputContentNode = owner.CreateFile(outputNode.AbsolutePath);
                    outputContentNode.CopyParametersFrom(outputNode);
                    rageProcessBuilder.Outputs.Add(outputContentNode);
                }
            }
            // Delayed folder evaluation is always set on the Rage builder.
            rageProcessBuilder.Parameters.Add(Constants.RageProcess_DelayedDirectoryEvaluationParameterName, true);

            // Check for the metadata directory, the core data rpf doesn't have one but the dlc does so we need to add
            // it if we find it, if no default value will be used
            if (!String.IsNullOrEmpty(metadataDirectory))
            {
                rageProcessBuilder.Parameters.Add(Constants.RpfProcess_MetadataDirectory, metadataDirectory);
            }

            // We only set these if the prefetchdirectory and bound directory didnt actually get set, which is the case for
            // our processed map zip case
            if (!String.IsNullOrEmpty(mapExportAdditionsPathname))
            {
                rageProcessBuilder.Parameters.Add(Constants.ManifestProcess_MapExportAdditions, mapExportAdditionsPathname);
            }
            if (!String.IsNullOrEmpty(collisionManifestAdditionsPathname))
            {
                rageProcessBuilder.Parameters.Add(Constants.ManifestProcess_BoundsProcessorAdditions, collisionManifestAdditionsPathname);
            }

            // Prepend prefix if required...
            String prefix = MapAsset.GetMapProjectPrefix(param.Branch.Project);
            if (!String.IsNullOrEmpty(prefix))
            {
                rageProcessBuilder.Parameters.Add(Constants.RageProcess_ResourcePrefix, prefix);
            }

            return (true);
        }

        /// <summary>
        /// Return the cache directory for the asset; relative to the Map_SourceZipArchive_CacheDirectory
        /// parameter.  This isn't a generic service as it is targetted towards uncompressed
        /// zip archive sources that have been extracted into the cache.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="asset"></param>
        /// <returns></returns>
        private String GetSourceZipAssetCacheDir(IEngineParameters param, File asset)
        {
            // A missing parameter is logged and thrown as NotSupportedException, which stops the
            // whole prebuild.
            if (!Parameters.ContainsKey(Consts.MapProcess_SourceMapCacheDirectory))
            {
                param.Log.ErrorCtx(LOG_CTX, "Cache directory not found in parameters!  Internal error.");
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }

            // Base cache relative path
            String baseRelativePath = (String)Parameters[Consts.MapProcess_SourceMapCacheDirectory];
            String baseAbsolutePath = String.Empty;
             
            // A DLC branch that is not all-new content uses its own branch's environment
            // substitution; every other case uses the core branch.
            if ((param.Branch.Project.IsDLC) &&
                (!param.Branch.Project.ForceFlags.AllNewContent))
            {
                baseAbsolutePath = Path.GetFullPath(param.Branch.Environment.Subst(baseRelativePath));
            }
            else
            {
                baseAbsolutePath = Path.GetFullPath(param.CoreBranch.Environment.Subst(baseRelativePath));
            }

            // Extract directory from asset
            return (Path.Combine(baseAbsolutePath, asset.Name));
        }

        /// <summary>
        /// Return the cache directory for the asset; relative to the Map_ProcessedAsset_CacheDirectory
        /// parameter.  This isn't a generic service as it is targetted towards uncompressed
        /// zip archive sources that have been extracted into the cache.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="asset"></param>
        /// <returns></returns>
        private String GetProcessedZipAssetCacheDir(IEngineParameters param, File asset)
        {
            // Same rule for the processed cache: a missing parameter is logged and thrown as
            // NotSupportedException.
            if (!Parameters.ContainsKey(Consts.MapProcess_ProcessedMapCacheDirectory))
            {
                param.Log.ErrorCtx(LOG_CTX, "Cache directory not found in parameters!  Internal error.");
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }

            // Base cache relative path
            String baseRelativePath = (String)Parameters[Consts.MapProcess_ProcessedMapCacheDirectory];
            String baseAbsolutePath = String.Empty;

            // As for the source cache, only a DLC branch that is not all-new content uses its own
            // environment.
            if ((param.Branch.Project.IsDLC) &&
                (!param.Branch.Project.ForceFlags.AllNewContent))
            {
                baseAbsolutePath = Path.GetFullPath(param.Branch.Environment.Subst(baseRelativePath));
            }
            else
            {
                baseAbsolutePath = Path.GetFullPath(param.CoreBranch.Environment.Subst(baseRelativePath));
            }

            // Extract directory from asset
            return (Path.Combine(baseAbsolutePath, asset.Name));
        }

        /// <summary>
        /// Return our default skeleton pathname.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private String GetDefaultSkeletonPathname(IEngineParameters param)
        {
            // The parameter is required; without it this throws, which stops clip dictionary
            // processing.
            if (!Parameters.ContainsKey(Consts.MapProcess_DefaultSkeletonParameterName))
            {
                param.Log.ErrorCtx(LOG_CTX, "Default skeleton pathname not found in parameters!  Internal error.");
                throw new NotSupportedException("Default skeleton pathname not found in parameters!  Internal error.");
            }

            return ((String)Parameters[Consts.MapProcess_DefaultSkeletonParameterName]);
        }

        /// <summary>
        /// /Get whether the map processor should be building the processed zips for this build
        /// </summary>
        /// <param name="param"></param>
        private bool BuildingProcessedZips(IEngineParameters param)
        {
            IConfig config = param.Branch.Project.Config;

            // Test whether this is a client or client/server build.
            IUsertype clientTest = config.Usertypes.FirstOrDefault(usertype =>
                "builder_client".Equals(usertype.Name, StringComparison.OrdinalIgnoreCase));
            IUsertype serverTest = config.Usertypes.FirstOrDefault(usertype =>
                "builder_server".Equals(usertype.Name, StringComparison.OrdinalIgnoreCase));

            bool isClientOrClientServerBuild = (((null != clientTest) && ((config.Usertype & clientTest.Flags) != 0)) ||
                                                ((null != serverTest) && ((config.Usertype & serverTest.Flags) != 0)));

            // Defaults to true, so processed zips are only skipped when neither usertype matches
            // and the force parameter is explicitly false.
            bool forceCreation = true;
            if (Parameters.ContainsKey(Consts.MapProcess_ForceProcessedMapZipCreation))
            {
                forceCreation = (bool) Parameters[Consts.MapProcess_ForceProcessedMapZipCreation];
            }

            if (!isClientOrClientServerBuild)
            {
                return forceCreation;
            }

            return true;
        }

        #endregion // Private Methods

        #region Public static data resetting.

        /// <summary>
        /// The three coordinators keep state between Prebuild calls, such as which processes and
        /// merge nodes have been considered; clearing them lets a later build consider them again.
        /// </summary>
        public static void ResetStaticData()
        {
            AssetCombine.Coordinator.Instance.Reset();
            InterContainerLODDependencies.Coordinator.Instance.Reset();
            MetadataMergeSplit.Coordinator.Instance.Reset();
        }

        #endregion
    }
} // LORVIVIO.Pipeline.Processor.Map namespace
