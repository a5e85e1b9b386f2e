using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;
using LORVIVIO.Pipeline.Services.Rage;
using LORVIVIO.Platform;

using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Vehicle
{
    using Platform = LORVIVIO.Platform.Platform;

    /// <summary>
    /// Vehicle asset preprocessor; converts source vehicle RPF files into zip files 
    /// and creates rage preprocessing tasks to generate the LODS.  Also handles any 'new' style zip files.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlagsAttribute(ProcessorFlags.None)]
    internal class PreProcess : ProcessorBase, IProcessor, IHasParameters
    {
        #region Constants
        private static readonly string DESCRIPTION = "Vehicle Asset Processor";
        private static readonly string LOG_CTX = "Vehicle";
        #endregion // Constants

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PreProcess()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor 

        #region Processor Virtual Functions
        /// <summary>
        /// Modify the dependency graph creating any new processes required to process 
        /// any dependent content.
        /// </summary>
        /// <param name="param">Engine parameters.</param>
        /// <param name="process">Process that needs to be run.</param>
        /// <param name="processors">Collection of processors to use for new dependent content.</param>
        /// <param name="owner">Content tree owner for any new content.</param>
        /// <param name="syncdependencies">Synchronous dependencies that must be processed before this process can complete the preprocessing phase.</param>
        /// <param name="resultantProcesses">IProcesses resulting from the processing of this process.</param>
        /// <returns>True iff process preprocessed successfully.</returns>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
                                      IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
                                      out IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;
            List<IProcess> resultant = new List<IProcess>();
            List<IContentNode> synchronous = new List<IContentNode>();

            // This is the first pass (the process as the content tree gives it). It only declares the
            // folders and the LOD definition file as synchronous dependencies, then returns
            // Prebuilding; the engine calls back later for the real work.
            if (process.State == ProcessState.Created)
            {
                // Create output folders.
                string spRawZipDataFolder = Path.Combine(param.Branch.Metadata, "textures", "templates", "vehicles");
                string mpRawZipDataFolder = Path.Combine(param.Branch.Metadata, "textures", "templates", "vehicles_mp");
                string spNewRawZipDataFolder = Path.Combine(param.Branch.Metadata, "textures", "vehicles");
                string mpNewRawZipDataFolder = Path.Combine(param.Branch.Metadata, "textures", "vehicles_mp");
                synchronous.Add(owner.CreateDirectory(spRawZipDataFolder));
                synchronous.Add(owner.CreateDirectory(mpRawZipDataFolder));
                synchronous.Add(owner.CreateDirectory(spNewRawZipDataFolder));
                synchronous.Add(owner.CreateDirectory(mpNewRawZipDataFolder));

                // Add texture folders to the process.
                string vehiclesTexturesPath = param.Branch.Environment.Subst(@"$(assets)/vehicles/textures");
                string texturesVehiclesPath = param.Branch.Environment.Subst(@"$(assets)/textures/vehicles");
                string metadataTexturesVehiclesPath = param.Branch.Environment.Subst(@"$(assets)/metadata/textures/vehicles");
                IContentNode vehiclesTexturesFolder = owner.CreateDirectory(vehiclesTexturesPath);
                IContentNode texturesVehiclesFolder = owner.CreateDirectory(texturesVehiclesPath);
                IContentNode metadataTexturesVehiclesFolder = owner.CreateDirectory(metadataTexturesVehiclesPath);
                synchronous.Add(vehiclesTexturesFolder);
                synchronous.Add(texturesVehiclesFolder);
                synchronous.Add(metadataTexturesVehiclesFolder);

                // Add anim input folder.
                string animFolder = param.Branch.Environment.Subst(@"$(assets)/vehicles/anims");
                IContentNode folderAnim = owner.CreateDirectory(animFolder);
                synchronous.Add(folderAnim);

                // Find LOD hierarchy definition file.
                string lodHiearchyDefPath = param.Branch.Environment.Subst(@"$(assets)/vehicles/lods/lodhiearchydef.xml");
                IContentNode lodHiearchyDef = owner.CreateFile(lodHiearchyDefPath);
                synchronous.Add(lodHiearchyDef);

                // No resultant processes are produced here, so the work scheduled below only
                // happens on the second call.
                syncDependencies = synchronous;
                resultantProcesses = resultant;
                process.State = ProcessState.Prebuilding;
                return (result);
            }

            // Derive the output directory instead of using the one passed into the processor parameters
            Content.Directory inputDir = process.Inputs.First() as Content.Directory;
            string outputDirectoryPath = RemapFilenameToProcessedCache(param.Branch, inputDir.AbsolutePath);

            // Split up the inputs into new and old-style vehicle content
            // We find any .veh.zip files, then any inputs sharing their basename, and consider everything else old-style.
            IEnumerable<IContentNode> newVehicleInputs = inputDir.EvaluateInputs().Where(x => (x as LORVIVIO.Pipeline.Content.File).AbsolutePath.EndsWith(".veh.zip"));
            // Any input whose basename matches a .veh.zip input counts as new-style, the .veh.zip
            // itself included, so side files of a new-style vehicle are kept out of the old-style
            // extraction.
            IEnumerable<IContentNode> newVehicleZipDataInputs = inputDir.EvaluateInputs().Where(x => newVehicleInputs.Select(nv => (nv as LORVIVIO.Pipeline.Content.File).Basename).Contains((x as LORVIVIO.Pipeline.Content.File).Basename));

            // Everything left over is old-style. EvaluateInputs is called again for each of these
            // queries, and the queries are lazy, so each enumeration walks the directory inputs
            // afresh.
            IEnumerable<IContentNode> oldVehiclezipDataInputs = inputDir.EvaluateInputs().Except(newVehicleZipDataInputs);

            // Create a process for each Ragebuilder invocation
            ProcessBuilder spVehicleZipDataProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RagePreprocessor", processors, owner);
            // Delayed evaluation lets the ragebuilder read the extracted directories after
            // extraction has filled them, not while the graph is being built.
            spVehicleZipDataProcess.Parameters.Add(Constants.RageProcess_DelayedDirectoryEvaluationParameterName, true);
            spVehicleZipDataProcess.Outputs.Add(process.Outputs.First());
            ProcessBuilder mpVehicleZipDataProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RagePreprocessor", processors, owner);
            mpVehicleZipDataProcess.Parameters.Add(Constants.RageProcess_DelayedDirectoryEvaluationParameterName, true);
            IContentNode rageOutputFile = process.Outputs.First();
            // The MP package sits beside the SP output and is named after it. For example, an SP
            // output of vehicles.rpf gives vehicles_mp.rpf in the same folder.
            string rageOutputFilepath = Path.Combine(Path.GetDirectoryName((rageOutputFile as Content.File).AbsolutePath), Path.GetFileNameWithoutExtension((rageOutputFile as Content.File).AbsolutePath) + "_mp.rpf");
            IContentNode rageOutputNode = owner.CreateFile(rageOutputFilepath);
            mpVehicleZipDataProcess.Outputs.Add(rageOutputNode);

            // Run the extraction on each old-style vehicle zip file
            if (oldVehiclezipDataInputs.Any())
            {
                string cacheDir = GetCacheDir(param);
                List<Pair<IContentNode, IContentNode>> spExtractionResults = new List<Pair<IContentNode, IContentNode>>();
                List<Pair<IContentNode, IContentNode>> mpExtractionResults = new List<Pair<IContentNode, IContentNode>>();
                foreach (IContentNode input in oldVehiclezipDataInputs)
                {
                    // With bonus content selected, only files listed in the directory's
                    // Convert_Filenames parameter are extracted; everything else is skipped. An
                    // empty list skips every file.
                    if (param.Flags.HasFlag(EngineFlags.BonusContentSpecified) && inputDir.HasParameter(Constants.Convert_Filenames))
                    {
                        LORVIVIO.Pipeline.Content.File file = (LORVIVIO.Pipeline.Content.File)input;
                        List<String> bonusContentFilenames = inputDir.GetParameter<List<string>>(Constants.Convert_Filenames, new List<string>());
                        if (!bonusContentFilenames.Contains(file.AbsolutePath))
                            continue; // Skip this iteration
                    }

                    string dictionaryName = Filename.GetBasename(Path.GetFileName((input as LORVIVIO.Pipeline.Content.File).AbsolutePath));
                    string zipCacheDir = Path.Combine(cacheDir, dictionaryName);
                    string outputZipDir = Path.Combine(outputDirectoryPath, dictionaryName);
                    string extractionDir = Path.Combine(zipCacheDir, "extraction");
                    string tempSpDir = Path.Combine(extractionDir, "sp");
                    string tempMpDir = Path.Combine(extractionDir, "mp");

                    // Create an extraction process for each rage preprocessing task, along with its 
                    // output dependencies.
                    IContentNode extractionDirInput = owner.CreateDirectory(extractionDir, "*.*", true);
                    ProcessBuilder extractionProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetExtractionProcessor", processors, owner);
                    extractionProcess.Inputs.Add((input as LORVIVIO.Pipeline.Content.File));
                    extractionProcess.Outputs.Add(extractionDirInput);
                    IContentNode spExtractedDir = owner.CreateDirectory(tempSpDir, "*.*", false);
                    IContentNode mpExtractedDir = owner.CreateDirectory(tempMpDir, "*.*", false);
                    extractionProcess.Outputs.Add(spExtractedDir);
                    extractionProcess.Outputs.Add(mpExtractedDir);
                    resultant.Add(extractionProcess.ToProcess());

                    // Store the output directories also
                    spExtractionResults.Add(new Pair<IContentNode, IContentNode>(spExtractedDir, extractionDirInput));
                    mpExtractionResults.Add(new Pair<IContentNode, IContentNode>(mpExtractedDir, extractionDirInput));
                }

                // Add the input directories to the ragebuilder processes
                foreach (Pair<IContentNode, IContentNode> node in spExtractionResults)
                {
                    // Both the mode-specific folder and the parent extraction folder are given to
                    // the ragebuilder as inputs.
                    spVehicleZipDataProcess.Inputs.Add(node.First);
                    spVehicleZipDataProcess.Inputs.Add(node.Second);
                }
                foreach (Pair<IContentNode, IContentNode> node in mpExtractionResults)
                {
                    mpVehicleZipDataProcess.Inputs.Add(node.First);
                    mpVehicleZipDataProcess.Inputs.Add(node.Second);
                }
            }

            // Take the extracted dictionaries and fabricate the hi/med/low/vlow zip files, 
            // matching the old ragebuilder StreamingZip structure.  We also require creating the
            // asset packing schedule.
            if (newVehicleInputs.Any())
            {
                string cacheDir = GetCacheDir(param);
                string lodHiearchyDefPath = Path.Combine(param.CoreBranch.Assets, "vehicles", "lods", "lodhiearchydef.xml");
                // A missing definition file is logged and result is set to false, but processing
                // carries on, so the loading step below still sees that path.
                if (!System.IO.File.Exists(lodHiearchyDefPath))
                {
                    param.Log.ErrorCtx(LOG_CTX, "New style vehicle assets have been provided but no definition file exists: {0}", lodHiearchyDefPath);
                    result = false;
                }
                IContentNode lodHiearchyDef = owner.CreateFile(lodHiearchyDefPath);
                IEnumerable<ILodDescription> loddescriptions = LodDescription.LoadLodDescriptionsFromFile(lodHiearchyDefPath, param.Branch.Project.Config, param.Log);

                // Populate the input nodes in the ragebuilder processes,
                // while noting the names
                Dictionary<Tuple<string, Platform, Mode>, List<IContentNode>> processedNodes = new Dictionary<Tuple<string, Platform, Mode>, List<IContentNode>>();
                foreach (IContentNode input in newVehicleInputs)
                {
                    if (param.Flags.HasFlag(EngineFlags.BonusContentSpecified) && inputDir.HasParameter(Constants.Convert_Filenames))
                    {
                        LORVIVIO.Pipeline.Content.File file = (LORVIVIO.Pipeline.Content.File)input;
                        List<String> bonusContentFilenames = inputDir.GetParameter<List<string>>(Constants.Convert_Filenames, new List<string>());
                        if (!bonusContentFilenames.Contains(file.AbsolutePath))
                            continue; // Skip this iteration
                    }

                    bool hasAnimInput = false;

                    // See if we have an anim input
                    System.Collections.Generic.IEnumerable<String> fileList;
                    Services.Zip.GetFileList((input as LORVIVIO.Pipeline.Content.File).AbsolutePath, out fileList);
                    // A file with the metadata export extension inside the zip is what marks the
                    // vehicle as having animation input. Every one of its LODs then gets the clip
                    // grouping and compression steps.
                    if (fileList.Where(f => (Path.GetExtension(f).Replace(".", "")) == FileTypeUtils.GetExportExtension(FileType.Metadata)).Any())
                        hasAnimInput = true;

                    string dictionaryName = Filename.GetBasename(Path.GetFileName((input as LORVIVIO.Pipeline.Content.File).AbsolutePath));

                    string zipCacheDir = Path.Combine(cacheDir, dictionaryName);
                    string outputZipDir = Path.Combine(outputDirectoryPath, dictionaryName);
                    string extractionDir = Path.Combine(zipCacheDir, "extraction_ng");
                    string fabricationDir = Path.Combine(zipCacheDir, "fabrication");

                    // Create an extraction process for each rage preprocessing task, along with its 
                    // output dependencies.
                    IContentNode extractionDirInput = owner.CreateDirectory(extractionDir, "*.*", true);
                    ProcessBuilder extractionProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetExtractionProcessor", processors, owner);
                    extractionProcess.Inputs.Add((input as LORVIVIO.Pipeline.Content.File));
                    extractionProcess.Outputs.Add(extractionDirInput);

                    // Create the fabrication output directory
                    IContentNode fabricationOutputNode = owner.CreateDirectory(fabricationDir, "*.*", true);

                    // We have one fabrication process per asset zip.
                    ProcessBuilder fabricationProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Vehicle.LodGenerator", processors, owner);

                    // Add the extraction results as inputs.
                    fabricationProcess.AdditionalDependentContent.Add(lodHiearchyDef);
                    fabricationProcess.Inputs.Add(extractionDirInput);
                    fabricationProcess.Outputs.Add(fabricationOutputNode);
                    // Texture directories per texture zip archive
                    Dictionary<string, List<String>> zipArchiveTextureOutput = new Dictionary<string, List<String>>();

                    // There is one asset-pack schedule per vehicle zip. It is saved to
                    // asset_pack_schedule.xml in that vehicle's cache folder, and that file is the
                    // only input to the pack process.
                    AssetPackScheduleBuilder assetPackBuilder = new AssetPackScheduleBuilder();
                    ProcessBuilder assetPackProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", processors, owner);
                    string scheduleFile = Path.Combine(zipCacheDir, "asset_pack_schedule.xml");
                    IContentNode assetPackScheduleNode = owner.CreateFile(scheduleFile);
                    assetPackProcess.Inputs.Add(assetPackScheduleNode);
                    // The pack and ragebuilder processes read what the extraction and the LOD generator make: they
                    // depend on the extraction, so the engine prebuilds them, with the LOD generator, after it.
                    assetPackProcess.AdditionalDependentContent.Add(extractionDirInput);
                    spVehicleZipDataProcess.AdditionalDependentContent.Add(extractionDirInput);
                    mpVehicleZipDataProcess.AdditionalDependentContent.Add(extractionDirInput);

                    // Loop through each LodDescription, creating the relevant resultant processes
                    foreach (ILodDescription lodDescription in loddescriptions)
                    {
                        // Dictionary data location
                        string dataLocation = lodDescription.GetDataLocation(fabricationDir);
                        string texturesLoc = Path.Combine(dataLocation, "textures");
                        string animLoc = Path.Combine(dataLocation, "anim");
                        string animLocCompressed = Path.Combine(dataLocation, "anim", "compressed");
                        string animLocGroup = Path.Combine(dataLocation, "anim", "group");

                        IContentNode fabricationOutputDataNode = owner.CreateDirectory(dataLocation, "*.*", true);
                        IContentNode textureOutputDataNode = owner.CreateDirectory(texturesLoc, "*.*", true);

                        fabricationProcess.Outputs.Add(fabricationOutputDataNode);
                        fabricationProcess.Outputs.Add(textureOutputDataNode);

                        if (hasAnimInput)
                        {
                            IContentNode animOutputDataNode = owner.CreateDirectory(animLoc, "*.*", true);
                            fabricationProcess.Outputs.Add(animOutputDataNode);

                            // The parameters are reloaded for each animated LOD so that
                            // DefaultSkel can be looked up just below.
                            LoadParameters(param);

                            IContentNode animOutputGroupedDataNode = owner.CreateDirectory(animLocGroup, "*.*", false);
                            ProcessBuilder clipDictProcess = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);
                            clipDictProcess.Inputs.Add(animOutputDataNode);
                            clipDictProcess.Outputs.Add(animOutputGroupedDataNode);

                            clipDictProcess.Parameters.Add("Grouping", true);

                            object defaultSkel;
                            // Without DefaultSkel, the whole Prebuild is abandoned and the sync
                            // dependencies are emptied. Any processes already added to resultant
                            // are still handed back.
                            if (!Parameters.TryGetValue("DefaultSkel", out defaultSkel))
                            {
                                param.Log.ErrorCtx(LOG_CTX, "Missing Paramater \'DefaultSkel\'");
                                syncDependencies = new List<IContentNode>();
                                resultantProcesses = resultant;
                                return false;
                            }

                            IContentNode animCompressedNode = owner.CreateDirectory(animLocCompressed, "*.*", false);
                            ProcessBuilder animCompressProcessBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Common.Compression", processors, owner);
                            animCompressProcessBuilder.Inputs.Add(animOutputGroupedDataNode);
                            // The default skeleton file is made a dependency of compression, so
                            // changing it triggers recompression.
                            animCompressProcessBuilder.AdditionalDependentContent.Add(owner.CreateFile((string)defaultSkel));
                            animCompressProcessBuilder.Outputs.Add(animCompressedNode);

                            resultant.Add(clipDictProcess.ToProcess());
                            resultant.Add(animCompressProcessBuilder.ToProcess());
                        }

                        // Zip output location and (for high mip) streaming dict location
                        string externalZipOutputLocation = lodDescription.GetShortDataLocation(outputZipDir);
                        string zipExternalStreamingDict = string.Empty;

                        Tuple<string, Platform, Mode> processNodeData = new Tuple<string, Platform, Mode>(dictionaryName, PlatformUtils.RagebuilderPlatformToPlatform(lodDescription.Platform), lodDescription.ModeN);

                        string itdFilename = Path.Combine(externalZipOutputLocation, dictionaryName + ".itd.zip");
                        // High-split LODs only produce the _hi.ift.zip. Their textures join the
                        // shared .itd.zip instead of getting a va_ archive of their own.
                        if (lodDescription.Split == Split.High)
                        {
                            zipExternalStreamingDict = Path.Combine(externalZipOutputLocation, dictionaryName + "_hi.ift.zip");
                            IContentNode ifragZipKeyNode = owner.CreateFile(zipExternalStreamingDict);

                            List<IContentNode> uniqueOutputNodes = new List<IContentNode> { ifragZipKeyNode };

                            if (processedNodes.ContainsKey(processNodeData))
                            {
                                processedNodes[processNodeData].AddRange(uniqueOutputNodes);
                            }
                            else
                            {
                                processedNodes.Add(processNodeData, uniqueOutputNodes);
                            }

                            // Take all textures and append to the relevant zip. Ignoring duplicates. 
                            // We only write one zip per asset pack schedule so as to preserve texture 
                            // bandwidth between platforms
                            if (zipArchiveTextureOutput.ContainsKey(itdFilename))
                            {
                                zipArchiveTextureOutput[itdFilename].Add(texturesLoc);
                            }
                            else
                            {
                                zipArchiveTextureOutput.Add(itdFilename, new List<String>() { texturesLoc });
                            }
                        }
                        else
                        {
                            zipExternalStreamingDict = Path.Combine(externalZipOutputLocation, dictionaryName + ".ift.zip");
                            string variableTexturesZipKey = Path.Combine(externalZipOutputLocation, "va_" + dictionaryName + ".icd.zip");

                            IContentNode ifragZipKeyNode = owner.CreateFile(zipExternalStreamingDict);

                            IContentNode icdZipKeyNode = owner.CreateFile(itdFilename);
                            owner.CreateDirectory(externalZipOutputLocation, "*.*", false);

                            // The va_ archive is set to throw on duplicates. It only holds the
                            // compressed anim folder, and it is only registered as an output node
                            // when animation input exists.
                            AssetPackZipArchive itdArchive = assetPackBuilder.AddZipArchive(variableTexturesZipKey, DuplicateBehaviour.ThrowError);

                            if (zipArchiveTextureOutput.ContainsKey(itdFilename))
                            {
                                zipArchiveTextureOutput[itdFilename].Add(texturesLoc);
                            }
                            else
                            {
                                zipArchiveTextureOutput.Add(itdFilename, new List<String>() { texturesLoc });
                            }
                            itdArchive.AddDirectory(animLocCompressed);

                            List<IContentNode> uniqueOutputNodes = new List<IContentNode> { ifragZipKeyNode, icdZipKeyNode };
                            if (hasAnimInput)
                            {
                                IContentNode icdZipVariableTexturesKeyNode = owner.CreateFile(variableTexturesZipKey);
                                uniqueOutputNodes.Add(icdZipVariableTexturesKeyNode);
                            }

                            if (processedNodes.ContainsKey(processNodeData))
                            {
                                processedNodes[processNodeData].AddRange(uniqueOutputNodes);
                            }
                            else
                            {
                                processedNodes.Add(processNodeData, uniqueOutputNodes);
                            }
                        }

                        // Asset Pack Schedule Builder
                        AssetPackZipArchive ifragArchive = assetPackBuilder.AddZipArchive(zipExternalStreamingDict, DuplicateBehaviour.ThrowError);
                        ifragArchive.AddDirectory(dataLocation);
                    }

                    // Processing of textures in zip files. This happens as a second part such that we make 
                    // one zip file per core zip file.
                    foreach (KeyValuePair<string, List<string>> kvp in zipArchiveTextureOutput)
                    {
                        // Combine lets several texture folders merge into one archive entry; name
                        // clashes are handled by the combine behaviour, not raised.
                        AssetPackZipArchive itdArchive = assetPackBuilder.AddZipArchive(kvp.Key, DuplicateBehaviour.Combine);

                        // Add all the directories to the zip array
                        foreach (string dir in kvp.Value)
                        {
                            itdArchive.AddDirectory(dir);
                        }
                    }

                    // The schedule is written to disk during Prebuild, before any process runs, so
                    // the pack process finds it waiting as its input.
                    assetPackBuilder.Save(scheduleFile);

                    resultant.Add(extractionProcess.ToProcess());
                    resultant.Add(fabricationProcess.ToProcess());
                    resultant.Add(assetPackProcess.ToProcess());
                }

                // Depending on whether we have new-style zip files, we need to 
                // create ragebuilder processes to process the data dictionaries.
                foreach (IContentNode dictionary in newVehicleInputs)
                {
                    try
                    {
                        // A failure is logged per dictionary and does not change result, so the
                        // remaining dictionaries are still wired up.
                        CreateRageProcesses(dictionary, processedNodes, Mode.Default, spVehicleZipDataProcess);
                        CreateRageProcesses(dictionary, processedNodes, Mode.Multiplayer, mpVehicleZipDataProcess);
                    }
                    catch (Exception ex)
                    {
                        param.Log.ToolExceptionCtx(LOG_CTX, ex, "Exception creating the rage processes for {0}", dictionary.Name);
                    }
                }
            }

            IProcess spRageProcess = spVehicleZipDataProcess.ToProcess();
            // An SP ragebuilder with no inputs is reported as a failure, but the process is still
            // added to the resultant list.
            if (spRageProcess.Inputs.Count() == 0)
            {
                param.Log.ErrorCtx(LOG_CTX, "No inputs for rage process...");
                result = false;
            }
            resultant.Add(spRageProcess);

            bool buildMpRpf = false;
            // The MP package is only built when the process explicitly sets Vehicle_BuildMPRPF;
            // the default is off, and it is also skipped in validation-only runs.
            if (process.Parameters.ContainsKey(Constants.Vehicle_BuildMPRPF))
                buildMpRpf = (bool)process.Parameters[Constants.Vehicle_BuildMPRPF];

            // MP RPF Validation Hack, temporary
            if (!param.Flags.HasFlag(EngineFlags.ValidationOnly))
            {
                if (buildMpRpf)
                {
                    IProcess mpRageProcess = mpVehicleZipDataProcess.ToProcess();
                    if (mpRageProcess.Inputs.Count() == 0)
                    {
                        param.Log.ErrorCtx(LOG_CTX, "No inputs for rage process...");
                        result = false;
                    }
                    resultant.Add(mpRageProcess);
                }
            }

            // Processing marks the second pass as done, so the engine will not call Prebuild again
            // for this process.
            process.State = ProcessState.Processing;
            resultantProcesses = resultant;
            syncDependencies = synchronous;
            
            return (result);
        }

        /// <summary>
        /// Prepare tools and tasks that this processor will be running if it needs
        /// to build native compiled resources.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="tools"></param>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public override bool Prepare(IEngineParameters param,
            IEnumerable<IProcess> processes, out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // This processor compiles nothing itself, so it returns no tools or tasks; all the
            // real work is in the processes created during Prebuild.
            tools = new List<ITool>();
            tasks = new List<ITask>();
            return (true);
        }
        #endregion // Processor Virtual Functions

        #region Internal Functions

        /// <summary>
        /// Add the processed output nodes of a dictionary for the given mode to a ragebuilder process.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="processedNodes"></param>
        /// <param name="mode"></param>
        /// <param name="processBuilder"></param>
        private void CreateRageProcesses(IContentNode dictionary, Dictionary<Tuple<string, Platform, Mode>, List<IContentNode>> processedNodes, Mode mode, ProcessBuilder processBuilder)
        {
            string dictionaryName = Filename.GetBasename(Path.GetFileName((dictionary as LORVIVIO.Pipeline.Content.File).AbsolutePath));

            // Only the entries for this dictionary and mode are kept, across all platforms.
            Dictionary<Tuple<string, Platform, Mode>, List<IContentNode>> processedNodesWithMode =
                processedNodes.Where(pn => pn.Key.Item3 == mode && pn.Key.Item1 == dictionaryName).ToDictionary(item => item.Key, item => item.Value);

            foreach (KeyValuePair<Tuple<string, Platform, Mode>, List<IContentNode>> keyValuePair in processedNodesWithMode)
            {
                Tuple<string, Platform, Mode> nodeData = keyValuePair.Key;
                List<IContentNode> uniqueOutputNodes = keyValuePair.Value;

                foreach (IContentNode node in uniqueOutputNodes)
                {
                    // Platform-specific outputs are tagged so the ragebuilder builds them for that
                    // platform only. Independent outputs are left untagged. Because the parameter
                    // is added to a shared node, tagging the same node twice may clash.
                    if (nodeData.Item2 != Platform.Independent)
                    {
                        node.Parameters.Add(Constants.Platform_Override, nodeData.Item2);
                    }

                    processBuilder.Inputs.Add(node);
                }
            }
        }

        /// <summary>
        /// Remap a filename in the export tree to the processed tree.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string RemapFilenameToProcessedCache(IBranch branch, string filename)
        {
            // The comparison against Export ignores case, but a match lowercases the whole path.
            // For example, X:/Export/Veh becomes x:/export/veh, and then Export is replaced by
            // Processed.
            string remappedFile = Path.GetFullPath(branch.Environment.Subst(filename));
            if (remappedFile.ToLower().StartsWith(branch.Export.ToLower()))
                remappedFile = remappedFile.ToLower().Replace(branch.Export.ToLower(), branch.Processed);

            return remappedFile;
        }

        /// <summary>
        /// Get the cache directory for the convert of the vehicle zip files.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private static string GetCacheDir(IEngineParameters param)
        {
            // The cache is separated per branch name, so different branches never share extracted
            // or fabricated data.
            return (Path.Combine(param.Branch.Project.Cache, "convert", param.Branch.Name, "vehicles"));
        }
        #endregion // Internal Functions
    }
} 
