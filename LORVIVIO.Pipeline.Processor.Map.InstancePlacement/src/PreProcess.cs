/*
 * Expands one map process into a chain of instance placement build processes: an optional
 * bounds-manifest process, texture-conversion processes, one instance placement process per map
 * chunk, and a final Rage process that packs their results into the map's first output asset.
 * Prebuild drives the whole chain inside one Perforce connection. When the process's
 * global-texture flag is set, the bounds manifest is prepared first, because its output path
 * becomes an input of every texture process. Texture preparation fills a dictionary keyed by
 * placement type and then by map-chunk base name, and CreateInstancePlacementProcessBuilder reads
 * it back to hand each chunk its textures. Cache directories, enabled types and texture paths all
 * come from this processor's own Parameters, so those are loaded before any helper runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Map.InstancePlacement;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Map.InstancePlacement
{
    /// <summary>
    /// MEF exports this class under the IProcessor contract, so a container that imports IProcessor
    /// picks it up; the flags attribute gives it no special processor flags.
    /// </summary>
    [ProcessorFlagsAttribute(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    class PreProcess : ProcessorBase
    {
        #region Constants
        private static readonly String DESCRIPTION = "Instance Placement Preprocessor";
        /// <summary>
        /// Context tag attached to every error and warning logged by this class.
        /// </summary>
        private static readonly String LOG_CTX = "Instance Placement Processor";
        /// <summary>
        /// Name of the subfolder, under the processed cache folder of the output asset, that every
        /// instance placement process writes into and the final Rage process reads from.
        /// </summary>
        private static readonly String INSTANCE_PLACEMENT_DIRECTORY = "instance_placement";
        /// <summary>
        /// Entries are lower case because candidate extensions are lower-cased before the lookup,
        /// so "grass.TGA" passes while "grass.png" is dropped.
        /// </summary>
        private static readonly List<String> ACCEPTED_IMAGE_FORMATS = new List<String>() { ".bmp", ".tif", ".tga" };
        /// <summary>
        /// Still unsubstituted; each use runs it through param.Branch's environment before loading
        /// it or adding it as a file node.
        /// </summary>
        private static readonly String InstancePlacementXmlFilename = "$(assets)/metadata/terrain/InstancePlacement.xml";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PreProcess()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Return processes to build Configuration project with.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            // Runs before anything else, because every helper below reads cache directories,
            // enabled placement types and texture paths from this.Parameters.
            this.LoadParameters(param);

            // Receives the emitted processes in order: bounds manifest, texture processes,
            // instance placement processes, then the Rage process.
            List<IProcess> outputProcesses = new List<IProcess>();
            // Never filled, so Prebuild always reports an empty set of sync dependencies.
            List<IContentNode> outputNodes = new List<IContentNode>();
            bool success = true;

            // Passed through empty to each instance placement builder as its additional scene XML
            // dependencies parameter.
            HashSet<IContentNode> exportXMLDependencies = new HashSet<IContentNode>();

            // Empty list handed to CreateInstancePlacementProcessBuilder as its fallback for
            // metadata outputs.
            List<IContentNode> metadataInputs = new List<IContentNode>();

            // Built over the tree that owns the process; the collision and scene XML path helpers
            // use it to walk from scene XML nodes to export zips and processed zips.
            ContentTreeHelper contentTreeHelper = new ContentTreeHelper(process.Owner);

            List<ProcessBuilder> instancePlacementProcessBuilders = null;
            List<ProcessBuilder> instancePlacementTextureProcessBuilders = null;

            ProcessBuilder instancePlacementGlobalTextureProcessBuilder = null;

            // Filled by either texture preparation overload: placement type, then map-chunk base
            // name, mapped to the texture nodes that chunk's instance placement process consumes.
            Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>> textureInputs;

            String boundsManifestXML;

            // we just need to try to lock the connection and never unlock
            using (P4 p4 = param.Branch.Project.SCMConnect())
            {
                // Check to see if we need to do the global texture stuff
                if (process.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTextureParameter) &&
                    ((bool)process.Parameters[Consts.InstancePlacement_GlobalTextureParameter]))
                {
                    // When present, the parameter must hold a bool, because it is cast directly.
                    // The bounds manifest comes first because its output path, boundsManifestXML,
                    // becomes an input of every texture process created next.
                    PrepareInstancePlacementBoundsManifest(param, process, processors, owner, contentTreeHelper, out boundsManifestXML, out instancePlacementGlobalTextureProcessBuilder, p4);

                    #region Instance Placement Texture Processor
                    // Creates the global data and tint processes and the per-texture conversion
                    // processes. The converted .bmp outputs are recorded per chunk in
                    // textureInputs.
                    PrepareInstancePlacementTextures(param, process, processors, owner, contentTreeHelper, boundsManifestXML, out instancePlacementTextureProcessBuilders, out textureInputs, p4);

                    // The bounds manifest process is emitted ahead of the texture processes that
                    // consume its output.
                    outputProcesses.Add(instancePlacementGlobalTextureProcessBuilder.ToProcess());

                    foreach (ProcessBuilder ipPB in instancePlacementTextureProcessBuilders)
                    {
                        outputProcesses.Add(ipPB.ToProcess());
                    }
                    #endregion // Instance Placement Texture Processor
                }
                else
                {
                    // Without the global flag no conversion processes are created. The textures
                    // found beside each chunk's name go straight to the instance placement
                    // processes.
                    PrepareInstancePlacementTextures(param, process, processors, owner, contentTreeHelper, out textureInputs, p4);
                }

                #region Instance Placement Processor

                List<IContentNode> metadataOutputs = new List<IContentNode>();
                // A false result means the output asset has no downstream processes, a scene XML
                // was missing, or no chunk had textures. In that case no instance placement or
                // Rage process is emitted, and only the texture processes added above remain.
                if (CreateInstancePlacementProcessBuilder(param, process, processors, owner, contentTreeHelper, metadataInputs, exportXMLDependencies, textureInputs, out metadataOutputs,
                                                          out instancePlacementProcessBuilders, p4))
                {
                    // Find the Instance Placement Processor to hook inputs into output
                    IProcessor instancePlacementProcessor = processors.FirstOrDefault(p => String.Equals("LORVIVIO.Pipeline.Processor.Map.InstancePlacement.InstancePlacement", p.Name));

                    // Pull all the instance placement process outputs
                    List<IContentNode> instancePlacementOutputs = new List<IContentNode>();
                    // Collects the per-chunk additions manifest paths so the Rage process can be
                    // given all of them at once.
                    List<string> instancePlacementOutputStrings = new List<string>();

                    foreach (ProcessBuilder pb in instancePlacementProcessBuilders)
                    {
                        // Builders are matched to the instance placement processor by name before
                        // they receive an additions manifest and add their outputs to the Rage
                        // inputs.
                        if (pb.ProcessorClassName.Equals(instancePlacementProcessor.Name))
                        {
                            // For these builders the first input is the chunk's scene XML, so a
                            // chunk whose scene XML is "hills_01.xml" yields the name "hills_01".
                            String inputName = Path.GetFileNameWithoutExtension((pb.Inputs.FirstOrDefault() as File).AbsolutePath);
                            // Combines cache, branch name, "manifest", output name and file name.
                            // For example, cache "C:/cache", branch "dev", output "map_a" and
                            // chunk "hills_01" give
                            // C:/cache/dev/manifest/map_a/hills_01_InstancePlacementAdditions.xml,
                            // one file per chunk.
                            String instancePlacementAdditionalManifest = Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "manifest", process.Outputs.First().Name, 
                                                                                   String.Format("{0}_InstancePlacementAdditions.xml", inputName));
                            pb.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ManifestProcess_InstancePlacementProcessorAdditions, instancePlacementAdditionalManifest);

                            instancePlacementOutputStrings.Add(instancePlacementAdditionalManifest);
                            instancePlacementOutputs.AddRange(pb.Outputs);
                        }

                        // Every builder is emitted, whether or not it matched above.
                        outputProcesses.Add(pb.ToProcess());
                    }

                    // Add the process that is takes all the instance placement outputs and bundles it with the rest of the map
                    ProcessBuilder finalRageProcessBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.Rage", processors, owner);
                    // Consumes what the instance placement processes write, that is the shared
                    // instance_placement directory node plus each per-chunk XML output. It writes
                    // into the original process's first output.
                    finalRageProcessBuilder.Inputs.AddRange(instancePlacementOutputs);
                    finalRageProcessBuilder.Outputs.Add(process.Outputs.First());

                    // Its directory inputs are only written when the preceding instance placement
                    // processes run, which is why delayed directory evaluation is switched on.
                    finalRageProcessBuilder.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.RageProcess_DelayedDirectoryEvaluationParameterName, true);
                    // Receives the full list of additions manifest paths, the same paths that were
                    // set one by one on the instance placement builders.
                    finalRageProcessBuilder.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ManifestProcess_InstancePlacementProcessorAdditions, instancePlacementOutputStrings);

                    IProcess finalRageProcess = finalRageProcessBuilder.ToProcess();

                    // Zero inputs means no instance placement builder matched. The failure is
                    // logged and reported through the return value, yet the Rage process is still
                    // emitted.
                    if (finalRageProcess.Inputs.Count() == 0)
                    {
                        param.Log.ErrorCtx(LOG_CTX, "No inputs for rage process...");
                        success = false;
                    }

                    outputProcesses.Add(finalRageProcess);
                }
                #endregion // Instance Placement Processor
            }

            #region finalisation
            // The process is marked prebuilt even when a step failed; failure is signalled only
            // through the return value.
            process.State = ProcessState.Prebuilt;
            resultantProcesses = outputProcesses;
            syncDependencies = outputNodes;
            #endregion // finalisation

            return (success);
        }

        /// <summary>
        /// Return tools and tasks required to process assets.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // No tools or tasks are produced here, because the work is carried by the processes
            // Prebuild returns; the method reports false.
            tools = new List<ITool>();
            tasks = new List<ITask>();

            return (false);
        }
        #endregion // Controller Methods

        #region Private Methods

        private bool PrepareInstancePlacement(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree targetContentTree, ContentTreeHelper contentTreeHelper,
            HashSet<IContentNode> exportXMLDependencies, ProcessBuilder instanceMetadataProcessBuilder, List<MapMetadataSerialiserManifestDependency> additionalManifestDependencies,
            List<String> outputFiles, List<String> outputDirectories, ref Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>> textureInputs, ref List<IContentNode> metadataInputsToProcess, ref List<ProcessBuilder> instancePlacementProcessBuilders)
        {
            // we just need to try to lock the connection and never unlock
            using (P4 p4 = param.Branch.Project.SCMConnect())
            {
                List<IContentNode> metadataOutputs = new List<IContentNode>();
                CreateInstancePlacementProcessBuilder(param, process, processors, targetContentTree, contentTreeHelper, metadataInputsToProcess, exportXMLDependencies, textureInputs, out metadataOutputs,
                                                      out instancePlacementProcessBuilders, p4);
            }

            return true;
        }

        /// <summary>
        /// Global-texture path. It creates the data and tint texture processes once, fed by the
        /// bounds manifest and each chunk's collision zip, plus one conversion process for each
        /// texture that matches the global texture parameter. Every converted .bmp is recorded per
        /// placement type and chunk in textureInputs. The method returns false only when the global
        /// texture parameter is absent.
        /// </summary>
        private bool PrepareInstancePlacementTextures(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ContentTreeHelper contentTreeHelper, String boundsManifestFile, out List<ProcessBuilder> instancePlacementTextureProcessBuilders, out Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>> textureInputs, P4 p4)
        {
            // Must be a list of strings that name InstancePlacementType values;
            // GetInstancePlacementTypeList logs and drops names that do not parse.
            List<Object> enabledPlacementTypes = (this.Parameters[Consts.InstancePlacement_EnabledPlacementTypes] as List<Object>);
            List<InstancePlacementType> placementTypesToProcess = GetInstancePlacementTypeList(param, enabledPlacementTypes);

            textureInputs = new Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>>();
            #region Instance Placement Texture Processor
            instancePlacementTextureProcessBuilders = new List<ProcessBuilder>();

            String XMLFilename = String.Empty;

            // Resolved once, then reused below as additional dependent content of every
            // per-texture conversion process.
            XMLFilename = param.Branch.Environment.Subst(InstancePlacementXmlFilename);
            // Supplies the optional global data and tint texture paths; an empty path disables the
            // matching process.
            TextureMetadata textureMetadata = TextureMetadata.Load(XMLFilename, param.Branch, param.Log);

            // Looked up by full name, and shared by every texture builder this method creates.
            IProcessor instancePlacementTextureProcessor = processors.FirstOrDefault(p => "LORVIVIO.Pipeline.Processor.Map.InstancePlacement.InstancePlacementTextureProcessor".Equals(p.Name));

            bool processGlobalData = false;
            bool processGlobalTint = false;

            String globalDataTexturePath = textureMetadata.GlobalDataTexture;
            String globalTintTexturePath = textureMetadata.GlobalTintTexture;

            // Only a non-empty path is substituted and switches on its process.
            if (!String.IsNullOrEmpty(globalDataTexturePath))
            {
                globalDataTexturePath = param.Branch.Environment.Subst(globalDataTexturePath);
                processGlobalData = true;
            }

            if (!String.IsNullOrEmpty(globalTintTexturePath))
            {
                processGlobalTint = true;
                globalTintTexturePath = param.Branch.Environment.Subst(globalTintTexturePath);
            }

            // Set after the first directory input and never cleared. The data and tint processes
            // are therefore built only during the first placement type's first directory, and
            // later passes just re-register the same .bmp output paths for each chunk.
            bool globalTexturesProcessed = false;

            foreach (InstancePlacementType placementType in placementTypesToProcess)
            {
                // Rebuilt for each placement type, so each type gets its own set of conversion
                // processes.
                List<IContentNode> globalTextureNodes = new List<IContentNode>();
                // Global textures don't need to be able to match up with .ipl names, so we just add them
                if (this.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTexture))
                {
                    String globalTexturePath = (String)this.Parameters[Consts.InstancePlacement_GlobalTexture];
                    String processedGlobalTexturePath = param.Branch.Environment.Subst(globalTexturePath);
                    // The category placeholder is replaced after environment substitution. For
                    // example, ".../textures/$(instance_category)/global" with type IPL becomes
                    // ".../textures/IPL/global".
                    processedGlobalTexturePath = processedGlobalTexturePath.Replace("$(instance_category)", placementType.ToString());

                    // Searches only the folder of that path for files starting with its file name.
                    // So ".../IPL/global" picks up "global_grass.tga" and "global.tif" in
                    // ".../IPL"; subfolders are not searched.
                    String[] foundGlobalTextures = System.IO.Directory.GetFiles(Path.GetDirectoryName(processedGlobalTexturePath), Path.GetFileNameWithoutExtension(processedGlobalTexturePath) + "*", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (String foundGlobalTexture in foundGlobalTextures)
                    {
                        if (ACCEPTED_IMAGE_FORMATS.Contains(Path.GetExtension(foundGlobalTexture.ToLower())))
                        {
                            IContentNode globalTextureNode = owner.CreateFile(foundGlobalTexture);

                            globalTextureNodes.Add(globalTextureNode);
                        }
                    }
                }
                else
                {
                    // Without the parameter the method stops with false, and textureInputs then
                    // holds only the types handled before this one.
                    param.Log.ErrorCtx(LOG_CTX, String.Format("No global texture specified."));
                    return false;
                }

                Dictionary<String, List<IContentNode>> processedNodes = new Dictionary<String, List<IContentNode>>();
                // Dictionary.Add throws on a repeated key, so the enabled list must not name the
                // same type twice.
                textureInputs.Add(placementType, processedNodes);

                // Only directory inputs are expanded; file inputs add nothing to texture
                // discovery.
                foreach (IContentNode input in process.Inputs)
                {
                    if (input is Directory)
                    {
                        Directory imapsDirectory = (input as Directory);
                        List<IContentNode> mapFiles = new List<IContentNode>();

                        // In debug conversion runs that carry an explicit file list, only those
                        // files are treated as map chunks, instead of everything the directory
                        // evaluates to.
                        if (param.Flags.HasFlag(EngineFlags.DebugConversion) && input.HasParameter(LORVIVIO.Pipeline.Core.Constants.Convert_Filenames))
                        {
                            IEnumerable<String> convertIpls = input.GetParameter<List<String>>(LORVIVIO.Pipeline.Core.Constants.Convert_Filenames, new List<String>());
                            foreach (String iplFilename in convertIpls)
                            {
                                IContentNode nodeForFile = owner.CreateFile(iplFilename);
                                mapFiles.Add(nodeForFile);
                            }
                        }
                        else
                        {
                            mapFiles = imapsDirectory.EvaluateInputs().ToList();
                        }
                        // Cast directly, so the cache directory parameter must be present and must
                        // be a string.
                        String cacheDirectory = (String)this.Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];

                        ProcessBuilder dataTintProcessBuilder = null;

                        // Set up textures list. Most textures won't change between map sections but taming textures may
                        ProcessBuilder dataProcessBuilder = null;
                        // Data and tint processes span every chunk of the first directory. Their
                        // inputs are the global texture and the bounds manifest, plus one
                        // collision zip per chunk added further down.
                        if (!globalTexturesProcessed)
                        {
                            if (processGlobalData)
                            {
                                // Only one data process is made in total. Its input node is tagged
                                // as the global data texture before it is added.
                                dataProcessBuilder = new ProcessBuilder(instancePlacementTextureProcessor, owner);
                                instancePlacementTextureProcessBuilders.Add(dataProcessBuilder);

                                IContentNode globalDataTextureNode = owner.CreateFile(globalDataTexturePath);

                                // Added only when missing, so the Add cannot fail on a node that
                                // already has this key.
                                if (!globalDataTextureNode.Parameters.ContainsKey(Consts.InstancePlacement_GlobalDataTexture))
                                {
                                    globalDataTextureNode.Parameters.Add(Consts.InstancePlacement_GlobalDataTexture, true);
                                }

                                dataProcessBuilder.Inputs.Add(globalDataTextureNode);

                                // Add the cache directory to each processor so that it can create its own out directory. This key-value pair is set in the content node
                                if (!dataProcessBuilder.Parameters.ContainsKey(Consts.InstancePlacement_ProcessedMapCacheDirectory))
                                {
                                    dataProcessBuilder.Parameters.Add(Consts.InstancePlacement_ProcessedMapCacheDirectory, cacheDirectory);
                                }

                                // The bounds manifest that PrepareInstancePlacementBoundsManifest
                                // declared as its output is an input here, which ties this process
                                // to that one.
                                dataProcessBuilder.Inputs.Add(owner.CreateFile(boundsManifestFile));
                            }

                            if (processGlobalTint)
                            {
                                // Mirrors the data process, this time for the global tint texture.
                                dataTintProcessBuilder = new ProcessBuilder(instancePlacementTextureProcessor, owner);
                                instancePlacementTextureProcessBuilders.Add(dataTintProcessBuilder);

                                IContentNode globalTintTextureNode = owner.CreateFile(globalTintTexturePath);

                                if (!globalTintTextureNode.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTintTexture))
                                {
                                    globalTintTextureNode.Parameters.Add(Consts.InstancePlacement_GlobalTintTexture, true);
                                }

                                dataTintProcessBuilder.Inputs.Add(globalTintTextureNode);

                                // Add the cache directory to each processor so that it can create its own out directory. This key-value pair is set in the content node
                                if (!dataTintProcessBuilder.Parameters.ContainsKey(Consts.InstancePlacement_ProcessedMapCacheDirectory))
                                {
                                    dataTintProcessBuilder.Parameters.Add(Consts.InstancePlacement_ProcessedMapCacheDirectory, cacheDirectory);
                                }

                                dataTintProcessBuilder.Inputs.Add(owner.CreateFile(boundsManifestFile));
                            }
                        }

                        // Each chunk's outputs go in its own source-cache folder, built from the
                        // source cache directory plus the chunk file's name.
                        foreach (File iplFileNode in mapFiles.OfType<File>())
                        {
                            String ipl = iplFileNode.Basename;
                            String destFileDir = GetSourceZipAssetCacheDir(param, iplFileNode);

                            #region Intermediate Asset
                            // The chunk's processed collision zip is used twice: as an input of
                            // the texture processes and as a parameter on each output node.
                            String processedCollisionFilename = GenerateProcessedCollisionFilename(p4, param.Branch, contentTreeHelper, iplFileNode);

                            // Prep the dictionary to return data about how to find inputs within the textureInputs dictionary
                            if (!processedNodes.ContainsKey(ipl))
                            {
                                // Every chunk gets a list, even one that ends up with no textures,
                                // so later lookups by chunk name find an entry.
                                processedNodes.Add(ipl, new List<IContentNode>());
                            }

                            // On the first pass, the data process gets this chunk's collision zip
                            // as an input and a tagged output "<chunk folder>/<data texture
                            // name>.bmp"; globaldata.tif, for example, becomes globaldata.bmp. The
                            // output is tagged SCENECOLLIDER, whatever placement type is current.
                            if (processGlobalData && !globalTexturesProcessed)
                            {
                                // Create global data texture input
                                String outputGlobalDataPath = Path.Combine(destFileDir, Path.GetFileNameWithoutExtension(globalDataTexturePath) + ".bmp");
                                IContentNode globalDataOutputNode = owner.CreateFile(outputGlobalDataPath);
                                globalDataOutputNode.SetParameter(Consts.InstancePlacement_GlobalDataTexture, true);
                                globalDataOutputNode.SetParameter(Consts.InstancePlacement_ProcessedCollision, processedCollisionFilename);
                                globalDataOutputNode.SetParameter(Consts.InstancePlacement_PlacementType, InstancePlacementType.SCENECOLLIDER);

                                dataProcessBuilder.Inputs.Add(owner.CreateFile(processedCollisionFilename));
                                dataProcessBuilder.Outputs.Add(globalDataOutputNode);

                                processedNodes[ipl].Add(globalDataOutputNode);
                            }
                            else if (processGlobalData)
                            {
                                // On later passes the same output path is registered without tags
                                // or a producing process, so that chunk's instance placement
                                // process still receives it as an input.
                                if (globalTexturesProcessed)
                                {
                                    String outputGlobalDataPath = Path.Combine(destFileDir, Path.GetFileNameWithoutExtension(globalDataTexturePath) + ".bmp");
                                    IContentNode globalDataOutputNode = owner.CreateFile(outputGlobalDataPath);

                                    processedNodes[ipl].Add(globalDataOutputNode);
                                }
                            }

                            // The tint texture follows the same scheme as the data texture, with
                            // its own tag and its own process.
                            if (processGlobalTint && !globalTexturesProcessed)
                            {
                                // Create global tint texture input
                                String outputGlobalTintPath = Path.Combine(destFileDir, Path.GetFileNameWithoutExtension(globalTintTexturePath) + ".bmp");
                                IContentNode globalTintOutputNode = owner.CreateFile(outputGlobalTintPath);
                                globalTintOutputNode.SetParameter(Consts.InstancePlacement_GlobalTintTexture, true);
                                globalTintOutputNode.SetParameter(Consts.InstancePlacement_ProcessedCollision, processedCollisionFilename);
                                globalTintOutputNode.SetParameter(Consts.InstancePlacement_PlacementType, InstancePlacementType.SCENECOLLIDER);

                                dataTintProcessBuilder.Inputs.Add(owner.CreateFile(processedCollisionFilename));
                                dataTintProcessBuilder.Outputs.Add(globalTintOutputNode);

                                processedNodes[ipl].Add(globalTintOutputNode);
                            }
                            else if (processGlobalTint)
                            {
                                if (globalTexturesProcessed)
                                {
                                    String outputGlobalTintPath = Path.Combine(destFileDir, Path.GetFileNameWithoutExtension(globalTintTexturePath) + ".bmp");
                                    IContentNode globalTintOutputNode = owner.CreateFile(outputGlobalTintPath);

                                    processedNodes[ipl].Add(globalTintOutputNode);
                                }
                            }
                            #endregion // Intermediate Asset
                        }

                        // Marked after the first directory, regardless of placement type.
                        globalTexturesProcessed = true;
                        // Create Instance Placement X Texture Processors
                        // We want the outputs for the texture processors to be the inputs for the instance placement processor
                        foreach (IContentNode globalTextureNode in globalTextureNodes)
                        {
                            ProcessBuilder instancePlacementTextureProcessBuilder = new ProcessBuilder(instancePlacementTextureProcessor, owner);
                            instancePlacementTextureProcessBuilders.Add(instancePlacementTextureProcessBuilder);

                            // Add the cache directory to each processor so that it can create its own out directory. This key-value pair is set in the content node.
                            if (!instancePlacementTextureProcessBuilder.Parameters.ContainsKey(Consts.InstancePlacement_ProcessedMapCacheDirectory))
                            {
                                instancePlacementTextureProcessBuilder.Parameters.Add(Consts.InstancePlacement_ProcessedMapCacheDirectory, cacheDirectory);
                            }

                            instancePlacementTextureProcessBuilder.Inputs.Add(globalTextureNode);
                            // Inputs are the texture, the bounds manifest and, from the loop
                            // below, each chunk's collision zip.
                            instancePlacementTextureProcessBuilder.Inputs.Add(owner.CreateFile(boundsManifestFile));

                            foreach (File iplFileNode in mapFiles.OfType<File>())
                            {
                                String processedCollisionFilename = GenerateProcessedCollisionFilename(p4, param.Branch, contentTreeHelper, iplFileNode);
                                instancePlacementTextureProcessBuilder.Inputs.Add(owner.CreateFile(processedCollisionFilename));

                                String ipl = iplFileNode.Basename;
                                String destFileDir = GetSourceZipAssetCacheDir(param, iplFileNode);

                                // Most textures that are read will not change based on the map section, however, taming textures
                                // do change based on ipl naming...At the moment this is the only one that matters, but in case
                                // ever something else changes, we can still just do it the same way.
                                String outputPath = Path.Combine(destFileDir, (globalTextureNode as File).Basename + ".bmp");
                                IContentNode outputNode = owner.CreateFile(outputPath);

                                if (!processedNodes.ContainsKey(ipl))
                                {
                                    processedNodes.Add(ipl, new List<IContentNode>());
                                }

                                processedNodes[ipl].Add(outputNode);

                                outputNode.SetParameter(Consts.InstancePlacement_ProcessedCollision, processedCollisionFilename);
                                // Unlike the global data and tint outputs, these nodes carry the
                                // current placement type.
                                outputNode.SetParameter(Consts.InstancePlacement_PlacementType, placementType);

                                instancePlacementTextureProcessBuilder.Outputs.Add(outputNode);
                                // The metadata XML is listed as additional dependent content, once
                                // for each chunk.
                                instancePlacementTextureProcessBuilder.AdditionalDependentContent.Add(owner.CreateFile(XMLFilename));
                            }
                        }
                    }
                }
            }

            return (true);
            #endregion // Instance Placement Texture Processor
        }

        /// <summary>
        /// Non-global path. It creates no processes. For each placement type and chunk, it finds
        /// textures in the configured folder whose names start with the chunk's base name, and tags
        /// each one with the chunk's collision zip, the placement type and the global flag. It
        /// returns false only when neither texture path parameter exists.
        /// </summary>
        private bool PrepareInstancePlacementTextures(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ContentTreeHelper contentTreeHelper, 
            out Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>> textureInputs, P4 p4)
        {
            // Read with a default, so a missing parameter gives an empty list and textureInputs
            // stays empty.
            List<Object> enabledPlacementTypes = GetParameter(Consts.InstancePlacement_EnabledPlacementTypes, new List<Object>());
            List<InstancePlacementType> placementTypesToProcess = GetInstancePlacementTypeList(param, enabledPlacementTypes);

            textureInputs = new Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>>();

            String XMLFilename = String.Empty;

            XMLFilename = param.Branch.Environment.Subst(InstancePlacementXmlFilename);
            TextureMetadata textureMetadata = TextureMetadata.Load(XMLFilename, param.Branch, param.Log);

            // Read from this processor's parameters, not from the process parameter that chose
            // this overload in Prebuild.
            bool isGlobalTexture = GetParameter(Consts.InstancePlacement_GlobalTextureParameter, false);

            foreach (InstancePlacementType placementType in placementTypesToProcess)
            {
                List<IContentNode> textureInputNodes = new List<IContentNode>();

                String pathToTexture = "";

                // Global textures don't need to be able to match up with .ipl names, so we just add them
                if (param.Branch.Project.IsDLC && this.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTexture_DLC))
                {
                    // DLC projects use the DLC texture path when it is set, and otherwise fall
                    // back to the regular one; the category placeholder is filled the same way in
                    // both branches.
                    String unprocessedPathToTexture = (String)this.Parameters[Consts.InstancePlacement_GlobalTexture_DLC];
                    pathToTexture = param.Branch.Environment.Subst(unprocessedPathToTexture);
                    pathToTexture = pathToTexture.Replace("$(instance_category)", placementType.ToString());
                }
                else if (this.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTexture))
                {
                    String unprocessedPathToTexture = (String)this.Parameters[Consts.InstancePlacement_GlobalTexture];
                    pathToTexture = param.Branch.Environment.Subst(unprocessedPathToTexture);
                    pathToTexture = pathToTexture.Replace("$(instance_category)", placementType.ToString());
                }
                else
                {
                    param.Log.ErrorCtx(LOG_CTX, String.Format("No instance placement texture_path specified in the content tree edge."));
                    return false;
                }

                Dictionary<String, List<IContentNode>> processedNodes = new Dictionary<String, List<IContentNode>>();
                textureInputs.Add(placementType, processedNodes);

                #region Intermediate Asset
                // Create new copies of the inputs from the intermediate asset
                foreach (Directory imapsDirectory in process.Inputs.OfType<Directory>())
                {
                    List<IContentNode> mapFiles = imapsDirectory.EvaluateInputs().ToList();

                    String cacheDirectory = this.GetParameter<String>(Consts.InstancePlacement_ProcessedMapCacheDirectory, "");

                    foreach (File iplFileNode in mapFiles.OfType<File>())
                    {
                        String ipl = iplFileNode.Basename;

                        String processedCollisionFilename = GenerateProcessedCollisionFilename(p4, param.Branch, contentTreeHelper, iplFileNode);
                        IContentNode processedCollisionNode = owner.CreateFile(processedCollisionFilename);

                        // Find all textures under this directory that have a similar name
                        String[] foundTextures = System.IO.Directory.GetFiles(pathToTexture, ipl + "*", System.IO.SearchOption.TopDirectoryOnly);
                        List<IContentNode> foundTextureContentNodes = new List<IContentNode>();
                        foreach (String foundTexture in foundTextures)
                        {
                            if (ACCEPTED_IMAGE_FORMATS.Contains(Path.GetExtension(foundTexture.ToLower())))
                            {
                                IContentNode nodeForFile = owner.CreateFile(foundTexture);
                                foundTextureContentNodes.Add(nodeForFile);
                            }
                        }

                        if (!processedNodes.ContainsKey(ipl))
                        {
                            processedNodes.Add(ipl, new List<IContentNode>());
                        }

                        // The found texture nodes themselves go into textureInputs, each tagged
                        // with the chunk's collision zip, the placement type and the global flag.
                        foreach (IContentNode textureNode in foundTextureContentNodes)
                        {
                            processedNodes[ipl].Add(textureNode);

                            textureNode.SetParameter(Consts.InstancePlacement_ProcessedCollision, processedCollisionFilename);

                            textureNode.SetParameter(Consts.InstancePlacement_PlacementType, placementType);

                            textureNode.SetParameter(Consts.InstancePlacement_GlobalTextureParameter, isGlobalTexture);

                            textureInputNodes.Add(textureNode);
                        }
                    }
                }
                #endregion // Intermediate Asset
            }

            return (true);
        }

        /// <summary>
        /// Builds the single bounds manifest process. Its inputs are the metadata XML and every
        /// chunk's processed collision zip. Its output is instance_placement_bounds_manifest.xml in
        /// the processed cache folder of the first output asset, and that path is passed back for
        /// the texture processes.
        /// </summary>
        private void PrepareInstancePlacementBoundsManifest(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ContentTreeHelper contentTreeHelper,
            out String boundsManifestXML, out ProcessBuilder instancePlacementBoundsManifestBuilder, P4 p4)
        {
            IProcessor instancePlacementBoundsManifestProcessor = processors.GetProcessor("LORVIVIO.Pipeline.Processor.Map.InstancePlacement.InstancePlacementBoundsManifestProcessor");

            instancePlacementBoundsManifestBuilder = new ProcessBuilder(instancePlacementBoundsManifestProcessor, owner);

            String XMLFilename = param.Branch.Environment.Subst(InstancePlacementXmlFilename);
            // The substituted metadata XML is the first input of the manifest process.
            instancePlacementBoundsManifestBuilder.Inputs.Add(owner.CreateFile(XMLFilename));

            foreach (IContentNode input in process.Inputs)
            {
                if (input is Directory)
                {
                    Directory imapsDirectory = (input as Directory);
                    List<IContentNode> mapFiles = new List<IContentNode>();

                    // As in texture preparation, an explicit debug-conversion file list replaces
                    // the directory's evaluated contents.
                    if (param.Flags.HasFlag(EngineFlags.DebugConversion) && input.HasParameter(LORVIVIO.Pipeline.Core.Constants.Convert_Filenames))
                    {
                        IEnumerable<String> convertIpls = input.GetParameter<List<String>>(LORVIVIO.Pipeline.Core.Constants.Convert_Filenames, new List<String>());
                        foreach (String iplFilename in convertIpls)
                        {
                            IContentNode nodeForFile = owner.CreateFile(iplFilename);
                            mapFiles.Add(nodeForFile);
                        }
                    }
                    else
                    {
                        mapFiles = imapsDirectory.EvaluateInputs().ToList();
                    }

                    foreach (File iplFileNode in mapFiles.OfType<File>())
                    {
                        String processedCollisionFileName = GenerateProcessedCollisionFilename(p4, param.Branch, contentTreeHelper, iplFileNode);
                        // Each chunk contributes its processed collision zip, resolved through the
                        // same helper the texture processes use, so both sides name the same file.
                        instancePlacementBoundsManifestBuilder.Inputs.Add(owner.CreateFile(processedCollisionFileName));
                    }
                }
            }

            // The first output must be an Asset, because the cast throws otherwise.
            Asset assetNode = (Asset)process.Outputs.First();
            {
                // CheckFilesExist Asset Nodes already handles updating the parameter check so it is not done here.
                // This is an intermediate asset and should not be shipped.
                // Encapsulated DCC files are zip file in their own right

                String destFileDir = GetProcessedZipAssetCacheDir(param, assetNode);
                // For example, processed cache "C:/cache/processed" and asset "map_a" give
                // C:/cache/processed/map_a/instance_placement_bounds_manifest.xml.
                boundsManifestXML = Path.Combine(destFileDir, "instance_placement_bounds_manifest.xml");

                // Cast directly, so the cache directory parameter must be a string.
                String boundsManifestCacheDirectory = (String)this.Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];

                // Add the cache directory to each processor so that it can create its own out directory. This key-value pair is set in the content node.
                if (!instancePlacementBoundsManifestBuilder.Parameters.ContainsKey(Consts.InstancePlacement_ProcessedMapCacheDirectory))
                {
                    instancePlacementBoundsManifestBuilder.Parameters.Add(Consts.InstancePlacement_ProcessedMapCacheDirectory, boundsManifestCacheDirectory);
                }

                instancePlacementBoundsManifestBuilder.Outputs.Add(owner.CreateFile(boundsManifestXML));
            }
        }

        /// <summary>
        /// Converts the configured names to enum values, logging and dropping any that do not
        /// parse. With ["IPL", "Grass"] and no Grass member, the result is [IPL] and one error is
        /// logged. Parsing is case-sensitive, and every element must be a string or the cast
        /// throws.
        /// </summary>
        private List<InstancePlacementType> GetInstancePlacementTypeList(IEngineParameters param, List<Object> enabledPlacementTypes)
        {
            List<InstancePlacementType> placementTypesToProcess = new List<InstancePlacementType>();

            // Iterate through all the choices that the user made in the content tree for what placement types to process and convert strings to the enum values
            foreach (Object placementType in enabledPlacementTypes)
            {
                String placementTypeString = (String)placementType;
                InstancePlacementType placementTypeValue = InstancePlacementType.IPL;
                if (!Enum.TryParse(placementTypeString, out placementTypeValue))
                {
                    param.Log.ErrorCtx(LOG_CTX, String.Format("Unable to resolve instance placement type {0}.", placementTypeString));
                }
                else
                {
                    placementTypesToProcess.Add(placementTypeValue);
                }
            }

            return placementTypesToProcess;
        }

        /// <summary>
        /// Creates one instance placement process per .ipxml chunk that has at least one texture.
        /// Inputs are the chunk's scene XML and its textures; outputs are a per-chunk XML and the
        /// shared instance_placement directory. Returns true when at least one builder exists.
        /// Returns false when the output asset has no downstream processes, when a scene XML is
        /// missing, or when no chunk had textures.
        /// </summary>
        private bool CreateInstancePlacementProcessBuilder(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, ContentTreeHelper contentTreeHelper, List<IContentNode> metadataInputs, HashSet<IContentNode> exportXMLDependencies,
                                                            Dictionary<InstancePlacementType, Dictionary<String, List<IContentNode>>> textureInputs, out List<IContentNode> metadataOutputs, out List<ProcessBuilder> instancePlacementProcessBuilders, P4 p4)
        {
            // Null means no builder yet. The list is created lazily below, and the final null
            // check decides the return value.
            instancePlacementProcessBuilders = null;
            metadataOutputs = null;

            // NOTE: Only supports single output asset per mapzip content node.
            Asset contentNodeOutputNode = (process.Outputs.First() as Asset);
            IEnumerable<IProcess> outputProcesses;

            // When the walker finds no processes for the output asset, no builders are made at
            // all.
            DependencyWalker.OutputsFrom(contentNodeOutputNode, out outputProcesses);

            // No point in doing anything if there are no outputs
            if (!outputProcesses.Any())
            {
                return false;
            }

            // Instance Placement Processor
            IProcessor instancePlacementProcessor = processors.GetProcessor("LORVIVIO.Pipeline.Processor.Map.InstancePlacement.InstancePlacement");

            // CheckFilesExist Asset Nodes already handles updating the parameter check so it is not done here.
            // This is an intermediate asset and should not be shipped.
            // Encapsulated DCC files are zip file in their own right
            String destFileDir = GetProcessedZipAssetCacheDir(param, contentNodeOutputNode);

            // Create an Intermediate File directory as an output from the IMap files. This directory contains the outputs of Instance Placement
            // This directory the input in the content tree from here.
            String iplAssetDir = Path.Combine(destFileDir, INSTANCE_PLACEMENT_DIRECTORY);
            // One directory node is shared as the output of every builder, and Prebuild later
            // makes it an input of the Rage process.
            IContentNode instancePlacementOutput = owner.CreateDirectory(iplAssetDir);
            
            // Pull enabledPlacementTypes from content tree
            List<Object> enabledPlacementTypes = (this.Parameters[Consts.InstancePlacement_EnabledPlacementTypes] as List<Object>);
            List<InstancePlacementType> placementTypesToProcess = GetInstancePlacementTypeList(param, enabledPlacementTypes);

            // For each ipl and ipl_collision in the inputs of the intermediate directory
            foreach (IContentNode input in process.Inputs)
            {
                // A file input is taken as it is; a directory input is expanded, or replaced by
                // the debug-conversion list.
                List<File> ipxmlsToProcess = new List<File>();
                if (input is File)
                {
                    ipxmlsToProcess.Add((File)input);
                }
                else
                {
                    Directory ipxmlDirectory = (input as Directory);
                    if (param.Flags.HasFlag(EngineFlags.DebugConversion) && input.HasParameter(LORVIVIO.Pipeline.Core.Constants.Convert_Filenames))
                    {
                        IEnumerable<String> convertIpxmls = input.GetParameter<List<String>>(LORVIVIO.Pipeline.Core.Constants.Convert_Filenames, new List<String>());

                        foreach (String ipxmlFileName in convertIpxmls)
                        {
                            File nodeForFile = (File)owner.CreateFile(ipxmlFileName);
                            ipxmlsToProcess.Add(nodeForFile);
                        }
                    }
                    else
                    {
                        ipxmlsToProcess = ipxmlDirectory.EvaluateInputs().OfType<File>().ToList();
                    }
                }

                foreach (File ipxmlFileNode in ipxmlsToProcess)
                {
                    // The metadata processor must be informed that it needs to add a file node to the additional manifest generation list

                    metadataOutputs = new List<IContentNode>();
                    List<IContentNode> metadataInputsToSerialise = new List<IContentNode>();

                    String sceneXMLFilename = String.Empty;
                    // The extension check is exact and case-sensitive: ".ipxml" is processed,
                    // while ".IPXML" or any other file is warned about and skipped.
                    if (String.Equals(ipxmlFileNode.Extension, ".ipxml"))
                    {
                        // On DLC projects this may fall back to the core branch's scene XML when
                        // the local one is absent and deleted in the depot.
                        sceneXMLFilename = GetSceneXmlPathFromIpxml(p4, ipxmlFileNode, contentTreeHelper, param);

                        // Per-chunk XML output inside the shared instance_placement directory,
                        // named after the chunk node's Name.
                        String outputPath = Path.Combine(iplAssetDir, String.Format("{0}.xml", ipxmlFileNode.Name));

                        bool sceneXMLFileExists = System.IO.File.Exists(sceneXMLFilename);

                        if (sceneXMLFileExists)
                        {
                            metadataInputsToSerialise.Add(owner.CreateFile(sceneXMLFilename));
                            metadataOutputs.Add(owner.CreateFile(outputPath));
                        }
                        else
                        {
                            // A missing scene XML ends the whole method with false, so Prebuild
                            // emits none of the builders already made for earlier chunks.
                            param.Log.ErrorCtx(LOG_CTX, "Could not find scene XML file required for instance placement processing: {0}", sceneXMLFilename);
                            return false;
                        }
                    }
                    else
                    {
                        param.Log.WarningCtx(LOG_CTX, "Found unexpected file when walking IPXML files: {0}", ipxmlFileNode.Name);
                        continue;
                    }

                    // If the metadata serialiser could find all the argument scene xmls, then we can just use the manifests for those,
                    // otherwise just use the standard file names and have instance placement figure it out.
                    if (!metadataInputsToSerialise.Any())
                    {
                        metadataOutputs = metadataInputs;
                    }

                    // Texture processing is broken into per map chunk level so we have to gather the section of textures we want to process
                    List<IContentNode> texturesInputsToProcess = new List<IContentNode>();
                    // Base name is the key the texture preparation methods used. Every enabled
                    // type must have an entry for this chunk, or the indexer throws
                    // KeyNotFoundException.
                    string mapChunk = ipxmlFileNode.Basename;

                    foreach (InstancePlacementType placementType in placementTypesToProcess)
                    {
                        texturesInputsToProcess.AddRange(textureInputs[placementType][mapChunk]);
                    }

                    // A chunk with no textures of any enabled type gets no process.
                    if (texturesInputsToProcess.Any())
                    {
                        ProcessBuilder instancePlacementProcessBuilder = new ProcessBuilder(instancePlacementProcessor, owner);
                        if (instancePlacementProcessBuilders == null)
                        {
                            instancePlacementProcessBuilders = new List<ProcessBuilder>();
                        }
                        instancePlacementProcessBuilders.Add(instancePlacementProcessBuilder);

                        if (metadataInputsToSerialise.Any())
                        {
                            // The scene XML is added before the textures, and Prebuild relies on
                            // that order when it derives the chunk name from the first input.
                            instancePlacementProcessBuilder.Inputs.AddRange(metadataInputsToSerialise.ToList());                     
                            instancePlacementProcessBuilder.Outputs.AddRange(metadataOutputs.ToList());
                        }

                        instancePlacementProcessBuilder.Inputs.AddRange(texturesInputsToProcess);

                        instancePlacementProcessBuilder.Outputs.Add(instancePlacementOutput);

                        // Add the cache directory to each processor so that it can create its own out directory. This key-value pair is set in the content node
                        String cacheDirectory = (String)this.Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];
                        if (!instancePlacementProcessBuilder.Parameters.ContainsKey(Consts.InstancePlacement_ProcessedMapCacheDirectory))
                        {
                            instancePlacementProcessBuilder.Parameters.Add(Consts.InstancePlacement_ProcessedMapCacheDirectory, cacheDirectory);
                        }

                        String sourceDirectory = (String)this.Parameters[Consts.InstancePlacement_SourceMapCacheDirectory];
                        if (!instancePlacementProcessBuilder.Parameters.ContainsKey(Consts.InstancePlacement_SourceMapCacheDirectory))
                        {
                            instancePlacementProcessBuilder.Parameters.Add(Consts.InstancePlacement_SourceMapCacheDirectory, sourceDirectory);
                        }
                        // The list used as metadata inputs is also stored as a parameter, together
                        // with the raw enabled type names and the shared export dependency set.
                        instancePlacementProcessBuilder.Parameters.Add(Consts.MetadataSerialiser_InputToProcessParameterPrefix, metadataInputsToSerialise);

                        instancePlacementProcessBuilder.Parameters.Add(Consts.InstancePlacement_EnabledPlacementTypes, this.Parameters[Consts.InstancePlacement_EnabledPlacementTypes]);
                        instancePlacementProcessBuilder.Parameters.Add(Consts.InstancePlacement_AdditionalSceneXMLDependencies, exportXMLDependencies);
                    }
                }
            }

            if (instancePlacementProcessBuilders != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the processed cache folder for an asset: the substituted, fully qualified cache
        /// directory plus the asset's name. DLC projects substitute through their own branch, and
        /// others through the core branch. A missing parameter is logged and throws
        /// NotSupportedException.
        /// </summary>
        private String GetProcessedZipAssetCacheDir(IEngineParameters param, File asset)
        {
            if (!this.Parameters.ContainsKey(Consts.InstancePlacement_ProcessedMapCacheDirectory))
            {
                param.Log.ErrorCtx(LOG_CTX, "Cache directory not found in parameters!  Internal error.");
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }
            String cacheDir = (String)this.Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];

            String assetPath = String.Empty;
            if (param.Branch.Project.IsDLC)
            {
                assetPath = Path.GetFullPath(param.Branch.Environment.Subst(cacheDir));
            }
            else
            {
                assetPath = Path.GetFullPath(param.CoreBranch.Environment.Subst(cacheDir));
            }
            return Path.Combine(assetPath, asset.Name);
        }

        /// <summary>
        /// Works like the processed variant but for the source cache directory, and chooses the
        /// branch by location. An asset whose absolute path starts with the branch's export path
        /// uses that branch; any other asset uses the core branch.
        /// </summary>
        private String GetSourceZipAssetCacheDir(IEngineParameters param, File asset)
        {
            if (!this.Parameters.ContainsKey(Consts.InstancePlacement_SourceMapCacheDirectory))
            {
                param.Log.ErrorCtx(LOG_CTX, "Cache directory not found in parameters!  Internal error.");
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }
            String cacheDir = (String)this.Parameters[Consts.InstancePlacement_SourceMapCacheDirectory];

            String assetPath = String.Empty;
            if (asset.AbsolutePath.StartsWith(param.Branch.Export))
            {
                assetPath = Path.GetFullPath(param.Branch.Environment.Subst(cacheDir));
            }
            else
            {
                assetPath = Path.GetFullPath(param.CoreBranch.Environment.Subst(cacheDir));
            }
            return Path.Combine(assetPath, asset.Name);
        }

        /// <summary>
        /// Derives a chunk's processed collision zip path. It infers the scene XML, finds the
        /// matching scene XML node while ignoring case, follows it to the export zip and then the
        /// processed zip, and inserts "_collision" before the extension; ".../map_a.zip", for
        /// example, becomes ".../map_a_collision.zip". Non-DLC projects return that path without
        /// checking that it exists.
        /// </summary>
        private static string GenerateProcessedCollisionFilename(P4 p4, IBranch branch, ContentTreeHelper contentTreeHelper, File inputContentNode)
        {
            string localSceneXml = InferSceneXmlPath(inputContentNode);
            var proccessCollisionSceneXml = contentTreeHelper.GetAllMapSceneXmlNodes().OfType<File>().FirstOrDefault(x => localSceneXml.Equals(x.AbsolutePath, StringComparison.OrdinalIgnoreCase));

            var exportZip = contentTreeHelper.GetExportZipNodeFromSceneXmlNode(proccessCollisionSceneXml);
            var processedColissionZip = contentTreeHelper.GetProcessedZipNodeFromExportZipNode(exportZip) as File;

            string dir = Path.GetDirectoryName(processedColissionZip.AbsolutePath);
            string name = Path.GetFileNameWithoutExtension(processedColissionZip.AbsolutePath);
            string generatedProcessedCollisionFilename = Path.Combine(dir, name + "_collision.zip");

            // If we are generating from a DLC branch we need to alter to the path
            if (branch.Project.IsDLC)
            {
                // The local file check comes first, and the depot is queried only when the file is
                // absent on disk.
                if (System.IO.File.Exists(generatedProcessedCollisionFilename) == true)
                {
                    // Local file exists, good to go.
                    return (generatedProcessedCollisionFilename);
                }
                else
                {
                    // Local collision map zip does not exists, check P4 to see if it's been deleted
                    var fileStates = FileState.Create(p4, generatedProcessedCollisionFilename + "#head");
                    var fileState = fileStates.FirstOrDefault();
                    if (fileState != null)
                    {
                        // Any other head action means the file still exists in the depot, so the
                        // branch path is kept even though it is not on disk.
                        if (fileState.HeadAction != FileAction.MoveDelete && fileState.HeadAction != FileAction.Delete
                            && fileState.HeadAction != FileAction.Purge && fileState.HeadAction != FileAction.Unknown)
                        {
                            return generatedProcessedCollisionFilename;
                        }
                    }

                    // Use Core version after doing the check
                    processedColissionZip = contentTreeHelper.GetCoreBranchEquivalent(branch, processedColissionZip) as File;
                    dir = processedColissionZip.AbsolutePath;
                    name = Path.GetFileNameWithoutExtension(dir);
                    // The core path still ends in .zip, so replacing the base name "map_a" with
                    // "map_a_collision" gives the core collision zip.
                    generatedProcessedCollisionFilename = dir.Replace(name, name + "_collision", StringComparison.OrdinalIgnoreCase);                   
                }
            }
            
            return (generatedProcessedCollisionFilename);
        }

        /// <summary>
        /// Returns the scene XML path inferred from an .ipxml node. On DLC projects the inferred
        /// path is kept when the file exists locally or its depot head action is not a delete,
        /// move-delete, purge or unknown. Otherwise the path is inferred from the core branch
        /// equivalent of the .ipxml node. Non-DLC projects get the inferred path without any check.
        /// </summary>
        public static String GetSceneXmlPathFromIpxml(P4 p4, File ipxmlFileNode, ContentTreeHelper contentTreeHelper, IEngineParameters param)
        {
            String inferedPath = InferSceneXmlPath(ipxmlFileNode);

            // See if generation is for a DLC branch
            if (param.Branch.Project.IsDLC)
            {
                // Check to see if local file exists
                if (System.IO.File.Exists(inferedPath) == true)
                {
                    return (inferedPath);
                }
                else
                {
                    // Check P4 to see if file has been deleted
                    var fileStates = FileState.Create(p4, inferedPath + "#head");
                    var fileState = fileStates.FirstOrDefault();
                    if (fileState != null)
                    {
                        if (fileState.HeadAction != FileAction.MoveDelete && fileState.HeadAction != FileAction.Delete
                            && fileState.HeadAction != FileAction.Purge && fileState.HeadAction != FileAction.Unknown)
                        {
                            return (inferedPath);
                        }
                    }

                    // File has been deleted, generate core version of the content node and infer from there
                    ipxmlFileNode = contentTreeHelper.GetCoreBranchEquivalent(param.Branch, ipxmlFileNode) as File;
                    return InferSceneXmlPath(ipxmlFileNode);
                }
            }

            return (inferedPath);
        }

        /// <summary>
        /// The scene XML sits one folder above the .ipxml's own folder and takes its file name with
        /// an .xml extension. For example, ".../maps/map_a/ipxml/hills_01.ipxml" gives
        /// ".../maps/map_a/hills_01.xml".
        /// </summary>
        private static String InferSceneXmlPath(File contentNode)
        {
            var parentDirectoryName = System.IO.Directory.GetParent(contentNode.AbsolutePath).FullName;

            String localSceneXmlDirectory = Path.GetDirectoryName(parentDirectoryName);
            String localSceneXmlFilename = Path.ChangeExtension(Path.GetFileName(contentNode.AbsolutePath), "xml");
            return (Path.Combine(localSceneXmlDirectory, localSceneXmlFilename));
        }
        #endregion // Private Methods
    }
}
